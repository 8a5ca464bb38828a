/*
 * Sets up the application: InitializeAsync starts App Center crash and analytics reporting,
 * initializes the platform notification manager, creates every service object held in the
 * properties, and then, on the main thread, measures the screen and installs InitPage as MainPage.
 * It awaits InitPage's own initialization. RegisterForGlobalExceptionHandling is separate from
 * startup; it hooks unhandled domain exceptions and unobserved task exceptions and sends them
 * through TrackException to App Center Crashes. Those reports add Toolkit telemetry only when
 * Toolkit has already been created. IsBooting is true from the start of InitializeAsync until the
 * boot page becomes MainPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

using Sidelines.App.Service;
using Sidelines.App.Page;
using Sidelines.App.Builder;
using Xamarin.Essentials;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Sidelines.App.DisplayManager.Global;
using Sidelines.App.Domain;

namespace Sidelines.App
{
    public class App:Xamarin.Forms.Application
    {
        /// <summary>
        /// Null until InitializeAsync assigns it, so TrackException checks it before use.
        /// </summary>
        public Toolkit Toolkit { get; private set; }
        public MessageService MessageService { get; private set; }
        public DataService Data { get; private set; }
        public ApiService Api { get; private set; }
        public PageService Page { get; private set; }
        public Notifications Notif { get; private set; }
        public PurchaseService Purchases { get; private set; }
        public PreferencesService Pref { get; private set; }
        public Scheduler Scheduler { get; private set; }
        /// <summary>
        /// Unlike the other services, these two have public setters, so other code may replace
        /// them.
        /// </summary>
        public PeriodicRefreshService PeriodicRefreshService { get; set; }
        public MeritFetcher MeritFetcher { get; set; }
        public PlayerViewBuilder PlayerViewBuilder { get; private set; }
        public ManagerViewBuilder ManagerViewBuilder { get; private set; }
        public DmPlayers DmPlayers { get; private set; }
        public DmClubInfo DmClubInfo { get; private set; }
        public DmInitData DmInitData { get; private set; }        
        public DmCustomRating DmCustomRating { get; private set; }
        public LocalCache LocalCache { get; private set; }
        public bool IsBooting { get; set; }

        // Initializes app
        public async void InitializeAsync()
        {
            // Because InitializeAsync is async void, callers cannot await it; IsBooting stays true
            // until the boot page is installed below.
            IsBooting = true;

            // Initialize AppCenter and use services
            AppCenter.Start("android=<APPCENTER_APP_SECRET>", typeof(Crashes), typeof(Analytics));
            // The returned task is kept in a local and not awaited, so analytics enabling proceeds
            // alongside the rest of startup.
            var analytics = Analytics.SetEnabledAsync(true);

            // Initialize notification manager
            try
            {
                var notificationManager = DependencyService.Get<INotificationManager>();
                // When no platform implementation is registered, Get yields null and the
                // null-conditional call skips initialization.
                notificationManager?.Initialize();
            }
            catch(Exception ex)
            {
                Toolkit.LogException(ex);
            }
            

            // Initialize core services
            Pref = new PreferencesService();
            // LocalCache must exist before Toolkit, because Toolkit's constructor takes it.
            LocalCache = new LocalCache();
            Toolkit = new Toolkit(LocalCache);
            PlayerViewBuilder = new PlayerViewBuilder();
            ManagerViewBuilder = new ManagerViewBuilder();
            Purchases = new PurchaseService();
            MessageService = new MessageService();
            Page = new PageService();
            Data = new DataService();
            Api = new ApiService();
            MeritFetcher = new MeritFetcher();
            Notif = new Notifications();
            Scheduler = new Scheduler();
            DmInitData = new DmInitData();
            DmPlayers = new DmPlayers();
            DmClubInfo = new DmClubInfo();
            DmCustomRating = new DmCustomRating();

            // Find device dimension
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                DeviceDisplay.KeepScreenOn = true;
                // Dividing pixels by density gives device-independent units, e.g. 1080 px at
                // density 2.75 is about 392.7.
                Styling.ScreenHeight = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;
                Styling.ScreenWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;

                // One percent of the extent after subtracting 16 units, e.g. a width of 400 gives
                // 0.01 × 384 = 3.84.
                Toolkit.Width1Percent = 0.01 * (Styling.ScreenWidth - 16);
                Toolkit.Height1Percent = 0.01 * (Styling.ScreenHeight - 16);

                InitPage bootPage = new InitPage();
                MainPage = bootPage;
                // This is cleared after MainPage is set but before the boot page initializes, so
                // IsBooting is already false while InitPage is still loading.
                IsBooting = false;
                await bootPage.InitializeAsync();
            });
        }
        /// <summary>
        /// Handlers are only ever added, so calling this twice reports each exception twice.
        /// </summary>
        public void RegisterForGlobalExceptionHandling()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => {
                Exception ex = (args.ExceptionObject as Exception);
                TrackException("Sidelines.App > AppDomain.CurrentDomain.UnhandledException", ex);
            };

            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (sender, args) => {
                TrackException("Sidelines.App > TaskScheduler.UnobservedTaskException", args.Exception);
                // This marks the task exception as handled so the runtime does not escalate it
                // once it has been reported.
                args.SetObserved();
            };
        }
        private void TrackException(string exceptionHandlerName, Exception exception)
        {
            var dictProperties = new Dictionary<string, string>() {
                { "Exception handler", exceptionHandlerName } };
            var attachments = new List<ErrorAttachmentLog>() {
                ErrorAttachmentLog.AttachmentWithText(Environment.StackTrace, "StackTrace.txt") };
            // If an exception arrives before InitializeAsync runs, Toolkit is null and the report
            // carries only the handler name and stack text.
            if (Toolkit != null) {
                attachments.Add(Toolkit.GetTelemetryAsAttachment());

                foreach (var pair in Toolkit.GetLogInfoDict(null, null, 0))
                {
                    // Add throws on a duplicate key, so the returned keys must not include
                    // "Exception handler".
                    dictProperties.Add(pair.Key, pair.Value);
                }
            };
            Crashes.TrackError(exception, dictProperties, attachments.ToArray());
        }
    }
}
