/*
 * Turns club, squad, sponsor, division, pub and preference data into bindable properties for the
 * home overview screen. The constructor subscribes handlers to events on Data and Pref. Each
 * handler recomputes a group of properties through SetProperty, and Cleanup detaches the same
 * handlers. _clubInfo is cached by OnUpdatedClubInfo and is then read by the menu, training,
 * stadium and merit-alert methods, so those stay idle or partial until club info with a manager
 * name has arrived. The public Update* methods refresh the countdown, clock and name-fade texts
 * whenever a caller invokes them.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Extensions;
using Nito.AsyncEx;
using Sidelines.App.Domain;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Extensions;
using Sidelines.App.Service;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Sidelines.App.DisplayManager.Home
{
    /// <summary>
    /// Each instance subscribes to Data and Pref events when it is constructed, so Cleanup must be
    /// called to release those subscriptions before the instance is discarded.
    /// </summary>
    public class DmOverview : DmBase
    {
        /// <summary>
        /// Only OnNewPlayerListAvailable takes this lock. It stops overlapping player-list events
        /// from interleaving their awaits. OnUpdatedClubInfo runs similar steps without it.
        /// </summary>
        private readonly AsyncLock _asyncLockOnNewPlayerListAvailable = new AsyncLock();
        // --- FIELDS ---
        private ClubInfoVm _clubInfo;
        /// <summary>
        /// Starts as null, so the first UpdateTeamAndManagerName call never matches and always
        /// picks a name to show.
        /// </summary>
        private bool? _isCurrentlyShowingTeamName;
        private string _cashAmountText;
        private bool _shouldShowRecentTransfersWidget;
        private bool _hasUnclaimedMerits;
        private bool _canShowMeritsWithAlert;
        private bool _shouldShowMeritExclamation;

        private bool _shouldShowInPubWidget;
        private bool _shouldShowNoPubWidget;
        private bool _isPubWidgetHidden;

        private bool _isNotInPub;
        private bool _isInPub;
        private string _pubName;

        private bool _shouldEnableMenuOptionSquad;
        private bool _shouldEnableMenuOptionMerits;
        private bool _shouldEnableMenuOptionMarket;
        private bool _shouldEnableMenuOptionMatch;

        private double _managerNameOpacity;
        private bool _shouldShowManagerName;
        private bool _shouldShowTeamName;
        private double _teamNameOpacity;
        private string _teamName;

        private bool _shouldShowGooglePlayLink;

        private string _leaguePositionText;
        private string _stadiumCountdownText;
        private long _scoutingMissionFinishTimeUtcTicks;

        private bool _showSponsorAndTrainingRow;
        private bool _showStadiumAndScoutingRow;

        private long _nextTokenFreeTrainingTimeUtcTicks;
        private int _numUnlockedTrainers;
        private bool _isNextTrainingTokenFree;
        private long _stadiumFinishedUpgradingTimeUtcTicks;
        private int _stadiumLevel;
        private string _trainingFreeEtaText;
        private string _scoutingCountdownText;
        private string _sponsorStatusText;

        private bool _hasReservedWages;
        private bool _noReservedWages;

        private bool _shouldShowVersionNumber;
        private string _memoryUsageText;
        private string _timeText;
        private string _lastApiRequestInfoText;
        // --- CTOR ---
        public DmOverview()
        {
            Tutorial = new DmOverviewTutorial();
            // Not awaited. _clubInfo is still null here, so the result depends only on
            // Pref.DisableTutorial or a freshly built player list.
            UpdateCanShowMeritsWithAlertAsync();
            Pref.OnDisableTutorialChanged += PrefOnOnDisableTutorialChanged;
            // Called once before subscribing, so the widget flag has a value even if the
            // preference never changes.
            OnHideRecentTransfersWidgetChanged();
            Pref.OnHideRecentTransfersWidgetChanged += PrefOnOnHideRecentTransfersWidgetChanged;
            Data.OnClubInfoChanged += DataOnOnClubInfoChanged;
            Data.OnNewPlayerListCopyAvailable += DataOnOnNewPlayerListCopyAvailable;
            Data.OnSponsorDealChanged += DataOnOnSponsorDealChanged;
            Data.OnMyDivisionChanged += DataOnOnMyDivisionChanged;
            Data.OnTutorialFlagsChanged += DataOnOnTutorialFlagsChanged;
            Data.OnNewApiRequestDebugInfo += DataOnOnNewApiRequestDebugInfo;
            Data.OnPubInfoChanged += DataOnOnPubInfoChanged;
            Pref.OnPubWidgetPropsChanged += PrefOnOnPubWidgetPropsChanged;
        }
        private void DataOnOnNewApiRequestDebugInfo(object sender, EventArgs e)
        {
            // Assumes every sender of this event passes ApiRequestArgs; any other EventArgs type
            // throws InvalidCastException on this cast.
            var arg = (ApiRequestArgs)e;
            LastApiRequestInfoText = arg.Endpoint;
            UpdateMemoryUsageAndTimeTexts();
        }

        private void DataOnOnTutorialFlagsChanged(object sender, EventArgs e)
        {
            // The returned task is discarded. No list is passed, so the method builds its own only
            // if a menu option still needs one.
            UpdateMenuItemVisibilitiesAsync();
        }

        private void DataOnOnMyDivisionChanged(object sender, EventArgs e)
        {
            OnMyDivisionChanged();
        }

        private void DataOnOnSponsorDealChanged(object sender, EventArgs e)
        {
            OnNewSponsorDeal();
        }

        private void DataOnOnNewPlayerListCopyAvailable(object sender, EventArgs e)
        {
            OnNewPlayerListAvailable();
        }

        private void DataOnOnClubInfoChanged(object sender, EventArgs e)
        {
            OnUpdatedClubInfo();
        }

        private void PrefOnOnHideRecentTransfersWidgetChanged(object sender, EventArgs e)
        {
            OnHideRecentTransfersWidgetChanged();
        }

        private void PrefOnOnDisableTutorialChanged(object sender, EventArgs e)
        {
            UpdateCanShowMeritsWithAlertAsync();
        }
        private void PrefOnOnPubWidgetPropsChanged(object sender, EventArgs e)
        {
            UpdatePubWidgetState();
        }
        private void DataOnOnPubInfoChanged(object sender, EventArgs e)
        {
            UpdatePubWidgetState();
        }
        /// <summary>
        /// Detaches exactly the handlers attached in the constructor and cleans up the tutorial,
        /// then hands this instance back as an IDisposable.
        /// </summary>
        public IDisposable Cleanup()
        {
            Tutorial.Cleanup().Dispose();
            Pref.OnDisableTutorialChanged -= PrefOnOnDisableTutorialChanged;
            Pref.OnHideRecentTransfersWidgetChanged -= PrefOnOnHideRecentTransfersWidgetChanged;
            Data.OnClubInfoChanged -= DataOnOnClubInfoChanged;
            Data.OnNewPlayerListCopyAvailable -= DataOnOnNewPlayerListCopyAvailable;
            Data.OnSponsorDealChanged -= DataOnOnSponsorDealChanged;
            Data.OnMyDivisionChanged -= DataOnOnMyDivisionChanged;
            Data.OnTutorialFlagsChanged -= DataOnOnTutorialFlagsChanged;
            Data.OnNewApiRequestDebugInfo -= DataOnOnNewApiRequestDebugInfo;
            Data.OnPubInfoChanged -= DataOnOnPubInfoChanged;
            Pref.OnPubWidgetPropsChanged -= PrefOnOnPubWidgetPropsChanged;
            return this;
        }
        // --- PROPERTIES ---
        public DmOverviewTutorial Tutorial { get; }

        public string CashAmountText { get => _cashAmountText; set => SetProperty(ref _cashAmountText, value); }
        public bool ShouldShowRecentTransfersWidget { get => _shouldShowRecentTransfersWidget; set => SetProperty(ref _shouldShowRecentTransfersWidget, value); }
        public bool HasUnclaimedMerits
        {
            get => _hasUnclaimedMerits;
            // The exclamation is the AND of both merit flags. Each setter combines its new value
            // with the other property's current value, so it makes no difference which flag is set
            // first.
            set => SetProperty(ref _hasUnclaimedMerits, value, () => ShouldShowMeritExclamation = value && CanShowMeritsWithAlert);
        }
        public bool CanShowMeritsWithAlert
        {
            get => _canShowMeritsWithAlert;
            set => SetProperty(ref _canShowMeritsWithAlert, value, () => ShouldShowMeritExclamation = value && HasUnclaimedMerits);
        }
        public bool ShouldShowMeritExclamation { get => _shouldShowMeritExclamation; set => SetProperty(ref _shouldShowMeritExclamation, value); }
        public bool ShouldShowInPubWidget { get => _shouldShowInPubWidget; set => SetProperty(ref _shouldShowInPubWidget, value); }
        public bool ShouldShowNoPubWidget { get => _shouldShowNoPubWidget; set => SetProperty(ref _shouldShowNoPubWidget, value); }
        public bool IsPubWidgetHidden { get => _isPubWidgetHidden; set => SetProperty(ref _isPubWidgetHidden, value); }
        public bool IsNotInPub { get => _isNotInPub; set => SetProperty(ref _isNotInPub, value); }
        public bool IsInPub { get => _isInPub; set => SetProperty(ref _isInPub, value); }
        public string PubName { get => _pubName; set => SetProperty(ref _pubName, value); }
        public bool ShouldEnableMenuOptionSquad { get => _shouldEnableMenuOptionSquad; set => SetProperty(ref _shouldEnableMenuOptionSquad, value); }
        public bool ShouldEnableMenuOptionMerits { get => _shouldEnableMenuOptionMerits; set => SetProperty(ref _shouldEnableMenuOptionMerits, value); }
        public bool ShouldEnableMenuOptionMarket { get => _shouldEnableMenuOptionMarket; set => SetProperty(ref _shouldEnableMenuOptionMarket, value); }
        public bool ShouldEnableMenuOptionMatch { get => _shouldEnableMenuOptionMatch; set => SetProperty(ref _shouldEnableMenuOptionMatch, value); }
        public double ManagerNameOpacity { get => _managerNameOpacity; set => SetProperty(ref _managerNameOpacity, value); }
        public bool ShouldShowManagerName { get => _shouldShowManagerName; set => SetProperty(ref _shouldShowManagerName, value); }
        public bool ShouldShowTeamName { get => _shouldShowTeamName; set => SetProperty(ref _shouldShowTeamName, value); }
        public double TeamNameOpacity { get => _teamNameOpacity; set => SetProperty(ref _teamNameOpacity, value); }
        public string TeamName { get => _teamName; set => SetProperty(ref _teamName, value); }
        public bool ShouldShowGooglePlayLink { get => _shouldShowGooglePlayLink; set => SetProperty(ref _shouldShowGooglePlayLink, value); }
        public string LeaguePositionText { get => _leaguePositionText; set => SetProperty(ref _leaguePositionText, value); }
        public string StadiumCountdownText { get => _stadiumCountdownText; set => SetProperty(ref _stadiumCountdownText, value); }
        public long ScoutingMissionFinishTimeUtcTicks
        {
            get => _scoutingMissionFinishTimeUtcTicks;
            // Passing UpdateScoutingCountdownText means a new finish time also refreshes the
            // scouting text, not only the timer calls.
            set => SetProperty(ref _scoutingMissionFinishTimeUtcTicks, value, UpdateScoutingCountdownText);
        }

        public bool ShowSponsorAndTrainingRow { get => _showSponsorAndTrainingRow; set => SetProperty(ref _showSponsorAndTrainingRow, value); }
        public bool ShowStadiumAndScoutingRow { get => _showStadiumAndScoutingRow; set => SetProperty(ref _showStadiumAndScoutingRow, value); }
        public long NextTokenFreeTrainingTimeUtcTicks { get => _nextTokenFreeTrainingTimeUtcTicks; set => SetProperty(ref _nextTokenFreeTrainingTimeUtcTicks, value); }
        public int NumUnlockedTrainers { get => _numUnlockedTrainers; set => SetProperty(ref _numUnlockedTrainers, value); }
        public bool IsNextTrainingTokenFree { get => _isNextTrainingTokenFree; set => SetProperty(ref _isNextTrainingTokenFree, value); }
        public long StadiumFinishedUpgradingTimeUtcTicks { get => _stadiumFinishedUpgradingTimeUtcTicks; set => SetProperty(ref _stadiumFinishedUpgradingTimeUtcTicks, value); }
        public int StadiumLevel { get => _stadiumLevel; set => SetProperty(ref _stadiumLevel, value); }
        public string TrainingFreeEtaText { get => _trainingFreeEtaText; set => SetProperty(ref _trainingFreeEtaText, value); }
        public string ScoutingCountdownText { get => _scoutingCountdownText; set => SetProperty(ref _scoutingCountdownText, value); }
        public string SponsorStatusText { get => _sponsorStatusText; set => SetProperty(ref _sponsorStatusText, value); }

        public bool HasReservedWages { get => _hasReservedWages; set => SetProperty(ref _hasReservedWages, value); }
        public bool NoReservedWages { get => _noReservedWages; set => SetProperty(ref _noReservedWages, value); }

        public bool ShouldShowVersionNumber { get => _shouldShowVersionNumber; set => SetProperty(ref _shouldShowVersionNumber, value); }
        public string MemoryUsageText { get => _memoryUsageText; set => SetProperty(ref _memoryUsageText, value); }
        public string TimeText { get => _timeText; set => SetProperty(ref _timeText, value); }
        public string LastApiRequestInfoText { get => _lastApiRequestInfoText; set => SetProperty(ref _lastApiRequestInfoText, value); }
        // --- METHODS ---
        private void OnHideRecentTransfersWidgetChanged()
        {
            // If Pref is null, the comparison null == false is false, so the widget is hidden. It
            // shows only when the preference is explicitly false.
            ShouldShowRecentTransfersWidget = Pref?.HideRecentTransfersWidget == false;
        }

        private void UpdatePubWidgetState()
        {
            PubName = Data.PubInfo?.Name;
            // Traced case by case: a null PubInfo makes both clauses true; an Id other than
            // Guid.Empty makes the first clause true. Only an Id equal to Guid.Empty yields
            // IsInPub false.
            IsInPub = Data.PubInfo?.Id != Guid.Empty || Data.PubInfo?.Id == null;
            IsNotInPub = !IsInPub;

            IsPubWidgetHidden = Pref.HidePubWidget;
            // At most one of the two pub widgets is shown, and neither is shown while the
            // preference hides the pub widget.
            ShouldShowInPubWidget = !IsPubWidgetHidden && IsInPub;
            ShouldShowNoPubWidget = !IsPubWidgetHidden && IsNotInPub;
        }

        // --- METHODS OBSERVER ---

        private async void OnUpdatedClubInfo()
        {
            // An empty or missing manager name returns early, keeping the previous _clubInfo and
            // every derived property unchanged.
            var clubInfo = Data?.ClubInfo;
            var managerName = clubInfo?.ManagerName;
            if (string.IsNullOrEmpty(managerName))
                return;
            _clubInfo = clubInfo;
            // Wages reserved for future payments are subtracted from the displayed cash. For
            // example, CashRaw 100000 with TotalWages 20000 and 2 reserved gives 60000, shown
            // through ShortNum with a trailing " *".
            var totalReservedWages = clubInfo.TotalWages * clubInfo.NumReservedWages;
            var cashAmountAvailable = clubInfo.CashRaw - totalReservedWages;
            CashAmountText = cashAmountAvailable.ShortNum() + (clubInfo.NumReservedWages > 0 ? " *" : string.Empty);
            TeamName = clubInfo.TeamName;
            HasReservedWages = clubInfo.NumReservedWages > 0;
            NoReservedWages = clubInfo.NumReservedWages < 1;
            ShouldShowVersionNumber = clubInfo.NumGamesPlayed > 0;
            ScoutingMissionFinishTimeUtcTicks = clubInfo.ScoutingMissionFinishTimeUtcTicks;
            ShowSponsorAndTrainingRow = clubInfo.HasUnlockedSponsorshipDeals || clubInfo.NumUnlockedTrainers > 0;
            // The store link appears only after 25 games. The version number appears after the
            // first game.
            ShouldShowGooglePlayLink = clubInfo.NumGamesPlayed >= 25;
            // A null Stadium makes the comparison null > 0, which is false, so the row stays
            // hidden.
            ShowStadiumAndScoutingRow = clubInfo.Stadium?.StadiumLevel > 0;
            // If merit data is not loaded yet, HasUnclaimedMerits keeps its previous value rather
            // than being reset.
            var meritListLoaded = App.MeritFetcher?.IsMeritDataLoaded ?? false;
            if (meritListLoaded)
            {
                HasUnclaimedMerits = await App.MeritFetcher.HasUnclaimedMeritsAsync();
            }
            // Both calls read _clubInfo, so they must stay after the assignment above.
            // OnStadiumInfoChanged dereferences it without a null check.
            OnStadiumInfoChanged();
            OnTrainingInfoChanged();
            // One list copy is built and shared by both updates, so the player list is copied only
            // once per club-info change.
            var playerListCopy = await BuildPlayerListCopyAsync();
            await UpdateMenuItemVisibilitiesAsync(playerListCopy);
            await UpdateCanShowMeritsWithAlertAsync(playerListCopy);
        }

        private async void OnNewPlayerListAvailable()
        {
            // The lock is held across all awaits, so a second event waits until the menu and
            // merit-alert updates for the first one finish.
            using (await _asyncLockOnNewPlayerListAvailable.LockAsync())
            {
                var playerListCopy = await BuildPlayerListCopyAsync();
                await UpdateMenuItemVisibilitiesAsync(playerListCopy);
                await UpdateCanShowMeritsWithAlertAsync(playerListCopy);
                OnTrainingInfoChanged();
            }
        }


        private async Task UpdateCanShowMeritsWithAlertAsync(List<PlayerVm> playerListCopy = null)
        {
            // The flag is true if the tutorial is disabled, any game has been played, or any
            // player has a roster number above 0. Short-circuiting means a list is built only when
            // the first two conditions fail. A null list yields null == true, which is false.
            CanShowMeritsWithAlert =
                Pref.DisableTutorial || _clubInfo?.NumGamesPlayed > 0 ||
                (playerListCopy ?? await BuildPlayerListCopyAsync())?.Any(p => p.CurrentRosterNumber > 0) == true;
        }

        private async Task UpdateMenuItemVisibilitiesAsync(List<PlayerVm> playerListCopy = null)
        {
            // No menu option is evaluated until club info with a stadium exists.
            if (_clubInfo?.Stadium == null)
                return;
            var isTutorialDisabled = Pref.DisableTutorial;
            // Each option latches. Once it is true, this method never re-evaluates it or turns it
            // off.
            if (!ShouldEnableMenuOptionSquad)
                ShouldEnableMenuOptionSquad =
                    isTutorialDisabled || _clubInfo.NumGamesPlayed > 0 || _clubInfo.Stadium.StadiumLevel > 1 && _clubInfo.AssistantId > 0;
            if (!ShouldEnableMenuOptionMarket)
                ShouldEnableMenuOptionMarket = isTutorialDisabled || _clubInfo.NumGamesPlayed > 0 || (!Pref.TutorialLearnEnergy && !Pref.TutorialTacticsPlaystyles);
            if (!ShouldEnableMenuOptionMerits)
                ShouldEnableMenuOptionMerits =
                    isTutorialDisabled || _clubInfo.NumGamesPlayed > 0 || (playerListCopy = playerListCopy ?? await BuildPlayerListCopyAsync()) != null && playerListCopy.Any(p => p.CurrentRosterNumber > 0);
            if (!ShouldEnableMenuOptionMatch)
                ShouldEnableMenuOptionMatch = isTutorialDisabled || _clubInfo.NumGamesPlayed > 0 ||
                                              ((!Pref.TutorialLearnEnergy && _clubInfo.AssistantId > 0) && (playerListCopy = playerListCopy ?? await BuildPlayerListCopyAsync()) != null && playerListCopy.Count(p => p.CurrentRosterNumber > 0) >= 11);
        }

        private void OnTrainingInfoChanged()
        {
            // Before club info has arrived, this does nothing and the training label keeps its
            // previous text.
            if (_clubInfo != null)
            {
                NumUnlockedTrainers = _clubInfo.NumUnlockedTrainers;
                IsNextTrainingTokenFree = _clubInfo.IsNextTrainingTokenFree;
                NextTokenFreeTrainingTimeUtcTicks = _clubInfo.NextTokenFreeTrainingTimeUtcTicks;
                // Runs after the three copies, because the label is computed from these
                // properties, not from _clubInfo.
                UpdateTrainingStatusLabel();
            }
        }

        private void OnStadiumInfoChanged()
        {
            var stadiumInfo = _clubInfo.Stadium;
            if (stadiumInfo == null)
                return;
            StadiumFinishedUpgradingTimeUtcTicks = stadiumInfo.StadiumFinishedUpgradingTimeUtcTicks;
            StadiumLevel = stadiumInfo.StadiumLevel;
            UpdateStadiumCountdownText();
        }

        private void OnNewSponsorDeal()
        {
            UpdateSponsorStatus();
        }

        private void OnMyDivisionChanged()
        {
            // If the division id is unknown or DivisionVm is null, no division matches and
            // LeaguePositionText keeps its old value.
            var division = Division.All.FirstOrDefault(d => d.Id == Data.DivisionVm?.DivisionId);
            if (division == null)
                return;
            var divisionName = division.Name.ReplaceSafe("Division ", "D");
            // Missing team data gives rank 0, shown as "#0 in …".
            var myRank = App.Data?.MyTeam?.Rank ?? default;
            // Ranks of 1000 or more are abbreviated. For example, 12340 × 0.001 = 12.34, formatted
            // with N1 as "12.3k", giving "#12.3k in " followed by the division name.
            if (myRank >= 1_000)
            {
                var abbreviatedRank = $"{myRank * 0.001:N1}k";
                LeaguePositionText = $"#{abbreviatedRank} in {divisionName}";
            }
            else
                LeaguePositionText = $"#{myRank} in {divisionName}";
        }

        // --- METHODS SERVICE ---

        public async void UpdateTeamAndManagerName()
        {
            // Each step changes opacity by 0.05 every 10 ms, so a full fade takes about 20 steps,
            // roughly 200 ms plus scheduling delay, and a switch runs two fades.
            var fadeStepDelayMs = 10;
            var sec = DateTime.Now.Second;
            // Seconds 1–9, 21–29 and 41–49 pick the team name. All other seconds, including 0, 10,
            // 20 and so on, pick the manager name, so the name alternates about every ten seconds
            // when this is called repeatedly.
            var forTeamName = (sec > 0 && sec < 10) || (sec > 20 && sec < 30) || (sec > 40 && sec < 50);
            if (_isCurrentlyShowingTeamName == forTeamName)
                return;
            // The target is recorded before the fade starts, so further calls during the fade
            // return early instead of starting a competing loop.
            _isCurrentlyShowingTeamName = forTeamName;
            if (forTeamName)
            {
                // The loop stops at the first value at or below 0, so repeated 0.05 steps may
                // leave the opacity slightly past the bound.
                while (ManagerNameOpacity > 0)
                {
                    ManagerNameOpacity -= 0.05;
                    await Task.Delay(fadeStepDelayMs);
                }
                ShouldShowManagerName = false;
                ShouldShowTeamName = true;
                while (TeamNameOpacity < 1)
                {
                    TeamNameOpacity += 0.05;
                    await Task.Delay(fadeStepDelayMs);
                }
            }
            else
            {
                while (TeamNameOpacity > 0)
                {
                    TeamNameOpacity -= 0.05;
                    await Task.Delay(fadeStepDelayMs);
                }
                ShouldShowTeamName = false;
                ShouldShowManagerName = true;
                while (ManagerNameOpacity < 1)
                {
                    ManagerNameOpacity += 0.05;
                    await Task.Delay(fadeStepDelayMs);
                }
            }
        }

        /// <summary>
        /// One entry point for callers that refresh every time-dependent text at once. It covers
        /// the scouting, stadium, training and sponsor countdowns plus memory and clock.
        /// </summary>
        public void UpdateSponsorStadiumTrainingScoutingTimers()
        {
            UpdateScoutingCountdownText();
            UpdateStadiumCountdownText();
            UpdateTrainingStatusLabel();
            UpdateSponsorStatus();
            UpdateMemoryUsageAndTimeTexts();
        }
        public void UpdateMemoryUsageAndTimeTexts()
        {
            // Managed heap bytes are divided twice by 1024. For example, 52428800 bytes gives
            // "50.00M". Passing false means no collection is forced first.
            MemoryUsageText = $"{GC.GetTotalMemory(false) * 1.0 / 1024 / 1024:N2}M";
            TimeText = DateTime.Now.ToString("HH:mm:ss");
        }
        public void UpdateStadiumCountdownText()
        {
            // Without a stadium, the text is "none" whatever the stored finish ticks are.
            if (StadiumLevel < 1)
            {
                StadiumCountdownText = "none";
                return;
            }
            // A finish time already in the past means no upgrade is running, so "idle" is shown
            // instead of a countdown.
            if (Toolkit.IsServerTimeUtcProbablyInThePast(StadiumFinishedUpgradingTimeUtcTicks))
            {
                StadiumCountdownText = "idle";
                return;
            }
            StadiumCountdownText = Toolkit.BuildShortCountdownText(StadiumFinishedUpgradingTimeUtcTicks);
        }

        public void UpdateScoutingCountdownText()
        {
            ScoutingCountdownText = Toolkit.IsServerTimeUtcProbablyInThePast(ScoutingMissionFinishTimeUtcTicks) ? "idle" : Toolkit.BuildShortCountdownText(ScoutingMissionFinishTimeUtcTicks);
        }

        public void UpdateTrainingStatusLabel()
        {
            // A free token available now and an ETA already passed both show "idle". Otherwise the
            // text counts down to the next free token.
            TrainingFreeEtaText = IsNextTrainingTokenFree || Toolkit.IsServerTimeUtcProbablyInThePast(NextTokenFreeTrainingTimeUtcTicks) ? "idle" : Toolkit.BuildShortCountdownText(NextTokenFreeTrainingTimeUtcTicks);
        }
        public void UpdateSponsorStatus()
        {
            // The checks run in priority order: no deal, then the terminate button, then expired,
            // then an unclaimed bonus, then a plain countdown to deal expiry.
            var msd = Data.MySponsorDeal?.SponsorDeal;
            if (msd == null)
            {
                SponsorStatusText = "none";
                return;
            }
            if (App.Page?.ClubTabAssistant?.ShouldShowTerminateSponsorshipContractButton() == true)
            {
                SponsorStatusText = "term.";
                return;
            }
            if (msd.IsExpired)
            {
                SponsorStatusText = "idle";
                return;
            }
            if (msd.HasBonus && !msd.HasClaimedBonus)
            {
                // Calculate percentage of each condition progress, cap to 100% progress per condition.

                // All conditions share the total bonus progress equally: the more conditions there are, the less each condition amounts to.

                var numConditions = 0;
                if (msd.BonusRequirementNumGoals > 0) numConditions++;
                if (msd.BonusRequirementNumWins > 0) numConditions++;
                // The goal-difference condition counts unless it equals the shared no-requirement
                // constant, so a negative requirement still counts.
                if (msd.BonusRequirementGoalDiff != SharedConsts.Sponsor.NoGoalDiffRequirement) numConditions++; 
                // Each counted condition carries an equal share of 100. If none counts, this is
                // infinity, but no branch below adds to the total, so the result stays at 0%.
                var conditionPercentageAmountOfTotalBonusPercentage = 100.0 / numConditions;

                var bonusProgressPercent = 0.0;

                if (msd.BonusRequirementNumGoals > 0)
                {
                    // Each ratio is capped at 1, so exceeding one requirement cannot make up for
                    // another. For example, 5 of 10 goals plus 4 of 4 wins gives 50 × 0.5 + 50 × 1
                    // = 75%.
                    bonusProgressPercent += conditionPercentageAmountOfTotalBonusPercentage * Math.Min(1, (msd.NumGoalsScoredWithDeal * 1.0) / (msd.BonusRequirementNumGoals * 1.0));
                }

                if (msd.BonusRequirementNumWins > 0)
                {
                    bonusProgressPercent += conditionPercentageAmountOfTotalBonusPercentage * Math.Min(1, (msd.NumGamesWonWithDeal * 1.0) / (msd.BonusRequirementNumWins * 1.0));
                }

                if (msd.BonusRequirementGoalDiff != SharedConsts.Sponsor.NoGoalDiffRequirement)
                {
                    var goalDiff = msd.NumGoalsScoredWithDeal - msd.NumGoalsConcededWithDeal;
                    // Either goal diff is set to greater zero (at least 1, or 2, or 3, or...infinity) or less than zero (-1, -2, -3, ...)
                    if (msd.BonusRequirementGoalDiff > 0)
                    {
                        // For a positive requirement, progress is the goal difference divided by
                        // the requirement, clamped to 0–1. For example, a requirement of 5 with a
                        // difference of 3 gives 0.6, and a negative difference gives 0.
                        var progressPercentage = Math.Max(0, Math.Min(1, goalDiff * 1.0 / msd.BonusRequirementGoalDiff * 1.0));
                        bonusProgressPercent += conditionPercentageAmountOfTotalBonusPercentage * progressPercentage;
                    }
                    else
                    {
                        // For negative goal diff the formula should be reversed.
                        // Only allow for up to *-100* goal diff below the requirement; beyond that the progress counts as zero.
                        var blackBoardGoalDiff = goalDiff >= msd.BonusRequirementGoalDiff ? 0 : msd.BonusRequirementGoalDiff - goalDiff;
                        // Meeting the negative requirement gives full credit. Each goal short
                        // removes 1%. For example, a requirement of -3 with a difference of -10 is
                        // 7 short, giving 0.93 of the share.
                        var progressPercentage = Math.Max(0, Math.Min(1, 1 - (blackBoardGoalDiff * 1.0 / 100)));
                        bonusProgressPercent += conditionPercentageAmountOfTotalBonusPercentage * progressPercentage;
                    }
                }

                // Clamps the summed shares to 0–100 before formatting.
                bonusProgressPercent = Math.Min(100, Math.Max(0, bonusProgressPercent));

                // Show whole percentages up to 99%, above that show two decimal places.
                if (bonusProgressPercent > 99)
                {
                    // For example, 99.5 is shown as "99.50%".
                    SponsorStatusText = $"{bonusProgressPercent:N2}%";
                    return;
                }
            
                SponsorStatusText = $"{bonusProgressPercent.ToInt()}%";
                return;
            }
            // A bonus that is already claimed or absent falls through to here, showing the time
            // left until the deal expires.
            SponsorStatusText = Toolkit.BuildShortCountdownText(msd.DealExpiryTimeUtcTicks);
        }
    }
}
