namespace Sidelines.App.DisplayManager.Pub
{
    public class DmPub : Sidelines.App.DisplayManager.Base.DmBase
    {
    }
}
