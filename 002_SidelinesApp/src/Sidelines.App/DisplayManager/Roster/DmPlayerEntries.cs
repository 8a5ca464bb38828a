namespace Sidelines.App.DisplayManager.Roster
{
    public class DmPlayerEntries : Sidelines.App.DisplayManager.Base.DmBase
    {
    }
}
