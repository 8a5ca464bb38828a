/*
 * Static game-economy arithmetic: reputation-based percentages, token and cash costs, sale price
 * bounds, stadium and health club upgrades, scouting, camp discounts, merit and end-of-season
 * rewards. Most methods work from their arguments alone. IsChristmas and
 * GetExtraTrainingBenefitDueToRecentCamp read the clock, and a few read SharedConsts. Division
 * calls four of the per-division lookups while building its table, so ids 1 to 8 are the expected
 * inputs there. End-of-season rewards send division 1 to fixed position tables and scale other
 * divisions from a per-division amount before rounding the result to a tidy figure.
 */
using System;
using System.Linq;

namespace Sidelines.Shared
{
    public static class FormulaService
    {
        /// <summary>
        /// 0.01 per reputation point, capped at 50; e.g. reputation 3000 gives 30, and 6000 or more
        /// gives 50.
        /// </summary>
        public static double GetClubRepSponsorshipHastePct(int clubReputation) => Math.Min(50, 0.01 * clubReputation);
        public static double GetClubRepYouthWagePct(int clubReputation) => Math.Min(50, 0.01 * clubReputation);

        #region etcetera

        /// <summary>
        /// Takes the first entry in list order that is greater than the last completed target; when
        /// none is greater, FirstOrDefault returns 0.
        /// </summary>
        public static short GetNextD1SeasonMissionScoreTarget(short lastCompletedScoreTarget) => SharedConsts.D1SeasonMissionClubReputation
            .D1MissionScoreTargets.FirstOrDefault(x => x > lastCompletedScoreTarget);

        /// <summary>
        /// E.g. inspiration 10 gives 0.35 * 10^0.35, about 0.35 * 2.24 = 0.78.
        /// </summary>
        public static double GetTalentIncreaseChanceAtInspiration(int inspiration) => 0.35 * Math.Pow(inspiration, 0.35);

        public static bool IsChristmas()
        {
            // Uses local time, not UTC; the window runs from 23 to 26 December inclusive.
            var now = DateTime.Now;
            return now.Month == 12 && now.Day >= 23 && now.Day <= 26;
        }

        /// <summary>
        /// Try 1 is free, try 2 costs 50 and try 3 costs 200; each later try doubles, so try 4
        /// costs 400 and try 5 costs 800. A try number below 1 skips the loop and costs 200.
        /// </summary>
        public static int GetTokenCostOfWeeklyTryNum(int thisWillBeTryNumber)
        {
            if (thisWillBeTryNumber == 1)
            {
                //Free
                return 0;
            }

            if (thisWillBeTryNumber == 2)
            {
                return 50;
            }

            var tokenCost = 200;

            for (var i = 3; i < thisWillBeTryNumber; i++)
            {
                tokenCost *= 2;
            }

            return tokenCost;
        }

        /// <summary>
        /// Half of the value, floored, with a 100000 minimum; e.g. a value of 1,000,000 gives
        /// 500,000. The product is taken in long before the double scaling.
        /// </summary>
        public static long GetMinSalePrice(long playerValue) => Math.Max(100000, Convert.ToInt64(Math.Floor(playerValue * 50L * 0.01)));
        /// <summary>
        /// Twice the value, capped at 999,999,999,999.
        /// </summary>
        public static long GetMaxSalePrice(long playerValue) => Math.Min(999999999999, Convert.ToInt64(Math.Floor(playerValue * 200L * 0.01)));

        public static int GetStadiumCapacityAtLevel(int level)
        {
            if (level < 1)
            {
                return 0;
            }

            // Level 1 seats 20000, and each further level adds 250; e.g. level 5 gives 21000.
            return 20000 + ((level - 1) * 250);
        }

        /// <summary>
        /// The boost applies only when it is not disabled and the merit is either repeatable or
        /// part of a series of at least five.
        /// </summary>
        public static int GetDivisionBoostedMeritCashReward(bool disableDivisionRewardBoost, bool isMeritRepeatable, int numMeritsInSeries, int baseMeritRewardCash, byte claimingManagerDivisionId)
        {
            // Bypass boost calculation for attacked monthly (etc.)
            if (!disableDivisionRewardBoost && (isMeritRepeatable || numMeritsInSeries >= 5))
            {
                return GetDivisionBoostedMeritCashReward(baseMeritRewardCash, claimingManagerDivisionId);
            }

            return baseMeritRewardCash;
        }

        private static int GetDivisionBoostedMeritCashReward(int baseCashReward, byte claimingManagerDivisionId)
        {
            var multiplier = GetMeritCashRewardMultiplierForDivision(claimingManagerDivisionId);
            // The product is taken in double so a large reward cannot wrap. E.g. 200,000,000 at D1
            // (x15) gives 3e9, which is clamped to int.MaxValue.
            double mathematicResult = 1d * baseCashReward * multiplier;
            if (mathematicResult > int.MaxValue - 1)
                return int.MaxValue;
            return Convert.ToInt32(mathematicResult);
        }

        /// <summary>
        /// Division ids outside 1 to 7, including 8 and 0, get multiplier 1.
        /// </summary>
        public static int GetMeritCashRewardMultiplierForDivision(byte divisionId) => divisionId switch
        {
             1 => 15,
             2 => 12,
             3 => 8,
             4 => 5,
             5 => 4,
             6 => 3,
             7 => 2,
             _ => 1
        };

        // Given c wage and r league games left we calculate cost,
        // such that for other pair (c/2,r) cost will be half as much
        public static long GetPricePaidRaiseReset(int wage, int numLeagueGamesLeftBeforeRaiseResetFree) =>
            Convert.ToInt64(1d * wage * numLeagueGamesLeftBeforeRaiseResetFree);

        /// <summary>
        /// Each raise level multiplies the wage factor by 1.125 and adds 0.05 to the performance
        /// factor. E.g. level 2 gives (1.265625, 1.1); zero or negative levels give (1, 1).
        /// </summary>
        public static (double wageMpRaisedTo, double perfMp) GetRaisedWageMpAndPerfMp(short raiseLvl)
        {
            var wageMpRaisedTo = 1d;
            var performanceMpThisTime = 1d;

            for (var i = 0; i < raiseLvl; i++)
            {
                wageMpRaisedTo *= 1.125;
                performanceMpThisTime += 0.05;
            }

            return (wageMpRaisedTo, performanceMpThisTime);
        }

        // Scouting

        public static int GetScoutingMissionTokenCost(int workHarderLevel, int workFasterLevel) => (10 * workHarderLevel) + (5 * workFasterLevel);

        /// <summary>
        /// The first mission takes 10 minutes and ignores work-faster. Later missions take 1440
        /// minus 60 per work-faster level, e.g. 1260 at level 3. The result is not clamped.
        /// </summary>
        public static int GetScoutingMissionDurationInMinutes(int numMissionsCompleted, int workFasterLevel)
        {
            var isFirstTime = numMissionsCompleted == 0;

            var result = numMissionsCompleted == 0 ? 10 : 1440;

            if (!isFirstTime)
            {
                result -= 60 * workFasterLevel;
            }

            return result;
        }

        /// <summary>
        /// 50 scaled by the assistant multiplier plus 10 per work-harder level; e.g. multiplier 1.2
        /// at level 2 gives 60 + 20 = 80.
        /// </summary>
        public static int GetScoutingMissionSingleFindChance(double assistantFindChanceMp, int workHarderLevel) =>
            Convert.ToInt32(50 * assistantFindChanceMp + GetScoutingMissionWorkHarderAddedFindChancePct(workHarderLevel));

        /// <summary>
        /// Levels of 0 or below add nothing.
        /// </summary>
        private static int GetScoutingMissionWorkHarderAddedFindChancePct(int workHarderLevel) => workHarderLevel >= 1 ? (10 * workHarderLevel) : 0;

        /// <summary>
        /// Floor of 0.3 * single - 5, with a minimum of 5. E.g. single 80 gives 19; single 30 gives
        /// 4, which is raised to 5.
        /// </summary>
        public static int GetScoutingMissionDoubleFindChance(int singleFindChance) =>
            Convert.ToInt32(Math.Max(5, Math.Floor(-5 + singleFindChance * 0.3)));

        // End of scouting

        public static double GetWageLoyaltyMp(int numClubMatches)
        {
            if (numClubMatches < 1)
            {
                return 1;
            }

            // 0.1% off per club match, capped at 50% from 500 matches on; e.g. 200 matches give a
            // factor of 0.8.
            var preliminaryResult = 0.001 * numClubMatches;
            var mpToBeApplied = Math.Min(0.50, preliminaryResult);

            return 1 - mpToBeApplied;
        }

        public static double GetStadiumQualityDemandMpAtQualityLevel(int qualityLevel) =>
            Math.Round(Math.Pow(SharedConsts.Stadium.StadiumQualityDemandExp, qualityLevel - 1), 2);

        public static (int cashCost, int tokenCost) GetHealthClubUpgradeCashCostTokenCost(int currentLevel)
        {
            // Going from level 0 to 1 has its own fixed price.
            if (currentLevel == 0)
            {
                return (10000000, 250);
            }

            var toLevel = currentLevel + 1;
            // Cash is 250,000 per target level. Tokens are twice the cooldown saved against level
            // 1. E.g. at current level 2, the target is 3: cash is 750,000, the cooldown drops
            // from 360 to 350, so tokens are 20.
            var cost = toLevel * 250000;

            var ticks = (GetTrainingCooldown(1) - GetTrainingCooldown(toLevel)) * 2;

            return (cost, ticks);
        }

        public static int GetTrainingCooldown(int healthClubLevel)
        {
            if (healthClubLevel == 0)
            {
                return 420;
            }

            // Level 1 gives 360, and each further level takes off 5; level 0 has the separate
            // value 420.
            return 360 - ((healthClubLevel - 1) * 5);
        }

        //returns tuple cashCost and tokenCost
        public static (int, int) GetCashAndTokenCostForStadiumQualityUpgrade(int numSeats, int currentQuality)
        {
            // Quality 0 is charged as quality 1. E.g. 20,000 seats at quality 2 cost 1,000,000
            // cash, and tokens are (1 + 2) * 5 = 15.
            var cashCost = Convert.ToInt32(Math.Max(1, currentQuality) * numSeats * 25);//e.g. 20000 * 25 = 500K ... 

            var tokenCost = (1 + currentQuality) * 5;

            return (cashCost, tokenCost);
        }

        public static (int discountPct, int tokenCost) GetCampSpaDiscountAndTokenCost(long lastCampAndSpaTimeUtcTicks, bool isNextCampFree, long serverDateUtcTicks)
        {
            var lastCampAndSpa = new DateTime(lastCampAndSpaTimeUtcTicks, DateTimeKind.Utc);
            var serverDate = new DateTime(serverDateUtcTicks, DateTimeKind.Utc);

            // A free camp gives 100%. A last camp before 2020 gives the full 30%. Otherwise the
            // discount is 10% per day since midnight UTC of the last camp's day, capped at 30;
            // e.g. 1.5 days gives 15.
            var campAndSpaDiscountPct = isNextCampFree ? 100 : lastCampAndSpa.Year < 2020 ? 30 : Math.Min(30, Convert.ToInt32(serverDate.Subtract(lastCampAndSpa.Date).TotalDays * 10));
            // The base is 150 tokens, reduced by the discount. At 15% that is 127.5, which
            // Convert.ToInt32 rounds to the even 128; at 30% it is 105.
            var campAndSpaTokenCost = isNextCampFree ? 0 : Convert.ToInt32(30 * 5 * (100 - campAndSpaDiscountPct) * 0.01);

            return (campAndSpaDiscountPct, campAndSpaTokenCost);
        }

        /// <summary>
        /// Each slot above the new-team maximum costs 100 more. A current max equal to that maximum
        /// gives 100, and 3 above gives 400; the result is never below 100.
        /// </summary>
        public static int CostOfIncreasingMaxNumPlayersInSquad(int currentMax, int maxNumPlayersNewTeam) => Math.Max(100, (currentMax - maxNumPlayersNewTeam + 1) * 100);

        /// <summary>
        /// Only 1, 2 and 3 get their own suffix; every other number has "th" appended.
        /// </summary>
        public static string Get1st2nd3rd4thEtcText(int pos) => pos switch
        {
             3 => "3rd",
             2 => "2nd",
             1 => "1st",
             _ => pos + "th"
        };

        /// <summary>
        /// Positions 1 to 10 have their own amounts. Positions 11-15, 16-20, 21-50 and 51-100 share
        /// bands, and positions below 1 or beyond 100 get 0.
        /// </summary>
        private static int GetD1SeasonEndCashReward(int teamPosition)
        {
            if (teamPosition < 1)
            {
                return 0;
            }

            if (teamPosition == 1)
            {
                return 2_000_000_000;
            }

            if (teamPosition == 2)
            {
                return 1_600_000_000;
            }

            if (teamPosition == 3)
            {
                return 1_300_000_000;
            }

            if (teamPosition == 4)
            {
                return 1_000_000_000;
            }

            if (teamPosition == 5)
            {
                return 900_000_000;
            }

            if (teamPosition == 6)
            {
                return 800_000_000;
            }

            if (teamPosition == 7)
            {
                return 700_000_000;
            }

            if (teamPosition == 8)
            {
                return 600_000_000;
            }

            if (teamPosition == 9)
            {
                return 550_000_000;
            }

            if (teamPosition == 10)
            {
                return 500_000_000;
            }

            if (teamPosition <= 15)
            {
                return 400_000_000;
            }

            if (teamPosition <= 20)
            {
                return 300_000_000;
            }

            if (teamPosition <= 50)
            {
                return 200_000_000;
            }

            if (teamPosition <= 100)
            {
                return 100_000_000;
            }

            return 0;
        }

        /// <summary>
        /// Uses the same position bands as the D1 cash table.
        /// </summary>
        private static int GetD1SeasonEndTokenReward(int teamPosition)
        {
            if (teamPosition < 1)
            {
                return 0;
            }

            if (teamPosition == 1)
            {
                return 1500;
            }

            if (teamPosition == 2)
            {
                return 1250;
            }

            if (teamPosition == 3)
            {
                return 1000;
            }

            if (teamPosition == 4)
            {
                return 800;
            }

            if (teamPosition == 5)
            {
                return 700;
            }

            if (teamPosition == 6)
            {
                return 600;
            }

            if (teamPosition == 7)
            {
                return 500;
            }

            if (teamPosition == 8)
            {
                return 450;
            }

            if (teamPosition == 9)
            {
                return 400;
            }

            if (teamPosition == 10)
            {
                return 350;
            }

            if (teamPosition <= 15)
            {
                return 300;
            }

            if (teamPosition <= 20)
            {
                return 250;
            }

            if (teamPosition <= 50)
            {
                return 200;
            }

            if (teamPosition <= 100)
            {
                return 100;
            }

            return 0;
        }

        /// <summary>
        /// In the shown code this is reached only for ids other than 1, so its D1 entry is not used
        /// there. Ids outside 1 to 8 give 0.
        /// </summary>
        private static int GetCashRewardForFirstPlaceInDivisionTwoAndLower(byte divisionId) => divisionId switch // 1 = D1, 2 = D2, etc.
        {
             1 => 1_000_000_000,
             2 => 600_000_000,
             3 => 300_000_000,
             4 => 150_000_000,
             5 => 100_000_000,
             6 => 75_000_000,
             7 => 50_000_000,
             8 => 30_000_000,
             _ => 0
        };

        public static int GetEndOfSeasonCashReward(byte divisionId, int teamPosition)
        {
            if (divisionId == 1)
            {
                // D1 amounts come straight from the table and skip the rounding in
                // EndOfSeasonNicePrize.
                return GetD1SeasonEndCashReward(teamPosition);
            }

            var firstPlaceCashReward = GetCashRewardForFirstPlaceInDivisionTwoAndLower(divisionId);

            // 1st place: 100%, 2nd place: 2/3 = 67%, 3rd place: 1/2 = 50%, 4-10: 75%, 11-25: 60%, 26-50: 50%, >50: 0%
            var w67Pct = 2d / 3 * firstPlaceCashReward;
            var w50Pct = 1d / 2 * firstPlaceCashReward;

            // Positions 4 and below are scaled from the half amount, not from first place. E.g. D3
            // pays 300M for 1st, 200M for 2nd and 150M for 3rd; 4th to 10th get 112.5M, which
            // rounds down to 112M.
            var cashReward = teamPosition switch
            {
                1 => firstPlaceCashReward,
                2 => w67Pct,
                3 => w50Pct,
                _ when teamPosition <= 10 => 0.75 * w50Pct,
                _ when teamPosition <= 25 => 0.6 * w50Pct,
                _ when teamPosition <= 50 => 0.5 * w50Pct,
                _ => 0
            };

            return EndOfSeasonNicePrize(Convert.ToInt32(cashReward));
        }

        public static int GetEndOfSeasonTokenReward(byte divisionId, int teamPosition)
        {
            if (divisionId == 1)
            {
                return GetD1SeasonEndTokenReward(teamPosition);
            }

            // 1st place == 1500 tokens before the division factor
            var tokenReward = teamPosition switch
            {
                1 => 1.5d * 1000,
                2 => 1d * 1000, //2nd place
                3 => 0.75d * 1000, //3rd place
                _ when teamPosition <= 10 => 0.5625 * 1000,
                _ when teamPosition <= 25 => 0.45 * 1000,
                _ when teamPosition <= 50 => 0.375 * 1000,
                _ => 0
            };

            // E.g. D4 1st place: 1500 / 2 = 750, left at 750. D2 1st place: 1500 / 1.414 gives
            // 1061, which rounds down to 1000. Positions past 50 return 0 directly.
            return tokenReward >= 1 ? EndOfSeasonNicePrize(Convert.ToInt32(tokenReward / Math.Sqrt(divisionId))) : 0;
        }

        /// <summary>
        /// Rounds down to a step that grows with size; e.g. 1061 becomes 1000, 112,500,000 becomes
        /// 112,000,000, and values of 50 or less stay unchanged.
        /// </summary>
        private static int EndOfSeasonNicePrize(this int basePrize) => basePrize switch
        {
            <= 50 => basePrize,
            < 500 => basePrize - (basePrize % 5),
            < 1_000 => basePrize - (basePrize % 50),
            < 10_000 => basePrize - (basePrize % 100),
            < 1_000_000 => basePrize - (basePrize % 1000),
            < 20_000_000 => basePrize - (basePrize % 100000),
            _ => basePrize - (basePrize % 1000000)
        };

        /// <summary>
        /// Rounds down by price band; e.g. 3,337,000 loses 12,000 to become 3,325,000.
        /// </summary>
        public static long NicePriceSales(this long rawPrice) => rawPrice switch
        {
            <= 50 => rawPrice,
            < 1_000_000 => rawPrice - (rawPrice % 1_000),
            < 5_000_000 => rawPrice - (rawPrice % 25_000),
            < 10_000_000 => rawPrice - (rawPrice % 50_000),
            _ => rawPrice - (rawPrice % 100_000)
        };

        /// <summary>
        /// Starts at 31 and drops by 0.01 per second since the last camp, reaching 0 after 3100
        /// seconds and never going lower. A last-camp time in the future counts as no time elapsed,
        /// giving 31.
        /// </summary>
        public static double GetExtraTrainingBenefitDueToRecentCamp(long lastCampTimeUtcTicks)
        {
            var lastCamp = new DateTime(lastCampTimeUtcTicks, DateTimeKind.Utc);
            var decayDaysPerCamp = 31;

            var passedTrainingSecondsSinceLastCamp = DateTime.UtcNow.Subtract(lastCamp).TotalSeconds;
            var halfTimeSink = Math.Max(0, passedTrainingSecondsSinceLastCamp * 0.01);

            return Math.Max(0, decayDaysPerCamp - halfTimeSink);
        }

        /// <summary>
        /// The fan, sponsorship and youth tables are identical: 100 for D1 falling to 20 for D7,
        /// and 0 for D8 or any other id.
        /// </summary>
        public static int GetExtraTargetFanCountPctInDivision(byte divisionId) => divisionId switch
        {
             7 => 20, 6 => 30, 5 => 40, 4 => 50, 3 => 65, 2 => 80, 1 => 100, _ => 0
        }; // 1 = D1, 2 = D2, etc.

        public static int GetExtraSponsorshipMoneyPctInDivision(byte divisionId) => divisionId switch
        {
             7 => 20, 6 => 30, 5 => 40, 4 => 50, 3 => 65, 2 => 80, 1 => 100, _ => 0
        }; // 1 = D1, 2 = D2, etc

        public static int GetExtraYouthTalentInterestIncPctInDivision(byte divisionId) => divisionId switch
        {
             7 => 20, 6 => 30, 5 => 40, 4 => 50, 3 => 65, 2 => 80, 1 => 100, _ => 0
        };

        /// <summary>
        /// Higher-numbered divisions unlock lower tiers. D8 and any other id fall to tier 6.
        /// </summary>
        public static int GetAssistantUnlockTier(byte divisionId) => divisionId switch
        {
             7 => 5, 6 => 4, 5 => 4, 4 => 3, 3 => 3, 2 => 2, 1 => 1, _ => 6
        };

        /// <summary>
        /// Integer division, so an odd value drops the remainder.
        /// </summary>
        public static long GetSackCashback(in long playerValue) => playerValue / 2;

        public static double CalculateNormalizationMpInWeeklyForPlayerRating(short playerRating) =>
            Math.Min(1000d / playerRating, 10d);

        /// <summary>
        /// Only youths in the manager's initial club get a discount.
        /// </summary>
        public static double GetWageMultiplierRecruitedYouths(bool isInInitialClub, short managerClubReputation)
        {
            if (!isInInitialClub)
            {
                return 1;
            }

            var pct = GetClubRepYouthWagePct(managerClubReputation);

            if (pct < 1)
            {
                return 1;
            }

            if (pct > 99)
            {
                return 99;
            }

            // The percentage comes from reputation and is capped at 50, so the factor stays
            // between 0.5 and 1; e.g. reputation 2500 gives 25, and the factor is 0.75.
            return 1 - (pct * 0.01);
        }

        #endregion
    }
}
