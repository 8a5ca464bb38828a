// Stand-in for Xamarin.Essentials (not served here): preferences kept in a JSON file in the app-data folder
// (chosen by the environment variable SIDELINES_APPDATA), the main thread of the stand-in, a fixed display,
// a connection that answers internet (unless the host reports otherwise), and the device's share/launch/vibrate
// services written to the log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.StandIn;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) { NetworkAccess = access; }
        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>The host reports that the device's connection changed (Android's connectivity broadcast).</summary>
        public static void Change(NetworkAccess access)
        {
            NetworkAccess = access;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }

    public static class FileSystem
    {
        private const string AppDataVariable = "SIDELINES_APPDATA";

        public static string AppDataDirectory
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable(AppDataVariable);
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Sidelines");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>
        /// In this stub the cache folder is the app-data folder itself, so cached files sit beside
        /// the preferences file, whereas in Xamarin.Essentials the cache directory is a separate
        /// folder.
        /// </summary>
        public static string CacheDirectory => AppDataDirectory;
    }

    public static class Preferences
    {
        private static readonly object Lock = new object();
        private static string _file;
        private static JObject _values;

        private static JObject Values()
        {
            var file = Path.Combine(FileSystem.AppDataDirectory, "preferences.json");
            if (_values == null || file != _file)
            {
                _file = file;
                _values = new JObject();
                if (File.Exists(file))
                {
                    using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(file))) { DateParseHandling = DateParseHandling.None })
                        _values = JObject.Load(reader);
                }
            }
            return _values;
        }

        private static void Save()
        {
            var temp = _file + ".tmp";
            File.WriteAllText(temp, _values.ToString(Formatting.Indented));
            File.Move(temp, _file, true);
        }

        private static T Read<T>(string key, T defaultValue)
        {
            lock (Lock)
            {
                if (!Values().TryGetValue(key, out var token) || token.Type == JTokenType.Null)
                    return defaultValue;
                try { return token.ToObject<T>(); }
                catch (Exception) { return defaultValue; }
            }
        }

        private static void Write(string key, object value)
        {
            lock (Lock)
            {
                if (value == null)
                    Values().Remove(key);
                else
                    Values()[key] = JToken.FromObject(value);
                Save();
            }
        }

        public static bool ContainsKey(string key)
        {
            lock (Lock) return Values().ContainsKey(key);
        }

        public static void Remove(string key) => Write(key, null);

        public static void Clear()
        {
            lock (Lock)
            {
                Values().RemoveAll();
                Save();
            }
        }

        public static string Get(string key, string defaultValue) => Read(key, defaultValue);
        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue);
        public static int Get(string key, int defaultValue) => Read(key, defaultValue);
        public static long Get(string key, long defaultValue) => Read(key, defaultValue);
        public static double Get(string key, double defaultValue) => Read(key, defaultValue);
        public static DateTime Get(string key, DateTime defaultValue) => DateTime.FromBinary(Read(key, defaultValue.ToBinary()));

        public static void Set(string key, string value) => Write(key, value);
        public static void Set(string key, bool value) => Write(key, value);
        public static void Set(string key, int value) => Write(key, value);
        public static void Set(string key, long value) => Write(key, value);
        public static void Set(string key, double value) => Write(key, value);
        public static void Set(string key, DateTime value) => Write(key, value.ToBinary());
    }

    public static class MainThread
    {
        public static bool IsMainThread => MainLoop.IsMainThread;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
                action();
            else
                MainLoop.Post(action);
        }

        public static Task InvokeOnMainThreadAsync(Action action) => MainLoop.InvokeAsync(action);

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func) => MainLoop.InvokeAsync(func);

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => MainLoop.InvokeAsync(funcTask);

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => MainLoop.InvokeAsync(funcTask);
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density) { Width = width; Height = height; Density = density; }
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        // A fixed phone display in portrait.
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340, 2.75);

        /// <summary>
        /// In this stub the flag is only kept, while setting it in Xamarin.Essentials keeps the
        /// device's screen from turning off.
        /// </summary>
        public static bool KeepScreenOn { get; set; }
    }

    public static class VersionTracking
    {
        // The app's own version name and number (Toolkit.VersionName, Toolkit.VersionNumber).
        public static string CurrentVersion => "3.48";

        public static string CurrentBuild => "3485";

        /// <summary>
        /// In this stub Track only writes a log line, while Xamarin.Essentials also records the
        /// version and build so that its launch and history properties can answer.
        /// </summary>
        public static void Track() => HostLog.Write($"VersionTracking: version {CurrentVersion} ({CurrentBuild})");
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            HostLog.Write($"Share: {request.Title} | {request.Subject} | {request.Text?.Trim()} | {request.Uri}");
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            HostLog.Write("Launcher: open " + uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri) => OpenAsync(uri.ToString());
    }

    public static class Vibration
    {
        public static void Vibrate() => Vibrate(500);

        public static void Vibrate(double duration) => HostLog.Write($"Vibration: {duration} ms");
    }

    public static class Platform
    {
        // The activity and bundle are Android's types; the Android stand-in builds on this one, so they are kept as objects.
        public static object CurrentActivity { get; private set; }

        /// <summary>
        /// In this stub AppContext is the object last passed to Init, which is null before the
        /// first call, whereas in Xamarin.Essentials it is the application's context, not the
        /// activity.
        /// </summary>
        public static object AppContext => CurrentActivity;

        public static void Init(object activity, object bundle) => CurrentActivity = activity;

        // No permission is asked for here, so there is no answer to hand on.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, object grantResults)
        {
        }
    }
}
