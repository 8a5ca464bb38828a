namespace Sidelines.App.DisplayManager.Training
{
    public class DmPlayers : Sidelines.App.DisplayManager.Base.DmBase
    {
    }
}
