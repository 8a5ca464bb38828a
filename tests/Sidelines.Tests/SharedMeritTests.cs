/*
 * Checks the merit catalogue that MeritCreator builds: how merit and series ids are laid out, that
 * links between series only point backwards, that each unlock flag sits on exactly one merit, and
 * how one series gates the Economist series. It also covers the MeritSeries helpers and the
 * NiceMeritAmount rounding. Every test except the helper test reads the one shared catalogue and
 * none of them changes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sidelines.Shared;
using Xunit;

namespace Sidelines.Tests
{
    public class SharedMeritTests
    {
        /// <summary>
        /// The catalogue is built once for the class. Tests only read it, so their order does not
        /// matter.
        /// </summary>
        private static readonly List<MeritSeries> Catalogue = new MeritCreator(100_000).MeritSeries;

        [Fact]
        public void Catalogue_IdsStartAt380_SeriesIdsFrom1_EachSeriesInItsOwnBlockOfTen()
        {
            // Series ids must run 1, 2, …, Count in list order, with no gaps and no reordering.
            Assert.Equal(Enumerable.Range(1, Catalogue.Count), Catalogue.Select(s => s.SeriesId));
            Assert.Equal(380, Catalogue[0].MeritDefinitions[0].Id);

            var previousLastId = 0;
            foreach (var ids in Catalogue.Select(s => s.MeritDefinitions.Select(m => m.Id).ToList()))
            {
                // Integer division by ten gives the block. A series ending at 386 followed by one
                // starting at 390 gives 39 > 38 and passes; a start at 387 gives 38 > 38 and
                // fails. previousLastId begins at 0, so the first series (from 380) always passes.
                Assert.True(ids[0] / 10 > previousLastId / 10, $"merit {ids[0]} shares a block of ten with {previousLastId}");
                // Within a series the ids are consecutive from its first, for example 380, 381,
                // 382.
                Assert.Equal(Enumerable.Range(ids[0], ids.Count), ids);
                previousLastId = ids.Last();
            }
        }

        [Fact]
        public void Catalogue_LinksPointAtExistingEarlierSeriesAndMerits()
        {
            foreach (var series in Catalogue)
            {
                foreach (var req in series.MeritDefinitions.SelectMany(m => m.Requirements))
                {
                    // A requirement may only name an earlier series. For series 1 the range is
                    // 1..0, so any requirement there fails.
                    Assert.InRange(req.SeriesId, 1, series.SeriesId - 1);
                    Assert.True(req.MinimumProgress > 0);
                }

                // An OnlyShowWhenCompletedMeritId of 0 or less means the series is not gated.
                if (series.OnlyShowWhenCompletedMeritId > 0)
                {
                    // Single also fails if the gating merit id is found in no series or in more
                    // than one.
                    var shownAfter = Catalogue.Single(s => s.MeritDefinitions.Any(m => m.Id == series.OnlyShowWhenCompletedMeritId));
                    Assert.True(shownAfter.SeriesId < series.SeriesId, series.Title);
                }
            }
        }

        [Theory]
        [InlineData(nameof(MeritDefinition.WillUnlockSponsorship), "Getting Noticed", 0, "Sponsorship deals")]
        [InlineData(nameof(MeritDefinition.WillUnlockSquadTraining), "Squad Training", 0, "Squad training")]
        [InlineData(nameof(MeritDefinition.WillUnlockPlayerSelling), "Winning", 6, "Selling players")]
        [InlineData(nameof(MeritDefinition.WillUnlockPubCreation), "Winning", 9, "private pubs")]
        [InlineData(nameof(MeritDefinition.WillUnlockTournaments), "Manager Rank: Bronze", 0, "Tournaments")]
        [InlineData(nameof(MeritDefinition.WillUnlockTournamentInvite), "Bring It On", 0, "Invitation to a tournament")]
        [InlineData(nameof(MeritDefinition.WillUnlockStadiumQualityUpgrades), "Getting Comfortable", 0, "Stadium quality upgrades")]
        [InlineData(nameof(MeritDefinition.WillUnlockFreeBeer), "Getting Comfortabler", 0, " stand")]
        [InlineData(nameof(MeritDefinition.WillUnlockHealthClub), "Thermal Therapeutics", 0, "Health club unlocked")]
        [InlineData(nameof(MeritDefinition.WillUnlockSponsorChallenges), "Challenge Accepted", 0, "Sponsor challenges unlocked")]
        public void UnlockFlag_SetOnExactlyTheMeritThatStatesIt(string flag, string seriesTitle, int meritIdx, string rewardText)
        {
            var property = typeof(MeritDefinition).GetProperty(flag);
            // Reflection reads the named bool property on every merit. The indexed Select keeps
            // each merit's position within its series, which is compared to meritIdx.
            var flagged = Catalogue.SelectMany(s => s.MeritDefinitions.Select((m, i) => (s, m, i)))
                .Where(x => (bool)property.GetValue(x.m)).ToList();

            // Fails when the flag is set on no merit or on more than one anywhere in the
            // catalogue.
            var (series, merit, idx) = Assert.Single(flagged);
            Assert.Equal(seriesTitle, series.Title);
            Assert.Equal(meritIdx, idx);
            // This is a substring check, so a fragment such as " stand" is enough.
            Assert.Contains(rewardText, merit.RewardOther);
        }

        [Fact]
        public void RisingToFame_OneMeritPerDivisionD7ToD1_GatesTheEconomistSeries()
        {
            var risingToFame = Catalogue.Single(s => s.Title == "Rising to fame");

            Assert.True(risingToFame.IsLowerProgressBetter);
            // The targets fall from 7 to 1, and lower progress counts as better.
            Assert.Equal(new long[] { 7, 6, 5, 4, 3, 2, 1 }, risingToFame.MeritDefinitions.Select(m => m.TargetAmount));
            // Economist D1 to D6 are each shown after the merit whose target equals their number;
            // for example, Economist D3 waits for the merit with TargetAmount 3.
            for (var div = 1; div <= 6; div++)
            {
                var economist = Catalogue.Single(s => s.Title == "Economist D" + div);
                Assert.Equal(risingToFame.MeritDefinitions.Single(m => m.TargetAmount == div).Id, economist.OnlyShowWhenCompletedMeritId);
            }
        }

        [Fact]
        public void SeriesHelpers_TokenRewardsRepeatLastEntry_RepeatableNeedsSingleMerit()
        {
            var series = new MeritSeries();
            series.MeritDefinitions.AddRange(new[] { new MeritDefinition(), new MeritDefinition(), new MeritDefinition() });

            // There are three merits but two rewards, so the last reward is repeated: 5, 7, 7.
            series.AddTokenRewardToSeries(5, 7);

            Assert.Equal(new[] { 5, 7, 7 }, series.MeritDefinitions.Select(m => m.RewardTokens));
            // Throws<Exception> needs exactly Exception, not a subclass. A three-merit series must
            // not be made repeatable.
            Assert.Throws<Exception>(() => series.Repeatable());
        }

        /// <summary>
        /// Amounts at or below 50 stay as they are. 123 drops to 120, 777 to 750 and 1,234 to
        /// 1,200, and the step keeps growing: 23,456,789 keeps only 23,000,000.
        /// </summary>
        [Theory]
        [InlineData(50, 50)]
        [InlineData(123, 120)]
        [InlineData(777, 750)]
        [InlineData(1_234, 1_200)]
        [InlineData(123_456, 123_000)]
        [InlineData(12_345_678, 12_300_000)]
        [InlineData(23_456_789, 23_000_000)]
        public void NiceMeritAmount_RoundsDownToCoarserStepsAsAmountsGrow(int raw, int expected)
        {
            Assert.Equal(expected, raw.NiceMeritAmount());
        }
    }
}
