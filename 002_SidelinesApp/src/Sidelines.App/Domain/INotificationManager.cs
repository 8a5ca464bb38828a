namespace Sidelines.App.Domain
{
    public interface INotificationManager
    {
    }
}
