// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res (Mono.Android, not served here): the
// context with its system services, intents with their extras, broadcast receivers.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public class Context
    {
        public const string ActivityService = "activity";
        public const string AlarmService = "alarm";
        public const string KeyguardService = "keyguard";
        public const string NotificationService = "notification";

        private static readonly Dictionary<string, object> Services = new Dictionary<string, object>
        {
            { ActivityService, new ActivityManager() },
            { AlarmService, new AlarmManager() },
            { KeyguardService, new KeyguardManager() },
            { NotificationService, new NotificationManager() },
        };

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public Resources Resources { get; } = new Resources();

        public object GetSystemService(string name) => Services.TryGetValue(name, out var service) ? service : null;

        /// <summary>Starts the activity the intent names; one of that kind that is running already (launch mode
        /// single task) gets the intent in OnNewIntent instead.</summary>
        public void StartActivity(Intent intent) => Activity.Start(intent);
    }

    public class ContentResolver
    {
    }

    public class Intent
    {
        private readonly Bundle _extras = new Bundle();

        public Intent()
        {
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        /// <summary>The activity or broadcast receiver the intent is for.</summary>
        public Type Component { get; }

        public string Action { get; set; }

        /// <summary>Null while the intent holds no extras, as on Android.</summary>
        public Bundle Extras => _extras.IsEmpty ? null : _extras;

        public Intent PutExtra(string name, string value)
        {
            _extras.PutString(name, value);
            return this;
        }

        public string GetStringExtra(string name) => _extras.Get(name) as string;
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public string Label { get; set; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Portrait }

    [Flags]
    public enum ConfigChanges { Orientation = 1, ScreenLayout = 2, ScreenSize = 4 }

    public enum LaunchMode { SingleTask }

    public enum Permission { Granted, Denied }
}

namespace Android.Content.Res
{
    public class Resources
    {
    }
}
