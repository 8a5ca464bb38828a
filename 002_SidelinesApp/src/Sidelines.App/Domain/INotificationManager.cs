/*
 * Lets shared code schedule a notification, with notifyTime optional, delete one by id, and hear
 * of received ones through the NotificationReceived event.
 */
using System;

namespace Sidelines.App.Domain
{
    /// <summary>
    /// Local (scheduled) notifications of the platform
    /// </summary>
    public interface INotificationManager
    {
        event EventHandler NotificationReceived;

        void Initialize();

        void SendNotification(string title, string message, string id, DateTime? notifyTime = null);

        void DeleteNotification(int id);

        void ReceiveNotification(string title, string message, string id);
    }
}
