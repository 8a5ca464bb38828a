namespace Sidelines.App.DisplayManager.Home
{
    public class DmLeagueEntry : Sidelines.App.DisplayManager.Base.ElroFenGridItemEntry
    {
    }
}
