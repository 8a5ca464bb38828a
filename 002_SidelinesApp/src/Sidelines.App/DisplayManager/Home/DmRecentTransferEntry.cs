namespace Sidelines.App.DisplayManager.Home
{
    public class DmRecentTransferEntry : Sidelines.App.DisplayManager.Base.ElroFenGridItemEntry
    {
    }
}
