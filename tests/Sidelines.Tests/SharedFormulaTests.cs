/*
 * Pins the expected outputs of the static FormulaService formulas for token prices, sale bounds,
 * reputation, loyalty and raise multipliers, rewards, scouting, health club, camp and stadium.
 * Rows sit at floors, caps and cut-off positions, so they record where each formula changes shape;
 * doubles are compared after rounding to six decimals.
 */
using System;
using Sidelines.Shared;
using Xunit;

namespace Sidelines.Tests
{
    public class SharedFormulaTests
    {
        /// <summary>
        /// Try 2 costs 50. From 200 at try 3 the cost doubles each try, so try 6 is 200 × 8 = 1600.
        /// </summary>
        [Theory]
        [InlineData(1, 0)]
        [InlineData(2, 50)]
        [InlineData(3, 200)]
        [InlineData(4, 400)]
        [InlineData(6, 1600)]
        public void WeeklyTry_FirstIsFreeSecondCosts50ThenDoublesFrom200(int tryNum, int expectedTokens)
        {
            Assert.Equal(expectedTokens, FormulaService.GetTokenCostOfWeeklyTryNum(tryNum));
        }

        /// <summary>
        /// Half of 150,000 would be 75,000, so the minimum floors at 100,000; double 600 billion
        /// exceeds 999,999,999,999 and is capped there.
        /// </summary>
        [Theory]
        [InlineData(150_000L, 100_000L, 300_000L)]
        [InlineData(1_000_000L, 500_000L, 2_000_000L)]
        [InlineData(600_000_000_000L, 300_000_000_000L, 999_999_999_999L)]
        public void SalePrice_HalfToDoubleValue_WithFloorAndCap(long playerValue, long expectedMin, long expectedMax)
        {
            Assert.Equal(expectedMin, FormulaService.GetMinSalePrice(playerValue));
            Assert.Equal(expectedMax, FormulaService.GetMaxSalePrice(playerValue));
        }

        /// <summary>
        /// Both perks follow one curve: 1000 reputation gives 10%, and 5000 and above stay at 50%.
        /// </summary>
        [Theory]
        [InlineData(0, 0)]
        [InlineData(1000, 10)]
        [InlineData(5000, 50)]
        [InlineData(20000, 50)]
        public void ClubReputationPerks_OnePctPer100Rep_CappedAt50(int reputation, double expectedPct)
        {
            Assert.Equal(expectedPct, FormulaService.GetClubRepSponsorshipHastePct(reputation), 6);
            Assert.Equal(expectedPct, FormulaService.GetClubRepYouthWagePct(reputation), 6);
        }

        /// <summary>
        /// 100 matches give 0.9, so each match takes off 0.001; from 500 matches the multiplier
        /// holds at 0.5.
        /// </summary>
        [Theory]
        [InlineData(0, 1.0)]
        [InlineData(100, 0.9)]
        [InlineData(500, 0.5)]
        [InlineData(2000, 0.5)]
        public void WageLoyalty_DropsPerClubMatch_AtMostHalf(int numClubMatches, double expectedMp)
        {
            Assert.Equal(expectedMp, FormulaService.GetWageLoyaltyMp(numClubMatches), 6);
        }

        /// <summary>
        /// The wage multiplier compounds, 1.125 squared = 1.265625, while performance adds
        /// linearly, 1 + 2 × 0.05 = 1.1.
        /// </summary>
        [Theory]
        [InlineData(0, 1.0, 1.0)]
        [InlineData(2, 1.265625, 1.1)]
        public void RaiseLevel_RaisesWage12AndHalfPctAndPerformance5PctPerLevel(short raiseLvl, double expectedWageMp, double expectedPerfMp)
        {
            var (wageMp, perfMp) = FormulaService.GetRaisedWageMpAndPerfMp(raiseLvl);
            Assert.Equal(expectedWageMp, wageMp, 6);
            Assert.Equal(expectedPerfMp, perfMp, 6);
        }

        /// <summary>
        /// 1000 / 200 = 5; at 50 the quotient 20 is held at 10.
        /// </summary>
        [Theory]
        [InlineData(50, 10.0)]
        [InlineData(100, 10.0)]
        [InlineData(200, 5.0)]
        public void WeeklyNormalization_IsThousandOverRating_CappedAt10(short rating, double expectedMp)
        {
            Assert.Equal(expectedMp, FormulaService.CalculateNormalizationMpInWeeklyForPlayerRating(rating), 6);
        }

        /// <summary>
        /// A repeatable merit in D1 pays 15 times base, and a non-repeatable series of 5 in D2 pays
        /// 12 times. D8, a series of 4, or disableBoost leave the base unchanged, and the largest
        /// row saturates at int.MaxValue instead of wrapping.
        /// </summary>
        [Theory]
        [InlineData(false, true, 1, 1000, 1, 15000)]
        [InlineData(false, false, 5, 1000, 2, 12000)]
        [InlineData(false, true, 1, 1000, 8, 1000)]
        [InlineData(false, false, 4, 1000, 1, 1000)]
        [InlineData(true, true, 40, 1000, 1, 1000)]
        [InlineData(false, true, 1, int.MaxValue / 2, 1, int.MaxValue)]
        public void MeritCash_BoostedByDivision_OnlyForRepeatableOrLongSeries(bool disableBoost, bool repeatable, int numMerits, int baseCash, byte divisionId, int expectedCash)
        {
            Assert.Equal(expectedCash, FormulaService.GetDivisionBoostedMeritCashReward(disableBoost, repeatable, numMerits, baseCash, divisionId));
        }

        /// <summary>
        /// D1 pays 2 billion to the winner, drops from 400 to 300 million between 15th and 16th,
        /// and pays nothing past 100th; D2 starts at 600 million and stops after 50th.
        /// </summary>
        [Theory]
        [InlineData(1, 1, 2_000_000_000)]
        [InlineData(1, 15, 400_000_000)]
        [InlineData(1, 16, 300_000_000)]
        [InlineData(1, 100, 100_000_000)]
        [InlineData(1, 101, 0)]
        [InlineData(2, 1, 600_000_000)]
        [InlineData(2, 2, 400_000_000)]
        [InlineData(2, 3, 300_000_000)]
        [InlineData(2, 10, 225_000_000)]
        [InlineData(2, 25, 180_000_000)]
        [InlineData(2, 50, 150_000_000)]
        [InlineData(2, 51, 0)]
        [InlineData(8, 4, 11_200_000)]
        public void EndOfSeasonCash_ByDivisionAndPosition_RoundedToNicePrize(byte divisionId, int position, int expectedCash)
        {
            Assert.Equal(expectedCash, FormulaService.GetEndOfSeasonCashReward(divisionId, position));
        }

        /// <summary>
        /// D1 pays 1500 to the winner and stops after 100th; D2, D4 and D8 start at 1000, 750 and
        /// 500, and D4 stops after 50th.
        /// </summary>
        [Theory]
        [InlineData(1, 1, 1500)]
        [InlineData(1, 101, 0)]
        [InlineData(2, 1, 1000)]
        [InlineData(2, 2, 700)]
        [InlineData(4, 1, 750)]
        [InlineData(4, 3, 375)]
        [InlineData(4, 4, 280)]
        [InlineData(4, 50, 185)]
        [InlineData(4, 51, 0)]
        [InlineData(8, 1, 500)]
        public void EndOfSeasonTokens_D1TableElseScaledByRootOfDivision(byte divisionId, int position, int expectedTokens)
        {
            Assert.Equal(expectedTokens, FormulaService.GetEndOfSeasonTokenReward(divisionId, position));
        }

        [Theory]
        [InlineData(1, "1st")]
        [InlineData(2, "2nd")]
        [InlineData(3, "3rd")]
        [InlineData(4, "4th")]
        [InlineData(10, "10th")]
        public void PlaceText_ForLeagueRewardRows(int position, string expected)
        {
            Assert.Equal(expected, FormulaService.Get1st2nd3rd4thEtcText(position));
        }

        /// <summary>
        /// After the last target, 10000, no next target remains and 0 is returned.
        /// </summary>
        [Theory]
        [InlineData(0, 50)]
        [InlineData(50, 100)]
        [InlineData(850, 900)]
        [InlineData(9000, 10000)]
        [InlineData(10000, 0)]
        public void NextD1SeasonMissionTarget_IsNextHigherTarget_NoneAfterLast(short lastCompleted, short expectedNext)
        {
            Assert.Equal(expectedNext, FormulaService.GetNextD1SeasonMissionScoreTarget(lastCompleted));
        }

        /// <summary>
        /// No extra work costs no tokens. The first mission takes 10 minutes and later ones take
        /// 1440; here two work-faster steps cut that to 1320.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 5, 25, 10)]
        [InlineData(3, 1, 2, 20, 1320)]
        [InlineData(3, 0, 0, 0, 1440)]
        public void ScoutingMission_TokenCostAndDuration_FirstMissionTakesTenMinutes(int numCompleted, int workHarder, int workFaster, int expectedTokens, int expectedMinutes)
        {
            Assert.Equal(expectedTokens, FormulaService.GetScoutingMissionTokenCost(workHarder, workFaster));
            Assert.Equal(expectedMinutes, FormulaService.GetScoutingMissionDurationInMinutes(numCompleted, workFaster));
        }

        /// <summary>
        /// The double-find chance is computed from the single one: halving the assistant multiplier
        /// halves 50 to 25 and gives a double chance of 5.
        /// </summary>
        [Theory]
        [InlineData(1.0, 0, 50, 10)]
        [InlineData(0.5, 0, 25, 5)]
        [InlineData(1.2, 2, 80, 19)]
        public void ScoutingMission_FindChances_DoubleFindAtLeast5(double assistantMp, int workHarder, int expectedSingle, int expectedDouble)
        {
            var single = FormulaService.GetScoutingMissionSingleFindChance(assistantMp, workHarder);
            Assert.Equal(expectedSingle, single);
            Assert.Equal(expectedDouble, FormulaService.GetScoutingMissionDoubleFindChance(single));
        }

        /// <summary>
        /// Upgrading from level 0 costs far more than upgrading from level 1; cooldown falls from
        /// 420 to 360 and reaches 340 by level 5.
        /// </summary>
        [Theory]
        [InlineData(0, 10_000_000, 250, 420)]
        [InlineData(1, 500_000, 10, 360)]
        [InlineData(5, 1_500_000, 50, 340)]
        public void HealthClub_UpgradeCostAndTrainingCooldown(int level, int expectedCash, int expectedTokens, int expectedCooldown)
        {
            Assert.Equal((expectedCash, expectedTokens), FormulaService.GetHealthClubUpgradeCashCostTokenCost(level));
            Assert.Equal(expectedCooldown, FormulaService.GetTrainingCooldown(level));
        }

        [Theory]
        [InlineData(true, 2.0, 100, 0)]
        [InlineData(false, -1.0, 30, 105)]
        [InlineData(false, 0.5, 0, 150)]
        [InlineData(false, 2.0, 10, 135)]
        [InlineData(false, 49.0, 20, 120)]
        [InlineData(false, 120.0, 30, 105)]
        public void CampAndSpa_Discount10PctPerCalendarDaySinceLastCamp_UpTo30(bool isNextCampFree, double hoursSinceLastCamp, int expectedPct, int expectedTokens)
        {
            // At 01:00, a camp 2 hours earlier falls on the previous calendar day but one 30
            // minutes earlier is still today; negative hours pass zero ticks.
            var serverDate = new DateTime(2024, 3, 10, 1, 0, 0, DateTimeKind.Utc);
            var lastCampTicks = hoursSinceLastCamp < 0 ? 0 : serverDate.AddHours(-hoursSinceLastCamp).Ticks;

            // The cost is 150 tokens less the discount: one day gives 10% and 135, and 49 hours
            // spans two calendar days for 20% and 120. Zero ticks and 120 hours cap at 30% and
            // 105, and a free camp is 100% and 0.
            Assert.Equal((expectedPct, expectedTokens), FormulaService.GetCampSpaDiscountAndTokenCost(lastCampTicks, isNextCampFree, serverDate.Ticks));
        }

        /// <summary>
        /// Level 5 is 20000 + 4 × 250 = 21000; level 0 has no seats.
        /// </summary>
        [Theory]
        [InlineData(0, 0)]
        [InlineData(1, 20000)]
        [InlineData(5, 21000)]
        public void StadiumCapacity_20000AtLevel1_Plus250PerLevel(int level, int expectedSeats)
        {
            Assert.Equal(expectedSeats, FormulaService.GetStadiumCapacityAtLevel(level));
        }
    }
}
