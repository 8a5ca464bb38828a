// Stand-in for Android.App (Mono.Android, not served here). The host drives the activity's life cycle
// (Context.StartActivity), answers the activities started for a result (Activity.Requests), fires the alarms that
// are due (AlarmManager.FireDue) and shows and taps the notifications (NotificationManager.Shown, .Tap).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms.StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public bool HardwareAccelerated { get; set; }
    }

    public enum Result { Canceled, Ok }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        private static readonly List<ActivityRequest> OpenRequests = new List<ActivityRequest>();

        /// <summary>The activity on the screen; null when none is running.</summary>
        public static Activity Current { get; private set; }

        /// <summary>Activities started for a result that the host has not answered yet.</summary>
        public static IReadOnlyList<ActivityRequest> Requests
        {
            get { lock (OpenRequests) return OpenRequests.ToList(); }
        }

        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            lock (OpenRequests) OpenRequests.Add(new ActivityRequest(this, intent, requestCode));
        }

        public void Finish()
        {
            IsFinishing = true;
            if (Current == this)
                Current = null;
            HostLog.Write("Activity: finished " + GetType().Name);
        }

        public void FinishAndRemoveTask() => Finish();

        public bool MoveTaskToBack(bool nonRoot)
        {
            HostLog.Write("Activity: moved to the background");
            return true;
        }

        /// <summary>A new instance of this activity takes its place, with the same intent.</summary>
        public void Recreate() => Create(GetType(), Intent);

        internal static void Start(Intent intent)
        {
            var running = Current;
            if (running != null && running.GetType() == intent.Component)
                running.OnNewIntent(intent);
            else
                Create(intent.Component, intent);
        }

        private static void Create(Type type, Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            Current = activity;
            activity.OnCreate(null);
        }

        internal void Answer(ActivityRequest request, Result resultCode, Intent data)
        {
            lock (OpenRequests) OpenRequests.Remove(request);
            OnActivityResult(request.RequestCode, resultCode, data);
        }
    }

    /// <summary>An activity started for a result (e.g. the account chooser); the host answers it.</summary>
    public sealed class ActivityRequest
    {
        internal ActivityRequest(Activity from, Intent intent, int requestCode)
        {
            From = from;
            Intent = intent;
            RequestCode = requestCode;
        }

        public Activity From { get; }
        public Intent Intent { get; }
        public int RequestCode { get; }

        /// <summary>Hands the result to the activity's OnActivityResult (data null: the user cancelled).</summary>
        public void Answer(Result resultCode, Intent data) => From.Answer(this, resultCode, data);
    }

    public enum Importance { Foreground }

    public class ActivityManager
    {
        internal ActivityManager()
        {
        }

        // A phone with 4 GB of memory.
        public void GetMemoryInfo(MemoryInfo outInfo) => outInfo.TotalMem = 4L * 1024 * 1024 * 1024;

        // The app is in the foreground while the host runs it.
        public static void GetMyMemoryState(RunningAppProcessInfo outState) => outState.Importance = Importance.Foreground;

        public class MemoryInfo
        {
            public long TotalMem { get; set; }
        }

        public class RunningAppProcessInfo
        {
            public Importance Importance { get; set; }
        }
    }

    public class KeyguardManager
    {
        internal KeyguardManager()
        {
        }

        // The host's screen is never locked.
        public bool IsDeviceLocked => false;
    }

    [Flags]
    public enum PendingIntentFlags { CancelCurrent = 1, UpdateCurrent = 2 }

    public sealed class PendingIntent
    {
        private readonly bool _broadcast;

        private PendingIntent(bool broadcast, int requestCode, Intent intent)
        {
            _broadcast = broadcast;
            RequestCode = requestCode;
            Intent = intent;
        }

        public int RequestCode { get; }
        public Intent Intent { get; }

        // Each call gives a pending intent holding the intent as given, so the flags change nothing here.
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent(true, requestCode, intent);

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent(false, requestCode, intent);

        /// <summary>Same kind, request code and target, as Android matches them; the extras do not count.</summary>
        internal bool Matches(PendingIntent other)
            => other != null && other._broadcast == _broadcast && other.RequestCode == RequestCode
               && other.Intent.Component == Intent.Component;

        /// <summary>A broadcast goes to a new receiver of the intent's type; an activity intent starts the activity.</summary>
        public void Send()
        {
            if (_broadcast)
                ((BroadcastReceiver)Activator.CreateInstance(Intent.Component)).OnReceive(Application.Context, Intent);
            else
                Application.Context.StartActivity(Intent);
        }
    }

    public enum AlarmType { RtcWakeup }

    public class AlarmManager
    {
        private static readonly List<PendingAlarm> Alarms = new List<PendingAlarm>();

        internal AlarmManager()
        {
        }

        /// <summary>The alarms set and not yet fired, earliest first.</summary>
        public static IReadOnlyList<PendingAlarm> Pending
        {
            get { lock (Alarms) return Alarms.OrderBy(a => a.TriggerAtMillis).ToList(); }
        }

        /// <summary>Sends the operations of the alarms due by the given time (UTC), earliest first; answers how many.</summary>
        public static int FireDue(DateTime utcNow)
        {
            List<PendingAlarm> due;
            lock (Alarms)
            {
                due = Alarms.Where(a => a.Time <= utcNow).OrderBy(a => a.TriggerAtMillis).ToList();
                Alarms.RemoveAll(due.Contains);
            }
            foreach (var alarm in due)
                alarm.Operation.Send();
            return due.Count;
        }

        // An alarm set with a matching pending intent replaces the one before.
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            lock (Alarms)
            {
                Alarms.RemoveAll(a => a.Operation.Matches(operation));
                Alarms.Add(new PendingAlarm(triggerAtMillis, operation));
            }
            HostLog.Write($"Alarm: set #{operation.RequestCode} for {DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis).UtcDateTime:u}");
        }

        public void Cancel(PendingIntent operation)
        {
            lock (Alarms) Alarms.RemoveAll(a => a.Operation.Matches(operation));
        }

        public sealed class PendingAlarm
        {
            internal PendingAlarm(long triggerAtMillis, PendingIntent operation)
            {
                TriggerAtMillis = triggerAtMillis;
                Operation = operation;
            }

            /// <summary>Milliseconds since 1970-01-01 UTC.</summary>
            public long TriggerAtMillis { get; }
            public DateTime Time => DateTimeOffset.FromUnixTimeMilliseconds(TriggerAtMillis).UtcDateTime;
            public PendingIntent Operation { get; }
        }
    }

    public enum NotificationImportance { Default }

    public enum NotificationVisibility { Public }

    [Flags]
    public enum NotificationDefaults { Sound = 1, Vibrate = 2 }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    /// <summary>Made by NotificationCompat.Builder.</summary>
    public class Notification
    {
        internal Notification()
        {
        }

        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public int SmallIcon { get; internal set; }
        public Bitmap LargeIcon { get; internal set; }
        public int Visibility { get; internal set; }
        public int Defaults { get; internal set; }
    }

    public class NotificationManager
    {
        private static readonly SortedDictionary<int, Notification> Notifications = new SortedDictionary<int, Notification>();

        internal NotificationManager()
        {
        }

        /// <summary>The notifications on show, by id.</summary>
        public static IReadOnlyDictionary<int, Notification> Shown
        {
            get { lock (Notifications) return new SortedDictionary<int, Notification>(Notifications); }
        }

        /// <summary>The user taps a notification: one that cancels itself goes, and its content intent is sent.</summary>
        public static void Tap(int id)
        {
            Notification notification;
            lock (Notifications)
            {
                if (!Notifications.TryGetValue(id, out notification))
                    return;
                if (notification.AutoCancel)
                    Notifications.Remove(id);
            }
            notification.ContentIntent?.Send();
        }

        // Channels change nothing in how notifications are kept here.
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        // A notification with the id of one on show replaces it.
        public void Notify(int id, Notification notification)
        {
            lock (Notifications) Notifications[id] = notification;
        }
    }
}
