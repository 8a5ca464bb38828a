namespace Sidelines.App.DisplayManager.Training
{
    public class DmPlayersInPositionEntry : Sidelines.App.DisplayManager.Base.DmBase
    {
    }
}
