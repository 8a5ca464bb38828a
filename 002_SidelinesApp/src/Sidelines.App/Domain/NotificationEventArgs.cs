/*
 * Event data for a notification: title, message and an identifying string.
 */
using System;

namespace Sidelines.App.Domain
{
    public class NotificationEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Id { get; set; }
    }
}
