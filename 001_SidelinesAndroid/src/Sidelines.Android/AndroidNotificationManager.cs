/*
 * Posts local notifications now or schedules them for later. Scheduling goes through AlarmManager,
 * which later fires AlarmHandler, which calls Show. Show posts a notification whose tap target is
 * MainActivity, carrying the same title, message and id extras. MainActivity hands those extras to
 * ReceiveNotification, which raises NotificationReceived. The string id doubles as the integer
 * request code and notification id, so it must parse as an int.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Provider;
using AndroidX.Core.App;
using Sidelines.App.Domain;
using System;
using Application = Android.App.Application;

namespace Sidelines.Android
{
    /// <summary>
    /// The Android notification manager for local notifications
    /// </summary>
    public class AndroidNotificationManager : INotificationManager
    {
        /// <summary>
        /// Show builds every notification on this single channel, so CreateNotificationChannel must
        /// register the channel under the same id.
        /// </summary>
        private const string ChannelId = "default";
        private const string ChannelName = "Default";
        private const string ChannelDescription = "The default channel for notifications.";

        /// <summary>
        /// These extra keys are shared with AlarmHandler and MainActivity, so the producer and the
        /// readers of an intent stay in step.
        /// </summary>
        public const string TitleKey = "title";
        public const string MessageKey = "message";
        public const string IdKey = "id";

        private bool _channelInitialized;
        private NotificationManager _manager;

        /// <summary>
        /// Notification received
        /// </summary>
        public event EventHandler NotificationReceived;

        /// <summary>
        /// Instance
        /// </summary>
        public static AndroidNotificationManager Instance { get; private set; }

        /// <summary>
        /// Construtor
        /// </summary>
        public AndroidNotificationManager()
        {
            // Only the first instance creates the channel and becomes Instance. A later instance
            // keeps a null _manager until SendNotification creates the channel.
            Initialize();
        }

        /// <summary>
        /// Initialize the manager
        /// </summary>
        public void Initialize()
        {
            if (Instance is null)
            {
                CreateNotificationChannel();
                Instance = this;
            }
        }

        /// <summary>
        /// Send a local notification
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="message">Description</param>
        /// <param name="id">Unique id</param>
        /// <param name="notifyTime">Notification time</param>
        public void SendNotification(string title, string message, string id, DateTime? notifyTime = null)
        {
            // Obtains the system NotificationManager in _manager if the constructor did not,
            // because Show posts through that field.
            if (!_channelInitialized)
            {
                CreateNotificationChannel();
            }

            // A time schedules an alarm; no time shows the notification at once.
            if (notifyTime != null)
            {
                try
                {
                    // This broadcast goes to AlarmHandler, which reads these same extras back when
                    // the alarm fires.
                    var intent = new Intent(Application.Context, typeof(AlarmHandler));
                    intent.PutExtra(TitleKey, title);
                    intent.PutExtra(MessageKey, message);
                    intent.PutExtra(IdKey, id);

                    // Parsing is inside the try, so a non-numeric id throws, the exception is
                    // swallowed, and nothing is scheduled.
                    var requestCode = int.Parse(id);
                    // CancelCurrent replaces any pending broadcast with the same request code.
                    // Sending again with the same id therefore supersedes the earlier alarm.
                    var pendingIntent = PendingIntent.GetBroadcast(Application.Context,requestCode, intent, PendingIntentFlags.CancelCurrent);
                    
                    var triggerTime = GetNotifyTime(notifyTime.Value);
                    var alarmManager = Application.Context.GetSystemService(Context.AlarmService) as AlarmManager;
                    // RtcWakeup takes wall-clock milliseconds since the Unix epoch in UTC and
                    // wakes the device when the alarm is due.
                    alarmManager?.Set(AlarmType.RtcWakeup, triggerTime, pendingIntent);
                }
                catch
                {
                }
            }
            else
            {
                // Show swallows its own exceptions, so an immediate send never throws.
                Show(title, message, id);
            }
        }

        /// <summary>
        /// Delete a notification
        /// </summary>
        /// <param name="id">Id that identifies the notification</param>
        public void DeleteNotification(int id)
        {
            try
            {
                var intent = new Intent(Application.Context, typeof(AlarmHandler));
                // The id must equal the request code used in SendNotification. The intent targets
                // the same AlarmHandler component, so it matches the scheduled alarm's
                // PendingIntent, since extras are ignored in that comparison.
                var pendingIntent = PendingIntent.GetBroadcast(Application.Context, id, intent, PendingIntentFlags.CancelCurrent);
                if(pendingIntent is null)
                {
                    return;
                }

                var alarmManager = Application.Context.GetSystemService(Context.AlarmService) as AlarmManager;
                alarmManager?.Cancel(pendingIntent);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Receive a notification
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="message">Description</param>
        /// <param name="id">Unique id</param>
        public void ReceiveNotification(string title, string message, string id)
        {
            // The sender is passed as null, so handlers get everything from the args.
            var args = new NotificationEventArgs()
            {
                Title = title,
                Message = message,
                Id = id
            };
            NotificationReceived?.Invoke(null, args);
        }

        /// <summary>
        /// Show a notification
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="message">Description</param>
        /// <param name="id">Unique id</param>
        public void Show(string title, string message,string id)
        {
            try
            {
                // Tapping the notification opens MainActivity with these extras. MainActivity
                // reads them back through CreateNotificationFromIntent.
                var intent = new Intent(Application.Context, typeof(MainActivity));
                intent.PutExtra(TitleKey, title);
                intent.PutExtra(MessageKey, message);
                intent.PutExtra(IdKey, id);

                // The parsed id is both the request code and the notification id. With
                // UpdateCurrent, a repeated id reuses the PendingIntent with fresh extras.
                var pendingIntent = PendingIntent.GetActivity(Application.Context, int.Parse(id), intent, PendingIntentFlags.UpdateCurrent);
                var builder = new NotificationCompat.Builder(Application.Context, ChannelId)
                      .SetAutoCancel(true)  //remove when click
                      .SetContentIntent(pendingIntent)
                            .SetContentTitle(title)
                      .SetContentText(message)
                      .SetLargeIcon(BitmapFactory.DecodeResource(Application.Context.Resources,Resource.Drawable.notif_large))
                      .SetSmallIcon(Resource.Drawable.notif_small)
                             .SetVisibility((int)NotificationVisibility.Public) //show on lock screen
                      .SetDefaults((int)(NotificationDefaults.Sound | NotificationDefaults.Vibrate));

                var notification = builder.Build();
                // Posting with an id already on screen replaces that notification. When _manager
                // is null, nothing is posted.
                _manager?.Notify(int.Parse(id), notification);
            }
            catch
            {
            }
        }

        #region Private

        private void CreateNotificationChannel()
        {
            try
            {
                // _channelInitialized is set even below API level 26, where no channel is created,
                // so the later check passes and the channel is not requested again.
                _manager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
                // Notification channels only exist from API level 26, so older devices skip
                // creating one.
                if (_manager != null && (int)global::Android.OS.Build.VERSION.SdkInt >= 26)
                {
                    var channel = new NotificationChannel(ChannelId, ChannelName, NotificationImportance.Default)
                    {
                        Description = ChannelDescription
                    };
                    _manager.CreateNotificationChannel(channel);
                }
                _channelInitialized = true;
            }
            catch
            { 
            }
        }

        private long GetNotifyTime(DateTime notifyTime)
        {
            // A local or unspecified DateTime is treated as local time and shifted to UTC.
            var utcTime = TimeZoneInfo.ConvertTimeToUtc(notifyTime);
            // epochDiff is the number of seconds from DateTime.MinValue to the Unix epoch.
            var epochDiff = (new DateTime(1970, 1, 1) - DateTime.MinValue).TotalSeconds;
            // Shifting back by epochDiff leaves ticks counted from the epoch; one tick is 100 ns,
            // so dividing by 10000 gives milliseconds. A UTC time one second after the epoch
            // yields 10,000,000 ticks, which gives 1000.
            var utcAlarmTime = utcTime.AddSeconds(-epochDiff).Ticks / 10000;
            return utcAlarmTime;
        } 

        #endregion
    }
}
