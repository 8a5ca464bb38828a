namespace Sidelines.App.DisplayManager.Club.Stadium
{
    public class DmStadiumQuality : Sidelines.App.DisplayManager.Base.DmBase
    {
    }
}
