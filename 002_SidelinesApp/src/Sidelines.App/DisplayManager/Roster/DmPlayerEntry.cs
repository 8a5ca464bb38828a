namespace Sidelines.App.DisplayManager.Roster
{
    public class DmPlayerEntry : Sidelines.App.DisplayManager.Base.DmBase
    {
    }
}
