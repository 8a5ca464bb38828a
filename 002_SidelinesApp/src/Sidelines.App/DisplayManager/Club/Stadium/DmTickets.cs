namespace Sidelines.App.DisplayManager.Club.Stadium
{
    public class DmTickets : Sidelines.App.DisplayManager.Base.DmBase
    {
    }
}
