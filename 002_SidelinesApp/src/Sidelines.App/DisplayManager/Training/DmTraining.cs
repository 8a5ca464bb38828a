/*
 * Keeps the training screen's bindable state in step with the club's data. The constructor
 * subscribes to two Data events. OnClubInfoChanged copies club figures into flag and text
 * properties under _clubInfoAsyncLock, and rebuilds the trainer list under the nested
 * _myTrainersLockAsync. CanHireAsync and the trainer-count query take only that inner lock, so
 * they always read a whole list. UpdateLiveNumbers can only run once a club-info event has set
 * _clubInfo and the DmPlayers it is given reports itself initialized; it then derives the camp
 * boost, combined trainer level, bribe cost and rest countdown texts. Each SetTab method records
 * the chosen tab, and OnTabChanged then recomputes the tab visibility flags and menu link colors.
 */
using Nito.AsyncEx;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Domain;
using Sidelines.App.Extensions;
using Sidelines.Shared;
using Sidelines.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Sidelines.App.DisplayManager.Training
{
    public class DmTraining : DmBase
    {
        /// <summary>
        /// Tab ids used in _currentTabId; 1 is the tab opened after the first valid club info, and
        /// -1 (the field's initial value) means no tab has been chosen yet.
        /// </summary>
        private const int TabIdTraining = 1;
        private const int TabIdMyTrainers = 2;
        private const int TabIdHire = 3;
        private const int TabIdHealthClub = 4;

        /// <summary>
        /// Reference taken from Data.ClubInfo in OnClubInfoChanged; it stays null until a club info
        /// with a manager name arrives, and UpdateLiveNumbers does nothing while it is null.
        /// </summary>
        private ClubInfoVm _clubInfo;

        /// <summary>
        /// Re-entry guard for UpdateLiveNumbers: a call made while another is still awaiting is
        /// dropped, not queued, and the finally block clears the flag again.
        /// </summary>
        private bool _isUpdatingLiveNumbers;
        private bool _shouldShowNotUnlockedHealthClub;
        private int _numAssignedTrainers;
        private int _numAssignedPlayers;
        private int _totalWagesAssignedTrainers;
        private bool _isTrainingNotFree;
        private bool _isTrainingFree;
        private string _hastenBribeText;
        private string _hastenBribeDetailsText;
        private string _freeTrainingInfoText;
        private bool _shouldShowSexyGridBoost;
        private bool _shouldShowSexyGridHastenResting;
        private bool _shouldShowSexyGridHastenRestingBoost;
        private bool _hasCampBenefit;
        private string _boostPercentText;
        private string _combinedTrainerLevelText;
        private string _totalTrainingEffectText;
        private Xamarin.Forms.Color _totalTrainingEffectColor;
        private string _recentCampBenefitText;
        private string _hastenText;
        private string _restingText;

        /// <summary>
        /// Called by SetTabHire after the visibility flags for the hire tab are set; when no action
        /// is assigned, nothing happens.
        /// </summary>
        public Action ViewHireTrainerResultsAction { get; set; }

        #region PROPERTIES

        public bool ShouldShowNotUnlockedHealthClub
        {
            get { return _shouldShowNotUnlockedHealthClub; }
            set
            {
                SetProperty(ref _shouldShowNotUnlockedHealthClub, value);
            }
        }

        public int NumAssignedTrainers
        {
            get { return _numAssignedTrainers; }
            set
            {
                SetProperty(ref _numAssignedTrainers, value);
            }
        }

        public int NumAssignedPlayers
        {
            get { return _numAssignedPlayers; }
            set
            {
                SetProperty(ref _numAssignedPlayers, value);
            }
        }
        public int TotalWagesAssignedTrainers
        {
            get { return _totalWagesAssignedTrainers; }
            set
            {
                SetProperty(ref _totalWagesAssignedTrainers, value);
            }
        }
        /// <summary>
        /// Always set together with IsTrainingFree from the same IsNextTrainingTokenFree value, so
        /// the two are complements.
        /// </summary>
        public bool IsTrainingNotFree
        {
            get { return _isTrainingNotFree; }
            set
            {
                SetProperty(ref _isTrainingNotFree, value);
            }
        }

        public bool IsTrainingFree
        {
            get { return _isTrainingFree; }
            set
            {
                SetProperty(ref _isTrainingFree, value);
            }
        }

        public string HastenBribeText
        {
            get { return _hastenBribeText; }
            set
            {
                SetProperty(ref _hastenBribeText, value);
            }
        }

        public string HastenBribeDetailsText
        {
            get { return _hastenBribeDetailsText; }
            set
            {
                SetProperty(ref _hastenBribeDetailsText, value);
            }
        }

        public string FreeTrainingInfoText
        {
            get { return _freeTrainingInfoText; }
            set
            {
                SetProperty(ref _freeTrainingInfoText, value);
            }
        }

        /// <summary>
        /// This flag and the two below are set in UpdateLiveNumbers from camp benefit and the
        /// free-token flag; at most one is true, and none is true when there is no camp benefit and
        /// the token is free.
        /// </summary>
        public bool ShouldShowSexyGridBoost
        {
            get { return _shouldShowSexyGridBoost; }
            set
            {
                SetProperty(ref _shouldShowSexyGridBoost, value);
            }
        }

        public bool ShouldShowSexyGridHastenResting
        {
            get { return _shouldShowSexyGridHastenResting; }
            set
            {
                SetProperty(ref _shouldShowSexyGridHastenResting, value);
            }
        }

        public bool ShouldShowSexyGridHastenRestingBoost
        {
            get { return _shouldShowSexyGridHastenRestingBoost; }
            set
            {
                SetProperty(ref _shouldShowSexyGridHastenRestingBoost, value);
            }
        }

        public bool HasCampBenefit
        {
            get { return _hasCampBenefit; }
            set
            {
                SetProperty(ref _hasCampBenefit, value);
            }
        }

        public string BoostPercentText
        {
            get { return _boostPercentText; }
            set
            {
                SetProperty(ref _boostPercentText, value);
            }
        }

        public string CombinedTrainerLevelText
        {
            get
            {
                return _combinedTrainerLevelText;
            }
            set
            {
                SetProperty(ref _combinedTrainerLevelText, value);
            }
        }

        public string TotalTrainingEffectText
        {
            get { return _totalTrainingEffectText; }
            set
            {
                SetProperty(ref _totalTrainingEffectText, value);
            }
        }

        /// <summary>
        /// Green when the rounded total effect exceeds 100, white otherwise.
        /// </summary>
        public Xamarin.Forms.Color TotalTrainingEffectColor
        {
            get { return _totalTrainingEffectColor; }
            set
            {
                SetProperty(ref _totalTrainingEffectColor, value);
            }
        }

        public string RecentCampBenefitText
        {
            get { return _recentCampBenefitText; }
            set
            {
                SetProperty(ref _recentCampBenefitText, value);
            }
        }

        public string HastenText
        {
            get { return _hastenText; }
            set
            {
                SetProperty(ref _hastenText, value);
            }
        }

        public string RestingText
        {
            get { return _restingText; }
            set
            {
                SetProperty(ref _restingText, value);
            }
        }

        private double _squadAvgRating;
        /// <summary>
        /// Mean player Rating from the latest player list copy; it keeps its previous value when a
        /// copy arrives empty.
        /// </summary>
        public double SquadAvgRating
        {
            get { return _squadAvgRating; }
            set
            {
                SetProperty(ref _squadAvgRating, value);
            }
        }

        private bool _hasTrainers;
        public bool HasTrainers
        {
            get { return _hasTrainers; }
            set
            {
                SetProperty(ref _hasTrainers, value);
            }
        }

        private bool _hasNoTrainers;
        /// <summary>
        /// Complement of HasTrainers; both are set from the same trainer list in OnClubInfoChanged.
        /// </summary>
        public bool HasNoTrainers
        {
            get { return _hasNoTrainers; }
            set
            {
                SetProperty(ref _hasNoTrainers, value);
            }
        }

        private bool _hasUnlockedTraining;
        public bool HasUnlockedTraining
        {
            get { return _hasUnlockedTraining; }
            set
            {
                SetProperty(ref _hasUnlockedTraining, value);
            }
        }

        private bool _shouldShowTrainingTab;
        public bool ShouldShowTrainingTab
        {
            get { return _shouldShowTrainingTab; }
            set
            {
                SetProperty(ref _shouldShowTrainingTab, value);
            }
        }

        private bool _shouldShowTrainingSubMenu;
        public bool ShouldShowTrainingSubMenu
        {
            get { return _shouldShowTrainingSubMenu; }
            set
            {
                SetProperty(ref _shouldShowTrainingSubMenu, value);
            }
        }

        private bool _shouldShowMyTrainersTab;
        public bool ShouldShowMyTrainersTab
        {
            get { return _shouldShowMyTrainersTab; }
            set
            {
                SetProperty(ref _shouldShowMyTrainersTab, value);
            }
        }

        private bool _shouldShowHireTrainerTab;
        public bool ShouldShowHireTrainerTab
        {
            get { return _shouldShowHireTrainerTab; }
            set
            {
                SetProperty(ref _shouldShowHireTrainerTab, value);
            }
        }

        private bool _shouldShowHealthClubTab;
        public bool ShouldShowHealthClubTab
        {
            get { return _shouldShowHealthClubTab; }
            set
            {
                SetProperty(ref _shouldShowHealthClubTab, value);
            }
        }

        private bool _hasNotUnlockedTraining;
        /// <summary>
        /// Set to NumUnlockedTrainers &lt; 1, the exact complement of HasUnlockedTraining's &gt; 0
        /// test for integer counts.
        /// </summary>
        public bool HasNotUnlockedTraining
        {
            get { return _hasNotUnlockedTraining; }
            set
            {
                SetProperty(ref _hasNotUnlockedTraining, value);
            }
        }

        private bool _canHireMoreTrainers;
        public bool CanHireMoreTrainers
        {
            get { return _canHireMoreTrainers; }
            set
            {
                SetProperty(ref _canHireMoreTrainers, value);
            }
        }

        private bool _hasAnyTrainerAndCantHireMore;
        /// <summary>
        /// True only when at least one trainer is held and every unlocked slot is taken; with zero
        /// trainers and zero slots it stays false.
        /// </summary>
        public bool HasAnyTrainerAndCantHireMore
        {
            get { return _hasAnyTrainerAndCantHireMore; }
            set
            {
                SetProperty(ref _hasAnyTrainerAndCantHireMore, value);
            }
        }

        private Xamarin.Forms.Color _colorTraining;
        public Xamarin.Forms.Color ColorTraining
        {
            get { return _colorTraining; }
            set
            {
                SetProperty(ref _colorTraining, value);
            }
        }

        private Xamarin.Forms.Color _colorMyTrainers;
        public Xamarin.Forms.Color ColorMyTrainers
        {
            get { return _colorMyTrainers; }
            set
            {
                SetProperty(ref _colorMyTrainers, value);
            }
        }

        private Xamarin.Forms.Color _colorHireTrainer;
        public Xamarin.Forms.Color ColorHireTrainer
        {
            get { return _colorHireTrainer; }
            set
            {
                SetProperty(ref _colorHireTrainer, value);
            }
        }

        private Xamarin.Forms.Color _colorHealthClub;
        public Xamarin.Forms.Color ColorHealthClub
        {
            get { return _colorHealthClub; }
            set
            {
                SetProperty(ref _colorHealthClub, value);
            }
        }

        private string _pageHeader;
        public string PageHeader
        {
            get { return _pageHeader; }
            set
            {
                SetProperty(ref _pageHeader, value);
            }
        }

        private bool _shouldShowMainMenu;
        public bool ShouldShowMainMenu
        {
            get { return _shouldShowMainMenu; }
            set
            {
                SetProperty(ref _shouldShowMainMenu, value);
            }
        }

        private int _healthClubLevel;
        public int HealthClubLevel
        {
            get { return _healthClubLevel; }
            set
            {
                SetProperty(ref _healthClubLevel, value);
            }
        }

        private long _nextTokenFreeTrainingTimeUtcTicks;
        /// <summary>
        /// Raw server UTC ticks copied from club info; UpdateLiveNumbers reads the same club value
        /// to build the rest countdown.
        /// </summary>
        public long NextTokenFreeTrainingTimeUtcTicks
        {
            get { return _nextTokenFreeTrainingTimeUtcTicks; }
            set
            {
                SetProperty(ref _nextTokenFreeTrainingTimeUtcTicks, value);
            }
        }

        private string _lastTrainingTimeLocalText;
        /// <summary>
        /// This is localized
        /// </summary>
        public string LastTrainingTimeLocalText
        {
            get { return _lastTrainingTimeLocalText; }
            set
            {
                SetProperty(ref _lastTrainingTimeLocalText, value);
            }
        }

        #endregion

        /// <summary>
        /// -1 until a tab is chosen; OnClubInfoChanged uses that value to open the training tab
        /// once.
        /// </summary>
        private int _currentTabId = -1;
        /// <summary>
        /// Serializes OnClubInfoChanged runs, because the events fire async void handlers that can
        /// overlap.
        /// </summary>
        private readonly AsyncLock _clubInfoAsyncLock = new AsyncLock();
        /// <summary>
        /// Replaced as a whole list, not edited in place, and only read or swapped while
        /// _myTrainersLockAsync is held.
        /// </summary>
        private List<Trainer> _myTrainers = new List<Trainer>();
        private readonly AsyncLock _myTrainersLockAsync = new AsyncLock();

        /// <summary>
        /// Hooks both Data events so that club changes and new player lists refresh this state
        /// without callers polling.
        /// </summary>
        public DmTraining()
        {
            Data.OnNewPlayerListCopyAvailable += (sender, args) =>
            {
                OnNewPlayerListCopyAvailable();
            };

            Data.OnClubInfoChanged += (sender, args) =>
            {
                OnClubInfoChanged();
            };
        }

        /// <summary>
        /// Async void event handler. A second club-info event waits on the lock until the first
        /// refresh has finished, so the two never interleave their property writes.
        /// </summary>
        private async void OnClubInfoChanged()
        {
            using (await _clubInfoAsyncLock.LockAsync())
            {
                // Without a manager name the club data is treated as absent, and every property
                // keeps its previous value.
                if (string.IsNullOrEmpty(Data?.ClubInfo?.ManagerName))
                {
                    // Not logged in, or async troubles.
                    return;
                }

                _clubInfo = Data.ClubInfo;

                // Main menu and unlocked state both depend only on having at least one unlocked
                // trainer slot.
                ShouldShowMainMenu = _clubInfo.NumUnlockedTrainers > 0;
                HasUnlockedTraining = _clubInfo.NumUnlockedTrainers > 0;
                HasNotUnlockedTraining = _clubInfo.NumUnlockedTrainers < 1;
                IsTrainingFree = _clubInfo.IsNextTrainingTokenFree;
                IsTrainingNotFree = !_clubInfo.IsNextTrainingTokenFree;
                // Turns the server UTC ticks into local time before formatting, so the text
                // follows the device's time zone.
                LastTrainingTimeLocalText = Toolkit.ServerUtcTicksToLocalTime(_clubInfo.LastTrainingTimeUtcTicks).ShortDateTime();
                NextTokenFreeTrainingTimeUtcTicks = _clubInfo.NextTokenFreeTrainingTimeUtcTicks;

                // The trainer lock is taken inside the club lock; other methods take only the
                // trainer lock, so there is no opposite lock order.
                using (await _myTrainersLockAsync.LockAsync())
                {
                    _myTrainers = Trainer.GetMyTrainers(Toolkit.GetTrainerIdListCopy());
                    HasTrainers = _myTrainers.Any();
                    HasNoTrainers = _myTrainers.None();
                    // For example, 2 trainers with 3 unlocked slots gives true; 3 with 3 gives
                    // false, and the next line then gives true.
                    CanHireMoreTrainers = _myTrainers.Count < _clubInfo.NumUnlockedTrainers;
                    HasAnyTrainerAndCantHireMore = _myTrainers.Count > 0 && _myTrainers.Count >= _clubInfo.NumUnlockedTrainers;
                }

                HealthClubLevel = _clubInfo.HealthClubLevel;
                // Repeated here as well as in OnTabChanged because an unlock can arrive while the
                // health club tab stays open. _clubInfo is only reached when the tab is the health
                // club and training is unlocked.
                ShouldShowHealthClubTab = IsOnTabHealthClub() && HasUnlockedTraining && _clubInfo.HasUnlockedHealthClub;
                ShouldShowNotUnlockedHealthClub = IsOnTabHealthClub() && HasUnlockedTraining && !_clubInfo.HasUnlockedHealthClub;

                // This sets the tab we open training on, when first logging in
                if (_currentTabId < 0)
                {
                    SetTabTraining();
                }
            }
        }

        /// <summary>
        /// Async void handler. It builds a copy of the player list and averages the ratings.
        /// </summary>
        private async void OnNewPlayerListCopyAvailable()
        {
            var players = await BuildPlayerListCopyAsync();
            // Average throws on an empty sequence, so an empty or missing list leaves
            // SquadAvgRating unchanged.
            if (players.HasItems())
            {
                SquadAvgRating = players.Average(p => p.Rating);
            }
        }

        #region TAB CHANGES

        /// <summary>
        /// Each SetTab method sets the id before calling OnTabChanged, because OnTabChanged reads
        /// _currentTabId.
        /// </summary>
        public void SetTabTraining()
        {
            _currentTabId = TabIdTraining;  // Default tab
            PageHeader = "Training";
            OnTabChanged();
        }

        public void SetTabMyTrainers()
        {
            _currentTabId = TabIdMyTrainers;
            PageHeader = "My trainers";
            OnTabChanged();
        }

        public void SetTabHire()
        {
            _currentTabId = TabIdHire;
            PageHeader = "Hire a trainer";
            OnTabChanged();
            // Runs after OnTabChanged, so ShouldShowHireTrainerTab is already updated when the
            // action runs.
            ViewHireTrainerResultsAction?.Invoke();
        }

        public void SetTabHealthClub()
        {
            _currentTabId = TabIdHealthClub;
            PageHeader = "Health Club";
            OnTabChanged();
        }

        private bool IsOnTabHealthClub()
        {
            return _currentTabId == TabIdHealthClub;
        }

        #endregion

        /// <summary>
        /// True only while a slot is free and no held trainer has the same Id; it reads under the
        /// same lock that set CanHireMoreTrainers, so both come from one list.
        /// </summary>
        public async Task<bool> CanHireAsync(Trainer trainer)
        {
            using (await _myTrainersLockAsync.LockAsync())
            {
                return CanHireMoreTrainers && _myTrainers.All(t => t.Id != trainer.Id);
            }
        }

        /// <summary>
        /// Async void refresh of the boost, cost and timing texts. Any exception is swallowed,
        /// which can leave some properties updated and others stale.
        /// </summary>
        public async void UpdateLiveNumbers(DmPlayers dmPlayers)
        {
            // `?.IsInitialized != true` also covers a null dmPlayers, because a null result is not
            // equal to true.
            if (_isUpdatingLiveNumbers || _clubInfo == null || dmPlayers?.IsInitialized != true)
            {
                return;
            }

            // Set only after the guard check, so a rejected call never holds the flag.
            _isUpdatingLiveNumbers = true;

            try
            {
                var campBenefitPct = FormulaService.GetExtraTrainingBenefitDueToRecentCamp(_clubInfo.LastTrainingCampTimeUtcTicks);
                // A percentage of 3 gives a multiplier of 1.03. Values below 0.1 use 1.0, so a
                // percentage of 0.05 still sets HasCampBenefit but does not change the multiplier.
                var campBenefitMp = campBenefitPct < 0.1 ? 1.0 : 1.0 + campBenefitPct * 0.01; // TRICKY; 1.03 is equal to 3% benefit etc.
                var hasCampBenefit = campBenefitPct > 0;

                HasCampBenefit = hasCampBenefit;
                // Both hasten grids appear only when the next token is not free; the boost-only
                // grid appears only when it is free and a camp benefit exists.
                ShouldShowSexyGridBoost = hasCampBenefit && _clubInfo.IsNextTrainingTokenFree;
                ShouldShowSexyGridHastenResting = !hasCampBenefit && !_clubInfo.IsNextTrainingTokenFree;
                ShouldShowSexyGridHastenRestingBoost = hasCampBenefit && !_clubInfo.IsNextTrainingTokenFree;

                // Maps each distinct trainer id in the current setup, pending edits included, to
                // the Trainer with that Id in Trainer.AllTrainers.
                var currentSelectedTrainers = (await dmPlayers.GetUniqueTrainerIdsPartOfCurrentSetupIncludingPendingAsync())
                    .Select(tId => Trainer.AllTrainers.FirstOrDefault(t => t.Id == tId)).ToList();

                // Get combined trainer level
                var trainingEffectPctWithMyTrainers = currentSelectedTrainers.Any() ? currentSelectedTrainers.Sum(t => t.Level) : 0; // min 0% effect, no trainers - just regular training
                // Scales the trainer-level effect by the camp multiplier and rounds to the nearest
                // whole number (an exact .5 goes to the even one). For example, an effect of 110
                // with 1.03 gives 113.3, shown as 113%.
                var totalMp = System.Convert.ToInt32(campBenefitMp * Trainer.GetTrainingEffectPctWithTrainerLevels(trainingEffectPctWithMyTrainers));

                // CAMP BOOST
                BoostPercentText = campBenefitPct.ToString("N2") + "%";
                RecentCampBenefitText = campBenefitMp.ToString("N2");
                CombinedTrainerLevelText = trainingEffectPctWithMyTrainers.ToString() + "%";
                TotalTrainingEffectText = totalMp.ToString() + "%";
                // Green marks a total above the 100% baseline.
                TotalTrainingEffectColor = totalMp > 100 ? Styling.ColorGreen : Styling.ColorWhite;

                // The tuple is deconstructed by position, and the order matches the method's
                // return: trainers, salary, players.
                var (numTrainers, totalWages, numPlayers) = await GetNumAssignedTrainersPlayersAndTrainerSalaryAsync(dmPlayers);
                NumAssignedTrainers = numTrainers;
                NumAssignedPlayers = numPlayers;
                TotalWagesAssignedTrainers = totalWages;

                // HASTEN TRAINING BRIBE
                var hastenCost = Trainer.GetPerPlayerTokenCostNextTraining(_clubInfo.NextTokenFreeTrainingTimeUtcTicks, true);
                // Total bribe cost, worked out from the per-player cost and the number of players
                // actually assigned to trainers.
                var totalBribeCost = Trainer.GetTotalTrainingTokenCostNextTraining(hastenCost, numPlayers);

                HastenText = $"{totalBribeCost.AtLeast(1)}t";
                HastenBribeText = $"Total hasten training bribe: {totalBribeCost} token{totalBribeCost.PluralMaybe()}";
                // The "max 100t" shown here is fixed text; it is not computed in this method.
                HastenBribeDetailsText = $"({hastenCost:N2}t x {numPlayers} player{numPlayers.PluralMaybe()}, " + $"max {100}t)";

                // TIMING
                var restingText = Toolkit.BuildShortCountdownText(_clubInfo.NextTokenFreeTrainingTimeUtcTicks);
                RestingText = restingText;
                // At health club level 40 or higher the upgrade hint is left out; at level 12, for
                // example, it is added after a blank line.
                var healthClubInfo = _clubInfo.HealthClubLevel >= 40 ? string.Empty : Environment.NewLine + Environment.NewLine + "Upgrade your Health Club to reduce post-training rest needs.";
                FreeTrainingInfoText = "Your players are eager to train again in " + restingText + "." + healthClubInfo;
            }
            catch
            {
            }
            finally
            {
                // Always clears the guard, even after a swallowed exception, so the next call can
                // run.
                _isUpdatingLiveNumbers = false;
            }
        }

        /// <summary>
        /// Counts only trainers with at least one valid-setup player, pending changes included. For
        /// example, trainer A (salary 100, 3 players) and trainer B (salary 80, 0 players) give (1,
        /// 100, 3).
        /// </summary>
        public async Task<(int numAssignedTrainers, int totalTrainerSalary, int numTrainingPlayers)> GetNumAssignedTrainersPlayersAndTrainerSalaryAsync(DmPlayers dmPlayers)
        {
            var numAssignedTrainers = 0;
            var totalTrainerSalary = 0;
            var numTrainingPlayers = 0;

            List<Trainer> myTrainers;
            // Copies the list under the lock and releases it before the per-trainer awaits, so the
            // lock is never held while waiting on dmPlayers.
            using (await _myTrainersLockAsync.LockAsync())
            {
                myTrainers = new List<Trainer>(_myTrainers);
            }

            foreach (var trainer in myTrainers.OrEmpty())
            {
                // One awaited query per held trainer, run one after another.
                var numberOfPlayersWithValidSetupIncludingPending = await dmPlayers.GetNumPlayersWithValidSetupIncludingPendingAssignedToTrainerAsync(trainer.Id);
                if (numberOfPlayersWithValidSetupIncludingPending > 0)
                {
                    numAssignedTrainers++;
                    numTrainingPlayers += numberOfPlayersWithValidSetupIncludingPending;
                    totalTrainerSalary += trainer.Salary;
                }
            }

            return (numAssignedTrainers, totalTrainerSalary, numTrainingPlayers);
        }

        /// <summary>
        /// Every tab flag requires unlocked training, and the training sub-menu also requires at
        /// least one trainer.
        /// </summary>
        private void OnTabChanged()
        {
            UpdateMainMenuLinkColors();

            ShouldShowTrainingTab = _currentTabId == TabIdTraining && HasUnlockedTraining;
            ShouldShowTrainingSubMenu = _currentTabId == TabIdTraining && HasUnlockedTraining && HasTrainers;
            ShouldShowMyTrainersTab = _currentTabId == TabIdMyTrainers && HasUnlockedTraining;
            ShouldShowHireTrainerTab = _currentTabId == TabIdHire && HasUnlockedTraining;
            // The && short-circuits before _clubInfo is read unless the health club tab is open
            // and training is unlocked; within this class, that state is only reached after
            // _clubInfo is assigned.
            ShouldShowHealthClubTab = IsOnTabHealthClub() && HasUnlockedTraining && _clubInfo.HasUnlockedHealthClub;
            ShouldShowNotUnlockedHealthClub = IsOnTabHealthClub() && HasUnlockedTraining && !_clubInfo.HasUnlockedHealthClub;
        }

        /// <summary>
        /// The current tab's link turns green and the rest keep the link color; while the id is
        /// still -1, all four keep the link color.
        /// </summary>
        private void UpdateMainMenuLinkColors()
        {
            ColorTraining = _currentTabId == TabIdTraining ? Styling.ColorGreen : Styling.LinkColor;
            ColorMyTrainers = _currentTabId == TabIdMyTrainers ? Styling.ColorGreen : Styling.LinkColor;
            ColorHireTrainer = _currentTabId == TabIdHire ? Styling.ColorGreen : Styling.LinkColor;
            ColorHealthClub = _currentTabId == TabIdHealthClub ? Styling.ColorGreen : Styling.LinkColor;
        }
    }
}
