/*
 * Carries a full club snapshot: manager and team identity, money, squad limits, records, unlock
 * flags, timers, and nested tactics, stadium and merit data, on top of the base result code,
 * message and maintenance info. Each property maps to a short JSON key through JsonProperty, so
 * the wire format depends on those strings and not on the C# names. Keys skip letters and some
 * carry a digit suffix, and any new key must differ from every key here and from "x", "y" and "z",
 * or Newtonsoft.Json rejects the type. Missing keys leave defaults: 0, false, null or Guid.Empty.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
    public class ClubInfoVm : BasicResponseVm
    {
        [JsonProperty("a")]
        public string ManagerName { get; set; }
        [JsonProperty("b")]
        public string TeamName { get; set; }

        /// <summary>
        /// This is a byte, so the value must fit in 0 to 255; a larger JSON number fails
        /// deserialization rather than wrapping.
        /// </summary>
        [JsonProperty("e")]
        public byte ManagerMetalRank { get; set; }

        [JsonProperty("i")]
        public string Pub { get; set; }

        /// <summary>
        /// Cash is a long, so it is not capped at 2,147,483,647; TotalWages,
        /// CostOfExpeditingScoutMission and the merit and sponsor cash totals have the same width.
        /// </summary>
        [JsonProperty("j")]
        public long CashRaw { get; set; }

        [JsonProperty("k")]
        public int NumTokens { get; set; }

        [JsonProperty("m2")]
        public bool CanClaimFreeTokens { get; set; }

        [JsonProperty("o")]
        public int NumGamesPlayed { get; set; }

        /// <summary>
        /// This string holds JSON text, which the serializer escapes as a single string value, so
        /// readers must parse it a second time to get the results; the same holds for
        /// ClaimedMeritIdsJson, TrainerIdsJson and both kit fields.
        /// </summary>
        [JsonProperty("p2")]
        public string RecentResultsJson { get; set; }

        [JsonProperty("q")]
        public int LineUpRating { get; set; }

        /// <summary>
        /// Key "r" carries wages as an int, while "r2" below carries them as a long, so only
        /// TotalWages can hold a total above 2,147,483,647.
        /// </summary>
        [JsonProperty("r")]
        public int TotalWagesIntLegacy { get; set; }

        [JsonProperty("r2")]
        public long TotalWages { get; set; }

        [JsonProperty("s")]
        public int NumPlayersInSquad { get; set; }

        [JsonProperty("t")]
        public int MaxNumPlayersInSquad { get; set; }

        [JsonProperty("u")]
        public int MaxNumPlayersInSquadIncreaseTokenCost { get; set; }

        [JsonProperty("w")]
        public int NumFans { get; set; }

        [JsonProperty("aa")]
        public long CostOfExpeditingScoutMission { get; set; }

        /// <summary>
        /// These nested objects are null when their keys are absent, so readers must check them
        /// before reaching into Tactics or Stadium.
        /// </summary>
        [JsonProperty("ab")]
        public TacticsInfoVm Tactics { get; set; }

        [JsonProperty("ac")]
        public StadiumInfoVm Stadium { get; set; }

        [JsonProperty("af")]
        public bool HasUsedFreeTeamRename { get; set; }

        [JsonProperty("ah")]
        public int AssistantId { get; set; }

        [JsonProperty("ai")]
        public double WinPercent { get; set; }

        [JsonProperty("aj")]
        public double LossPercent { get; set; }

        [JsonProperty("ak")]
        public int NumPlayersBoughtAtMarketplace { get; set; }

        [JsonProperty("al")]
        public int NumPlayersSoldAtMarketplace { get; set; }

        [JsonProperty("am")]
        public int NumPlayersSacked { get; set; }

        [JsonProperty("an")]
        public int NumPlayersScoutRecruited { get; set; }

        /// <summary>
        /// This is a long tick count rather than a DateTime, so it travels as a plain number; a
        /// missing key leaves 0, as with every other UtcTicks field here.
        /// </summary>
        [JsonProperty("ao")]
        public long ScoutingMissionFinishTimeUtcTicks { get; set; }

        [JsonProperty("aq")]
        public bool HasSupportedGame { get; set; }

        [JsonProperty("ar")]
        public bool ShowSupporterBadge { get; set; }

        [JsonProperty("cb")]
        public int NumUnlockedTrainers { get; set; }

        [JsonProperty("cc")]
        public long LastTrainingTimeUtcTicks { get; set; }

        [JsonProperty("cd")]
        public long NextTokenFreeTrainingTimeUtcTicks { get; set; }

        [JsonProperty("ce")]
        public bool IsNextTrainingTokenFree { get; set; }

        [JsonProperty("ch")]
        public bool HasUnlockedSponsorshipDeals { get; set; }

        /// <summary>
        /// This gives a server-side reference in the same units as the other tick fields; for
        /// example, ScoutingMissionFinishTimeUtcTicks minus this value is the remaining time, in
        /// ticks.
        /// </summary>
        [JsonProperty("ci")]
        public long ServerDateUtcTicks { get; set; }

        [JsonProperty("cj")]
        public long LastTrainingCampTimeUtcTicks { get; set; }

        [JsonProperty("ck")]
        public bool SelectReserveByRating { get; set; }

        [JsonProperty("cl")]
        public bool HasUnlockedSelling { get; set; }

        [JsonProperty("cm")]
        public bool HasUnlockedCreatePubs { get; set; }

        [JsonProperty("cn")]
        public bool HasUnlockedTournaments { get; set; }

        [JsonProperty("co")]
        public int BaseRewardSize { get; set; }

        /// <summary>
        /// Unlike the merit lists in CompleteMeritListVm and DevMeritListVm, this list has no
        /// initializer, so it is null when the key is missing.
        /// </summary>
        [JsonProperty("cq")]
        public List<MeritSeriesProgressVm> MeritProgressData { get; set; }

        [JsonProperty("cr")]
        public int MinRatingToListOnMarket { get; set; }

        /// <summary>
        /// This is Guid.Empty when the key is absent, and so is LastTournamentMatchId.
        /// </summary>
        [JsonProperty("cs")]
        public Guid MyPublicManagerGuid { get; set; }

        /// <summary>
        /// This is passed through as an opaque string; the class does nothing to unpack it.
        /// </summary>
        [JsonProperty("ct")]
        public string MessagesJsonZipped { get; set; }

        [JsonProperty("cu")]
        public string ClaimedMeritIdsJson { get; set; }

        [JsonProperty("cv")]
        public string TrainerIdsJson { get; set; }

        [JsonProperty("cw")]
        public bool HasInviteToNextTournament { get; set; }

        [JsonProperty("cx")]
        public bool ShowChallengeMustBeDeliveredInfo { get; set; }

        [JsonProperty("cz")]
        public bool IsNextCampFree { get; set; }

        [JsonProperty("da")]
        public bool HasUnlockedStadiumQualityUpgrades { get; set; }

        [JsonProperty("db")]
        public bool HasUnlockedFreeBeer { get; set; }

        /// <summary>
        /// This is a byte while MinNumReservedWages below is an int, so the count stops at 255 even
        /// though the minimum can go higher.
        /// </summary>
        [JsonProperty("dc")]
        public byte NumReservedWages { get; set; }

        [JsonProperty("dd")]
        public int MinNumReservedWages { get; set; }

        [JsonProperty("de")]
        public int HealthClubLevel { get; set; }

        [JsonProperty("df")]
        public bool HasUnlockedHealthClub { get; set; }

        [JsonProperty("dg")]
        public Guid LastTournamentMatchId { get; set; }

        [JsonProperty("dh")]
        public bool HasUnlockedSponsorChallenges { get; set; }

        [JsonProperty("dj")]
        public string MyReferralCode { get; set; }

        [JsonProperty("dk")]
        public bool ShouldChooseStartingPlayers { get; set; }

        [JsonProperty("dl")]
        public bool IsNextPlayerRenameFree { get; set; }

        /// <summary>
        /// Despite its name this is a long tick value, not a flag.
        /// </summary>
        [JsonProperty("dm")]
        public long IsPremiumUntilUtcTicks { get; set; }

        [JsonProperty("dn")]
        public bool ShowPremium { get; set; }

        [JsonProperty("do")]
        public long CashEarnedOnMerits { get; set; }

        [JsonProperty("dp")]
        public long TokensEarnedOnMerits { get; set; }

        [JsonProperty("dq")]
        public int NumHomeGames { get; set; }

        [JsonProperty("dr")]
        public int NumAwayGames { get; set; }

        [JsonProperty("ds")]
        public int NumDraws { get; set; }

        /// <summary>
        /// The streak counters are shorts, so each is capped at 32,767.
        /// </summary>
        [JsonProperty("dt")]
        public short LongestChallengeStreak { get; set; }

        [JsonProperty("du")]
        public short LongestWinStreak { get; set; }

        [JsonProperty("dv")]
        public short LongestNoLossStreak { get; set; }

        [JsonProperty("dw")]
        public short CurrentWinStreak { get; set; }

        [JsonProperty("dx")]
        public short CurrentNoLossStreak { get; set; }

        [JsonProperty("dy")]
        public int NumScoutingDoubleFinds { get; set; }

        [JsonProperty("dz")]
        public bool HasUnlockedPinkStar { get; set; }

        [JsonProperty("ea")]
        public bool UsePinkStar { get; set; }

        [JsonProperty("eb")]
        public bool KeepMyMeritsPrivate { get; set; }

        [JsonProperty("ed")]
        public int NumGoalsConceded { get; set; }

        [JsonProperty("ee")]
        public bool IsPremiumAutoDailyOn { get; set; }
        [JsonProperty("ef")]
        public bool HasBeenRelegatedBefore { get; set; }

        [JsonProperty("eg")]
        public byte DivisionId { get; set; }

        [JsonProperty("eh")]
        public bool CanGetFreePremium { get; set; }

        [JsonProperty("ei")]
        public bool HasSpinnerMerit { get; set; }

        [JsonProperty("ej")]
        public int EconomyRating { get; set; }

        [JsonProperty("ek")]
        public bool HasFailedToPromote { get; set; }

        [JsonProperty("el")]
        public int MeritScore { get; set; }

        /// <summary>
        /// Finishing places are kept as four separate short counters, with ranks 4 to 50 sharing
        /// one; no total is stored here.
        /// </summary>
        [JsonProperty("em")]
        public short NumTimesFinishedDiv1Rank1 { get; set; }

        [JsonProperty("en")]
        public short NumTimesFinishedDiv1Rank2 { get; set; }

        [JsonProperty("eo")]
        public short NumTimesFinishedDiv1Rank3 { get; set; }

        [JsonProperty("ep")]
        public short NumTimesFinishedDiv1Rank4To50 { get; set; }

        [JsonProperty("eq")]
        public bool ShouldWarnLowEco { get; set; }

        /// <summary>
        /// The banner text and its tick value are separate keys, and nothing here requires both to
        /// be present.
        /// </summary>
        [JsonProperty("er")]
        public string BannerText { get; set; }

        [JsonProperty("es")]
        public long BannerTimeUtcTicks { get; set; }

        [JsonProperty("et")]
        public bool HasOmNomMerit { get; set; }

        [JsonProperty("eu")]
        public bool DontPubPostAboutMyMatches { get; set; }

        /// <summary>
        /// Target, Scored and Claimed are separate shorts; progress such as 7 of a target of 10 is
        /// read from two fields, since no ratio is stored.
        /// </summary>
        [JsonProperty("ev")]
        public short RisingD1Target { get; set; }

        [JsonProperty("ew")]
        public short RisingD1Scored { get; set; }

        [JsonProperty("ex")]
        public short RisingD1Claimed { get; set; }

        [JsonProperty("ey")]
        public long RisingD1NextCashReward { get; set; }

        [JsonProperty("ez")]
        public int NumFreeSeatsUpgrade { get; set; }

        [JsonProperty("fa")]
        public int NumScoutingMissionsRun { get; set; }

        [JsonProperty("fb")]
        public int NumAi1000PrizesQualifiedFor { get; set; }

        /// <summary>
        /// The sponsor totals are longs, and SponsorTotalBonusTokens can exceed what the int
        /// NumTokens holds.
        /// </summary>
        [JsonProperty("fc")]
        public long SponsorTotalSigningCash { get; set; }

        [JsonProperty("fd")]
        public long SponsorTotalWinCash { get; set; }

        [JsonProperty("fe")]
        public long SponsorTotalBonusCash { get; set; }

        [JsonProperty("ff")]
        public long SponsorTotalBonusTokens { get; set; }

        [JsonProperty("fg")]
        public long ClubFoundedUtcTicks { get; set; }

        [JsonProperty("fh")]
        public short ClubReputation { get; set; }

        /// <summary>
        /// The season mission's completed and target counts are shorts, capped at 32,767 each.
        /// </summary>
        [JsonProperty("fi")]
        public short D1SeasonMissionCompleted { get; set; }

        [JsonProperty("fj")]
        public short D1SeasonMissionTarget { get; set; }

        [JsonProperty("fk")]
        public string KitJsonHome { get; set; }

        [JsonProperty("fl")]
        public string KitJsonAway { get; set; }

    }

}
