namespace Sidelines.App.DisplayManager.Home
{
    public class DmSpotlightEntries : Sidelines.App.DisplayManager.Base.DmBase
    {
    }
}
