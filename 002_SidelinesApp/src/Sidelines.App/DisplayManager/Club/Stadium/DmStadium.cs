/*
 * Fills the stadium screen's properties from the shared club info and runs the panel for hiring
 * experts to speed up an upgrade in progress. OnUpdatedClubInfo, subscribed in the constructor,
 * caches the club and stadium under a lock and picks between the no-stadium, start-upgrade and
 * is-upgrading views. LessExperts, MoreExperts and ResetHireExperts change a pending expert count.
 * OnExpertCountChanged turns that count into a projected speed and finish time, which override the
 * server values in the labels. HireExperts hands the pending count to a caller-supplied task.
 */
#nullable enable

using System;
using System.Threading.Tasks;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Domain;
using Sidelines.App.Extensions;
using Sidelines.App.Service;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Xamarin.Forms;

namespace Sidelines.App.DisplayManager.Club.Stadium
{
    public class DmStadium : DmBase
    {
        /// <summary>
        /// Experts are added and removed in steps of this size, and HireExperts only sends counts
        /// that are a positive multiple of it.
        /// </summary>
        private const int NumExpertsPerClick = 20;
        private readonly object _lock = new object();
        /// <summary>
        /// Holds the last club info and stadium accepted by OnUpdatedClubInfo. The other methods
        /// read these rather than Data, and they keep their old values when a refresh is rejected.
        /// </summary>
        private ClubInfoVm? _clubInfo;
        private StadiumInfoVm? _stadium;
        /// <summary>
        /// UTC deadline before which a refresh that allows hiring opens the experts panel instead
        /// of only showing its open button.
        /// </summary>
        private DateTime _considerOpenExpertsPanelUntilUtc;
        /// <summary>
        /// Experts chosen but not yet hired. Every change goes through OnExpertCountChanged, which
        /// refreshes the projection and the button state.
        /// </summary>
        private int _numExpertsPendingHire;

        public DmStadium()
        {
            Data.OnClubInfoChanged += (sender, args) => OnUpdatedClubInfo();
        }

        void OnUpdatedClubInfo()
        {
            lock (_lock)
            {
                var clubInfo = Data?.ClubInfo;
                var stadium = clubInfo?.Stadium;

                // Nothing is cached or shown unless there is a stadium and IsEmpty reports the
                // manager name as not empty.
                if (stadium == null || clubInfo?.ManagerName.IsEmpty() != false)
                    return;

                _clubInfo = clubInfo;
                _stadium = stadium;

                // Level 0 sets only HasNoStadium, and a positive level sets only HasStadium.
                HasStadium = stadium.StadiumLevel > 0;
                HasNoStadium = stadium.StadiumLevel == 0;
                StadiumCapacityText = stadium.StadiumCapacity.NiceNumber();
                // Capacities of 40,000 and above use the larger image; 39,999 still shows the 20k
                // one.
                StadiumImageName = stadium.StadiumCapacity >= 40000 ? "stadium40k.png" : "stadium20k.png";

                HasUnlockedFreeBeer = clubInfo.HasUnlockedFreeBeer;
                HasNotUnlockedFreeBeer = !clubInfo.HasUnlockedFreeBeer;
                DoesOfferFreeBeer = stadium.StadiumOffersFreeBeer;
                // The button offers the opposite of the current state, with BeerOrChristmasAle
                // supplying the drink word.
                ToggleFreeBeerButtonText = stadium.StadiumOffersFreeBeer
                    ? $"Stop offering free {SharedConsts.BeerOrChristmasAle()}"
                    : $"Offer free {SharedConsts.BeerOrChristmasAle()}";

                ShouldShowStartUpgradeGrid = stadium.StadiumLevel > 0 && !stadium.IsUpgradingStadium;

                // The next-upgrade time and cost are refreshed only while an upgrade can be
                // started; otherwise they keep their last values. The duration in seconds is added
                // to the local clock so that TimeTo can format the wait.
                if (ShouldShowStartUpgradeGrid)
                {
                    var upgradeFinishTime = DateTime.Now.AddSeconds(stadium.StadiumUpgradeTimeInSeconds);
                    NextUpgradeTimeText = upgradeFinishTime.TimeTo(noPrefix: true);
                    NextUpgradeCost = stadium.StadiumUpgradeCost;
                    NextUpgradeCostText = stadium.StadiumUpgradeCost.ShortNum();
                }

                // Needs at least one free seats upgrade and level 5 or more. A null stadium makes
                // the lifted >= comparison false.
                ShouldShowFreeUpgradeButton = clubInfo.NumFreeSeatsUpgrade > 0 &&
                                              clubInfo.Stadium?.StadiumLevel >= 5;

                FreeUpgradeText = clubInfo.NumFreeSeatsUpgrade < 1
                    ? string.Empty
                    : $"Free +{clubInfo.NumFreeSeatsUpgrade} seats upgrade";

                ShouldShowIsUpgradingGrid = stadium.IsUpgradingStadium;

                // Hiring is possible only while upgrading at level 5 or above. The forced window
                // is read only inside this branch, so it opens the panel only on a refresh that
                // already reports such an upgrade. Outside the window the open button shows unless
                // the panel is already open. When hiring isn't possible, any pending count is
                // cleared and the panel is closed.
                if (CanHireExperts())
                {
                    if (DateTime.UtcNow < _considerOpenExpertsPanelUntilUtc)
                    {
                        OpenExpertsPanel();
                    }
                    else
                    {
                        ShouldShowOpenExpertsPanelButton = !ShouldShowHireExpertsPanel;
                    }
                }
                else
                {
                    ResetHireExperts();
                }

                // The server finish ticks are stored first, because UpdateUpgradeTimeLeft falls
                // back to them when no projection exists. OnExpertCountChanged then recomputes the
                // projection for any pending count against the fresh stadium values.
                if (ShouldShowIsUpgradingGrid)
                {
                    CurrentUpgradeFinishTimeUtcTicks = stadium.StadiumFinishedUpgradingTimeUtcTicks;
                    UpdateUpgradeSpeedLabel();
                    OpenHireExpertsBoxButtonText = stadium.CurrentUpgradeSpeedPct > 100
                        ? $"Bring in more experts"
                        : $"Bring in some experts";
                    OnExpertCountChanged();
                    UpdateUpgradeTimeLeft();
                }
            }
        }

        /// <summary>
        /// A projected speed from pending experts replaces the server's speed, and anything above
        /// 100% is shown in green.
        /// </summary>
        private void UpdateUpgradeSpeedLabel()
        {
            if (_stadium == null)
                return;

            CurrentUpgradeSpeedPct = _customCurrentUpgradeSpeedPct ?? _stadium.CurrentUpgradeSpeedPct;
            CurrentUpgradeSpeedText = $"{CurrentUpgradeSpeedPct}%";
            CurrentUpgradeSpeedColor = CurrentUpgradeSpeedPct > 100 ? Styling.ColorGreen : Styling.ColorWhite;
        }

        /// <summary>
        /// Requires a cached stadium that is upgrading and at level 5 or above; a null cache gives
        /// false.
        /// </summary>
        private bool CanHireExperts() => _stadium?.IsUpgradingStadium == true && _stadium.StadiumLevel >= 5;

        /// <summary>
        /// Call this when an upgrade has just been started so that the experts panel is opened
        /// for a short period, even before the stadium info reports the upgrade.
        /// </summary>
        public void ForceOpenExpertsPanelForShortPeriod()
        {
            _considerOpenExpertsPanelUntilUtc = DateTime.UtcNow.AddSeconds(15);
        }

        /// <summary>
        /// Cancel the forcing of the experts panel so that it won't be forced open, but instead
        /// be based off <see cref="_stadium"/>.
        /// </summary>
        public void CancelForceOpenExpertsPanelForShortPeriod()
        {
            // A deadline one second in the past ends the window at once, because the refresh tests
            // UtcNow strictly below it.
            _considerOpenExpertsPanelUntilUtc = DateTime.UtcNow.AddSeconds(-1);
        }

        /// <summary>
        /// Keeps the panel and its open button mutually exclusive.
        /// </summary>
        public void OpenExpertsPanel()
        {
            ShouldShowHireExpertsPanel = true;
            ShouldShowOpenExpertsPanelButton = false;
        }

        /// <summary>
        /// Prefers the projected finish from pending experts over the server's finish ticks. It
        /// builds both a countdown and an absolute local completion time from the same value.
        /// </summary>
        public void UpdateUpgradeTimeLeft()
        {
            var timeTicksToUse = _customCurrentUpgradeFinishTimeUtcTicks ?? CurrentUpgradeFinishTimeUtcTicks;
            CurrentUpgradeTimeLeftText = Toolkit.BuildShortCountdownText(timeTicksToUse);
            CurrentUpgradeTimeFinishedText = "Will complete " +
                Toolkit.ServerUtcTicksToLocalTime(timeTicksToUse).ShortDateTime();
        }

        /// <summary>
        /// True only when the cached club has played no games and the stadium is at level 3 or
        /// higher. Before any refresh, the lifted comparisons make it false.
        /// </summary>
        public bool MustPlayMatchBeforeCanUpgrade() => _clubInfo?.NumGamesPlayed < 1
            && _stadium?.StadiumLevel >= 3;

        /// <summary>
        /// The count only moves in steps of 20 from zero, so the positive check keeps it from going
        /// negative.
        /// </summary>
        public void LessExperts()
        {
            if (_numExpertsPendingHire > 0)
            {
                _numExpertsPendingHire -= NumExpertsPerClick;
                OnExpertCountChanged();
            }
        }

        public void MoreExperts()
        {
            // Adds one step, and the projection and hire cost update immediately.
            _numExpertsPendingHire += NumExpertsPerClick;
            OnExpertCountChanged();
        }

        /// <summary>
        /// Recomputes only when a count was pending. It then hides the panel and shows the open
        /// button only if hiring is still possible.
        /// </summary>
        public void ResetHireExperts()
        {
            if (_numExpertsPendingHire != 0)
            {
                _numExpertsPendingHire = 0;
                OnExpertCountChanged();
            }

            ShouldShowHireExpertsPanel = false;
            ShouldShowOpenExpertsPanelButton = CanHireExperts();
        }

        /// <summary>
        /// Sends the pending count to the caller's API task only when it is a positive multiple of
        /// 20. The count isn't cleared here, and because the method is async void the caller can't
        /// await it.
        /// </summary>
        public async void HireExperts(Func<int, Task> apiTaskHireWorkers)
        {
            if (_numExpertsPendingHire > 0 && _numExpertsPendingHire % NumExpertsPerClick == 0)
            {
                await apiTaskHireWorkers(_numExpertsPendingHire);
            }
        }

        /// <summary>
        /// Cost is half the worker count with integer division: 20 experts cost 10, and 0 costs 0,
        /// which OnExpertCountChanged shows as plain "Hire".
        /// </summary>
        public int GetHireCost(int numWorkers) => numWorkers / 2;

        /// <summary>
        /// Each extra worker adds one percentage point, so 100% with 40 pending becomes 140. Needs
        /// a cached stadium.
        /// </summary>
        public int GetUpgradeSpeedWithExtraWorkers(int numExtraWorkers) => 
            _stadium!.CurrentUpgradeSpeedPct + numExtraWorkers;

        /// <summary>
        /// The remaining seconds scale by old speed over new speed. With 3600 s left at 100% and 20
        /// experts, the speed is 120% and the time is 3600 × 100 / 120 = 3000 s. These are stored
        /// as the projected speed and a UTC finish 3000 s from now. A zero count clears both
        /// projections so the labels fall back to server values. The projections must be set before
        /// the two label updates that read them.
        /// </summary>
        private void OnExpertCountChanged()
        {
            ShouldEnableLessExpertsButton = _numExpertsPendingHire > 0;
            ShouldEnableHireExpertsButton = _numExpertsPendingHire > 0;
            int cost = GetHireCost(_numExpertsPendingHire);
            HireExpertsButtonText = cost < 1 ? "Hire" : $"Hire ({cost}t)";

            if (_numExpertsPendingHire > 0)
            {
                if (_stadium != null)
                {
                    var hireSpeedWithMoreWorkers = GetUpgradeSpeedWithExtraWorkers(_numExpertsPendingHire);
                    var finishTimeSeconds = Toolkit.ServerUtcTicksToLocalTime(_stadium.StadiumFinishedUpgradingTimeUtcTicks)
                        .Subtract(DateTime.Now).TotalSeconds;
                    var durationWithMoreWorkers = finishTimeSeconds * _stadium.CurrentUpgradeSpeedPct * 1.0 / hireSpeedWithMoreWorkers;
                    var finish = DateTime.Now.AddSeconds(durationWithMoreWorkers);
                    _customCurrentUpgradeSpeedPct = hireSpeedWithMoreWorkers;
                    _customCurrentUpgradeFinishTimeUtcTicks = finish.ToUniversalTime().Ticks;
                }
            }
            else
            {
                _customCurrentUpgradeSpeedPct = null;
                _customCurrentUpgradeFinishTimeUtcTicks = null;
            }

            UpdateUpgradeTimeLeft();
            UpdateUpgradeSpeedLabel();
        }

        #region Props
        private bool _hasStadium;
        public bool HasStadium
        {
            get => _hasStadium;
            set => SetProperty(ref _hasStadium, value);
        }

        private bool _hasNoStadium;
        public bool HasNoStadium
        {
            get => _hasNoStadium;
            set => SetProperty(ref _hasNoStadium, value);
        }

        private bool _hasUnlockedFreeBeer;
        public bool HasUnlockedFreeBeer
        {
            get => _hasUnlockedFreeBeer;
            set => SetProperty(ref _hasUnlockedFreeBeer, value);
        }

        /// <summary>
        /// Starts as null despite the non-nullable type, until the first accepted refresh sets it.
        /// </summary>
        private string _toggleFreeBeerButtonText = null!;
        public string ToggleFreeBeerButtonText
        {
            get => _toggleFreeBeerButtonText;
            set => SetProperty(ref _toggleFreeBeerButtonText, value);
        }

        private bool _doesOfferFreeBeer;
        public bool DoesOfferFreeBeer
        {
            get => _doesOfferFreeBeer;
            set => SetProperty(ref _doesOfferFreeBeer, value);
        }

        private bool _hasNotUnlockedFreeBeer;
        public bool HasNotUnlockedFreeBeer
        {
            get => _hasNotUnlockedFreeBeer;
            set => SetProperty(ref _hasNotUnlockedFreeBeer, value);
        }

        private string? _stadiumImageName;
        public string? StadiumImageName
        {
            get => _stadiumImageName;
            set => SetProperty(ref _stadiumImageName, value);
        }

        private string? _stadiumCapacityText;
        public string? StadiumCapacityText
        {
            get => _stadiumCapacityText;
            set => SetProperty(ref _stadiumCapacityText, value);
        }

        private bool _shouldShowOpenExpertsPanelButton;
        public bool ShouldShowOpenExpertsPanelButton
        {
            get => _shouldShowOpenExpertsPanelButton;
            set => SetProperty(ref _shouldShowOpenExpertsPanelButton, value);
        }

        private bool _shouldShowHireExpertsPanel;
        public bool ShouldShowHireExpertsPanel
        {
            get => _shouldShowHireExpertsPanel;
            set => SetProperty(ref _shouldShowHireExpertsPanel, value);
        }

        private bool _shouldEnableLessExpertsButton;
        public bool ShouldEnableLessExpertsButton
        {
            get => _shouldEnableLessExpertsButton;
            set => SetProperty(ref _shouldEnableLessExpertsButton, value);
        }

        private bool _shouldEnableHireExpertsButton;
        public bool ShouldEnableHireExpertsButton
        {
            get => _shouldEnableHireExpertsButton;
            set => SetProperty(ref _shouldEnableHireExpertsButton, value);
        }

        private string? _openHireExpertsBoxButtonText;
        public string? OpenHireExpertsBoxButtonText
        {
            get => _openHireExpertsBoxButtonText;
            set => SetProperty(ref _openHireExpertsBoxButtonText, value);
        }

        /// <summary>
        /// Projected finish ticks from pending experts. Null means there is no projection, and
        /// UpdateUpgradeTimeLeft then uses CurrentUpgradeFinishTimeUtcTicks.
        /// </summary>
        private long? _customCurrentUpgradeFinishTimeUtcTicks;
        private long _currentUpgradeFinishTimeUtcTicks;
        public long CurrentUpgradeFinishTimeUtcTicks
        {
            get => _currentUpgradeFinishTimeUtcTicks;
            set => SetProperty(ref _currentUpgradeFinishTimeUtcTicks, value);
        }

        private bool _shouldShowIsUpgradingGrid;
        public bool ShouldShowIsUpgradingGrid
        {
            get => _shouldShowIsUpgradingGrid;
            set => SetProperty(ref _shouldShowIsUpgradingGrid, value);
        }

        private bool _shouldShowStartUpgradeGrid;
        public bool ShouldShowStartUpgradeGrid
        {
            get => _shouldShowStartUpgradeGrid;
            set => SetProperty(ref _shouldShowStartUpgradeGrid, value);
        }

        private bool _shouldShowFreeUpgradeButton;
        public bool ShouldShowFreeUpgradeButton
        {
            get => _shouldShowFreeUpgradeButton;
            set => SetProperty(ref _shouldShowFreeUpgradeButton, value);
        }

        private string? _freeUpgradeText;
        public string? FreeUpgradeText
        {
            get => _freeUpgradeText;
            set => SetProperty(ref _freeUpgradeText, value);
        }

        private string? _nextUpgradeTimeText;
        public string? NextUpgradeTimeText
        {
            get => _nextUpgradeTimeText;
            set => SetProperty(ref _nextUpgradeTimeText, value);
        }

        private long _nextUpgradeCost;
        public long NextUpgradeCost
        {
            get => _nextUpgradeCost;
            set => SetProperty(ref _nextUpgradeCost, value);
        }
         
        private string? _nextUpgradeCostText;
        public string? NextUpgradeCostText
        {
            get => _nextUpgradeCostText;
            set => SetProperty(ref _nextUpgradeCostText, value);
        }

        /// <summary>
        /// Projected speed from pending experts. Null means UpdateUpgradeSpeedLabel shows the
        /// stadium's own speed.
        /// </summary>
        private int? _customCurrentUpgradeSpeedPct;
        private int _currentUpgradeSpeedPct;
        public int CurrentUpgradeSpeedPct
        {
            get => _currentUpgradeSpeedPct;
            set => SetProperty(ref _currentUpgradeSpeedPct, value);
        }

        private string? _currentUpgradeSpeedText;
        public string? CurrentUpgradeSpeedText
        {
            get => _currentUpgradeSpeedText;
            set => SetProperty(ref _currentUpgradeSpeedText, value);
        }

        private Color _currentUpgradeSpeedColor;
        public Color CurrentUpgradeSpeedColor
        {
            get => _currentUpgradeSpeedColor;
            set => SetProperty(ref _currentUpgradeSpeedColor, value);
        }

        private string? _currentUpgradeTimeLeftText;
        public string? CurrentUpgradeTimeLeftText
        {
            get => _currentUpgradeTimeLeftText;
            set => SetProperty(ref _currentUpgradeTimeLeftText, value);
        }

        private string? _currentUpgradeTimeFinishedText;
        public string? CurrentUpgradeTimeFinishedText
        {
            get => _currentUpgradeTimeFinishedText;
            set => SetProperty(ref _currentUpgradeTimeFinishedText, value);
        }

        private string? _hireExpertsButtonText;
        public string? HireExpertsButtonText
        {
            get => _hireExpertsButtonText;
            set => SetProperty(ref _hireExpertsButtonText, value);
        }
        #endregion
    }
}
