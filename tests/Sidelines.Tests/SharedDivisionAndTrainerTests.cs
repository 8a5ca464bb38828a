/*
 * Checks the static Division and Trainer catalogs and the Trainer formulas against fixed
 * expectations, so any change to a table row or formula shows up as a failing case. The Trainer
 * formula cases run against one level 1 trainer whose primary skill is 1 and secondary skill is 2.
 */
using System;
using System.Linq;
using Sidelines.Shared;
using Xunit;

namespace Sidelines.Tests
{
    public class SharedDivisionTests
    {
        /// <summary>
        /// Division 1 cannot promote and division 8 cannot relegate; divisions 1 and 2 run two-week
        /// seasons and the tested lower ones run one-week seasons.
        /// </summary>
        [Theory]
        [InlineData(1, false, true, 2)]
        [InlineData(2, true, true, 2)]
        [InlineData(3, true, true, 1)]
        [InlineData(6, true, true, 1)]
        [InlineData(7, true, true, 1)]
        [InlineData(8, true, false, 1)]
        public void Division_PromotionRelegationAndSeasonLength(byte id, bool canPromote, bool canRelegate, byte seasonWeeks)
        {
            // Single also fails if the Id is missing or appears twice.
            var division = Division.All.Single(d => d.Id == id);
            Assert.Equal(canPromote, division.CanPromoteFrom);
            Assert.Equal(canRelegate, division.CanRelegateFrom);
            Assert.Equal(seasonWeeks, division.SeasonDurationInWeeks);
        }

        [Fact]
        public void Division_EightInOrder_PerksGrowTowardD1_NoneInD8()
        {
            Assert.Equal(Enumerable.Range(1, 8), Division.All.Select(d => (int)d.Id));
            // Adjacent pairs are compared: each perk must fall strictly at every step toward D8,
            // while the assistant tier may stay level but never drop.
            for (var i = 0; i < Division.All.Count - 1; i++)
            {
                var better = Division.All[i];
                var worse = Division.All[i + 1];
                Assert.True(better.FanClubInterestIncPercent > worse.FanClubInterestIncPercent);
                Assert.True(better.SponsorMoneyIncPct > worse.SponsorMoneyIncPct);
                Assert.True(better.YouthPlayerInterestIncPct > worse.YouthPlayerInterestIncPct);
                Assert.True(better.UnlockedAssistantTier <= worse.UnlockedAssistantTier);
            }

            var d1 = Division.All.First();
            var d8 = Division.All.Last();
            Assert.Equal((100, 100, 100, 1), (d1.FanClubInterestIncPercent, d1.SponsorMoneyIncPct, d1.YouthPlayerInterestIncPct, d1.UnlockedAssistantTier));
            Assert.Equal((0, 0, 0, 6), (d8.FanClubInterestIncPercent, d8.SponsorMoneyIncPct, d8.YouthPlayerInterestIncPct, d8.UnlockedAssistantTier));
        }
    }

    public class SharedTrainerTests
    {
        /// <summary>
        /// Single fails unless exactly one such trainer exists.
        /// </summary>
        private static Trainer Level1TacklingPassing =>
            Trainer.AllTrainers.Single(t => t.Level == 1 && t.PrimarySkillId == 1 && t.SecondarySkillId == 2);

        [Fact]
        public void AllTrainers_ConsecutiveIds_EverySkillPairOnEachLevel_From100To15000Points()
        {
            var trainers = Trainer.AllTrainers;
            // Ids must run 1, 2, 3 and onward in list order, with no gap or repeat.
            Assert.Equal(Enumerable.Range(1, trainers.Count), trainers.Select(t => (int)t.Id));

            var levels = trainers.GroupBy(t => t.Level).ToList();
            foreach (var level in levels)
            {
                // Each level needs 42 distinct pairs of differing primary and secondary skills,
                // and one primary skill value shared by all its trainers.
                Assert.Equal(42, level.Select(t => (t.PrimarySkillId, t.SecondarySkillId)).Distinct().Count(p => p.PrimarySkillId != p.SecondarySkillId));
                Assert.Single(level.Select(t => t.PrimarySkillValue).Distinct());
            }

            // GroupBy keeps first-appearance order, so level values must climb strictly from 100
            // to 15000 in catalog order.
            var points = levels.Select(l => l.First().PrimarySkillValue).ToList();
            Assert.Equal(100, points.First());
            Assert.Equal(15000, points.Last());
            Assert.True(points.Zip(points.Skip(1), (a, b) => b > a).All(x => x));
        }

        /// <summary>
        /// Against a primary value of 100, the primary skill caps at 100, the secondary at 80 and
        /// an unrelated skill at 60.
        /// </summary>
        [Theory]
        [InlineData(1, 100)]
        [InlineData(2, 80)]
        [InlineData(5, 60)]
        public void SkillCap_PrimaryFullSecondary80PctOthers60Pct(int skillId, int expectedCap)
        {
            Assert.Equal(expectedCap, Level1TacklingPassing.GetSkillCap(skillId));
        }

        /// <summary>
        /// Above the cap of 100, a value of 101 gives 1 - 0.05 = 0.95 and 110 gives 0.5, while 150
        /// would reach -1.5 but stays at 0.
        /// </summary>
        [Theory]
        [InlineData(90, 1.0)]
        [InlineData(100, 1.0)]
        [InlineData(101, 0.95)]
        [InlineData(110, 0.5)]
        [InlineData(150, 0.0)]
        public void TrainingEffectiveness_Drops5PctPerPointAboveCap_NotBelowZero(int playerSkillValue, double expectedMp)
        {
            Assert.Equal(expectedMp, Level1TacklingPassing.GetTrainingEffectivenessMp(1, playerSkillValue), 6);
        }

        [Fact]
        public void GetMyTrainers_ReturnsOnlyKnownOwnedIds()
        {
            // Null gives an empty result, the unknown short.MaxValue is dropped, and the ids come
            // back as 1 then 43 although they were passed as 43, 1.
            Assert.Empty(Trainer.GetMyTrainers(null));
            Assert.Equal(new short[] { 1, 43 }, Trainer.GetMyTrainers(new short[] { 43, 1, short.MaxValue }).Select(t => t.Id));
        }

        [Theory]
        [InlineData(null, false, 0.0)]
        [InlineData(-1.0, true, 0.0)]
        [InlineData(2.0, false, 20.0)]
        [InlineData(2.0, true, 20.028)]
        [InlineData(0.01, false, 0.1)]
        public void PerPlayerTokenCost_10PerHourOfRestLeft_AtLeastPointOne(double? hoursUntilFree, bool pessimistic, double expected)
        {
            // Zero ticks are passed when no time is given. The clock moves on before the call,
            // which the two-decimal comparison absorbs; 2 hours costs 20, and the pessimistic flag
            // lifts that to about 20.03.
            var ticks = hoursUntilFree.HasValue ? DateTime.UtcNow.AddHours(hoursUntilFree.Value).Ticks : 0;

            Assert.Equal(expected, Trainer.GetPerPlayerTokenCostNextTraining(ticks, pessimistic), 2);
        }

        /// <summary>
        /// 2.4 × 11 = 26.4 rounds to 26, and 20 × 11 = 220 is held at 100.
        /// </summary>
        [Theory]
        [InlineData(0.0, 11, 0)]
        [InlineData(2.4, 11, 26)]
        [InlineData(20.0, 11, 100)]
        public void TotalTrainingTokenCost_RoundedAndCappedAt100(double perPlayer, int numPlayers, int expected)
        {
            Assert.Equal(expected, Trainer.GetTotalTrainingTokenCostNextTraining(perPlayer, numPlayers));
        }

        /// <summary>
        /// With no trainers the effect is 100%; levels 3 and 5 add 8 for 108%.
        /// </summary>
        [Theory]
        [InlineData(100)]
        [InlineData(108, 3, 5)]
        public void TrainingEffectPct_100PlusSumOfTrainerLevels(int expectedPct, params int[] trainerLevels)
        {
            Assert.Equal(expectedPct, Trainer.GetTrainingEffectPctWithTrainerLevels(trainerLevels));
        }
    }
}
