namespace Sidelines.App.DisplayManager.Home
{
    public class DmRecentTransferEntries : Sidelines.App.DisplayManager.Base.DmBase
    {
    }
}
