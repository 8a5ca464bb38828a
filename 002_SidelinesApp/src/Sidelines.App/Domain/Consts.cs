/*
 * Shared application constants: a fixed platform id, the captions of the tabs on several pages,
 * and the string ids of background jobs.
 */
using System;

namespace Sidelines.App.Domain
{
    public static class Consts
    {
        /// <remarks>DB id of the Sidelines app verification platform (Android, iOS, etc)</remarks>
        public static readonly Guid AppVerificationId = new("3E837A3F-9597-492D-95EE-97989CDC2ACE");

        #region Pages

        /// <summary>
        /// Tab captions are grouped by page. The Info page tabs are title case, while every other
        /// group is upper case.
        /// </summary>
        public const string HomeTabLeague = "LEAGUE";
        public const string HomeTabOverview = "HOME";
        public const string HomeTabFeats = "FEATS";

        public const string ClubTabStadium = "STADIUM";
        public const string ClubTabOffice = "OFFICE";

        public const string SquadTabRoster = "ROSTER";
        public const string SquadTabTactics = "TACTICS";
        public const string SquadTabCamp = "CAMP";
        public const string SquadTabTraining = "TRAINING";

        public const string InfoTabChanges = "Changes";
        public const string InfoTabInfo = "Info";
        public const string InfoTabHelp = "Help";

        public const string MatchTabQueue = "FIND MATCH";
        public const string MatchTabHistory = "HISTORY";
        public const string MatchTabReport = "REPORT";

        public const string MeritsTabInProgress = "IN PROGRESS";
        public const string MeritsTabCompleted = "COMPLETED";

        #endregion

        #region Background Services

        /// <summary>
        /// String ids for background jobs. Several values differ from their constant names; for
        /// example, SpotlightRefresh is "PeriodicSpotlightRefresh" and UpdateRecentTransfersFeed is
        /// "UpdateNewRecentTransfersFeed". Anything that stores or matches ids as text therefore
        /// sees the value, not the name. Every value here is distinct, and it has to stay that way
        /// so that jobs can be told apart by id.
        /// </summary>
        public static class JobId
        {
            public const string SpotlightRefresh = "PeriodicSpotlightRefresh";
            public const string MyDivisionRefresh = "MyDivisionRefresh";
            public const string PlayerListRefresh = "PeriodicPlayerListRefresh";
            public const string PubInfoRefresh = "PubInfoRefresh";
            public const string PubChatRefresh = "PubChatRefresh";
            public const string GetNewRecentTransfersData = "GetNewRecentTransfersData";
            public const string TournamentInfoRefresh = "TournamentInfoRefresh";
            public const string QueueForMatch = "QueueForMatch";
            public const string ScoutMissionUpdate = "ScoutMissionUpdate";
            public const string StadiumUpgradeFinishedCheck = "StadiumUpgradeFinishedCheck";
            public const string IsTrainingFreeAgainCheck = "IsTrainingFreeAgainCheck";
            public const string SponsorExpiredCheck = "SponsorExpiredCheck";
            public const string UpdateDailyChallenge = "UpdateDailyChallenge";
            public const string UpdateRecentCampTrainingBenefitInfo = "UpdateRecentCampTrainingBenefitInfo";
            public const string RunScheduler = "RunScheduler";
            public const string UpdateRecentTransfersFeed = "UpdateNewRecentTransfersFeed";
            public const string PubCleanPopIns = "PubCleanPopIns";
            public const string CheckForEventCodes = "CheckForEventCodes";
            public const string LeagueSeasonEndCountdown = "LeagueSeasonEndCountdown";
            public const string WeeklyChallengeInfoRefresh = "WeeklyChallengeInfoRefresh";
            public const string IdleGarbageCollect = "IdleGarbageCollect";
        }

        #endregion
    }
}
