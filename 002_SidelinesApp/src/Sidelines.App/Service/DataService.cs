/*
 * Holds the latest copy of each data set the game server returns, and raises one event per set
 * when that copy is replaced. Each Update method awaits an Api call and keeps the previous copy,
 * raising nothing, unless the answer's ResultCode is Success; otherwise it stores the answer and
 * raises the matching event. GetStartPackage fills most sets in one call through the same private
 * setters. MyTeam and the mapped Tournament read ClubInfo, so GetStartPackage sets the club info
 * first. The state carried between calls is the seen chat ids, the last transfer id, the raw
 * tournament answer and the custom tournament group and branch. Handlers run synchronously on the
 * thread that raised the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Tournament;
using Sidelines.App.Extensions;
using Sidelines.App.Page;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Sidelines.ViewModels.InitData;

namespace Sidelines.App.Service
{
    /// <summary>
    /// Keeps the latest data retrieved from the game server, and tells the
    /// parts of the app listening for a data set when it has changed.
    /// </summary>
    public class DataService : ServiceBase
    {
        /// <summary>
        /// Guards the check-and-add on SeenChatEntryIds in UpdatePubChat, so two overlapping chat
        /// polls cannot both treat the same entry as new.
        /// </summary>
        private readonly object _chatLock = new object();
        /// <summary>
        /// The last successful raw tournament answer, kept so that a custom group or branch can be
        /// mapped again without another server call.
        /// </summary>
        private Tournament3InfoVm _tournamentInfo;
        /// <summary>
        /// The highest TransferId received so far, sent with each transfers request; it starts at 0
        /// and only moves when a non-empty list arrives.
        /// </summary>
        private int _lastRetrievedTransferId;

        #region Events

        /// <summary>
        /// Every event below is raised with EventArgs.Empty, except OnNewApiRequestDebugInfo, which
        /// carries ApiRequestArgs.
        /// </summary>
        public event EventHandler OnInitDataChanged;
        public event EventHandler OnClubInfoChanged;
        public event EventHandler OnPlayerListChanged;
        /// <summary>
        /// Raised only through NotifyNewPlayerListCopyAvailable, never by SetPlayerList.
        /// </summary>
        public event EventHandler OnNewPlayerListCopyAvailable;
        public event EventHandler OnPubInfoChanged;
        public event EventHandler OnPubChatChanged;
        public event EventHandler OnPubShouldCleanPopIns;
        public event EventHandler OnMyDivisionChanged;
        public event EventHandler OnRecentTransfersChanged;
        public event EventHandler OnSpotlightChanged;
        public event EventHandler OnTournamentChanged;
        public event EventHandler OnDailyChallengeChanged;
        public event EventHandler OnWeeklyChallengeChanged;
        public event EventHandler OnAssistantChanged;
        public event EventHandler OnSponsorDealChanged;
        public event EventHandler OnOffersChanged;
        public event EventHandler OnMatchRulesReceived;
        public event EventHandler OnTutorialFlagsChanged;
        public event EventHandler OnMessagesChanged;
        public event EventHandler OnNewMessage;
        public event EventHandler OnHistoricMatchListChanged;
        public event EventHandler OnNewFriendlyMatchSaved;
        public event EventHandler OnPlayerMatchRatingHistoryUpdated;
        public event EventHandler OnSmallViewDesired;
        public event EventHandler OnDismissInternetDownRequested;
        public event EventHandler OnNewApiRequestDebugInfo;

        #endregion

        #region Data

        /// <summary>
        /// Null until UpdateInitData gets a successful answer; a failed refresh keeps the previous
        /// value.
        /// </summary>
        public InitDataVm InitDataX { get; private set; }
        public ClubInfoVm ClubInfo { get; private set; }
        public PlayerListVm PlayerList { get; private set; }
        /// <summary>
        /// Taken from the server time in the player list answer, not from the device clock.
        /// </summary>
        public long PlayerListRetrievedUtcTicks { get; private set; }
        public PubEntryVm PubInfo { get; private set; }
        /// <summary>
        /// Grows for the lifetime of the service; nothing here removes ids.
        /// </summary>
        public HashSet<Guid> SeenChatEntryIds { get; } = new HashSet<Guid>();
        public DivisionVm DivisionVm { get; private set; }
        /// <summary>
        /// Null when the division has no teams, when no team has this club's public manager guid,
        /// or when ClubInfo is not set.
        /// </summary>
        public DivisionTeamVm MyTeam { get; private set; }
        public RecentTransfersVm RecentTransfers { get; private set; }
        public SpotlightExtVm SpotlightExt { get; private set; }
        /// <summary>
        /// Assigned only by MapTournament, from the raw answer plus any custom group and branch.
        /// </summary>
        public TournamentVm? Tournament { get; private set; }
        public Tournament3GroupVm TournamentCustomGroup { get; private set; }
        public Tournament3PlayoffsBranchVm TournamentCustomBranch { get; private set; }
        public DailyChallengeVm DailyChallenge { get; private set; }
        public WeeklyChallengeVm WeeklyChallenge { get; private set; }
        public MyAssistantInfoVm MyAssistant { get; private set; }
        public MySponsorDealVm MySponsorDeal { get; private set; }
        public OffersVm Offers { get; private set; }
        public bool IsMaintenance { get; private set; }
        public MaintenanceInfoVm MaintenanceInfo { get; private set; }
        /// <summary>
        /// A value of -1 means the last start package succeeded or none was requested; only
        /// GetStartPackage sets it.
        /// </summary>
        public int LastErrorResultCode { get; private set; } = -1;

        #endregion

        #region Start

        public async Task UpdateInitData()
        {
            var initData = await Api.GetInitData();
            if (initData?.ResultCode != ResultCode.Success)
                return;

            InitDataX = initData;
            // A MinValue server time means none was sent. Example: a device at 12:00:05 UTC and a
            // server at 12:00:00 give a TimeAheadOfServer of +5 seconds.
            if (initData.ServerTimeUtc > DateTime.MinValue)
            {
                Toolkit.TimeAheadOfServer = DateTime.UtcNow.Subtract(initData.ServerTimeUtc);
            }

            OnInitDataChanged?.Invoke(this, EventArgs.Empty);
        }

        public async Task GetStartPackage()
        {
            // Sends the match speed preference as a short, along with the app version and the
            // device's total RAM.
            var startPackage = await Api.GetStartPackage(Toolkit.VersionNumber, (short)Pref.MatchSpeed, Pref.DeviceTotalRam);

            // Success gives -1, any other code is kept as it is, and no answer at all gives 0.
            LastErrorResultCode = startPackage?.ResultCode == ResultCode.Success ? -1 : startPackage?.ResultCode ?? 0;

            // The boot reads the result code from the club info, also when the package failed
            await SetClubInfoAsync(startPackage?.ClubInfo ?? new ClubInfoVm
            {
                ResultCode = startPackage?.ResultCode ?? 0,
                Message = startPackage?.Message,
                MaintenanceInfo = startPackage?.MaintenanceInfo,
            });

            // On failure, ClubInfo has already been replaced and OnClubInfoChanged raised, but no
            // other set is touched.
            if (startPackage?.ResultCode != ResultCode.Success)
                return;

            // Set only for a successful package; on failure the earlier value stays.
            Toolkit.IsAppVersionOld = startPackage.IsAppVersionOld;

            if (startPackage.PlayerList != null)
                SetPlayerList(startPackage.PlayerList);

            // Runs after SetClubInfoAsync, so MyTeam is matched against the club just received.
            if (startPackage.MyDivision != null)
                SetMyDivision(startPackage.MyDivision);

            // Pub info, spotlight, challenges, assistant, sponsor deal and offers are stored
            // directly, without the private setters, and only when present in the package.
            if (startPackage.PubInfo != null)
            {
                PubInfo = startPackage.PubInfo;
                OnPubInfoChanged?.Invoke(this, EventArgs.Empty);
            }

            // SetRecentTransfers also ignores an empty list and keeps the previous transfers.
            if (startPackage.RecentTransfers != null)
                SetRecentTransfers(startPackage.RecentTransfers);

            if (startPackage.SpotlightExt != null)
            {
                SpotlightExt = startPackage.SpotlightExt;
                OnSpotlightChanged?.Invoke(this, EventArgs.Empty);
            }

            if (startPackage.TournamentInfo != null)
                SetTournamentInfo(startPackage.TournamentInfo);

            if (startPackage.DailyChallenge != null)
            {
                DailyChallenge = startPackage.DailyChallenge;
                OnDailyChallengeChanged?.Invoke(this, EventArgs.Empty);
            }

            if (startPackage.WeeklyChallenge != null)
            {
                WeeklyChallenge = startPackage.WeeklyChallenge;
                OnWeeklyChallengeChanged?.Invoke(this, EventArgs.Empty);
            }

            if (startPackage.MyAssistant != null)
            {
                MyAssistant = startPackage.MyAssistant;
                OnAssistantChanged?.Invoke(this, EventArgs.Empty);
            }

            if (startPackage.SponsorDeal != null)
            {
                MySponsorDeal = startPackage.SponsorDeal;
                OnSponsorDealChanged?.Invoke(this, EventArgs.Empty);
            }

            if (startPackage.Offers != null)
            {
                Offers = startPackage.Offers;
                OnOffersChanged?.Invoke(this, EventArgs.Empty);
            }

            // Keys 1 to 4 go with the Gk, Def, Mid and Att json in that order; nothing is passed
            // when App.DmCustomRating is null.
            App.DmCustomRating?.OnUpdatedCustomRatingJsonReceived(1, startPackage.CustomRatingGkJson);
            App.DmCustomRating?.OnUpdatedCustomRatingJsonReceived(2, startPackage.CustomRatingDefJson);
            App.DmCustomRating?.OnUpdatedCustomRatingJsonReceived(3, startPackage.CustomRatingMidJson);
            App.DmCustomRating?.OnUpdatedCustomRatingJsonReceived(4, startPackage.CustomRatingAttJson);

            // The match rules are only retrieved when they were saved since we last got them
            if (startPackage.MatchRulesSetupSaveTimeUtcTicks != Pref.MatchRulesSetupSaveTimeUtcTicks)
            {
                // A failed request leaves the saved tick unchanged, so the rules are asked for
                // again on the next start package.
                var setup = await Api.GetMatchRulesSetupAsync();
                if (setup?.ResultCode == ResultCode.Success)
                {
                    // A null rule list is stored as an empty list.
                    Pref.MatchRules = setup.Rules ?? new List<MatchRuleVm>();
                    // Saves the package's tick, so the next start package with the same tick skips
                    // the request.
                    Pref.MatchRulesSetupSaveTimeUtcTicks = startPackage.MatchRulesSetupSaveTimeUtcTicks;
                    OnMatchRulesReceived?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The pages are loaded after the start package arrived: tell them again.
        /// </summary>
        public void NotifyStartPackageDependentsChanged()
        {
            // Raises the events of the start package sets even when a set is still null, so
            // handlers must cope with null; init data and match rules are not announced again.
            NotifyClubInfoChanged();
            NotifyPlayerListChanged();
            OnPubInfoChanged?.Invoke(this, EventArgs.Empty);
            OnMyDivisionChanged?.Invoke(this, EventArgs.Empty);
            OnRecentTransfersChanged?.Invoke(this, EventArgs.Empty);
            OnSpotlightChanged?.Invoke(this, EventArgs.Empty);
            NotifyTournamentChanged();
            OnDailyChallengeChanged?.Invoke(this, EventArgs.Empty);
            OnWeeklyChallengeChanged?.Invoke(this, EventArgs.Empty);
            OnAssistantChanged?.Invoke(this, EventArgs.Empty);
            OnSponsorDealChanged?.Invoke(this, EventArgs.Empty);
            OnOffersChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Maintenance

        public async Task UpdateIsMaintenance()
        {
            // The answer is taken in by SetMaintenanceInfo, as every answer
            await Api.IsMaintenance();
        }

        public async Task SetMaintenanceInfo(BasicResponseVm response)
        {
            // The response must not be null. Any code other than IsMaintenance clears the flag but
            // leaves the last MaintenanceInfo in place.
            if (response.ResultCode != ResultCode.IsMaintenance)
            {
                // The maintenance page goes back by itself once it sees this
                IsMaintenance = false;
                return;
            }

            IsMaintenance = true;
            MaintenanceInfo = response.MaintenanceInfo;

            // The pages creating a club wait for the maintenance to end themselves
            var maintenancePage = App.Page?.MaintenancePage;
            // Skipped when the maintenance page is already on screen, so repeated maintenance
            // answers do not navigate again.
            if (maintenancePage != null && !Toolkit.IsOnMaintenancePage
                && Toolkit.CurrentPage is not CreateNewManagerPage && Toolkit.CurrentPage is not TeamIntroductionPage)
            {
                await maintenancePage.NavigateTo();
            }
        }

        #endregion

        #region Club and players

        public async Task UpdateClubInfo()
        {
            // A failed answer leaves ClubInfo as it was and raises nothing.
            var clubInfo = await Api.GetClubInfo();
            if (clubInfo?.ResultCode != ResultCode.Success)
                return;

            await SetClubInfoAsync(clubInfo);
        }

        private async Task SetClubInfoAsync(ClubInfoVm clubInfo)
        {
            // Stored even when its ResultCode is not Success, since GetStartPackage may pass club
            // info built from a failed package; only successful info has its trainer and merit ids
            // deserialized.
            ClubInfo = clubInfo;

            if (clubInfo.ResultCode == ResultCode.Success)
            {
                Toolkit.DeserializeTrainerIds(clubInfo);
                Toolkit.DeserializeClaimedMeritIds(clubInfo);
            }

            // Raised before the messages are handled, so listeners see the new club info first.
            NotifyClubInfoChanged();

            // Messages arrive as zipped JSON; data that fails TryFromJson, or an empty list, is
            // skipped without error.
            if (clubInfo.MessagesJsonZipped.IsNotEmpty()
                && JsonTools.TryFromJson(Toolkit.Unzip(clubInfo.MessagesJsonZipped), out List<MessageVm> messages)
                && messages.HasItems())
            {
                await App.MessageService.OnReceivedNewMessagesFromServerAsync(messages);
                // Acknowledges up to the newest message: received ticks of 100 and 250 send 250.
                await Api.OnMessagesReceived(messages.Max(m => m.ReceivedUtcTicks));
            }
        }

        public async Task UpdatePlayerList()
        {
            var playerList = await Api.GetPlayerList();
            if (playerList?.ResultCode != ResultCode.Success)
                return;

            SetPlayerList(playerList);
        }

        /// <summary>
        /// Needs a non-null list, because its ServerTimeUtcTicks is read.
        /// </summary>
        private void SetPlayerList(PlayerListVm playerList)
        {
            PlayerList = playerList;
            PlayerListRetrievedUtcTicks = playerList.ServerTimeUtcTicks;
            NotifyPlayerListChanged();
        }

        public void NotifyClubInfoChanged() => OnClubInfoChanged?.Invoke(this, EventArgs.Empty);

        public void NotifyPlayerListChanged() => OnPlayerListChanged?.Invoke(this, EventArgs.Empty);

        public void NotifyNewPlayerListCopyAvailable() => OnNewPlayerListCopyAvailable?.Invoke(this, EventArgs.Empty);

        #endregion

        #region Pub

        public async Task UpdatePubInfo()
        {
            var pubInfo = await Api.GetMyPubInfo();
            if (pubInfo?.ResultCode != ResultCode.Success)
                return;

            PubInfo = pubInfo;
            OnPubInfoChanged?.Invoke(this, EventArgs.Empty);
        }

        public async Task UpdatePubChat()
        {
            // Asks only for entries since the stored cursor, Pref.PubChatSince.
            var chat = await Api.GetPubChat(Pref.PubChatSince);
            if (chat?.ResultCode != ResultCode.Success)
                return;

            var newEntries = new List<PubChatEntryVm>();
            lock (_chatLock)
            {
                // Example: the answer holds entries A and B, and A was already seen; only B is
                // added to newEntries, saved and announced.
                foreach (var entry in chat.Entries.OrEmpty())
                {
                    // Entries seen once stay away, also after the pop-ins deleted them from the device
                    if (SeenChatEntryIds.Add(entry.EntryId))
                        newEntries.Add(entry);
                }
            }

            // Saved one at a time outside the lock, because a lock block cannot contain await.
            foreach (var entry in newEntries)
            {
                await Toolkit.SavePubChatEntryAsync(entry);
            }

            // The cursor advances even when every entry was a duplicate; a Since of 0 keeps the
            // old cursor.
            if (chat.Since > 0)
                Pref.PubChatSince = chat.Since;

            // Raises no event when nothing new arrived, so a poll with only seen entries leaves
            // listeners alone.
            if (newEntries.Any())
                NotifyPubChatChanged();
        }

        public void NotifyPubChatChanged() => OnPubChatChanged?.Invoke(this, EventArgs.Empty);

        public void NotifyPubShouldCleanPopIns() => OnPubShouldCleanPopIns?.Invoke(this, EventArgs.Empty);

        #endregion

        #region League, transfers, spotlight

        public async Task UpdateMyDivision()
        {
            var division = await Api.GetDivision();
            if (division?.ResultCode != ResultCode.Success)
                return;

            SetMyDivision(division);
        }

        private void SetMyDivision(DivisionVm division)
        {
            DivisionVm = division;
            MyTeam = division.Teams?.FirstOrDefault(t => t.PublicManagerGuid == ClubInfo?.MyPublicManagerGuid);
            OnMyDivisionChanged?.Invoke(this, EventArgs.Empty);
        }

        public async Task UpdateRecentTransfers()
        {
            var transfers = await Api.GetRecentTransfers(_lastRetrievedTransferId);
            if (transfers?.ResultCode != ResultCode.Success)
                return;

            SetRecentTransfers(transfers);
        }

        private void SetRecentTransfers(RecentTransfersVm transfers)
        {
            // Only transfers newer than the last one retrieved are sent
            if (transfers.Transfers.NoItems())
                return;

            // Example: with 40 as the last id, an answer with ids 41 and 43 stores 43 for the next
            // request.
            RecentTransfers = transfers;
            _lastRetrievedTransferId = transfers.Transfers.Max(t => t.TransferId);
            OnRecentTransfersChanged?.Invoke(this, EventArgs.Empty);
        }

        public async Task UpdateSpotlight()
        {
            var spotlight = await Api.GetSpotlightExt();
            if (spotlight?.ResultCode != ResultCode.Success)
                return;

            SpotlightExt = spotlight;
            OnSpotlightChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Tournament

        public async Task UpdateTournament()
        {
            var info = await Api.GetTournamentInfo();
            if (info?.ResultCode != ResultCode.Success)
                return;

            SetTournamentInfo(info);
        }

        private void SetTournamentInfo(Tournament3InfoVm info)
        {
            // Maps before the notification check so that the check sees the new Tournament;
            // Guid.Empty is passed when ClubInfo is not set.
            _tournamentInfo = info;
            MapTournament();

            App.Notif?.ConsiderNotifyingNewTournamentMatch(Tournament, ClubInfo?.MyPublicManagerGuid ?? Guid.Empty);

            NotifyTournamentChanged();
        }

        /// <summary>
        /// Raises no event: after TournamentSetCustomGroup, TournamentSetCustomBranch or a reset
        /// that returns true, the caller must call NotifyTournamentChanged for listeners to see the
        /// change.
        /// </summary>
        private void MapTournament()
        {
            Tournament = TournamentMapper.MapTournament3Info(ClubInfo, _tournamentInfo, TournamentCustomGroup, TournamentCustomBranch);
        }

        public void TournamentSetCustomGroup(Tournament3GroupVm group)
        {
            TournamentCustomGroup = group;
            MapTournament();
        }

        public void TournamentSetCustomBranch(Tournament3PlayoffsBranchVm branch)
        {
            TournamentCustomBranch = branch;
            MapTournament();
        }

        /// <summary>
        /// Returns whether the tournament changed (a custom group was shown).
        /// </summary>
        public bool TournamentResetGroup()
        {
            // Nothing is remapped when no custom group is set, and the false return tells the
            // caller that no notification is needed.
            if (TournamentCustomGroup == null)
                return false;

            TournamentCustomGroup = null;
            MapTournament();
            return true;
        }

        /// <summary>
        /// Returns whether the tournament changed (a custom branch was shown).
        /// </summary>
        public bool TournamentResetBranch()
        {
            // Same as TournamentResetGroup, for the custom playoffs branch.
            if (TournamentCustomBranch == null)
                return false;

            TournamentCustomBranch = null;
            MapTournament();
            return true;
        }

        public void NotifyTournamentChanged() => OnTournamentChanged?.Invoke(this, EventArgs.Empty);

        #endregion

        #region Challenges, assistant, sponsor

        /// <summary>
        /// This method and the three below follow the same rule: a failed answer keeps the previous
        /// value and raises nothing.
        /// </summary>
        public async Task UpdateDailyChallengeInfo()
        {
            var dailyChallenge = await Api.GetDailyChallengeInfo();
            if (dailyChallenge?.ResultCode != ResultCode.Success)
                return;

            DailyChallenge = dailyChallenge;
            OnDailyChallengeChanged?.Invoke(this, EventArgs.Empty);
        }

        public async Task UpdateWeeklyChallengeInfo()
        {
            var weeklyChallenge = await Api.GetWeeklyChallengeInfo();
            if (weeklyChallenge?.ResultCode != ResultCode.Success)
                return;

            WeeklyChallenge = weeklyChallenge;
            OnWeeklyChallengeChanged?.Invoke(this, EventArgs.Empty);
        }

        public async Task UpdateMyAssistant()
        {
            var assistant = await Api.GetMyAssistantInfo();
            if (assistant?.ResultCode != ResultCode.Success)
                return;

            MyAssistant = assistant;
            OnAssistantChanged?.Invoke(this, EventArgs.Empty);
        }

        public async Task UpdateMySponsorDeal()
        {
            var sponsorDeal = await Api.MySponsorDeal();
            if (sponsorDeal?.ResultCode != ResultCode.Success)
                return;

            MySponsorDeal = sponsorDeal;
            OnSponsorDealChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Other notifications

        /// <summary>
        /// These Notify methods store nothing; they only raise their event for changes made
        /// elsewhere.
        /// </summary>
        public void NotifyTutorialFlagsChanged() => OnTutorialFlagsChanged?.Invoke(this, EventArgs.Empty);

        public void NotifyMessagesChanged() => OnMessagesChanged?.Invoke(this, EventArgs.Empty);

        public void NotifyNewMessage() => OnNewMessage?.Invoke(this, EventArgs.Empty);

        public void NotifyHistoricMatchListChanged() => OnHistoricMatchListChanged?.Invoke(this, EventArgs.Empty);

        public void NotifyNewFriendlyMatchSaved() => OnNewFriendlyMatchSaved?.Invoke(this, EventArgs.Empty);

        public void NotifyPlayerMatchRatingHistoryUpdated() => OnPlayerMatchRatingHistoryUpdated?.Invoke(this, EventArgs.Empty);

        public void NotifySmallViewsDesired() => OnSmallViewDesired?.Invoke(this, EventArgs.Empty);

        public void NotifyShouldDismissInternetDownMessage() => OnDismissInternetDownRequested?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Sends the given text as the Endpoint of the event args.
        /// </summary>
        public void NotifyNewApiRequestDebugInfo(string info) => OnNewApiRequestDebugInfo?.Invoke(this, new ApiRequestArgs { Endpoint = info });

        #endregion
    }
}
