/*
 * Holds the game's shared tuning constants and small helpers: nested static classes of numbers and
 * id codes grouped by feature, fixed skill descriptions looked up by id, test-account email
 * checks, a text collection wrapper and a generated trainer catalogue. Most members are constants
 * with no state. The stateful parts are the trainer list, built once and cached in a static field
 * on the first read of Trainer.AllTrainers, and the static lists and SkillDescription instances,
 * which every caller shares and can change. Some values feed others: Squad.MinNumPlayersOnTeam and
 * Rules.NumRosterNumbersInclBench are built from Rules.NumPlayersOnField, the Energy description
 * embeds Player.MinutesPerEnergyRegen, and the trainer token-cost helpers read
 * TrainingAndHealthClub values. Results based on time read DateTime.UtcNow or
 * FormulaService.IsChristmas, so the same call can answer differently on different days.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sidelines.Shared {
	public static class SharedConsts {
		/// <summary>
		/// Returns one of six fixed strings. The season check comes first, so outside Christmas
		/// shortVersion is ignored and only upperCase matters. In season, shortVersion picks the
		/// shorter pair. For example, (true, true) in season gives "Xmas ale" and out of season
		/// gives "Beer".
		/// </summary>
		public static string BeerOrChristmasAle(bool upperCase = false, bool shortVersion = false) {
			if (!FormulaService.IsChristmas()) return upperCase ? "Beer" : "beer";
			if (shortVersion)
				return upperCase ? "Xmas ale" : "xmas ale";
			return upperCase ? "Christmas ale" : "christmas ale";
		}
		public const string AndroidPackageName = "com.quaretia.sidelines";

		//BASE URLS
		public const string HubBaseUrl = "https://hub.example";
		public static readonly Guid ThePubId = new Guid("FFFFFFFF-C81A-4D1F-96F7-D5B8D176D393");
		public static readonly Guid PublicManagerGuidElroFen = new Guid("9144226a-ce1d-4244-87fd-42ee8956cd25");
		public static readonly Guid PublicManagerGuidSidelinesTester = new Guid("8e589569-2576-4a73-8349-7e55fdc44f6d");			//Sidelines Tester

		//MARKETING (WEBSITE)
		public const string DiscordUrl = "https://discord.gg/example";
		public const string TwitterUrl = "https://mobile.twitter.com/example_game";
		public const string FacebookUrl = "https://facebook.com/example-game/";
		public const string InstagramUrl = "https://www.instagram.com/example_game/";
		public const string SupportEmailWithMailTo = "mailto:helpdesk@mail.example";
		/// <summary>
		/// Both parts are const strings, so the query string is joined at compile time. The body
		/// placeholder uses underscores instead of spaces, so the result needs no further escaping.
		/// </summary>
		public const string SupportEmailWithMailToAndPlaceholderManagerName = SupportEmailWithMailTo + "?subject=Sidelines&body=Please_include_your_manager_name";

		//CLAIM FREE TOKENS
		public const int NumTokensClaimFreeTokens = 10;
		public const int ClaimFreeTokensCooldownHours = 20;

		//CLUBS OVERVIEW (CONFEDERATION RANKINGS)
		public const int NumTopSeasonPlacementsToShow = 4;

		public static class KitDesigner {
			public const string FileNameShirtBg = "kit_shirt_bg.png";
			public const string FileNameShirtOutline = "kit_shirt_outline.png";
			/// <summary>
			/// Builds the design file name from the number with no range check. For example, 3
			/// gives "kit_shirt_design_3.png" and -1 gives "kit_shirt_design_-1.png".
			/// </summary>
			public static string FileNameShirtDesign(int designNum) { return $"kit_shirt_design_{designNum}.png"; }
		}

		public static class D1SeasonMissionClubReputation {
			/// <summary>
			/// Fifty score targets, strictly ascending. The step widens from 50 to 100, then 250,
			/// then 500, then 1000 at the top. The field is readonly but the List is not, so Add or
			/// Remove from any caller changes the targets for everyone.
			/// </summary>
			public static readonly List<short> D1MissionScoreTargets = new List<short>() {
				50, 100, 150, 200, 250, 300, 350, 400, 450, 500, 550, 600, 650, 700, 750, 800, 900, 1000, 1100,
				1200, 1300, 1400, 1500, 1750, 2000, 2250, 2500, 2750, 3000, 3250, 3500, 3750, 4000, 4250, 4500, 4750, 5000,
				5250, 5500, 5750, 6000, 6250, 6500, 6750, 7000, 7500, 8000, 8500, 9000, 10000
			};
			public const short RewardSeasonMission = 100;
			
			public const double SponsorshipHastePerRep = 0.01;
			public const int MaxSponsorshipHastePercent = 50;

			public const double YouthWagePctReductionPerRep = 0.01;
			public const int MaxYouthWagePctReduction = 50;

			public const int TokenCostUnlockNextSeasonsMission = 200;
		}

		public static class WeeklyNormalized {
			/// <summary>
			/// Built from the const below, so its value is fixed when the type loads whatever the
			/// declaration order: "AI-1000".
			/// </summary>
			public static readonly string AiManagerName = "AI-" + AiTeamLineUpRating;
			public const int AiTeamLineUpRating = 1000;
			public const int NumMatches = 8;
			public const int MaxPerformanceMp = 10; //match perf ratings are spread somewhere between 1 and ten
			public const int ScoreDecimalPrecision = 2;
			public const short Prize1Inspiration = 75;
			public const short Prize2Inspiration = 50;
			public const short Prize3Inspiration = 25;
			public const double InspirationToTalentChanceMp = 0.35;
			public const double InspirationToTalentChanceExp = 0.35;
			public const double PrizeConsolidationXScore = 0.2;
			public const short PrizeConsolidationInspirationPerXScore = 1; //the entire score is XScore * XScorePoints = inspiration prize for consolation nominees
			public const int InspirationMultiplierFirstDailyLeagueWin = 2;
			public const int Prize1StadiumSeats = 1000;
			public const int Prize2StadiumSeats = 750;
			public const int Prize3StadiumSeats = 500;
		}

		//MARKET
		public static class Market {
			public const int MinPricePctOfValue = 50;
			public const int MaxPricePctOfValue = 200;
			public const int ListForSaleDurationInHours = 48;
			public const int MinListingPrice = 100000;
			/// <summary>
			/// Declared long because 999,999,999,999 is above int.MaxValue (2,147,483,647), while
			/// MinListingPrice still fits in int.
			/// </summary>
			public const long MaxListingPrice = 999_999_999_999;
			public const double ListForSaleCostAsRatioOfMarketPrice = 0.06;
			/// <summary>
			/// Derived from the ratio by casting the scaled double to int, which truncates rather
			/// than rounds. It stays in step if the ratio changes, but a ratio of 0.065 would give
			/// 6, not 7.
			/// </summary>
			public static readonly int ListForSaleCostPercentOfPrice = (int)(ListForSaleCostAsRatioOfMarketPrice * 100);
			public const int MinRecommendedVitalityToSell = 75;
		}

		//SQUAD
		public static class Squad {
			public const int MaxNumInjuriesAndBansToCausePerTeamAtTheSameTime = 2;
			public const int HardMaxSquadSize = 40;
			/// <summary>
			/// Evaluates to 16 (11 on the field plus 5). It reads a const, so static initialisation
			/// order cannot leave it at 0. Like the two fields below it, it is a plain static
			/// field, so any code can reassign it at run time.
			/// </summary>
			public static int MinNumPlayersOnTeam = Rules.NumPlayersOnField + 5;
			public static int MinAllowedRosterNumber = 1;
			public static int MaxAllowedRosterNumber = 99;
		}

		//PLAYER
		public static class Player {
			public const int MinutesPerEnergyRegen = 12;
			public const double MaxLoyaltyMp = 0.5;
			public const double LoyaltyPerClubMatch = 0.001;
			public const int RolePctConsideredMastery = 95;
			/// <summary>
			/// 30000 stays below short.MaxValue (32767), so skill values and ratings stored as
			/// short cannot overflow up to this cap.
			/// </summary>
			public const short MaxSkillValueAndRating = 30000;
			public const int MaxTransferHistoryLength = 5;
			
			public static readonly Guid PlayerGuidAinsleyTyler = new Guid("f86049c8-9126-425c-ac67-ffbf74fdec7f"); //hardcoded talent
			public static readonly Guid PlayerGuidFirstLove = new Guid("7b85e20c-f9e2-4e50-88b3-f7d0a223cec6"); //fixed position gk cheating code
			
			public static class MatchPerformance {
				public const byte MaxMatchPerformanceRating = 10;
				public const int MaxNumMatchPerformancesToKeepAndAveragePerPlayer = 50;
				public const int MaxNumMatchPerfEntriesToShowInHistPerfPopup = 15;
			}

			public static class Raise {
				public const double WageMpPerLevel = 1.125;
				public const double PerfAddPerLevel = 0.05;
				public const int MaxWagesBeforeRaise = 1_000_000_000;
				public const int MinNumLeagueGamesBeforeReset = 30; //doesnt mean you're marked as lvl 4, just means you can't get over level 4
			}
		}

		//STADIUM
		public static class Stadium {
			//CREATION
			public const int EstablishCost = 1000000;
			/// <summary>
			/// The exponent falls from 1.033 toward 1.03 by 0.000033 per whole UTC day since a
			/// fixed start day, clamped to that range. The subtraction covers the full 0.003 span
			/// in about 91 days, and from then on it stays at 1.03.
			/// </summary>
			public static double StadiumQualityDemandExp {													//1.03 to 1.033
				get {
					var max = 1.033;
					var min = 1.03;
					var endValue = 1.033;
					var currDate = DateTime.UtcNow.Date;
					var startDate = new DateTime(2021, 2, 15, 0, 0, 0, DateTimeKind.Utc);
					// Uses whole days because both dates are midnight values. Worked example: 30
					// days after the start gives 1.033 − 0.00099 = 1.03201. Before the start, the
					// day count is negative, the raw value rises above 1.033, and Math.Min clamps
					// it back to 1.033.
					return Math.Min(max, Math.Max(min, endValue - (currDate.Subtract(startDate).TotalDays * 0.000033)));
				}
			}

			//UPGRADE
			public const int UpgCostCashPerLevelPerSeat = 25;
			public const int UpgCostTokensPerLevel = 5;
			public const int InitialCapacity = 20000;
			public const int CapacityIncreasePerLevel = 250;
			public const int InitialTicketPrice = 10;
			public const int MinTicketPrice = 1;
			public const int MaxTicketPrice = 10000;
			public const int FreeBeerCostPerAttendant = 10;
			public const int UpgSpeedPctPerExtraWorker = 1;
			public const int UpgCostTokensPer2ExtraWorkers = 1;
		}

		//SPONSOR
		public static class Sponsor {
			/// <summary>
			/// Index 0 holds a placeholder entry. The seven real names sit at indices 1 to 7, so an
			/// index of 0 or above 7 does not give a real deal name.
			/// </summary>
			public static readonly string[] DealNames = new string[] {
				"[0]", "Claybar Refreshments", "Bad Visor", "256KB", "Short Shorts Inc", "Dig's NRG Bikes", "Serious Balds", "Maximum plaid",
			};
			public const int NoGoalDiffRequirement = -9999;
		}

		//MATCH
		public static class Match {
			public const int LowestDivisionRankToShowInMatch = 25;
			public const int GkMinMinsOnFieldToReceiveCleanSheetIncrease = 60; //can have had extra/less time due to cards/injs
			public const int IdWin = 1;
			public const int IdDraw = 2;
			public const int IdLoss = 3;
			/// <summary>
			/// Indexed directly by IdWin, IdDraw and IdLoss, so slot 0 is an empty string. IdDraw
			/// (2) gives "D".
			/// </summary>
			public static readonly string[] IdWinDrawLossTexts = new[] { "", "W", "D", "L" };
			public const int MinMatchSpeedPct = 25;
			public const int MaxMatchSpeedPctRegular = 200;
			public const int MaxMatchSpeedPctPremium = 500;
			public const int NumMatchReplaysToSave = 30;
			public const int NumYellowCardsAccumulatedBeforeBan = 10;
			public const byte NumMatchesBannedAfterAccruingEnoughYellowCards = 2;
			public const int MinLeagueMatchesPlayedBeforeCanGetYellowCard = 100;
			public const int MinLeagueMatchesPlayedBeforeCanGetSeriouslyInjured = 100;

			public static class ActionPosition {
				/// <summary>
				/// Eight codes numbered 1 to 8 that walk the pitch from goalkeeper to attack. Codes
				/// with two parts name the zone between the two neighbours, and AttGk (8) wraps
				/// from attack back to goalkeeper.
				/// </summary>
				public const int Gk = 1;
				public const int GkDef = 2;
				public const int Def = 3;
				public const int DefMid = 4;
				public const int Mid = 5;
				public const int MidAtt = 6;
				public const int Att = 7;
				public const int AttGk = 8;
			}
		}

		//POSITION
		public static class Position {
			public const int Goalkeeper = 1;
			public const int Defender = 2;
			public const int Midfielder = 3;
			public const int Attacker = 4;

			/// <summary>
			/// Lists the four position ids in ascending order. It is a shared mutable List, so a
			/// caller that changes it changes it for every other caller.
			/// </summary>
			public static readonly List<int> All = new List<int> { Goalkeeper, Defender, Midfielder, Attacker };

			//during backend play match calcs, these strings are created elsewhere
			public static string PositionName(int position) {
				// Maps the four position ids to English names. Any other value, including 0, falls
				// to "Unknown position" instead of throwing.
				switch (position) {
					case Attacker: return "Attacker";
					case Midfielder: return "Midfielder";
					case Defender: return "Defender";
					case Goalkeeper: return "Goalkeeper";
					default: return "Unknown position";
				}
			}
		}

		//FORMATION
		public static class FormationConsts {
			public const int MinId = 1;
			public const int MaxId = 7;
			/// <summary>
			/// Cases 1 to 7 match MinId and MaxId above. Any byte outside that range returns the
			/// "?-?-?" placeholder instead of throwing.
			/// </summary>
			public static string GetName(byte formationId) {
				switch (formationId) {
					case 1: return "4-4-2";
					case 2: return "4-3-3";
					case 3: return "4-5-1";
					case 4: return "5-4-1";
					case 5: return "5-3-2";
					case 6: return "3-5-2";
					case 7: return "3-4-3";
					default: return "?-?-?";
				}
			}
		}

		//AUTO BATTLER
		public static class AutoBattler {
			public const int TokenCostStart = 10;						//since it's a 24h fixed free trial token cost is calculated on token creation date.. never change this
			public const int FeeUpgradeStadium = 10;					//fee (to BattleResult) if upgrading stadium extensions
			public const int FeePlayMatch = 10;             //fee (to BattleResult) when playing a match
			public const int FeeRunTrainingSession = 5;     //fee (to BattleResult) when running a training session
			public const int FeeRunCampSpa = 0;             //no fee ever to BattleResult cause paying camp/spa cost after every match is chosen
			/// <summary>
			/// The Lower/Upper pairs in this class each bound one range, and each Lower value is at
			/// or below its Upper value.
			/// </summary>
			public const byte MatchMinEnergyLower = 75;			//lower limit for the randomized lower option
			public const byte MatchMinEnergyUpper = 100;    //upper limit for the randomized upper option
			public const short CapUpgSpeedLower = 100;			//minutes lower
			public const short CapUpgSpeedUpper = 500;			//minutes higher
			public const byte EnergyBeforeCampLower = 75;		//limits to send team to camp, lower/upper
			public const byte EnergyBeforeCampUpper = 100;
			public const byte RestHoursLower = 0;						//likelyhood of training lesser if harder limits, lower/upper, the higher it is the likelier the training will fire
			public const byte RestHoursUpper = 10;
			public const short BudgetLower = 20;
			public const short BudgetUpper = 500;
			public const int MinAssistantTier = 5;			//lvl 8-10 assistants arent good to run the game
		}

		//CAMP AND SPA
		public static class CampAndSpa {
			/// <summary>
			/// The cap of 30 is three days' worth of the 10-per-day discount.
			/// </summary>
			public const int CampAndSpaDiscountPercentPerDay = 10;
			public const int MaxCampAndSpaDiscountPercent = 30;
			public const int CampBenefitOnTraining = 30;
			public const byte EnergyRestoreAmount = 15;
			public const byte VitalityRestoreAmount = 2;
		}

		//CHAT WRITE DATA0
		public static class ChatLinkType {
			public const byte Chat = 0;                       //plain text entry, no link
			public const byte Buy = 1;                        //31 #139e29
			public const byte Recruit = 2;                    //67 #c25121
			public const byte MeritDeprecated = 3;            //114
			public const byte Share = 4;                      //128 #205e94
			public const byte FriendlyInvite = 6;             //163
			public const byte CancelFriendlyInvite = 7;       //174
			public const byte FriendlyAcceptedAndPlayed = 8;  //175
			public const byte FriendlyFinished = 9;           //176
			public const byte Sell = 10;									//115 //first used version but release dates are late, it may already exist elsewhere
			public const byte PubMemberStartedMatch = 11;			//185
			public const byte ANewMemberJoined = 13;					//302 #3c8c5a
			public const byte PubMembersMatchCompleted = 14;	//311
			
			//in dev
			public const byte InstantPromotionUsed = 15;			//350

			//entries the app does not show
			public const byte DeletedMessage = 5;
			/// <summary>
			/// These three sit apart from the shown entries, but they share the same byte space.
			/// Together the constants in this class use each value from 0 to 16 exactly once, so a
			/// new link type needs a value above 16.
			/// </summary>
			public const byte DivisionJoined = 12;
			public const byte ImportantMessage = 16;
		}

		//DAILY CHALLENGE
		public static class DailyChallenge {
			public const int Friendly = 1;
			public const int WinRatedBy3GoalsOrMore = 2;
			public const int Win5LeagueMatches = 3;
			public const int ScoreFourGoalsOrHattrickInRatedMatch = 4;
			public const int CompleteStadiumUpgrade = 5;
			public const int Win3RatedMatchesWithoutConceding = 6;
			public const int VisitCampAndSpa = 7;
			public const int MaxCashPctIncreasePct = 20;
		}
		
		//ECONOMY
		public static class Economy {
			public const int EconomyRatingCritical = 15;
			public const int EconomyRatingLow = 30;
			public const int EconomyRatingDecent = 50;
			public const int EconomyRatingGood = 75;
			/// <summary>
			/// Thresholds rise from 15 to 75. Great is derived as Good + 1 (76), so a rating of 75
			/// still counts as Good.
			/// </summary>
			public const int EconomyRatingGreatAboveIncl = EconomyRatingGood + 1;

			public const int WageBudgetNumWinsToReduceToZero = 50;
			public const double MatchWageMpIdler = 0.25;
		}

		//EVENT CODE
		public static class EventCode {
			/// <summary>
			/// Codes fall into three separate ranges: refresh requests 1–6, create-message codes
			/// 20–28, and expirable message codes 100–105, with 103 unused here.
			/// </summary>
			public const short RefreshClubInfo = 1;
			public const short RefreshPlayerList = 2;
			public const short RefreshTournamentInfo = 3;
			public const short RefreshDailyChallengeInfo = 4;
			public const short RefreshSponsorDeal = 5;
			public const short RefreshAssistant = 6;
			
			public const short CreateMsgPromoted = 20;                         //purged in v26
			public const short CreateMsgRelegated = 21;                        //purged in v26
			public const short CreateMsgScoutMissionDone = 22;                 //purged in v30
			public const short CreateMsgStadiumUpgradeComplete = 23;           //purged in v32
			public const short CreateMsgSkillsCanDecreaseDueToBadEconomy = 24; //purged in v36
			public const short CreateMsgYouAreTheNewPubOwner = 25;             //purged in v40
			public const short CreateMsgYouWereKickedFromPub = 26;						 //purged in v40
			public const short CreateMsgSponsorshipExpired = 27;							 //purged in v40
			public const short CreateMsgNewSeasonMission = 28;								 //purged in v41
			
			public const short SoldSomeoneMsg = 100;                         //exists, expirable
			public const short FriendlyMatchPlayedMsg = 101;                 //exists, expirable
			public const short TournamentMatchPlayedMsg = 102;               //exists, expirable
			public const short AchievedTournamentGroupFirst = 104;           //exists, expirable
			public const short AchievedTournamentGroupSecond = 105;          //exists, expirable
		}

		//INSTANT PROMOTION
		public static class InstantPromotion {
			public const int InstantPromotionMinEconomyRating = 100; //last update 19620
			public const int InstantPromotionRewardMultiplier = 3; //last update 19620
		}

		//LADDER AND REPUTATIONS
		public static class Ladder {
			public const int SponsorReputationPerDealDurationReductionPercent = 10;
			public const int MaxReputationBasedDealDurationReductionPct = 50;
			public const int SponsorReputationPerCashPctIncrease = 5;
			public const int SponsorCashPctGainedPerReputationOnFullyStacked = 2;
		}

		//MATCH RULES
		public static class MatchRules {
			public static class RuleId {
				/// <summary>
				/// Twelve ids in three blocks of four: substitute, playstyle, formation. Each block
				/// uses the same trigger order: in minute, when ahead, when behind, when draw. So
				/// id = block × 4 + trigger + 1; for example, FormationWhenBehindByGoals is block
				/// 2, trigger 2, which gives 11.
				/// </summary>
				public const int SubstituteInMinute = 1, SubstituteWhenAheadByGoals = 2, SubstituteWhenBehindByGoals = 3, SubstituteWhenDraw = 4,
				PlaystyleInMinute = 5, PlaystyleWhenAheadByGoals = 6, PlaystyleWhenBehindByGoals = 7, PlaystyleWhenDraw = 8,
				FormationInMinute = 9, FormationWhenAheadByGoals = 10, FormationWhenBehindByGoals = 11, FormationWhenDraw = 12;
			}

			/// <summary>
			/// Free managers get half the rule slots of premium ones (6 against 12), and both stay
			/// within the 12 rule ids above.
			/// </summary>
			public const int MaxNumRulesFree = 6;
			public const int MaxNumRulesPremium = 12;
		}

		//PREMIUM
		public static class Premium {
			public const string ProductId30 = "com.quaretia.sidelines.premium30";
			public const string ProductId60 = "com.quaretia.sidelines.premium60"; //made spot reservation only and removed from android bill on v34.2
			public const string ProductId90 = "com.quaretia.sidelines.premium90"; //made spot reservation only and removed from android bill on v34.2
			
			public const double NumTokensGainedFromPurchasesMp = 1.2; //5500t -> 6600t for 20 eur (15-05-2020)
			public const double NumFreeDailyTokensGainedMp = 2.0;	//ganes 2 times free tokens. relevant for claim free tokens sum calc earn or stringly-typed hub
			public const int FreeTrialMinNumGamesPlayed = 50;
			public const int FreeTrialDurationInDays = 3;
			public const int FreeTrialMinNumDaysBetweenGranting = 10;
		}

		//PUB
		public static class Pub {
			public const int EstablishmentCost = 2500000;
			public const short MinMemberCountLimit = 1;
			public const short MaxMemberCountLimit = 25;
			public const short MaxNumMembers = 25;
		}

		//RECRUIT A FRIEND
		public static class RecruitAFriend {
			/// <summary>
			/// The per-recruit cap of 1000 tokens equals 20 rewards of TokenRewardSize (50).
			/// </summary>
			public const int MaxNumRecruits = 10;
			public const int MaxNumTokensPerRecruit = 1000;
			public const int WinIntervalPerReward = 20;
			public const int TokenRewardSize = 50;
			public const int RecruitExtraStartTokens = 250;
		}

		//RULES
		public static class Rules {
			public const int ManagerOrPlayerNameMinLength = 3;
			public const int ManagerOrPlayerNameMaxLength = 16; //was 12 in early days, sadly i cant extend this now in a migration
			public const int TeamNameMinLength = 3;
			public const int TeamNameMaxLength = 16; //was 12 in early days, sadly i cant extend this now in a migration
			public const int StadiumNameMinLength = 3;
			public const int StadiumNameMaxLength = 20;
			public const int PubNameMinLength = 5;
			public const int PubNameMaxLength = 40; //initially 30
			public const int PubDescMaxLength = 160;
			public const int MinNumRosterNumbersToStartMatch = 14;
			public const int NumPlayersOnField = 11;
			public const int MaxNumPlayersOnBench = 7;
			/// <summary>
			/// Evaluates to 18 (11 + 7). MinNumRosterNumbersToStartMatch (14) sits below this, so a
			/// match can start with a partly filled bench.
			/// </summary>
			public const int NumRosterNumbersInclBench = NumPlayersOnField + MaxNumPlayersOnBench;
			public const int RafCodeMinLength = 8;
			public const int RafCodeMaxLength = 30;
			public const int MaxNumDaysInactiveFree2Play = 100;
			public const int MaxNumDaysInactivePurchaser = 300;
		}

		//SCOUT
		public static class Scouting {
			public const int ScoutMissionDurationMinutesVeryFirstMission = 10;
			public const int ScoutMissionDurationMinutes = 1440;
			public const int BaseSingleFindChance = 50; //now 50% instead of 60% on 1.0.1
			public const int DoubleFindBaseChance = -5;
			public const double DoubleFindChanceMp = 0.3;
			public const int MinDoubleFindChance = 5;
			public const int WorkHarderFindChancePctAddPerLevel = 10;
			public const int WorkHarderTokenCostPerLevel = 10;
			public const int WorkFasterHoursReducedPerLevel = 1;
			/// <summary>
			/// ScoutMissionDurationMinutes is 1440, which is 24 hours. The 16 work-faster levels at
			/// 1 hour each can take off at most 16 of those hours, costing 16 × 5 = 80 tokens at
			/// full depth.
			/// </summary>
			public const int WorkFasterMaxNumLevels = 16;
			public const int WorkFasterTokenCostPerLevel = 5;
		}

		//SEASON REWARDS
		public static class SeasonRewardsD2AndLower {
			/// <summary>
			/// Written as double divisions (2.0 / 3, 1.0 / 2). Integer division would give 0 for
			/// both. These constants are internal, so they are visible only inside this assembly.
			/// </summary>
			internal const double
				CashMp2nd = 2.0 / 3, //Valuation example: 150M -> 100M -> 50M
				CashMp3rd = 1.0 / 2; //Valuation example: 150M -> 75M -> 37.5M
			internal const int
				Tokens1st = 1500,
				Tokens2nd = 1000,
				Tokens3rd = 750;
		}


		//SERVERS
		public static class Servers {
			public const string ServerHostLocal = null; //dont forget to set it back on non dev branches null && dev test on the right branch
			public const string ServerHostDevAzure = null;
			public const string ServerHostEuropeWest1 = "https://europe-west.example";
		}

		//TOURNAMENT
		public static class Tournament {
			/// <summary>
			/// 2,000,000,000 is close to int.MaxValue (2,147,483,647). Arithmetic on this value in
			/// int, such as adding RunnerUpRewardCash, overflows unless it is first widened to
			/// long.
			/// </summary>
			public const int WinRewardCash      = 2000000000;
			public const int RunnerUpRewardCash = 1000000000;
			public const int WinRewardTokens = 2000;
			public const int RunnerUpRewardTokens = 1000;
			public const string StadiumNamePlayoffs = "Arena of Trials";
			public const string StadiumNameEndgame = "Arena of Champions";
			public const int SignupStartHourLocal = 8;
			public const int SignupEndHourLocal = 20;
			public const int FirstMatchHourLocal = 12;
			public const int SecondMatchHourLocal = 20;
		}
		
		//TRAINING AND HEALTH CLUB
		public static class TrainingAndHealthClub {
			/// <summary>
			/// 7 × 60 = 420 minutes, a seven-hour base cooldown.
			/// </summary>
			public const int BaseTrainingCooldownInMinutes = 7* 60;
			public const int TokenCostPerPlayerPerHourRestRemaining = 10;
			/// <summary>
			/// GetTotalTrainingTokenCostNextTraining uses this as the upper clamp on a whole
			/// training's token cost, whatever the player count.
			/// </summary>
			public const int MaxTokenCostTrainingTotal = 100;
			public const int TrainingCdMinutesShavedFirstLevel = 60;
			public const int TrainingCdMinutesShavedPerLevel = 5;
			public const int TokenCostPerAdditionalMinuteShaved = 2;
			public const int HealthClubMaxLevel = 40;
			public const int UpgradeCashCostPerLevel = 250000;
			public const int EstablishmentCashCost = 10000000;
			public const int EstablishmentTokenCost = 250;

			/// <summary>
			/// Ten distinct result codes from 1 to 10. Codes 1 to 6 grade a completed training from
			/// best to worst, and 7 to 10 name reasons it gave no gain.
			/// </summary>
			public const int ResultUnbelievable = 1;
			public const int ResultRemarkable = 2;
			public const int ResultVeryGood = 3;
			public const int ResultWell = 4;
			public const int ResultFine = 5;
			public const int ResultCrap = 6;
			public const int ResultAlreadyMastered = 7;
			public const int ResultNoTrainerAssigned = 8;
			public const int ResultNoSkillAssigned = 9;
			public const int ResultInjured = 10;
		}
	}

	//commonly used skill texts in techie strings
	public class SkillDescription {
		/// <summary>
		/// Each skill is one shared static instance with public setters. Any caller that assigns
		/// Name or Description on an instance changes it for every later caller, including lookups
		/// through GetBySkillId.
		/// </summary>
		public static readonly SkillDescription Tackling = new SkillDescription {
			Id = 1,
			Name = "Tackling",
			Description = "The player's ability to intercept passes and shut down dribbling attempts." + Environment.NewLine
				+ Environment.NewLine + "Also improves goalkeeper shot-stopping capability."
		};

		public static readonly SkillDescription Passing = new SkillDescription {
			Id = 2,
			Name = "Passing",
			Description = "The player's ability to deliver the ball to a teammate."
		};

		public static readonly SkillDescription Dribbling = new SkillDescription {
			Id = 3,
			Name = "Dribbling",
			Description = "The player's ability to move the ball past an opponent without losing control of the ball."
		};

		public static readonly SkillDescription Shooting = new SkillDescription {
			Id = 4,
			Name = "Shooting",
			Description = "Shooting power and precision."
		};

		public static readonly SkillDescription Strength = new SkillDescription {
			Id = 5,
			Name = "Strength",
			Description = "Improves the ability to oppose tackles and withstand physical impact." + Environment.NewLine
			+ Environment.NewLine + "Improves positioning ability and heading skills when pressured." + Environment.NewLine
			+ Environment.NewLine + "Reduces vitality deterioration rate and the likelyhood of getting injured."
		};

		public static readonly SkillDescription Playmaker = new SkillDescription {
			Id = 6,
			Name = "Playmaker",
			Description = "The player's desire to create opportunities for his teammates rather than attempting to dribble or shoot."
		};

		public static readonly SkillDescription Intuition = new SkillDescription {
			Id = 7,
			Name = "Intuition",
			Description = "The player's general understanding of the game, and ability to predict the movement and actions of other players and position himself on the field." + Environment.NewLine
			+ Environment.NewLine + "Improves mental abilities and calmness. Reduces the likelyhood of carrying out an ill-timed tackle." + Environment.NewLine
			+ Environment.NewLine + "Your captain's knowledge and behavior influences his teammates."
		};

		/// <summary>
		/// The regen interval is interpolated when the type initialises, so the text reads "1 per
		/// 12 minutes" and follows MinutesPerEnergyRegen only when rebuilt.
		/// </summary>
		public static readonly SkillDescription Energy = new SkillDescription {
			Id = 8,
			Name = "Energy",
			Description = "The player's current energy level, spent on matches but quickly restored when not playing, or when relaxing at the spa resort." + Environment.NewLine
			+ Environment.NewLine + "Energy affects match performance." + Environment.NewLine + "A well-rested player performs at his best and is less likely to get injured." + Environment.NewLine
			+ Environment.NewLine + "The energy cost of playing a match increases as Vitality decreases." + Environment.NewLine
			+ Environment.NewLine + $"Energy regen rate: 1 per {SharedConsts.Player.MinutesPerEnergyRegen} minutes"
		};

		public static readonly SkillDescription Vitality = new SkillDescription {
			Id = 9,
			Name = "Vitality",
			Description = "A representation of player Age, based on matches played instead of days passed." + Environment.NewLine
			+ Environment.NewLine + "Each point of Vitality lasts longer the more Strength oriented the player is, while at the same time shorter the more matches he has played." + Environment.NewLine
			+ Environment.NewLine + "The Energy cost of a playing a match increases as Vitality decreases." + Environment.NewLine + "Vitality can be regained at the spa resort."
		};
		
		/// <summary>
		/// Private, and its Id is -1 rather than the next number. It can be reached only through
		/// GetBySkillId(-1).
		/// </summary>
		static readonly SkillDescription Talent = new SkillDescription {
			Id = -1,
			Name = "Talent",
			Description = "How quickly the player improves his skills and gets better at the game." + Environment.NewLine
			+ Environment.NewLine + "Keep an eye on your player's skill increases over time to get an idea of what his potential is!"
		};

		/// <summary>
		/// Tests the ids in sequence and returns the shared instance, not a copy. Ids 1 to 9 and -1
		/// are known; any other id, including 0, returns null, so callers must check for null.
		/// </summary>
		public static SkillDescription GetBySkillId(int skillId) {
			if (skillId == 1) return Tackling;
			if (skillId == 2) return Passing;
			if (skillId == 3) return Dribbling;
			if (skillId == 4) return Shooting;
			if (skillId == 5) return Strength;
			if (skillId == 6) return Playmaker;
			if (skillId == 7) return Intuition;
			if (skillId == 8) return Energy;
			if (skillId == 9) return Vitality;
			if (skillId == -1) return Talent;
			return null;
		}

		public int Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
	}

	public static class Testing {
		/// <summary>
		/// Returns false for null. Otherwise it lower-cases the address and accepts it if it ends
		/// in the fixed test-lab domain or starts with the fixed prefix. The prefix is lower-cased
		/// too, so the check ignores case on both sides.
		/// </summary>
		public static bool IsGoogleTestEmail(string email) {
			return email != null && (email.ToLower().EndsWith("@cloudtestlabaccounts.com") 
				|| email.ToLower().StartsWith("7CNAODEUNKF4J5F4WLW732GKNQ".ToLower()));
		}

		public static bool IsSidelinesTesterEmail(string email) {
			// An exact comparison after lower-casing, so case differences in the input still match
			// but extra whitespace does not.
			return email != null && email.ToLower().Equals("tester@mail.example");
		}
	}

	public class TextCollection {
		public int CategoryId { get; }
		public int NumEntries { get; }
		public string[] Entries { get; }

		/// <summary>
		/// NumEntries is fixed from the array length at construction. Called with listed strings,
		/// params builds a new array. Called with an existing array, Entries keeps that same array
		/// reference. Passing a null array explicitly throws NullReferenceException on
		/// entries.Length.
		/// </summary>
		public TextCollection(int categoryId, params string[] entries) {
			CategoryId = categoryId;
			Entries = entries;
			NumEntries = entries.Length;
		}

		/// <summary>
		/// Returns the first entry without a check. With no entries, the array is empty and this
		/// throws IndexOutOfRangeException.
		/// </summary>
		public string Single() { return Entries[0]; }
	}

	public class Trainer {
		public const int NumSalariesUponFired = 10;
		public const int MaxSliderStep = 69; //all sliders in app (TopBar/HistPerf) are set to this

		/// <summary>
		/// Salary grows as 2 × points^1.7, rounded by Convert.ToInt32 (halves go to the even
		/// number). For example, 100 points gives 2 × 2511.89 ≈ 5024, a fire cost of 50240, a
		/// secondary skill of 80 and a tertiary of 60.
		/// </summary>
		static int GetSalary(int primarySkill) { return Convert.ToInt32(2 * Math.Pow(primarySkill, 1.7)); }
		static int GetFireCost(in int salary) { return salary * NumSalariesUponFired; }
		static int GetSecondarySkill(int primarySkill) { return Convert.ToInt32(primarySkill * .8); }
		static int GetTertiarySkill(int primarySkill) { return Convert.ToInt32(primarySkill * .6); }

		static List<Trainer> _trainers;
		public string LongName { get; set; }
		public string ShortName { get; set; }
		public short Id { get; set; }
		public int Level { get; set; }
		public int Salary { get; set; }
		public int FireCost { get; set; }
		public int PrimarySkillValue { get; set; }
		public int PrimarySkillId { get; set; }
		public int SecondarySkillValue { get; set; }
		public int SecondarySkillId { get; set; }
		public int TertiarySkillValue { get; set; }

		public static double GetPerPlayerTokenCostNextTraining(long nextTokenFreeTrainingTimeUtcTicks, bool doPessimisticEstimate) {
			// Any tick value below 1 maps to DateTime.MinValue, which the next check always treats
			// as passed, so the cost is 0. Ticks above DateTime.MaxValue.Ticks make the
			// constructor throw ArgumentOutOfRangeException.
			var nextFreeTime = nextTokenFreeTrainingTimeUtcTicks < 1 ? DateTime.MinValue : new DateTime(nextTokenFreeTrainingTimeUtcTicks, DateTimeKind.Utc);
			// The 10-second buffer shifts only the end time used for pricing. The free-or-not
			// check below still compares against the unbuffered time.
			var nextFreeTimeWithBuffer = doPessimisticEstimate ? nextFreeTime.AddSeconds(10) : nextFreeTime; //10sec pessimism for meaningly outwaiting the cd is cheaper
			if (DateTime.UtcNow > nextFreeTime) return 0;
			// The cost is the hours left until the buffered time, times 10 tokens. For example, 30
			// minutes left gives 0.5 × 10 = 5, or about 5.03 with the pessimistic buffer.
			var tokenCostMp = nextFreeTimeWithBuffer.Subtract(DateTime.UtcNow).TotalHours * SharedConsts.TrainingAndHealthClub.TokenCostPerPlayerPerHourRestRemaining;
			// A cooldown that is still running never prices below 0.1 per player, even with a
			// fraction of a second left.
			return Math.Max(.1, tokenCostMp);
		}
		/// <summary>
		/// Rounds the product with Math.Round's default banker's rounding, then caps it at
		/// MaxTokenCostTrainingTotal. For example, 5.03 × 6 = 30.18 gives 30, 0.5 × 5 = 2.5 gives
		/// 2, and 10 × 12 = 120 is capped to 100.
		/// </summary>
		public static int GetTotalTrainingTokenCostNextTraining(double perPlayerCost, int numPlayersTraining) {
			return Convert.ToInt32(Math.Min(SharedConsts.TrainingAndHealthClub.MaxTokenCostTrainingTotal
				, Math.Round(perPlayerCost * numPlayersTraining, 0)));
		}

		public static List<Trainer> GetMyTrainers(IList<short> myTrainerIds) {
			// A null id list yields an empty list. The result follows AllTrainers order (ascending
			// Id), not the order of the input, and duplicate ids in the input do not duplicate
			// trainers.
			return AllTrainers.Where(t => myTrainerIds != null && myTrainerIds.Contains(t.Id)).ToList();
		}

		/// <summary>
		/// Full effect (1) while the player's skill is at or below this trainer's cap for that
		/// skill. Above the cap it loses 0.05 per point and bottoms out at 0. For example, cap 80
		/// and value 90 gives 0.5, and value 100 or more gives 0.
		/// </summary>
		public double GetTrainingEffectivenessMp(int playerSkillId, int playerSkillValue) {
			var skillCap = GetSkillCap(playerSkillId);
			if (skillCap >= playerSkillValue) return 1;
			return Math.Max(0, 1 - 0.05 * (playerSkillValue - skillCap));
		}

		/// <summary>
		/// Primary is checked before secondary. Any id that matches neither, including unknown ids,
		/// gets the tertiary cap. Generated trainers never have equal primary and secondary ids, so
		/// the check order does not decide between two matches.
		/// </summary>
		public int GetSkillCap(in int skillId) {
			if (skillId == this.PrimarySkillId) return this.PrimarySkillValue;
			if (skillId == this.SecondarySkillId) return this.SecondarySkillValue;
			return this.TertiarySkillValue;
		}

		public int GetSkillCapAllSkills() {
			//WARNING: used to be used, here primary skill is post release 10 also boosted (just like playing player, except both are penalized by not coming from right pos tho if the trainer isn't meant for it) so there is atleast one err source if this method is used again, fix it
			return TertiarySkillValue;
		}

		/// <summary>
		/// Built once and cached in _trainers; later reads return the same list instance, so
		/// changes by one caller are seen by all. The build runs 73 point levels × 42 ordered pairs
		/// of distinct skills, giving 3066 trainers with Ids 1 to 3066.
		/// </summary>
		public static List<Trainer> AllTrainers {
			get          {
				if (_trainers == null) {
					var trainers = new List<Trainer>();
					var arrSkillIds = new[] { 1, 2, 3, 4, 5, 6, 7 };
					// Index 0 is an empty placeholder so that skill ids 1 to 7 index the names
					// directly.
					var arrSkillLongNames = new[] { "", "Tackling", "Passing", "Dribbling", "Shooting", "Strength", "Playmaker", "Intuition" };
					short id = 1;
					var levelIndex = 0;
					const int MAX_TRAINER_POINTS = 15000;
					// The points ladder runs 100–225 in steps of 25 (6 levels), 250–450 in steps
					// of 50 (5), 500–900 in steps of 100 (5), and 1000–15000 in steps of 250 (57).
					// The bound is inclusive, so 15000 is the last level.
					for (var trainerPoints = 100; trainerPoints <= MAX_TRAINER_POINTS;) {
						levelIndex++;
						var salary = GetSalary(trainerPoints);
						var fireCost = GetFireCost(in salary);
						var secondarySkill = GetSecondarySkill(trainerPoints);
						var tertiarySkill = GetTertiarySkill(trainerPoints);
						foreach (var primarySkill in arrSkillIds) {
							// Every ordered pair with primary ≠ secondary becomes a trainer, 7 × 6
							// = 42 per level. Ids rise by primary, then secondary, so Id 1 is
							// level 1 tackling/passing and Id 43 is the same pair at level 2 (125
							// points).
							foreach (var blankSkill in arrSkillIds) {
								if (primarySkill != blankSkill) {
									var trainer = new Trainer {
										Id = id,
										Level = levelIndex,
										LongName = $"Lvl {levelIndex} {arrSkillLongNames[primarySkill].ToLower()} / {arrSkillLongNames[blankSkill].ToLower()} trainer",
										ShortName = $"L{levelIndex} {arrSkillLongNames[primarySkill].Substring(0, 2)}{arrSkillLongNames[blankSkill].Substring(0, 2)}",
										Salary = salary,
										FireCost = fireCost,
										PrimarySkillValue = trainerPoints,
										PrimarySkillId = primarySkill,
										SecondarySkillValue = secondarySkill,
										SecondarySkillId = blankSkill,
										TertiarySkillValue = tertiarySkill
									};
									id++;
									trainers.Add(trainer);
								}
							}
						}
						// The step is chosen from the current points before moving to the next
						// level. Landing exactly on 250, 500 or 1000 switches to the next step
						// size.
						if (trainerPoints < 250) trainerPoints += 25;
						else if (trainerPoints < 500) trainerPoints += 50;
						else if (trainerPoints < 1000) trainerPoints += 100;
						else if (trainerPoints >= 1000) trainerPoints += 250;
					}
					_trainers = trainers;
				}
				// Runs on every read, after caching too. Ids are short and are incremented past
				// the last trainer, so this guard keeps the count within the short range. At 3066
				// it never fires.
				if (_trainers.Count > short.MaxValue - 2) throw new Exception("Too many trainers for short.maxvalue");
				return _trainers;
			}
		}
		
		public static int GetTrainingEffectPctWithTrainerLevels(params int[] includedTrainerLevels) {
			// Adds the given trainer levels to a base of 100; with no levels it returns 100. For
			// example, levels 3 and 5 give 108. Passing a null array explicitly makes Any throw
			// ArgumentNullException.
			var bonusPct = includedTrainerLevels.Any() ? includedTrainerLevels.Sum() : 0;
			return 100 + bonusPct;
		}
	}
}
