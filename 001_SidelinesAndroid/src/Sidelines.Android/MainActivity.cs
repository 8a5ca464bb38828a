/*
 * Serves as the single-task launcher activity that starts the shared Xamarin.Forms app. OnCreate
 * runs a fixed boot order: it registers crash handlers, initializes the plugins, registers
 * AndroidNotificationManager, fills AndroidHooks with delegates to this activity, then creates and
 * loads the app. Notification taps reach CreateNotificationFromIntent, through OnCreate on a cold
 * start and OnNewIntent otherwise. Exceptions from the three global handlers go to App Center
 * Crashes, with toolkit telemetry added when the app exists. A Google account chooser is started
 * by a hook and answered in OnActivityResult under RequestCodeGoogleAccount.
 */
using Android;
using Android.Accounts;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Microsoft.AppCenter.Crashes;
using Sidelines.App;
using Sidelines.App.Domain;
using Sidelines.App.Extensions;
using Sidelines.App.Service;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Sidelines.App.App;
using Settings = Android.Provider.Settings;

namespace Sidelines.Android
{
    /// <summary>
    /// Main activity class
    /// </summary>
    [Activity(Label = "Sidelines", Theme = "@style/ElroFenTheme", Icon = "@mipmap/ic_launcher", RoundIcon = "@mipmap/ic_launcher_round", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.ScreenLayout, LaunchMode = LaunchMode.SingleTask, HardwareAccelerated = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Links the chooser started in HaveUserSelectGoogleAccountAction to its result in
        /// OnActivityResult.
        /// </summary>
        private const int RequestCodeGoogleAccount = 23983;

        /// <summary>
        /// The application instance
        /// </summary>
        public Application AppInstance { get; private set; }

        /// <summary>
        /// On create method
        /// </summary>
        /// <param name="savedInstanceState"></param>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                // Start time for OnCreateTimeSpent, which covers everything up to the app being
                // loaded.
                var startStamp = DateTime.Now;

                // Listen for unhandled exceptions
                AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
                // The handlers are attached before base.OnCreate, so failures during the rest of
                // startup are still reported.
                TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
                // This AppDomain handler only reports the exception.
                AppDomain.CurrentDomain.UnhandledException += DomainUnhandledException;

                // Platform.Init comes before VersionTracking and Preferences, because those
                // Essentials APIs need the platform context.
                base.OnCreate(savedInstanceState);

                // Initialize Xamarin Essentials plugin
                Xamarin.Essentials.Platform.Init(this, savedInstanceState);

                // Track
                VersionTracking.Track();
                // A fresh id is stored on every launch. OnActivityResult replaces it again when
                // the account chooser is cancelled.
                Preferences.Set("LatestLaunchId", Guid.NewGuid().ToString());
                // These two locals are read but never used afterwards.
                var context = Xamarin.Essentials.Platform.AppContext;
                var activity = Xamarin.Essentials.Platform.CurrentActivity;

                // Initialize Current Activity plugin
                Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, savedInstanceState);
                // Pins the plugin's current activity to this instance in addition to its Init.
                Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = this;
                // Forms.Init must run before DependencyService registration and LoadApplication.
                Rg.Plugins.Popup.Popup.Init(this);
                Acr.UserDialogs.UserDialogs.Init(this);

                // Initialize Xamarin forms
                Forms.Init(this, savedInstanceState);
                // Registers the notification manager that CreateNotificationFromIntent later
                // fetches through the INotificationManager interface.
                DependencyService.Register<AndroidNotificationManager>();

                // Android hooks
                AndroidHooks.IsAppVisible = IsAppVisible;
                // AndroidHooks exposes these activity members as delegates, so shared app code can
                // query the device or close, minimize and recreate this activity.
                AndroidHooks.GetDeviceTotalRamInMb = GetDeviceTotalRamInMb;
                AndroidHooks.GetAnimatorDurationScale = GetAnimatorDurationScale;
                AndroidHooks.HaveUserSelectGoogleAccountAction = HaveUserSelectGoogleAccountAction;
                AndroidHooks.RecreateInternal = () => Recreate();
                AndroidHooks.ExitAppActionInternal = () => FinishAndRemoveTask();
                AndroidHooks.MinimizeApp = () => MoveTaskToBack(true);

                // Create an instance of the app
                AppInstance = new Application();
                AppInstance.RegisterForGlobalExceptionHandling();
                LoadApplication(AppInstance);
                AndroidHooks.App = AppInstance;
                // Measures only up to here; the asynchronous initialization that follows is not
                // included.
                AndroidHooks.OnCreateTimeSpent = DateTime.Now.Subtract(startStamp);

                // Initialize the app
                AppInstance.InitializeAsync();

                // Create notification from intent
                CreateNotificationFromIntent(Intent);
            }
            catch (Exception ex)
            {
                // Both null checks cover a failure that happens before AppInstance or its Toolkit
                // exists; otherwise the exception is only logged.
                AppInstance?.Toolkit?.LogException(ex);
            }
        }

        /// <summary>
        /// On new intent
        /// </summary>
        /// <param name="intent"></param>
        protected override void OnNewIntent(Intent intent)
        {
            // With LaunchMode.SingleTask, a notification tap while the activity exists arrives
            // here instead of in OnCreate.
            CreateNotificationFromIntent(intent);
        }

        private void CreateNotificationFromIntent(Intent intent)
        {
            // Ordinary launches carry no extras and return without raising anything.
            if (intent?.Extras == null)
            {
                return;
            }
            try
            {
                var title = intent.GetStringExtra(AndroidNotificationManager.TitleKey);
                var message = intent.GetStringExtra(AndroidNotificationManager.MessageKey);
                var id = intent.GetStringExtra(AndroidNotificationManager.IdKey);
                // Resolves the manager registered in OnCreate and raises its NotificationReceived
                // event with the tapped notification's data.
                DependencyService.Get<INotificationManager>().ReceiveNotification(title, message, id);
            }
            catch (Exception ex)
            {
                AppInstance?.Toolkit?.LogException(ex);
            }
        }

        #region BugTracking

        private void DomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            TrackException($"{nameof(MainActivity)}.{nameof(DomainUnhandledException)}",e.ExceptionObject as Exception);
        }

        private void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            TrackException($"{nameof(MainActivity)}.{nameof(TaskSchedulerOnUnobservedTaskException)}", e.Exception);
            // Marking the exception observed stops the task scheduler from escalating it further.
            e.SetObserved();
        }

        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            TrackException($"{nameof(MainActivity)}.{nameof(AndroidEnvironment_UnhandledExceptionRaiser)}", e.Exception);
            // Setting Handled tells the Android runtime the exception was dealt with, so the
            // process is not torn down.
            e.Handled = true;
        }

        private void TrackException(string exceptionHandlerName, Exception exception)
        {
            // Setup the logging
            var logProperties = new Dictionary<string, string> { { "Exception handler", exceptionHandlerName } };
            // The attachment captures the current call stack at reporting time, not the
            // exception's own trace.
            var attachments = new List<ErrorAttachmentLog> { ErrorAttachmentLog.AttachmentWithText(Environment.StackTrace, "StackTrace") };
            if (AppInstance?.Toolkit != null)
            {
                attachments.Add(AppInstance.Toolkit.GetTelemetryAsAttachment());
                var logInfo = AppInstance.Toolkit.GetLogInfoDict(null, null, 0);
                foreach (var kvp in logInfo)
                {
                    // Dictionary.Add throws if the toolkit returns a key that is already present,
                    // such as "Exception handler".
                    logProperties.Add(kvp.Key, kvp.Value);
                }
            }
            Crashes.TrackError(exception, logProperties, attachments.ToArray());
        }

        #endregion

               
        #region Hooks

        private bool IsAppVisible()
        {
            // Check
            if (IsScreenLocked())
            {
                // A locked device counts as not visible, even if this process is in the
                // foreground.
                return false;
            }

            // Get
            try
            {
                var info = new ActivityManager.RunningAppProcessInfo();
                // Fills info with this process's own state; only Foreground importance counts as
                // visible.
                ActivityManager.GetMyMemoryState(info);
                return info.Importance == Importance.Foreground;
            }
            catch
            {
                return false;
            }
        }

        private bool IsScreenLocked()
        {
            try
            {
                var keyguardManager = GetSystemService(KeyguardService) as KeyguardManager;
                return keyguardManager != null && keyguardManager.IsDeviceLocked;
            }
            catch
            {
                return false;
            }
        }

        private int GetDeviceTotalRamInMb()
        {
            try
            {
                var activityManager = GetSystemService(ActivityService) as ActivityManager;
                var memoryInfo = new ActivityManager.MemoryInfo();
                activityManager.GetMemoryInfo(memoryInfo);

                // TotalMem is in bytes, so a 4,294,967,296-byte device reports 4096. A failure,
                // including a null ActivityManager, returns 1.
                return Convert.ToInt32(memoryInfo.TotalMem / 1024 / 1024);
            }
            catch
            {
                return 1;
            }
        }

        private float GetAnimatorDurationScale()
        {
            try
            {
                // The default of 1 applies when the setting is absent; a lookup failure returns 0
                // instead.
                return Settings.Global.GetFloat(ContentResolver, Settings.Global.AnimatorDurationScale, 1);
            }
            catch
            {
                return 0;
            }
        }

        #endregion


        /// <summary>
        /// On request permissions result
        /// </summary>
        /// <param name="requestCode"></param>
        /// <param name="permissions"></param>
        /// <param name="grantResults"></param>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // Forwarding to Essentials lets its pending permission requests complete before the
            // base handling runs.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Google account
            if (requestCode == RequestCodeGoogleAccount)
            {
                // User canceled
                if(data == null)
                {
                    // A cancelled chooser gets a new launch id, and then the hook closes the task
                    // through FinishAndRemoveTask.
                    Preferences.Set("LatestLaunchId", Guid.NewGuid().ToString());
                    AndroidHooks.ExitAppActionInternal();
                    return;
                }

                // Successful
                var accountName = data.Extras?.Get("authAccount")?.ToString();
                if (accountName.IsEmpty())
                {
                    // A result with no account name only finishes this activity, rather than
                    // removing the task.
                    Finish();
                    return;
                }
                // Each link in the chain may be null, and then the chosen account is silently
                // dropped.
                AppInstance?.Page?.UnknownManagerPage?.OnReceivedChosenAccountInfo(accountName);
            }
        }

        #region AccountSelection

        private void HaveUserSelectGoogleAccountAction()
        {
            // The chooser offers only accounts of the "com.google" type and shows the given
            // prompt. The remaining null arguments leave the preselection and add-account options
            // unset.
            var intent = AccountManager.NewChooseAccountIntent(null, null, new string[] { "com.google" },
                                                  "Select the account to save or restore your club to:", null, null, null);
            StartActivityForResult(intent, RequestCodeGoogleAccount);
        }

        #endregion
    }
}
