namespace Sidelines.App.DisplayManager.Home
{
    public class DmWeeklyChallengeScoreEntries : Sidelines.App.DisplayManager.Base.DmBase
    {
    }
}
