namespace Sidelines.App.DisplayManager.Training
{
    public class DmPlayersInPosition : Sidelines.App.DisplayManager.Base.DmBase
    {
    }
}
