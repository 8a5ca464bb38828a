/*
 * Builds the completed-merits tab: a merit score header, then the claimed, enabled, main-list
 * merits, limited to ten until the user taps "More". Club-info changes, small-view requests and
 * the More button all lead to UpdateView. UpdateView blocks overlapping runs with a flag and waits
 * until the base page allows event-based updates. It then builds a new stack and swaps it into
 * _stackMerits on the main thread. The show-all flag is shared state: the More button sets it, and
 * a small-view request or a club-info change while off this page clears it and shows the button
 * again.
 */
namespace Sidelines.App.Page.Merits
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Extensions;
    using Sidelines.App.Domain;
    using Sidelines.App.Domain.Controls;
    using Sidelines.App.Page.Base;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class MeritsTabCompleted : ElroFenContentPage
    {
        private readonly StackLayout _stackMerits;
        /// <summary>
        /// Null until the first rebuild that finds completed merits, and replaced by a new button
        /// on every such rebuild.
        /// </summary>
        private ElroFenNeoButton _btnShowMore = null;

        private bool _shouldShowAllRecords = false;
        /// <summary>
        /// Set while a rebuild runs; requests that arrive meanwhile are dropped, not queued.
        /// </summary>
        private bool _isUpdateViewRequested = false;
        private bool _isInitialRender = true;


        public MeritsTabCompleted() : base(true, true)
        {
            // Navigation
            BackPage = App.Page.HomeTabOverview;

            // UX
            Title = "COMPLETED";
            TabContainer = App.Page.MeritsTabContainer;
            Container.Add(_stackMerits = StackVertical);


            // Events
            Data.OnClubInfoChanged += async (sender, args) =>
            {
                // If we're not on this page we revert to show-only-n-records.
                // This saves on processing time.
                if (_shouldShowAllRecords && !await IsOnThisPageAsync())
                {
                    _shouldShowAllRecords = false;
                    Uif(() => _btnShowMore.Show());
                }

                await UpdateView();
            };

            Data.OnSmallViewDesired += (sender, args) => EnsureSmallViewAsync();
        }

        /// <summary>
        /// With 999 as the "all" limit, 15 completed merits show 10 by default and all 15 once
        /// expanded.
        /// </summary>
        private int GetNumEntriesToShow() => _shouldShowAllRecords ? 999 : 10;

        /// <summary>
        /// Runs fire-and-forget from the event and does nothing when the list is already collapsed.
        /// </summary>
        private async void EnsureSmallViewAsync()
        {
            if (!_shouldShowAllRecords)
                return;

            _shouldShowAllRecords = false;

            Uif(() => _btnShowMore?.Show());
            await UpdateView();
        }

        private async Task UpdateView()
        {
            // If an update is already running, skip this one. Its results
            // should be up-to-date enough.
            if (_isUpdateViewRequested)
                return;

            // Set before the wait loop, so calls that arrive during the 50 ms delays are also
            // rejected.
            _isUpdateViewRequested = true;

            // Ensure some time has passed since last update view request!
            while (!await CanDoEventBasedUpdateViewsAsync())
                await Task.Delay(50);

            // Wrap everything in a try-finally to ensure this will ALWAYS be reset at the end.
            try
            {
                // Show spinner
                if (await IsOnThisPageAsync())
                    await SpinnerStartAsync((_isInitialRender ? "Building" : "Updating") + " view...");

                // Only the first run says "Building", even if it ran while the page was not shown.
                _isInitialRender = false;

                // Content
                var stack = StackVertical
                    .Add(Grid(GridLength.Auto)
                        .VertiCenter()
                        .HorizCenter()
                        .AddRow()
                        .Add(BigHeaderLabel(ClubInfo.MeritScore.ToString(), 0).VertiCenter().Color(Styling.ColorOrange))
                        .AddRow()
                        .Add(Label("Merit Score").UpperSmall().HorizCenter().TextHorizCenter().VertiStart().Color(Styling.ColorLighterGray)));

                int numMeritsDisplayed = 0;
                var numMeritsToDisplay = GetNumEntriesToShow();

                var completedMerits = await GetCompletedMeritsAsync();

                foreach (var merit in completedMerits)
                {
                    var meritView = await App.MeritFetcher.BuildMeritBarebonesAsync(merit);

                    stack.Add(BoxHeader(merit.Title).AirAboveHuge());
                    stack.Add(meritView.ToSmoothFrame());

                    // Counting after adding shows exactly the limit, e.g. the tenth merit raises
                    // the count to 10 and ends the loop.
                    if (++numMeritsDisplayed >= numMeritsToDisplay)
                        break;
                }

                // Content changes
                if (completedMerits.None())
                {
                    stack.Add(Label("You haven't completed any merits yet. Check the 'In progress' tab for merits to complete!").AirAboveHuge());
                }
                else
                {
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        // The button is visible only when the list is collapsed and more merits
                        // exist than are shown, e.g. 12 completed with a limit of 10. If a rebuild
                        // is already running when it is tapped, the guard drops this request.
                        _btnShowMore = Button("More", async () =>
                        {
                            // Hide button
                            _btnShowMore.Hide();

                            // Update view
                            _shouldShowAllRecords = true;

                            await UpdateView();

                        }, 1500).AirAbove().ShowWhen(_shouldShowAllRecords == false && completedMerits.Count > numMeritsToDisplay);
                        stack.Add(_btnShowMore);
                    });
                }

                // Update UI
                await MainThread.InvokeOnMainThreadAsync(() => _stackMerits.SetContent(stack));

                // Hide spinner
                await SpinnerStopAsync();
            }
            finally
            {
                // Resetting in finally keeps an exception from leaving the guard set and blocking
                // every later rebuild.
                _isUpdateViewRequested = false;
            }

        }

        private async Task<List<ViewModels.MeritVm>> GetCompletedMeritsAsync()
        {
            var meritsWithFlags = await App.MeritFetcher.GetMeritsAsync(
                // Add assignments
                true,

                // With overwritten flags
                true
            );

            // The count of this list is what the More button's visibility is compared against.
            return meritsWithFlags.Where(m => m.IsClaimed && m.IncludeInMainList && !m.IsDisabled).ToList();
        }
    }
}
