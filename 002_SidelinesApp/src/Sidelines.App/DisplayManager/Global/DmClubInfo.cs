namespace Sidelines.App.DisplayManager.Global
{
    public class DmClubInfo : Sidelines.App.DisplayManager.Base.DmBase
    {
    }
}
