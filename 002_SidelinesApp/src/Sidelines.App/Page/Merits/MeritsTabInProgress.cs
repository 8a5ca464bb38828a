/*
 * Shows the club's merit score, the percent of merit ranks claimed and the list of merits in
 * progress, and handles claiming one reward or many at once. UpdateView rebuilds the whole page
 * content and runs whenever the club-info-changed event fires, unless a claim has just muted that
 * event. Both claim paths call the API, add the rewards to the local ClubInfo and show a popup
 * listing them. Before the popup, they either refetch club info or just raise a change notice and
 * update the percent label. The two claim paths share one click throttle, and UpdateView is
 * guarded against running twice at once.
 */
using System;
using System.Threading.Tasks;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.ViewModels;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Linq;
using static Sidelines.App.Domain.Styling;
using static Sidelines.App.Extensions.FluentExt;

namespace Sidelines.App.Page.Merits {
    public class MeritsTabInProgress : ElroFenContentPage {
        /// <summary>
        /// Holds the page body; UpdateView replaces its whole content on each rebuild.
        /// </summary>
        private readonly StackLayout _stackMerits;
        /// <summary>
        /// Created once and moved into a fresh container on every rebuild, so
        /// UpdateCompletionProgress can change its text without a rebuild.
        /// </summary>
        private readonly Label _lblCompletionProgress;
        /// <summary>
        /// ClaimMeritReward sets this one second ahead, so the change notice it raises itself does
        /// not trigger a full rebuild; at its default minimum value no event is muted.
        /// </summary>
        private DateTime _ignoreClubInfoChangeUntil;
        /// <summary>
        /// Set only after the wait loop in UpdateView and cleared in its finally block; a call that
        /// finds it set returns at once instead of queueing.
        /// </summary>
        private bool _isUpdateViewRequested;
        /// <summary>
        /// Shared by both claim methods: a claim of either kind within one second of the previous
        /// one is dropped.
        /// </summary>
        private DateTime _lastClaimBtnClickTime;
        /// <summary>
        /// Only picks the spinner wording, "Building" for the first render and "Updating" after.
        /// </summary>
        private bool _isInitialRender = true;

        public MeritsTabInProgress() : base(true, true) {
            BackPage = App.Page.HomeTabOverview;
            Title = "IN PROGRESS";
            TabContainer = App.Page.MeritsTabContainer;

            _lblCompletionProgress = BigHeaderLabel(string.Empty, 0).Color(ColorOrange).VertiCenter();

            Container.Add(_stackMerits = StackVertical);

            // The async handler rebuilds the page on every club info change, except while the mute
            // window from a single claim is open.
            Data.OnClubInfoChanged += async (sender, args) => {
                if (DateTime.Now > _ignoreClubInfoChangeUntil) {
                    await UpdateView();
                }
            };
        }

        /// <summary>
        /// Returns claimed ranks as a percent of available ranks, e.g. 3 claimed of 8 gives 37.5.
        /// When either count is below 1 it returns 0, which also avoids dividing by zero.
        /// </summary>
        private async Task<double> CalcMeritCompletionPercentAsync() {
            var numbers = await App.MeritFetcher.GetNumMeritRanksAvailableAndClaimedAsync();
            var numTotal = numbers.Item1;
            var numCompleted = numbers.Item2;

            if (numCompleted < 1 || numTotal < 1) return 0;

            return ((double)(numCompleted) * 100) / numTotal;
        }

        /// <summary>
        /// Fire-and-forget: callers do not await it. The text is formatted with one decimal, e.g.
        /// "37.5%", and set on the UI thread through Uif.
        /// </summary>
        private async void UpdateCompletionProgress() {
            var percentDone  = await CalcMeritCompletionPercentAsync();
            var completionProgressText = $"{percentDone:N1}%";

            Uif(() => {
                if (_lblCompletionProgress != null) {
                    _lblCompletionProgress.Text = completionProgressText;
                }
            });
        }

        private async Task UpdateView() {
            if (_isUpdateViewRequested) return;

            // Polls every 50 ms with no timeout until the base page allows an event-based update.
            while (!await CanDoEventBasedUpdateViewsAsync()) {
                await Task.Delay(50);
            }

            _isUpdateViewRequested = true;
            try {
                var buildOrUpdate = _isInitialRender ? "Building" : "Updating";
                // The spinner is shown only when this page is the one on screen.
                if (await IsOnThisPageAsync()) await SpinnerStartAsync($"{buildOrUpdate} view...");
                _isInitialRender = false;

                // A new holder per rebuild, into which the long-lived percent label is moved on
                // the main thread below.
                var containerLblCompletionProgress = StackVertical;
                // Two equal columns: the first row holds the score and the percent, the second row
                // their captions.
                var grid = Grid(GridLength.Star, GridLength.Star)
                    .VertiCenter()
                    .HorizCenter()
                    .AddRow();

                var gridMeritScore = grid
                    .Add(BigHeaderLabel(ClubInfo.MeritScore.ToString(), 0).Color(ColorOrange).VertiCenter())
                    .Add(containerLblCompletionProgress)
                    .AddRow();

                var stackMeritScoreAndClaimAll = StackVertical.Add(gridMeritScore.Add(Label("Merit Score").VertiStart().FullHorizCenter().UpperSmall()).Add(Label("Completed").VertiStart().FullHorizCenter().UpperSmall()));
                // Premium clubs get a claim-all button, shown only while unclaimed merits exist.
                // Otherwise, when premium content may be shown, a button opens an upsell popup
                // instead.
                if (DmClubInfo.HasPremium) {
                    ElroFenNeoButton btnClaimAll = null;
                    // Declared as null first so the lambda can capture the variable and hand the
                    // button itself to ClaimMostRewardsAsync.
                    btnClaimAll = Button("Claim pending rewards", async () => await ClaimMostRewardsAsync(btnClaimAll), 1500);
                    btnClaimAll.ShowWhen(await App.MeritFetcher.HasUnclaimedMeritsAsync());
                    stackMeritScoreAndClaimAll.Add(btnClaimAll.AirAboveBig());
                } else if (DmClubInfo.ShouldShowPremiumContent) {
                    var btnPremiumInfo = Button("Claim all rewards", async () => {
                        await Popup(StackVertical
                            .Add(BigPopupHeaderLabel("Claim all rewards"),
                                LabelFromSpans(Span("This is a "), Span("Premium").LinkColor().MakeClickable(async () => await PopupPremiumInfoBoxAsync(true)), SpanPremium(), Span("\u00A0\u00A0\u00A0feature")).HorizCenter(),
                                Button("Get premium", async () => {
                                    await Toolkit.CloseAllPopupsAsync();
                                    await App.Page.ClubTabAccountant.NavigateTo();
                                    // Raising the change event here makes this page rebuild
                                    // through the constructor's handler.
                                    Data.NotifyClubInfoChanged();
                                }, 1500).AirAboveBig())
                            .ToPopup());
                    }, 1500);
                    stackMeritScoreAndClaimAll.Add(btnPremiumInfo.AirAboveBig());
                }
                var stack = StackVertical.Add(stackMeritScoreAndClaimAll.ToSmoothFrame(null, false, 6));
                
                // Only merits flagged for the main list are used; disabled ones are skipped.
                var meritList = (await App.MeritFetcher.GetMeritsAsync()).Where(m => m.IncludeInMainList).ToList();
                for (var i = 0; i < meritList.Count; ++i) {
                    var merit = meritList[i];
                    if (merit.IsDisabled) continue;
                    // A merit is hidden when the club's division is positive and below
                    // HideAboveDivision. E.g. division 2 with HideAboveDivision 3 is skipped, and
                    // division 3 is shown. With a null ClubInfo the comparison is false, so
                    // nothing is skipped.
                    if (ClubInfo?.DivisionId > 0 && ClubInfo.DivisionId < merit.HideAboveDivision) continue;
                    
                    var meritContainer = StackVertical;
                    var meritBox = await App.MeritFetcher.BuildMeritBarebonesAsync(merit, wrapper: meritContainer);
                    // Only repeatable merits get the "redo" link that explains resetting.
                    var btnInfo = (!merit.IsRepeatable) ? null : ElroFenLink("redo", async () => {
                        await Popup("Repeatable merit", "When this merit's reward is claimed, the merit will reset and can be completed again." + Environment.NewLine + Environment.NewLine + "Note that no additional progress can be acquired on a repeatable merit that is already complete.");
                    }, false, false, 1000).FaSolid();
                    meritContainer.Add(BoxHeader(merit.Title, moreLink: btnInfo).AirAboveHuge());
                    meritContainer.Add(meritBox.ToSmoothFrame(null, false, 2));

                    stack.Add(meritContainer);
                }

                stack.Add(SmallAir);

                // The label is moved into its new holder and its text refresh started before the
                // new stack replaces the page content, all on the main thread.
                await MainThread.InvokeOnMainThreadAsync(() => {
                    containerLblCompletionProgress.SetContent(_lblCompletionProgress);
                    UpdateCompletionProgress();
                    _stackMerits.SetContent(stack);
                });
                await SpinnerStopAsync();
            } finally {
                // Cleared even when the build throws, so later change events can rebuild again.
                _isUpdateViewRequested = false;
            }
        }

        /// <summary>
        /// Order matters: throttle, claimability check, tutorial flag, spinner, hiding the merit's
        /// controls, then the API call, so the user cannot tap the same merit twice while the
        /// request runs.
        /// </summary>
        public async Task ClaimMeritReward(MeritVm meritVm, ElroFenNeoButton claimButton, StackLayout selfContainer) {
            // The throttle runs before the CanClaim check, so even a rejected tap restarts the
            // one-second window.
            if (_lastClaimBtnClickTime.SecondsSince() < 1) return;
            _lastClaimBtnClickTime = DateTime.Now;

            if (!meritVm.CanClaim) return;

            // The claim tutorial flag is cleared once, and listeners are notified.
            if (Pref.TutorialClaimAMerit) {
                Pref.TutorialClaimAMerit = false;
                Data.NotifyTutorialFlagsChanged();
            }

            // Set true for the whole claim and reset at the end of the method.
            Toolkit.ShouldKeepSpinning = true;
            await SpinnerStartAsync("Claiming reward...");

            await MainThread.InvokeOnMainThreadAsync(() => {
                if (claimButton is not null) {
                    claimButton.Disable();
                    claimButton.Hide();
                }
                selfContainer?.Hide();
            });

            var compObj = await Api.CompleteMerit(meritVm.Id);
            // The server reports the merit as already completed, so club info is refetched to
            // resync instead of changing the view model.
            if (compObj.ResultCode == Sidelines.Shared.ResultCode.MeritAlreadyCompleted) {
                await UpdateClubInfo();
                await Popup(":)", "You've already claimed this merit.");
            } else if (await ContinueWithAsync(compObj)) {
                meritVm.CanClaim = false;

                // A repeatable merit resets to zero, both on the view model and on its series
                // entry in ClubInfo. A one-off merit is marked claimed and its id is added to the
                // claimed list once.
                if (meritVm.IsRepeatable) {
                    meritVm.Progress = 0;

                    var seriesProgress = ClubInfo.MeritProgressData.FirstOrDefault(p => p.SeriesId == meritVm.SeriesId);
                    if (seriesProgress is not null) {
                        seriesProgress.Progress = 0;
                    }
                } else {
                    meritVm.IsClaimed = true;

                    if (!Toolkit.ClaimedMeritIds.Contains(meritVm.Id)) {
                        Toolkit.ClaimedMeritIds.Add(meritVm.Id);
                    }
                }

                var claimedThings = StackVertical;
                claimedThings.Add(Label(meritVm.Title).HorizCenter().TextHorizCenter().MarginTop(-15));
                claimedThings.Add(BigAir);
                if (compObj.RewardCash > 0) {
                    // Rewards are added to the local club totals so the UI reflects them without a
                    // refetch.
                    ClubInfo.CashRaw += compObj.RewardCash;
                    claimedThings.Add(CashIconStack(compObj.RewardCash).HorizCenter());
                }
                if (compObj.RewardTokens > 0) {
                    if (claimedThings.Children.Count > 0) claimedThings.Add(SmallAir);
                    claimedThings.Add(TokenIconStack(compObj.RewardTokens).HorizCenter());
                    ClubInfo.NumTokens += compObj.RewardTokens;
                }
                if (compObj.RewardOther.IsNotEmpty()) {
                    if (claimedThings.Children.Count > 0) claimedThings.Add(SmallAir);
                    claimedThings.Add(StackHorizontal.HorizCenter().Add(Label("unlock").FaSolid().Color(ColorCream).AirRightSmall().MarginTop(2), Label(compObj.RewardOther)));
                }

                // A full refetch is needed when the reward unlocks something, or when another
                // merit's visibility or requirements depend on this one. Otherwise a muted local
                // change notice and a percent label update are enough.
                var needsToRefreshMerits = compObj.RewardOther.IsNotEmpty() || await SomeoneDependsOnAsync(meritVm);
                
                if (needsToRefreshMerits) {
                    await UpdateClubInfo();
                    await Task.Delay(350);
                } else {
                    _ignoreClubInfoChangeUntil = DateTime.Now.AddSeconds(1);
                    Data.NotifyClubInfoChanged();
                    UpdateCompletionProgress();
                }

                if (compObj.RewardOther.IsNotEmpty()) {
                    // When something was unlocked, popups cannot be closed for three seconds.
                    Toolkit.DontClosePopupsBefore = DateTime.Now.AddSeconds(3);
                }
                await Popup(BuildPopupContainer().Add(BigHeaderLabel("Reward claimed!"), claimedThings));
            } else await UpdateClubInfo();

            Toolkit.ShouldKeepSpinning = false;
            await SpinnerStopAsync();
        }

        /// <summary>
        /// Claims every pending reward in one API call. If nothing is pending, it hides the button
        /// and tells the user, since the rewards may have been claimed one by one.
        /// </summary>
        private async Task ClaimMostRewardsAsync(ElroFenNeoButton claimButton) {
            if (_lastClaimBtnClickTime.SecondsSince() < 1) return;
            _lastClaimBtnClickTime = DateTime.Now;

            var hasUnclaimedMerits = await App.MeritFetcher.HasUnclaimedMeritsAsync();
            if (!hasUnclaimedMerits) {
                Uif(() => claimButton.Hide());
                await PopupSuccess("No pending rewards remain. Got claimed manually?");
                return;
            }

            await SpinnerStartAsync("Claiming rewards...");
            Toolkit.ShouldKeepSpinning = true;
            await MainThread.InvokeOnMainThreadAsync(() => {
                if (claimButton is not null) {
                    claimButton.Disable();
                    claimButton.Hide();
                }
            });

            if (Pref.TutorialClaimAMerit) {
                Pref.TutorialClaimAMerit = false;
                Data.NotifyTutorialFlagsChanged();
            }

            // The response lists each claimed merit. Ids that have no local merit are left out of
            // the popup, and a large gap is added before every listed merit except the first.
            var compObj = await Api.ClaimMostMeritRewards();
            if (await ContinueWithAsync(compObj)) {
                var claimedThingsStack = StackVertical.Add(MediumAir);
                var hadOtherReward = false;
                var numMeritsListed = 0;
                foreach (var merit in compObj.Merits) {
                    var dmMerit = await App.MeritFetcher.GetMeritAsync(merit.MeritId);
                    if (dmMerit is null) continue;
                    if (numMeritsListed++ > 0) claimedThingsStack.Add(HugeAir);

                    claimedThingsStack.Add(CreamLabel(dmMerit.Title).HorizCenter().TextHorizCenter().MarginTop(-15));
                    claimedThingsStack.Add(SmallAir);
                    if (merit.RewardCash > 0) {
                        ClubInfo.CashRaw += merit.RewardCash;
                        claimedThingsStack.Add(CashIconStack(merit.RewardCash).HorizCenter());
                    }
                    if (merit.RewardTokens > 0) {
                        if (claimedThingsStack.Children.Count > 0) claimedThingsStack.Add(SmallAir);
                        claimedThingsStack.Add(TokenIconStack(merit.RewardTokens).HorizCenter());
                        ClubInfo.NumTokens += merit.RewardTokens;
                    }
                    if (merit.RewardOther.IsNotEmpty()) {
                        hadOtherReward = true;
                        if (claimedThingsStack.Children.Count > 0) claimedThingsStack.Add(SmallAir);
                        claimedThingsStack.Add(StackHorizontal.HorizCenter().Add(Label("unlock").FaSolid().Color(ColorCream).AirRightSmall().MarginTop(2), Label(merit.RewardOther)));
                    }
                }
                var btnGoHome = Button("Home", async () => { await Toolkit.CloseLastPopupAsync(); await App.Page.HomeTabOverview.NavigateTo(); }, 1500).AirAboveBig();

                // Club info is always refetched here, because a bulk claim may change many merits
                // at once.
                await UpdateClubInfo();
                await Task.Delay(350);
                if (hadOtherReward) Toolkit.DontClosePopupsBefore = DateTime.Now.AddSeconds(3);

                var popupElement = BuildPopupContainer().Add(BigHeaderLabel("Rewards claimed!"), claimedThingsStack, btnGoHome);
                await Popup(popupElement);
            } else
                await UpdateClubInfo();

            Toolkit.ShouldKeepSpinning = false;
            await SpinnerStopAsync();
        }

        /// <summary>
        /// True when any merit in the full list, filtered or not, is shown only after this merit is
        /// completed or lists it among its required merits.
        /// </summary>
        private async Task<bool> SomeoneDependsOnAsync(MeritVm meritVm) {
            var meritList = await App.MeritFetcher.GetMeritsAsync();
            return meritList.Any(m => m.OnlyShowWhenCompletedMeritId == meritVm.Id || (m.RequiredMeritIds.HasItems() && m.RequiredMeritIds.Contains(meritVm.Id)));
        }
    }
}
