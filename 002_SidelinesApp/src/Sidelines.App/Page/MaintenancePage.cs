/*
 * Shows a status page while the game server is unreachable or under maintenance, and keeps polling
 * until that ends. The constructor builds a fixed explanatory layout, triggers one refresh each
 * time the page is navigated to, and starts a loop that refreshes every 15 seconds. The loop runs
 * while the launch id captured at construction still matches the stored one. Each refresh asks
 * Data to recheck maintenance. If maintenance has ended, the page either reloads home data and
 * navigates there or restarts the application; otherwise it shows an estimate of when the server
 * will be up. The navigation trigger and the loop share _isRestartingUntil, which suppresses
 * overlapping refreshes.
 */
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using static Sidelines.App.Domain.Styling;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using Sidelines.App.Service;

namespace Sidelines.App.Page
{
    public class MaintenancePage : ElroFenContentPage
    {
        readonly Label _lblHeader;
        readonly Label _lblStatus;
        readonly Label _lblDescription;
        /// <summary>
        /// Wraps the description label and is hidden whenever the current maintenance info carries
        /// no description.
        /// </summary>
        readonly StackLayout _stackErrorInfo;

        const string DefaultHeaderText = "Connecting to server...";
        /// <summary>
        /// Local time until which refreshes are skipped once maintenance is seen to end. Its
        /// default, DateTime.MinValue, lets the first refresh through.
        /// </summary>
        DateTime _isRestartingUntil;

        /// <summary>
        /// Read once at construction, so the update loop stops after a later launch stores a
        /// different id.
        /// </summary>
        string StartedForLaunchId { get; }

        public MaintenancePage()
            : base(true, true)
        {
            StartedForLaunchId = Pref.LatestLaunchId;

            _lblDescription = RedLabel("")
                .FullHorizCenter();

            Container.Add(
                _lblHeader = BigHeaderLabel(DefaultHeaderText),

                _lblStatus = Label("Getting details...")
                    .FullHorizCenter(),

                Placeholder.VertiEndExp(),

                _stackErrorInfo = StackVertical.Add(
                    _lblDescription.ToSmoothFrame()
                        .AirAbove()
                        .AirBelowBig()
                ),

                OrangeLabel("This screen is shown due to 1 of the following:"),

                LabelFromSpans(
                    Span("A)", color: null, letterSpacing: -1.5).Orange(),
                    Span(" THE GAME SERVER IS BEING PATCHED NOW", color: null, letterSpacing: -1.5).Cream()
                ).UpperSmall()
                .AirAboveBig(),

                Label("No contact with the server for up to 1 minute."),

                LabelFromSpans(
                    Span("B)", color: null, letterSpacing: -1.5).Orange(),
                    Span(" SERVER PATCHING COMPLETE, NOW BOOTING", color: null, letterSpacing: -1.5).Cream()
                ).UpperSmall()
                .AirAboveBig(),

                Label("There'll be an estimate above, of when it's up."),

                LabelFromSpans(
                    Span("C)", color: null, letterSpacing: -1.5).Orange(),
                    Span(" UNEXPECTED DOWNTIME", color: null, letterSpacing: -1.5).Cream()
                ).UpperSmall()
                .AirAboveBig(),

                Label("Sometimes caused by cloud hosting issues."),

                LabelFromSpans(
                    Span("If known issue, "),
                    Span("SL Discord", color: null).LinkColor().MakeClickable(() =>
                        Launcher.OpenAsync(new Uri("https://community.example/invite"))),
                    Span(" may have some info!")
                ),

                LabelFromSpans(
                    Span("D)", color: null, letterSpacing: -1.5).Orange(),
                    Span(" UNSTABLE OR UNSECURE INTERNET CONNECTION", color: null, letterSpacing: -1.5).Cream()
                ).UpperSmall()
                .AirAboveBig(),

                LabelFromSpans(
                    Span("Lasting or frequent stays here. No info from server for several minutes. "),
                    Span("Connection test", color: null).LinkColor().MakeClickable(() =>
                        Launcher.OpenAsync("https://www.fast.com/"))
                )
            );

            AddDevProdSwitcher();

            // Refreshes immediately on arrival instead of waiting up to 15 seconds for the loop.
            // The task is discarded so the handler returns at once.
            OnNavigatedTo += (sender, args) =>
            {
                SpinnerStopAsync();
                /* fire and forget */
                _ = UpdateMaintenanceStateAsync();
            };

            RunPageUpdateLoop();
        }

        void AddDevProdSwitcher()
        {
        }

        async void RunPageUpdateLoop()
        {
            while (StartedForLaunchId == Pref.LatestLaunchId)
            {
                try
                {
                    // Avoids server requests while the app is hidden, and checks the current page
                    // only when the app is visible.
                    var doUpdateMaintenanceState = AndroidHooks.IsAppVisible();

                    if (doUpdateMaintenanceState)
                        doUpdateMaintenanceState = await IsOnThisPageAsync(); // check if changed page already

                    if (doUpdateMaintenanceState)
                        await UpdateMaintenanceStateAsync();
                }
                finally
                {
                    // The 15-second wait runs after every pass, including a pass that throws.
                    await Task.Delay(15000);
                }
            }

            await App.Api.LogDebug("MaintPage | end loop because new LaunchId");
        }

        async Task UpdateMaintenanceStateAsync()
        {
            // Blocks a second refresh from starting while the switch away from this page is under
            // way, for example from a navigation event during the 7-second window.
            if (_isRestartingUntil > DateTime.Now)
                return;

            Uif(() =>
            {
                _lblDescription.Text = Data.MaintenanceInfo?.Description;

                _stackErrorInfo.ShowWhen(!string.IsNullOrEmpty(Data.MaintenanceInfo?.Description));

                _lblStatus.Cream().Text = "Requesting info from the game server...";
            });

            var isNoLongerMaintenance = false;

            // Keeps "Requesting info" visible for at least 1.5 seconds while maintenance
            // continues. For example, a check taking 0.4 seconds then waits about 1.1 seconds
            // more. The guard window is set inside the task, before any success handling runs.
            await Task.Run(async () =>
            {
                var minDelay = DateTime.UtcNow.AddSeconds(1.5);
                await Data.UpdateIsMaintenance();
                isNoLongerMaintenance = !Data.IsMaintenance;

                if (isNoLongerMaintenance)
                {
                    _isRestartingUntil = DateTime.Now.AddSeconds(7);
                }
                else
                {
                    await DelayUntilUtc(minDelay);
                }
            }).ConfigureAwait(false);


            if (isNoLongerMaintenance)
            {
                if (await IsOnThisPageAsync())
                {
                    Uif(() =>
                    {
                        _lblStatus.Green().Text = "Connection established!";
                    });

                    // Keeps "Connection established!" on screen for at least one second before
                    // leaving.
                    var minDelay = DateTime.UtcNow.AddSeconds(1);
                    // Returns to the home overview only if it was already loaded and visited, the
                    // refresh service is ready, and a server host of at least 5 characters is
                    // stored. Club info and the two named refresh jobs run first so the home
                    // screen shows current data.
                    if (await IsOnThisPageAsync()
                        && App.Page?.HomeTabOverview?.HasBeenLoadedAndNavigatedTo == true
                        && App.PeriodicRefreshService?.IsInitialized == true
                        && Pref?.ServerHost?.Length >= 5)
                    {
                        await UpdateClubInfo();
                        await App.PeriodicRefreshService.RunNow("PeriodicPlayerListRefresh");
                        await App.PeriodicRefreshService.RunNow("MyDivisionRefresh");
                        await DelayUntilUtc(minDelay);
                        await App.Page.HomeTabOverview.NavigateTo();
                    }
                    else
                    {
                        await DelayUntilUtc(minDelay);

                        /* when the user immediately navigates to this page, and shortly comes online, the app could break.. */
                        await Toolkit.RestartApplicationAsync();
                    }
                }
            }
            else
            {
                // A missing estimate becomes MinValue, and any year before 2000 is treated as no
                // estimate.
                var endDate = Data.MaintenanceInfo?.EstimatedFinishTimeUtc ?? DateTime.MinValue;
                if (endDate.Year < 2000)
                {
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        Uif(() =>
                        {
                            _lblHeader.Text = "No internet connection?";
                            _lblStatus.White().Text = "Unable to detect network access for your device!";
                        });

                        // Returns without computing an estimate, leaving the no-internet header
                        // until a later refresh restores the default.
                        return;
                    }
                    else
                    {
                        // With internet but no estimate, this pushes the time past the 600-minute
                        // limit, so the status reads "No contact".
                        endDate = DateTime.UtcNow.AddMinutes(999); // 16 hours
                    }
                }

                // Subtracting one second shifts boundary cases down a bucket. An estimate exactly
                // 5 minutes away gives about 4.98, which reads "< 5 minutes". An estimate already
                // passed gives a negative value, which reads "< 2 minutes".
                var minutes = endDate.AddSeconds(-1).Subtract(DateTime.UtcNow).TotalMinutes;

                var hasContact = false;
                var maintenanceText = "No contact with game server";

                // Any estimate within 600 minutes counts as contact and is shown in green. For
                // example, 12 minutes gives "Game server up in < 15 minutes".
                if (minutes <= 600)
                {
                    hasContact = true;

                    maintenanceText = "Game server up in " + (minutes < 2 ? "< 2 minutes" : minutes < 5 ? "< 5 minutes" : minutes < 10 ? "< 10 minutes" : minutes < 15 ? "< 15 minutes" : "15+ minutes");
                }

                Uif(() =>
                {
                    // Restores the default header, which the no-internet branch may have replaced.
                    _lblHeader.Text = DefaultHeaderText;

                    _lblStatus.Color(hasContact ? ColorGreen : ColorRed).Text = maintenanceText;
                });
            }
        }
    }
}
