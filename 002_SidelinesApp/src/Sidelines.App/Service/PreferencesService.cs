/*
 * Keeps the app's settings, tutorial progress, account and server details, and cached collections
 * in the Xamarin.Essentials Preferences key-value store. Each property's getter reads its key with
 * a fixed default, and its setter writes straight back to the store. Simple values map to one key
 * each. Lists, sets and records are turned into JSON strings through JsonTools and rebuilt on
 * every read, with a fresh empty object returned when rebuilding fails. Some setters raise an
 * event after writing so views can refresh, and the rating-history setter also notifies Data.
 * Apart from event subscriptions, the instance holds no state: the store is the shared state, so
 * key strings must stay unchanged for values saved in earlier runs to stay readable.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Sidelines.App.Domain;
using Sidelines.App.Extensions;
using Sidelines.Shared;
using Xamarin.Essentials;
using Sidelines.ViewModels;

namespace Sidelines.App.Service
{
    /// <summary>
    /// Every access goes to the store and nothing is cached. Two instances therefore see the same
    /// values. A value read once is a snapshot and does not follow later writes.
    /// </summary>
    public class PreferencesService : ServiceBase, IPreferencesService
    {

        /// <summary>
        /// Public so other code can read or remove the same key directly. Changing the string makes
        /// the launch id saved by earlier runs unreachable.
        /// </summary>
        public const string PrefKeyLatestLaunchId = "LatestLaunchId";

        #region Events

        /// <summary>
        /// Each event here is raised with a null sender and null EventArgs, after the new value has
        /// been written. Handlers must re-read the property instead of inspecting the arguments. No
        /// old-versus-new comparison is made, so assigning the same value again still raises the
        /// event.
        /// </summary>
        public event EventHandler OnPubWidgetPropsChanged;
        public event EventHandler OnDisableTutorialChanged;
        public event EventHandler OnHideRecentTransfersWidgetChanged;
        public event EventHandler OnToggleRosterStars;
        public event EventHandler OnToggleShowPlayerPerfColumn;
        public event EventHandler OnToggleCustomRatingPaused;
        /// <summary>
        /// Raised by PubMaxNumEntriesToShow and by four of the five pub hide flags. PubHidePopIns
        /// and MutedPublicManagerGuids write without raising it.
        /// </summary>
        public event EventHandler OnPubFilterPrefChanged;

        #endregion

        #region "App" State

        public int CustomThePubWidgetHeight
        {
            get
            {
                // Returns 0 when nothing has been saved under this key.
                return Preferences.Get("CustomThePubWidgetHeight", 0);
            }
            set
            {
                // Only the setter runs the AtLeast(0).AtMost(10) chain before storing. The getter
                // applies nothing to what it reads, so a value that reached this key without going
                // through this setter is returned as stored.
                Preferences.Set("CustomThePubWidgetHeight", value.
                    AtLeast(0).AtMost(10));
            }
        }

        public bool CustomRatingNormalize
        {
            get
            {
                return Preferences.Get("CustomRatingNormalize", false);
            }
            set
            {
                Preferences.Set("CustomRatingNormalize", value);
            }
        }

        public bool CustomRatingWeightByMastery
        {
            get
            {
                // Unlike CustomRatingNormalize, the fallback here is true, so a fresh install
                // reads true until the user writes false.
                return Preferences.Get("CustomRatingWeightByMastery", true);
            }
            set
            {
                Preferences.Set("CustomRatingWeightByMastery", value);
            }
        }

        public bool HasMailedD1TeamAboutSeasonMissions
        {
            get
            {
                return Preferences.Get("HasMailedD1TeamAboutSeasonMissions", false);
            }
            set
            {
                Preferences.Set("HasMailedD1TeamAboutSeasonMissions", value);
            }
        }

        public string LatestLaunchId
        {
            get
            {
                // An empty string stands for no launch id saved yet. The key comes from the public
                // constant so outside readers match it.
                return Preferences.Get(PrefKeyLatestLaunchId, string.Empty);
            }
            set
            {
                Preferences.Set(PrefKeyLatestLaunchId, value);
            }
        }

        public double MatchPlayerViewArrowOpacity
        {
            get
            {
                // Returns 0.175 until a value is written. The setter stores any double as given,
                // with no bounds.
                return Preferences.Get("MatchPlayerViewArrowOpacity", 0.175);
            }
            set
            {
                Preferences.Set("MatchPlayerViewArrowOpacity", value);
            }
        }

        public bool IsMatchPlayerViewSelected
        {
            get
            {
                return Preferences.Get("IsMatchPlayerViewSelected", true);
            }
            set
            {
                Preferences.Set("IsMatchPlayerViewSelected", value);
            }
        }

        public bool DisableInternetConnectionDownNotification
        {
            get
            {
                return Preferences.Get("DisableInternetConnectionDownNotification", false);
            }
            set
            {
                Preferences.Set("DisableInternetConnectionDownNotification", value);
            }
        }

        public bool ShowGoToMatchButtonAtTacticsPage
        {
            get
            {
                return Preferences.Get("ShowGoToMatchButtonAtTacticsPage", false);
            }
            set
            {
                Preferences.Set("ShowGoToMatchButtonAtTacticsPage", value);
            }
        }

        public int PlayerStatTogglerPrefIndex
        {
            get
            {
                // Returns 0 until set, and the setter stores any int, so callers that index with
                // it must check the range themselves.
                return Preferences.Get("PlayerStatTogglerPrefIndex", 0);
            }
            set
            {
                Preferences.Set("PlayerStatTogglerPrefIndex", value);
            }
        }

        /// <summary>
        /// Used only as the getter's fallback. Changing it affects just the users who never saved
        /// their own value.
        /// </summary>
        private const int DefaultPubMaxNumEntriesToShow = 50;

        public int PubMaxNumEntriesToShow
        {
            get
            {
                return Preferences.Get("PubMaxNumEntriesToShow", DefaultPubMaxNumEntriesToShow);
            }
            set
            {
                // Stored before the event fires, so a subscriber that reads PubMaxNumEntriesToShow
                // sees the new count. No bounds are applied, so zero or negative numbers are
                // stored as given.
                Preferences.Set("PubMaxNumEntriesToShow", value);
                OnPubFilterPrefChanged?.Invoke(sender: null, e: null);
            }
        }

        public bool ThePubEnableAutoScroll
        {
            get
            {
                return Preferences.Get("ThePubEnableAutoScroll", true);
            }
            set
            {
                Preferences.Set("ThePubEnableAutoScroll", value);
            }
        }

        public bool HasWarnedTrainingNotFree
        {
            get
            {
                // Reads false until something writes true, and nothing here resets it afterwards.
                return Preferences.Get("HasWarnedTrainingNotFree", false);
            }
            set
            {
                Preferences.Set("HasWarnedTrainingNotFree", value);
            }
        }

        public bool HasOpenedCustomizeRatingDialog
        {
            get
            {
                return Preferences.Get("HasOpenedCustomizeRatingDialog", false);
            }
            set
            {
                Preferences.Set("HasOpenedCustomizeRatingDialog", value);
            }
        }

        public bool HasOpenedPlayerView
        {
            get
            {
                return Preferences.Get("HasOpenedPlayerView", false);
            }
            set
            {
                Preferences.Set("HasOpenedPlayerView", value);
            }
        }

        public bool IsCustomRatingPaused
        {
            get
            {
                // The fallback is true, so a fresh install reads as paused until the setter writes
                // false.
                return Preferences.Get("IsCustomRatingPaused", true);
            }
            set
            {
                Preferences.Set("IsCustomRatingPaused", value);
                // Raised after the write so handlers reading IsCustomRatingPaused get the value
                // just stored.
                OnToggleCustomRatingPaused?.Invoke(sender: null, e: null);
            }
        }

        public bool HidePubWidget
        {
            get
            {
                return Preferences.Get("HidePubWidget", false);
            }
            set
            {
                Preferences.Set("HidePubWidget", value);
                // Raised on every assignment, even when the flag did not change.
                OnPubWidgetPropsChanged?.Invoke(sender: null, e: null);
            }
        }

        public bool HideRecentTransfersWidget
        {
            get
            {
                return Preferences.Get("HideRecentTransfersWidget", false);
            }
            set
            {
                Preferences.Set("HideRecentTransfersWidget", value);
                // Same pattern as HidePubWidget, but with its own event, so subscribers of one
                // widget event are not woken by the other.
                OnHideRecentTransfersWidgetChanged?.Invoke(sender: null, e: null);
            }
        }

        public int MarketSortMode
        {
            get
            {
                return Preferences.Get("MarketSortMode", 1);
            }
            set
            {
                Preferences.Set("MarketSortMode", value);
            }
        }

        public bool ConfirmCamp
        {
            get
            {
                return Preferences.Get("ConfirmCamp", true);
            }
            set
            {
                Preferences.Set("ConfirmCamp", value);
            }
        }

        public bool ConfirmTraining
        {
            get
            {
                return Preferences.Get("ConfirmTraining", true);
            }
            set
            {
                Preferences.Set("ConfirmTraining", value);
            }
        }

        public bool AutoBattlerHasReadInfo
        {
            get
            {
                return Preferences.Get("AutoBattlerHasReadInfo", false);
            }
            set
            {
                Preferences.Set("AutoBattlerHasReadInfo", value);
            }
        }

        public int AutoBattlerMatchMinEnergy
        {
            get
            {
                return Preferences.Get("AutoBattlerMatchMinEnergy", 101);
            }
            set
            {
                Preferences.Set("AutoBattlerMatchMinEnergy", value);
            }
        }

        public bool AutoBattlerMatchEnabled
        {
            get
            {
                return Preferences.Get("AutoBattlerMatchEnabled", false);
            }
            set
            {
                Preferences.Set("AutoBattlerMatchEnabled", value);
            }
        }


        #endregion

        #region "Game" State

        public Guid ManagerId
        {
            get
            {
                // Preferences.Get with a null default yields null when the key is missing, and
                // Guid.TryParse returns false for null or malformed text. Either case returns
                // Guid.Empty instead of throwing. For example, stored text "abc" gives TryParse
                // false, so the getter returns Guid.Empty.
                bool isValidForStorageOnServer = Guid.TryParse(Preferences.Get("ManagerId", defaultValue: null),
                    out Guid result);
                return !isValidForStorageOnServer
                    ? Guid.Empty
                    : result;
            }
            set
            {
                // Stored as the Guid's standard string form, which Guid.TryParse in the getter
                // reads back to the same Guid.
                Preferences.Set("ManagerId", value.ToString());
            }
        }

        public string AccountEmail
        {
            get
            {
                return Preferences.Get("AccountEmail", string.Empty);
            }
            set
            {
                Preferences.Set("AccountEmail", value);
            }
        }

        public string ServerHost
        {
            get
            {
                // The key "GameServerId" differs from the property name. Keep it as is, or hosts
                // saved under it by earlier runs will no longer be found.
                return Preferences.Get("GameServerId", string.Empty);
            }
            set
            {
                Preferences.Set("GameServerId", value);
            }
        }

        public string HubHost
        {
            get
            {
                // Falls back to a fixed host string when none has been saved. The setter stores
                // any string without checking its form.
                return Preferences.Get("HubHost", "https://game-hub.example");
            }
            set
            {
                Preferences.Set("HubHost", value);
            }
        }

        public string DefaultServerHost
        {
            get
            {
                // The fallback comes from SharedConsts, so changing that constant changes the
                // result only for users who never stored their own host.
                return Preferences.Get("DefaultServerHost", SharedConsts.Servers.ServerHostEuropeWest1);
            }
            set
            {
                Preferences.Set("DefaultServerHost", value);
            }
        }

        public long PlayedTimeUtcTicksOfLastTournamentMatchOfferedToDisplay
        {
            get
            {
                // Returns 0 when no ticks have been stored, which compares as earlier than any
                // real UTC tick count.
                return Preferences.Get("PlayedTimeUtcTicksOfLastTournamentMatchOfferedToDisplay", 0L);
            }
            set
            {
                Preferences.Set("PlayedTimeUtcTicksOfLastTournamentMatchOfferedToDisplay", value);
            }
        }

        public DateTime LastReclaimCodeValidUntil
        {
            get
            {
                // DateTime.MinValue is the fallback when nothing is stored. It compares as earlier
                // than any real time, so a check against the current time finds it already past.
                return Preferences.Get("LastReclaimCodeValidUntil", DateTime.MinValue);
            }
            set
            {
                Preferences.Set("LastReclaimCodeValidUntil", value);
            }
        }

        public string LastReclaimCodeInfo
        {
            get
            {
                // An empty string stands for no saved info, and the same holds for the associated
                // email below.
                return Preferences.Get("LastReclaimCodeInfo", string.Empty);
            }
            set
            {
                Preferences.Set("LastReclaimCodeInfo", value);
            }
        }

        public string LastReclaimCodeAssociatedEmail
        {
            get
            {
                return Preferences.Get("LastReclaimCodeAssociatedEmail", string.Empty);
            }
            set
            {
                Preferences.Set("LastReclaimCodeAssociatedEmail", value);
            }
        }
        #endregion

        #region "Tutorial" State

        public bool DisableTutorial
        {
            get
            {
                return Preferences.Get("DisableTutorial", false);
            }
            set
            {
                Preferences.Set("DisableTutorial", value);
                // Raised after the write, so handlers see the new DisableTutorial value. The
                // individual Tutorial flags below raise nothing when they change.
                OnDisableTutorialChanged?.Invoke(sender: null, e: null);
            }
        }

        /// <summary>
        /// Every Tutorial flag here falls back to true until written, so a fresh install reads all
        /// of them as true.
        /// </summary>
        public bool TutorialAssignRoster
        {
            get
            {
                return Preferences.Get("TutorialAssignRoster", true);
            }
            set
            {
                Preferences.Set("TutorialAssignRoster", value);
            }
        }

        public bool TutorialAdjustWageBudget
        {
            get
            {
                // The stored key is "TutorialAdjustSalaryBudget", not the property name. Renaming
                // it would lose the state saved by earlier runs.
                return Preferences.Get("TutorialAdjustSalaryBudget", true);
            }
            set
            {
                Preferences.Set("TutorialAdjustSalaryBudget", value);
            }
        }

        public bool TutorialTacticsPlaystyles
        {
            get
            {
                // Reads and writes the key "TutorialVisitTactics", which differs from the property
                // name. Keep the string for saved values to stay reachable.
                return Preferences.Get("TutorialVisitTactics", true);
            }
            set
            {
                Preferences.Set("TutorialVisitTactics", value);
            }
        }

        public bool TutorialPlayAMatch
        {
            get
            {
                return Preferences.Get("TutorialPlayAMatch", true);
            }
            set
            {
                Preferences.Set("TutorialPlayAMatch", value);
            }
        }

        public bool TutorialViewLeague
        {
            get
            {
                return Preferences.Get("TutorialViewLeague", true);
            }
            set
            {
                Preferences.Set("TutorialViewLeague", value);
            }
        }

        public bool TutorialViewLeagueRewards
        {
            get
            {
                return Preferences.Get("TutorialViewLeagueRewards", true);
            }
            set
            {
                Preferences.Set("TutorialViewLeagueRewards", value);
            }
        }

        public bool TutorialAdjustTicketPrice
        {
            get
            {
                return Preferences.Get("TutorialAdjustTicketPrice", true);
            }
            set
            {
                Preferences.Set("TutorialAdjustTicketPrice", value);
            }
        }

        public bool TutorialLearnEnergy
        {
            get
            {
                return Preferences.Get("TutorialLearnEnergy", true);
            }
            set
            {
                Preferences.Set("TutorialLearnEnergy", value);
            }
        }

        public bool TutorialClaimFreeTokens
        {
            get
            {
                return Preferences.Get("TutorialClaimFreeTokens", true);
            }
            set
            {
                Preferences.Set("TutorialClaimFreeTokens", value);
            }
        }

        public bool TutorialRenamePlayer
        {
            get
            {
                return Preferences.Get("TutorialRenamePlayer", true);
            }
            set
            {
                Preferences.Set("TutorialRenamePlayer", value);
            }
        }

        public bool TutorialClaimAMerit
        {
            get
            {
                return Preferences.Get("TutorialClaimAMerit", true);
            }
            set
            {
                Preferences.Set("TutorialClaimAMerit", value);
            }
        }

        public bool TutorialLearnAboutTicketPricing
        {
            get
            {
                return Preferences.Get("TutorialLearnAboutTicketPricing", true);
            }
            set
            {
                Preferences.Set("TutorialLearnAboutTicketPricing", value);
            }
        }

        public bool TutorialSquadLineUp
        {
            get
            {
                return Preferences.Get("TutorialSquadLineUp", true);
            }
            set
            {
                Preferences.Set("TutorialSquadLineUp", value);
            }
        }

        public bool TutorialDeleteAllMessages
        {
            get
            {
                // The last Tutorial flag. Like the others, it raises no event and defaults to
                // true.
                return Preferences.Get("TutorialDeleteAllMessages", true);
            }
            set
            {
                Preferences.Set("TutorialDeleteAllMessages", value);
            }
        }

        #endregion

        #region "Match" State

        public bool EnableGoalVibration
        {
            get
            {
                // Match display flags in this region default to false unless shown otherwise, and
                // they raise no events except EnableRosterStars and ShowPlayerPerfColumn.
                return Preferences.Get("EnableGoalVibration", false);
            }
            set
            {
                Preferences.Set("EnableGoalVibration", value);
            }
        }

        public bool DisableGoalFlashing
        {
            get
            {
                return Preferences.Get("DisableGoalFlashing", false);
            }
            set
            {
                Preferences.Set("DisableGoalFlashing", value);
            }
        }

        public bool PostMatchShowFullScorerLists
        {
            get
            {
                return Preferences.Get("PostMatchShowFullScorerLists", false);
            }
            set
            {
                Preferences.Set("PostMatchShowFullScorerLists", value);
            }
        }

        public bool PostMatchLeaveTheLightsOn
        {
            get
            {
                return Preferences.Get("PostMatchLeaveTheLightsOn", false);
            }
            set
            {
                Preferences.Set("PostMatchLeaveTheLightsOn", value);
            }
        }

        public bool DisableVibrations
        {
            get
            {
                return Preferences.Get("DisableVibrations", false);
            }
            set
            {
                Preferences.Set("DisableVibrations", value);
            }
        }

        public bool EnableRosterStars
        {
            get
            {
                return Preferences.Get("EnableRosterStars", false);
            }
            set
            {
                Preferences.Set("EnableRosterStars", value);
                // Raised after the write, so a roster view can re-read EnableRosterStars and
                // redraw.
                OnToggleRosterStars?.Invoke(sender: null, e: null);
            }
        }

        public bool ShowPlayerPerfColumn
        {
            get
            {
                return Preferences.Get("ShowPlayerPerfColumn", false);
            }
            set
            {
                Preferences.Set("ShowPlayerPerfColumn", value);
                // Raised after the write. Subscribers re-read ShowPlayerPerfColumn to learn the
                // new state.
                OnToggleShowPlayerPerfColumn?.Invoke(sender: null, e: null);
            }
        }

        public bool HighlightLineUpInDataView
        {
            get
            {
                return Preferences.Get("HighlightLineUpInDataView", false);
            }
            set
            {
                Preferences.Set("HighlightLineUpInDataView", value);
            }
        }

        public bool EnableRosterFullNames
        {
            get
            {
                return Preferences.Get("EnableRosterFullNames", false);
            }
            set
            {
                Preferences.Set("EnableRosterFullNames", value);
            }
        }

        public bool EnableRosterExtraRoles
        {
            get
            {
                // Falls back to true, unlike the neighbouring roster flags, which fall back to
                // false.
                return Preferences.Get("EnableRosterExtraRoles", true);
            }
            set
            {
                Preferences.Set("EnableRosterExtraRoles", value);
            }
        }

        public int MatchSpeed
        {
            get
            {
                // AtLeast(1) runs on both the read and the write. The fallback of 125 passes
                // through it on read, and so does any value placed under this key by other code.
                return Preferences.Get("MatchSpeed", 125).AtLeast(1);
            }
            set
            {
                // Filtering again on write keeps what is stored consistent with what the getter
                // hands out.
                Preferences.Set("MatchSpeed", value.AtLeast(1));
            }
        }

        public int DeviceTotalRam
        {
            get
            {
                // Returns 0 when no RAM figure has been recorded, so callers can tell "unknown"
                // from a measured value.
                return Preferences.Get("DeviceTotalRam", 0);
            }
            set
            {
                Preferences.Set("DeviceTotalRam", value);
            }
        }

        public int LastMatchEvtIdxSeen
        {
            get
            {
                // The stored key is "LastMatchEvtNumSeen", which differs from the property name.
                // Keep it for saved progress to stay readable.
                return Preferences.Get("LastMatchEvtNumSeen", 0);
            }
            set
            {
                Preferences.Set("LastMatchEvtNumSeen", value);
            }
        }

        #endregion

        #region "Market" State

        public int LastUsedMarketVitalityFilterValue
        {
            get
            {
                // Falls back to 85 when unset. Only the setter runs the AtLeast(0).AtMost(100)
                // chain.
                return Preferences.Get("LastUsedMarketVitalityFilterValue", 85);
            }
            set
            {
                Preferences.Set("LastUsedMarketVitalityFilterValue", value.AtLeast(0).AtMost(100));
            }
        }

        public double LastUsedListingPriceMpOverSuggested
        {
            get
            {
                // Returns 1.00 until a value is written. The setter's AtLeast(0.01).AtMost(10.00)
                // chain is not applied on read.
                return Preferences.Get("LastUsedListingPriceMpOverSuggested", 1.00);
            }
            set
            {
                Preferences.Set("LastUsedListingPriceMpOverSuggested", value.AtLeast(0.01).AtMost(10.00));
            }
        }

        #endregion

        #region "Training" State

        public double Hsm
        {
            get
            {
                // Hsm and Wsm both fall back to 0 and are stored as given, with no bounds or
                // events.
                return Preferences.Get("Hsm", 0d);
            }
            set
            {
                Preferences.Set("Hsm", value);
            }
        }

        public double Wsm
        {
            get
            {
                return Preferences.Get("Wsm", 0d);
            }
            set
            {
                Preferences.Set("Wsm", value);
            }
        }

        #endregion

        #region "ContentNotification" State

        public string LastTournamentMatchNotifiedAbout
        {
            get
            {
                // An empty string stands for no tournament match recorded yet.
                return Preferences.Get("LastTournamentMatchNotifiedAbout", string.Empty);
            }
            set
            {
                Preferences.Set("LastTournamentMatchNotifiedAbout", value);
            }
        }

        public bool NotifyAboutStadiumUpgradeComplete
        {
            get
            {
                // The Notify flags in this region all fall back to true, so a fresh install has
                // each of them set.
                return Preferences.Get("NotifyAboutStadiumUpgradeComplete", true);
            }
            set
            {
                Preferences.Set("NotifyAboutStadiumUpgradeComplete", value);
            }
        }

        public bool NotifyAboutScoutingMissionComplete
        {
            get
            {
                return Preferences.Get("NotifyAboutScoutingMissionComplete", true);
            }
            set
            {
                Preferences.Set("NotifyAboutScoutingMissionComplete", value);
            }
        }

        public bool NotifyAboutSponsorDealExpiry
        {
            get
            {
                return Preferences.Get("NotifyAboutSponsorDealExpiry", true);
            }
            set
            {
                Preferences.Set("NotifyAboutSponsorDealExpiry", value);
            }
        }

        public bool NotifyAboutUpcomingTournamentMatch
        {
            get
            {
                return Preferences.Get("NotifyAboutUpcomingTournamentMatch", true);
            }
            set
            {
                Preferences.Set("NotifyAboutUpcomingTournamentMatch", value);
            }
        }

        public bool NotifyFreeTokensReady
        {
            get
            {
                return Preferences.Get("NotifyFreeTokensReady", true);
            }
            set
            {
                Preferences.Set("NotifyFreeTokensReady", value);
            }
        }

        public bool NotifyAboutFreeTrainingReady
        {
            get
            {
                return Preferences.Get("NotifyAboutFreeTrainingReady", true);
            }
            set
            {
                Preferences.Set("NotifyAboutFreeTrainingReady", value);
            }
        }

        public DailyMatchStats DailyMatchStats
        {
            get
            {
                // Reads the stored JSON (an empty string when the key is missing) and asks
                // JsonTools to rebuild it.
                bool isValidForLoading = JsonTools.
                    TryFromJson(Preferences.Get("DailyMatchStats", string.Empty),
                        out DailyMatchStats value);
                // When rebuilding reports failure, a fresh DailyMatchStats is returned instead of
                // the out value. Each read yields a new object, so changes to it are stored only
                // when it is assigned back through the setter.
                return !isValidForLoading
                    ? new DailyMatchStats()
                    : value;
            }
            set
            {
                // Assigning null is ignored and the previous stats stay stored, so null cannot be
                // used to clear them.
                if (value == null)
                {
                    return;
                }
                // If serialization fails, the setter also returns silently and the earlier JSON
                // stays in place.
                if (!JsonTools.TryToJson(value, out string result))
                {
                    return;
                }
                // Overwrites the whole JSON string. A partial update means read, change, then
                // assign the whole object back.
                Preferences.Set("DailyMatchStats", result);
            }
        }

        #endregion

        #region Match Rating History

        public PlayerMatchRatingHistory PlayerMatchRatingHistory
        {
            get
            {
                // Same read pattern as DailyMatchStats: missing or unreadable JSON gives a new
                // empty history.
                bool isValidForLoading = JsonTools.
                    TryFromJson(Preferences.Get("PlayerMatchRatingHistory", string.Empty),
                        out PlayerMatchRatingHistory value);
                return !isValidForLoading
                    ? new PlayerMatchRatingHistory()
                    : value;
            }
            set
            {
                if (value == null)
                {
                    // A null assignment changes nothing and sends no notification.
                    return;
                }
                if (!JsonTools.TryToJson(value, out string result))
                {
                    return;
                }

                Preferences.Set("PlayerMatchRatingHistory", result);
                // Runs only after a successful write, so listeners that re-read the history get
                // the JSON just stored. A skipped write skips the notification as well.
                Data.NotifyPlayerMatchRatingHistoryUpdated();
            }
        }

        public string ReplaysJson
        {
            get
            {
                // The key is "MatchReplaysJson". The raw string is passed through without parsing,
                // so callers own its format.
                return Preferences.Get("MatchReplaysJson", string.Empty);
            }
            set
            {
                Preferences.Set("MatchReplaysJson", value);
            }
        }

        #endregion

        #region "ThePub" State

        public bool HasThankedForSupport
        {
            get
            {
                return Preferences.Get("HasThankedForSupport", false);
            }
            set
            {
                Preferences.Set("HasThankedForSupport", value);
            }
        }

        public long PubChatSince
        {
            get
            {
                // Returns 0 until a value is stored. The setter writes any long as given.
                return Preferences.Get("PubChatSince", 0L);
            }
            set
            {
                Preferences.Set("PubChatSince", value);
            }
        }

        public string ReceivedPubChatEntriesJson
        {
            get
            {
                // Stored under "ReceivedPubChatEntries", not the property name. The text is kept
                // as raw JSON, and parsing is left to the caller.
                return Preferences.Get("ReceivedPubChatEntries", string.Empty);
            }
            set
            {
                Preferences.Set("ReceivedPubChatEntries", value);
            }
        }

        #endregion

        #region Autobattler and Tournament State

        public List<MatchRuleVm> MatchRules
        {
            get
            {
                // A missing or unreadable value gives an empty list rather than null.
                bool isValidForLoading = JsonTools.
                    TryFromJson(Preferences.Get("MatchRules", string.Empty),
                        out List<MatchRuleVm> value);
                return !isValidForLoading
                    ? new List<MatchRuleVm>()
                    : value;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                // On a serialization failure the previous rules stay stored and nothing is
                // reported to the caller.
                if (!JsonTools.TryToJson(value, out string result))
                {
                    return;
                }
                Preferences.Set("MatchRules", result);
            }
        }

        public long MatchRulesSetupSaveTimeUtcTicks
        {
            get
            {
                // Returns 0 when no save time has been recorded.
                return Preferences.Get("MatchRulesSetupSaveTimeUtcTicks", 0L);
            }
            set
            {
                Preferences.Set("MatchRulesSetupSaveTimeUtcTicks", value);
            }
        }

        public int HighestTournamentRoundToReveal
        {
            get
            {
                // Falls back to 6 until a value is written. The setter stores any int.
                return Preferences.Get("HighestTournamentRoundToReveal", 6);
            }
            set
            {
                Preferences.Set("HighestTournamentRoundToReveal", value);
            }
        }

        public long RevealTournamentFinalResultUntilUtcTicks
        {
            get   
            {
                // Returns 0 when nothing is stored, which is earlier than any real UTC tick count.
                return Preferences.Get("RevealTournamentFinalResultUntilUtcTicks", 0L);
            }
            set
            {
                Preferences.Set("RevealTournamentFinalResultUntilUtcTicks", value);
            }
        }

        #endregion

        public List<MessageVm> LocalMessages
        {
            get
            {
                bool isValidForLoading = JsonTools.
                    TryFromJson(Preferences.Get("LocalMessages", string.Empty),
                        out List<MessageVm> value);
                // The returned list is a new copy each time. Adding a message to it alone stores
                // nothing: assign the list back for the change to be kept.
                return !isValidForLoading
                    ? new List<MessageVm>()
                    : value;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                if (!JsonTools.TryToJson(value, out string result))
                {
                    return;
                }
                Preferences.Set("LocalMessages", result);
            }
        }

        public HashSet<Guid> FavoritePlayerGuids
        {
            get
            {
                // The stored key is "FavoritePlayerIds" while the property says Guids. Keep the
                // string for saved favorites to load.
                bool isValidForLoading = JsonTools.
                    TryFromJson(Preferences.Get("FavoritePlayerIds", string.Empty),
                        out HashSet<Guid> value);
                // Each read rebuilds a new set. To add a favorite, read the set, call Add, then
                // assign the set back. Calling Add on the returned set alone leaves the stored
                // JSON unchanged. Being a HashSet, adding a Guid that is already present leaves
                // the count as it was.
                return !isValidForLoading
                    ? new HashSet<Guid>()
                    : value;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                if (!JsonTools.TryToJson(value, out string result))
                {
                    return;
                }
                Preferences.Set("FavoritePlayerIds", result);
            }
        }

        public List<long> InitTimesMs
        {
            get
            {
                // Falls back to a new empty list when the stored JSON is missing or cannot be
                // rebuilt.
                bool isValidForLoading = JsonTools.
                    TryFromJson(Preferences.Get("InitTimesMs", string.Empty),
                        out List<long> value);
                return !isValidForLoading
                    ? new List<long>()
                    : value;
            }
            set
            {
                // Null is ignored, so the stored list can be emptied only by assigning an empty
                // list.
                if (value == null)
                {
                    return;
                }
                if (!JsonTools.TryToJson(value, out string result))
                {
                    return;
                }
                Preferences.Set("InitTimesMs", result);
            }
        }

        #region Pub Filter and Muting

        public HashSet<Guid> MutedPublicManagerGuids
        {
            get
            {
                // Same JSON round trip as FavoritePlayerGuids. This setter raises no
                // OnPubFilterPrefChanged, so views must re-read the set on their own after muting
                // someone.
                bool isValidForLoading = JsonTools.
                    TryFromJson(Preferences.Get("MutedPublicManagerGuids", string.Empty),
                        out HashSet<Guid> value);
                return !isValidForLoading
                    ? new HashSet<Guid>()
                    : value;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                if (!JsonTools.TryToJson(value, out string result))
                {
                    return;
                }
                Preferences.Set("MutedPublicManagerGuids", result);
            }
        }

        public bool PubHideRecruit
        {
            get
            {
                // Falls back to true, so recruit entries count as hidden on a fresh install.
                return Preferences.Get("PubHideRecruit", true);
            }
            set
            {
                Preferences.Set("PubHideRecruit", value);
                // Raised after the write so a filter subscriber reads the new flag when it
                // rebuilds the list.
                OnPubFilterPrefChanged?.Invoke(sender: null, e: null);
            }
        }

        public bool PubHideBuySell
        {
            get
            {
                return Preferences.Get("PubHideBuySell", true);
            }
            set
            {
                Preferences.Set("PubHideBuySell", value);
                OnPubFilterPrefChanged?.Invoke(sender: null, e: null);
            }
        }

        public bool PubHideManagerJoins
        {
            get
            {
                return Preferences.Get("PubHideManagerJoins", true);
            }
            set
            {
                Preferences.Set("PubHideManagerJoins", value);
                OnPubFilterPrefChanged?.Invoke(sender: null, e: null);
            }
        }

        public bool PubHideSystemTexts
        {
            get
            {
                // Unlike the three hide flags above, this one falls back to false.
                return Preferences.Get("PubHideSystemTexts", false);
            }
            set
            {
                Preferences.Set("PubHideSystemTexts", value);
                OnPubFilterPrefChanged?.Invoke(sender: null, e: null);
            }
        }

        public bool PubHidePopIns
        {
            get
            {
                return Preferences.Get("PubHidePopIns", false);
            }
            set
            {
                // Writes without raising OnPubFilterPrefChanged, so a view that filters on it will
                // not refresh until some other change raises that event.
                Preferences.Set("PubHidePopIns", value);
            }
        }

        #endregion
    }
}
