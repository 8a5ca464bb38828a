/*
 * Derives the roster screen's rating headers, squad capacity state, auto-assign availability and
 * first-match tutorial hints from club info and the player list. Club info changes cache the club
 * info and refresh capacity fields; new player list copies rebuild the line-up from shirts 1 to 11
 * and refresh auto-assign. Both handlers then recompute size text, tutorial hint and rating
 * averages from a fresh player list copy. Each handler runs under its own async lock, so repeated
 * events of one kind queue while the two kinds can interleave; the text and tutorial updates also
 * take plain locks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nito.AsyncEx;
using Sidelines.App.DisplayManager.Base;
using Sidelines.App.Domain;
using Sidelines.App.Extensions;
using Sidelines.ViewModels;


namespace Sidelines.App.DisplayManager.Roster
{
    public class DmRoster : DmBase
    {
        /// <summary>
        /// Set only by OnUpdatedClubInfo after its checks; while null, size text and tutorial
        /// updates do nothing.
        /// </summary>
        private ClubInfoVm                  _clubInfo;
        /// <summary>
        /// Players wearing shirts 1 to 11, rebuilt on each new player list; null until the first
        /// one arrives.
        /// </summary>
        private List<PlayerVm>              _lineUp;
        /// <summary>
        /// Separate locks: each serializes runs of its own handler only, not one handler against
        /// the other.
        /// </summary>
        private readonly AsyncLock          _asyncLockOnUpdatedClubInfo = new AsyncLock();
        private readonly AsyncLock          _asyncLockOnNewPlayerListCopyAvailable = new AsyncLock();
        
        private bool                        _shouldEnableAutoAssign;
        
        private string                      _tutorialAssignShirtsHelpText;
        private bool                        _shouldShowTutorialAssignShirtsHelp;
        private readonly object             _lockTutorialAssignShirtsHelp = new object();
        
        private int                         _squadCapacity;
        private int                         _squadCapacityIncreaseCost;

        private string                      _headerSquadRatingValueText;
        private string                      _headerLineUpRatingValueText;
        private string                      _squadSizeAndCapText;
        private readonly object             _lockSquadSizeAndCap = new object();

        private bool                        _isSquadCapacityLimitReached;
        private bool                        _showUpgradeSquadSizeIcon;
        
        private bool                        _shouldShowGoToMatchButton;

        
        public DmRoster()
        {
            Data.OnClubInfoChanged += (sender, args) => OnUpdatedClubInfo();
            Data.OnNewPlayerListCopyAvailable += (sender, args) => OnNewPlayerListCopyAvailable();

            // Pausing or resuming the custom rating only changes averages, so only those are
            // recomputed; with no list passed, a fresh copy is built.
            Pref.OnToggleCustomRatingPaused += (sender, args) =>
             {
                 UpdateSquadAndLineUpAvg();
             };
        }


        /// <summary>
        /// Club info lacking tactics or a manager name is ignored, leaving all previously cached
        /// values as they were.
        /// </summary>
        private async void OnUpdatedClubInfo()
        {
            using (await _asyncLockOnUpdatedClubInfo.LockAsync())
            {
                ClubInfoVm clubInfo = Data?.ClubInfo;
                if (clubInfo?.Tactics == null || clubInfo.ManagerName.IsEmpty())
                {
                    return;
                }

                // Not deep copies - so do not modify these.
                _clubInfo = clubInfo;
                SquadCapacity = clubInfo.MaxNumPlayersInSquad;
                SquadCapacityIncreaseCost = clubInfo.MaxNumPlayersInSquadIncreaseTokenCost;
                // 40 is the hard cap: MaxNumPlayersInSquad of 40 sets the flag and hides the
                // upgrade icon, 39 shows it.
                IsSquadCapacityLimitReached = clubInfo.MaxNumPlayersInSquad >= 40;
                ShowUpgradeSquadSizeIcon = !IsSquadCapacityLimitReached;
                ShouldShowGoToMatchButton = clubInfo.NumGamesPlayed > 0;

                // The line-up average still uses the _lineUp cached by
                // OnNewPlayerListCopyAvailable, which may be older than this list.
                var playerList = await BuildPlayerListCopyAsync();
                UpdateSquadSizeAndCapText(playerList); 
                UpdateTutorialAssignShirtsHelp(playerList);
                UpdateSquadAndLineUpAvg(playerList);
            }
        }


        private async void OnNewPlayerListCopyAvailable()
        {
            using (await _asyncLockOnNewPlayerListCopyAvailable.LockAsync())
            {
                var playerList = await BuildPlayerListCopyAsync();
                // Shirts 1 through 11 inclusive; a player on shirt 12 counts for the squad average
                // only.
                _lineUp = playerList.Where(p => p.CurrentRosterNumber is >= 1 and <= 11).ToList();
                // Checked before ShouldEnableAutoAssign is updated, so it compares against the
                // previous state: going from 3 to 4 notifies, while jumping from 3 to 5 enables
                // auto-assign without the message.
                if (!ShouldEnableAutoAssign && _lineUp.Count == 4)
                {
                    Toolkit.NotifySuccess("Action: 'Auto-assign' enabled");
                }

                // At least four line-up players are needed for auto-assign.
                ShouldEnableAutoAssign = _lineUp.Count >= 4;
                UpdateSquadAndLineUpAvg(playerList);
                UpdateSquadSizeAndCapText(playerList);
                UpdateTutorialAssignShirtsHelp(playerList);
            }
        }


        /// <summary>
        /// Async void, so callers do not wait for it. Averages use
        /// DmCustomRating.CustomRatingOrDefault per player, e.g. ratings 60 and 70 give 65; an
        /// empty list gives 0.
        /// </summary>
        private async void UpdateSquadAndLineUpAvg(List<PlayerVm> playerList = null)
        {
            if (playerList == null)
            {
                playerList = await BuildPlayerListCopyAsync();
            }

            var squadAvg = playerList.HasItems() ? playerList.Average(DmCustomRating.CustomRatingOrDefault) : 0;
            HeaderSquadRatingValueText = squadAvg.NiceNumber();

            var lineUpAvg = _lineUp.HasItems() ? _lineUp.Average(DmCustomRating.CustomRatingOrDefault) : 0;
            HeaderLineUpRatingValueText = lineUpAvg.NiceNumber();
        }
        
        
        /// <summary>
        /// Writes only when club info is cached and the list has players, otherwise the previous
        /// text stays; e.g. 18 players with a cap of 25 gives "18 of 25".
        /// </summary>
        private void UpdateSquadSizeAndCapText(List<PlayerVm> playerList)
        {
            lock (_lockSquadSizeAndCap)
            {
                if (_clubInfo != null && playerList.HasItems())
                {
                    SquadSizeAndCapText = $"{playerList.Count} of {_clubInfo.MaxNumPlayersInSquad}";
                }
            }
        }

        
        private void UpdateTutorialAssignShirtsHelp(List<PlayerVm> playerList)
        {
            // Once any game is played the tutorial stops updating, and the flag keeps whatever it
            // was last set to.
            if (_clubInfo?.NumGamesPlayed > 0)
            {
                return;
            }
            
            lock (_lockTutorialAssignShirtsHelp)
            {
                if (_clubInfo != null && playerList.HasItems())
                {
                    //--- These two help messages should be presented sequentially, so that when the user completes the first one (i.e.,
                    //    assigns a player to shirt 01), the second one appears (i.e., Great! now assign a defender to shirt 02).
                    var shouldShowHelpAssignGoalkeeper = playerList.All(p => p.CurrentRosterNumber != 1);
                    // E.g. nobody on shirt 1 gives the goalkeeper hint; someone on 1 but nobody on
                    // 2 gives the defender hint; both taken sets the flag false and leaves the
                    // text unchanged.
                    var shouldShowHelpAssignDefender = !shouldShowHelpAssignGoalkeeper 
                        && playerList.All(p => p.CurrentRosterNumber != 2);

                    ShouldShowTutorialAssignShirtsHelp = shouldShowHelpAssignGoalkeeper || shouldShowHelpAssignDefender;
                    if (ShouldShowTutorialAssignShirtsHelp)
                    {
                        TutorialAssignShirtsHelpText = shouldShowHelpAssignGoalkeeper
                            ? "Click shirt number 01 and then a player name to assign him the goalkeeper role"
                            : shouldShowHelpAssignDefender
                                ? "Great! Now assign shirt 02 to a defender"
                                : string.Empty;
                    }
                }
            }
        }
        
        
        public bool ShouldEnableAutoAssign
        {
            get => _shouldEnableAutoAssign;      
            set => SetProperty(ref _shouldEnableAutoAssign, value);
        }

        
        public string TutorialAssignShirtsHelpText
        {
            get => _tutorialAssignShirtsHelpText;      
            set => SetProperty(ref _tutorialAssignShirtsHelpText, value);
        }

        
        public bool ShouldShowTutorialAssignShirtsHelp
        {
            get => _shouldShowTutorialAssignShirtsHelp;      
            set => SetProperty(ref _shouldShowTutorialAssignShirtsHelp, value);
        }
        
        
        public int SquadCapacity
        {
            get => _squadCapacity;      
            set => SetProperty(ref _squadCapacity, value);
        }
        
        
        public int SquadCapacityIncreaseCost
        {
            get => _squadCapacityIncreaseCost;      
            set => SetProperty(ref _squadCapacityIncreaseCost, value);
        }
        
        
        /// <summary>
        /// Filled by UpdateSquadAndLineUpAvg from the squad average, and the next property from the
        /// line-up average.
        /// </summary>
        public string HeaderSquadRatingValueText
        {
            get => _headerSquadRatingValueText;      
            set => SetProperty(ref _headerSquadRatingValueText, value);
        }

        
        public string HeaderLineUpRatingValueText
        {
            get => _headerLineUpRatingValueText;      
            set => SetProperty(ref _headerLineUpRatingValueText, value);
        }
        

        public string SquadSizeAndCapText
        {
            get => _squadSizeAndCapText;      
            set => SetProperty(ref _squadSizeAndCapText, value);
        }

        
        /// <summary>
        /// OnUpdatedClubInfo sets ShowUpgradeSquadSizeIcon to the opposite of this value.
        /// </summary>
        public bool IsSquadCapacityLimitReached
        {
            get => _isSquadCapacityLimitReached;      
            set => SetProperty(ref _isSquadCapacityLimitReached, value);
        }

        
        public bool ShowUpgradeSquadSizeIcon
        {
            get => _showUpgradeSquadSizeIcon;      
            set => SetProperty(ref _showUpgradeSquadSizeIcon, value);
        }

        
        /// <summary>
        /// Set true by OnUpdatedClubInfo once the club has played at least one game.
        /// </summary>
        public bool ShouldShowGoToMatchButton
        {
            get => _shouldShowGoToMatchButton;      
            set => SetProperty(ref _shouldShowGoToMatchButton, value);
        }
    }
}
