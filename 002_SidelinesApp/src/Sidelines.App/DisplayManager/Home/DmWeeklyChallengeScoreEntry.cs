namespace Sidelines.App.DisplayManager.Home
{
    public class DmWeeklyChallengeScoreEntry : Sidelines.App.DisplayManager.Base.ElroFenGridItemEntry
    {
    }
}
