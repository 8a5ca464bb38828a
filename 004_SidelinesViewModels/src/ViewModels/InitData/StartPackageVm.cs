/*
 * Bundles one response holding many parts at once: club info, recent transfers, tournament info,
 * daily and weekly challenge, own division, pub, offers, sponsor deal, player list, spotlight,
 * assistant, custom role ratings and an old-app-version flag. Members marked with ? are nullable
 * and may be absent from the payload, while the rest have no initializer and are null unless
 * filled. Keys b and c are not used here, so a new member must not take an existing key.
 */
namespace Sidelines.ViewModels.InitData
{
    public class StartPackageVm : BasicResponseVm
    {
        [Newtonsoft.Json.JsonProperty("a")]
        public ClubInfoVm ClubInfo { get; set; }

        [Newtonsoft.Json.JsonProperty("d")]
        public RecentTransfersVm RecentTransfers { get; set; }

        [Newtonsoft.Json.JsonProperty("e")]
        public Tournament3InfoVm? TournamentInfo { get; set; }

        [Newtonsoft.Json.JsonProperty("f")]
        public DailyChallengeVm DailyChallenge { get; set; }

        [Newtonsoft.Json.JsonProperty("g")]
        public DivisionVm? MyDivision { get; set; }

        [Newtonsoft.Json.JsonProperty("h")]
        public PubEntryVm PubInfo { get; set; }

        [Newtonsoft.Json.JsonProperty("i")]
        public bool IsAppVersionOld { get; set; }

        [Newtonsoft.Json.JsonProperty("j")]
        public OffersVm Offers { get; set; }

        [Newtonsoft.Json.JsonProperty("k")]
        public MySponsorDealVm? SponsorDeal { get; set; }

        [Newtonsoft.Json.JsonProperty("l")]
        public PlayerListVm PlayerList { get; set; }

        /// <summary>
        /// A tick count held as a long, not a DateTime.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("m")]
        public long MatchRulesSetupSaveTimeUtcTicks { get; set; }

        [Newtonsoft.Json.JsonProperty("n")]
        public SpotlightExtVm SpotlightExt { get; set; }

        [Newtonsoft.Json.JsonProperty("o")]
        public MyAssistantInfoVm? MyAssistant { get; set; }

        /// <summary>
        /// Four custom role ratings follow, one each for goalkeeper, defence, midfield and attack,
        /// each sent as a JSON string that the reader must parse on its own; any of them may be
        /// null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("p1")]
        public string? CustomRatingGkJson { get; set; }

        [Newtonsoft.Json.JsonProperty("p2")]
        public string? CustomRatingDefJson { get; set; }

        [Newtonsoft.Json.JsonProperty("p3")]
        public string? CustomRatingMidJson { get; set; }

        [Newtonsoft.Json.JsonProperty("p4")]
        public string? CustomRatingAttJson { get; set; }

        [Newtonsoft.Json.JsonProperty("q")]
        public WeeklyChallengeVm? WeeklyChallenge { get; set; }
    }
}
