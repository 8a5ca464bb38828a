/*
 * Builds a fixed catalogue of merit series once, at construction, from a base cash reward. The
 * constructor calls the Add helpers in a set order. Each helper builds a MeritSeries through one
 * of the two CreateMeritSeries overloads or CreateReachHigherDivisionSeries, appends it to
 * MeritSeries and advances a shared IdCounter, so every series id and merit id follows from call
 * order. Cash rewards are multipliers of the base reward, and targets come either from the
 * TargetAmountList ladder or from explicit lists. Requirement series refer to series built
 * earlier, and ValidateSeriesOrThrow runs last, so a bad catalogue makes the constructor throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sidelines.Shared {
    /// <summary>
    /// Each instance holds its own catalogue; within this class MeritSeries is filled only by the
    /// constructor.
    /// </summary>
    public class MeritCreator {

        /// <summary>
        /// Ascending ladder of 57 target steps for generated series. A series starts at the entry
        /// equal to its start target and takes one entry per merit, and the ratio between
        /// neighbouring entries also sets how fast rewards grow. After a series' last merit the
        /// next entry is still read to compute a step, so the start index plus the merit count must
        /// stay below 57. For example, Deliberate Practice starts at 100 (index 15), its 40 merits
        /// use indices 15 to 54, and it reads index 55.
        /// </summary>
        private static readonly List<int> TargetAmountList = new List<int> { 1, 2, 3, 5, 7, 10, 15, 20, 25, 30, 40, 50, 60, 70, 80, 100, 125, 150, 175, 200, 250, 300, 350, 400, 450, 500, 600, 700, 800, 900, 1000, 1250, 1500, 1750, 2000, 2500, 3000, 3500, 4000, 5000, 6000, 7000, 8000, 10000, 12000, 14000, 16000, 18000, 20000, 22500, 25000, 27500, 30000, 35000, 40000, 45000, 50000 };

        /// <summary>
        /// Scale for every generated or custom cash reward: each merit gets multiplier × this
        /// value, rounded by Convert.ToInt32 and passed to MeritExtensions.NiceMeritAmount. The
        /// division series from CreateReachHigherDivisionSeries uses fixed amounts instead.
        /// </summary>
        private readonly int _baseCashReward;
        /// <summary>
        /// Series appear here in the order the constructor adds them, which is also the order
        /// ValidateSeriesOrThrow checks them in.
        /// </summary>
        public List<MeritSeries> MeritSeries { get; }

        /// <summary>
        /// Both counters travel by ref through the Add helpers, so each call sees the values left
        /// by the previous one: seriesId grows by one per series, and nextId grows by the series'
        /// merit count rounded up to a multiple of ten.
        /// </summary>
        struct IdCounter {
            public int nextId;
            public int seriesId;
        }
        /// <summary>
        /// Reserves ids for a series just created at ids.nextId by moving nextId past its merits
        /// and on to the next multiple of ten. From 420, a 12-merit series moves it to 432 and then
        /// 440, while a 40-merit series moves it to 460 with no gap. A one-merit series uses one id
        /// and leaves nine unused. Because of this, inserting, removing or reordering Add calls
        /// shifts the ids of every later series.
        /// </summary>
        private void AdvanceNextId(int numMerits, ref IdCounter ids) {
            ids.nextId += numMerits;
            // No upper bound is needed: at most nine increments reach a multiple of ten.
            while (ids.nextId % 10 != 0) {
                ids.nextId++;
            }
        }

        /// <summary>
        /// Builds a one-merit series whose merit has no target amount and no progress, only the
        /// given requirements. Its cash reward is startCashRewardMp × base reward. It takes ten
        /// merit ids like any one-merit series.
        /// </summary>
        private MeritSeries AddRequirementSeries(string description, double startCashRewardMp, MeritSeriesRequirement[] requirements, ref IdCounter ids) {
            // The start target 0 is not in TargetAmountList, so IndexOf gives -1. This works only
            // because hasNoTarget stops every list lookup, setting the target to 0 and the step to
            // 0. Math.Pow(0, 0.6) then makes the running multiplier 0, which never matters with a
            // single merit.
            var newSeries = CreateMeritSeries(ids.seriesId++, description, ids.nextId, 1, 0, startCashRewardMp, hasNoTarget: true);
            newSeries.HasNoProgress = true;
            // Requirements go on the series' only merit, index 0.
            newSeries.MeritDefinitions[0].AddRequirements(requirements);
            MeritSeries.Add(newSeries);
            AdvanceNextId(1, ref ids);
            return newSeries;
        }

        /// <summary>
        /// Adds a ladder-generated series. Targets are the TargetAmountList entries from
        /// startTargetAmount onward, times targetAmountMultiplier. The cash multiplier starts at
        /// startCashRewardMp and grows by each ladder step raised to rewardMpExponent. An exponent
        /// of 1 keeps the reward proportional to the target, and values below 1 make it grow more
        /// slowly than the target.
        /// </summary>
        private MeritSeries AddSeries(string description, int numMerits, int startTargetAmount, double startCashRewardMp, long targetAmountMultiplier, bool hasNoTarget, double rewardMpExponent, ref IdCounter ids) {
            var newSeries = CreateMeritSeries(ids.seriesId++, description, ids.nextId, numMerits, startTargetAmount, startCashRewardMp, targetAmountMultiplier, hasNoTarget, rewardMpExponent);
            MeritSeries.Add(newSeries);
            AdvanceNextId(numMerits, ref ids);
            return newSeries;
        }

        /// <summary>
        /// Adds a series whose targets and cash multipliers are given pair by pair instead of being
        /// derived. The two lists must have equal length or CreateMeritSeries throws, and the id
        /// counter advances by the number of targets.
        /// </summary>
        private MeritSeries AddCustomSeries(string description, IList<long> targetAmounts, IList<double> rewardMps, long targetAmountMultiplier, ref IdCounter ids) {
            var newSeries = CreateMeritSeries(ids.seriesId++, description, ids.nextId, targetAmounts, rewardMps, targetAmountMultiplier);
            MeritSeries.Add(newSeries);
            AdvanceNextId(targetAmounts.Count, ref ids);
            return newSeries;
        }

        /// <summary>
        /// Adds a series whose series id and merit ids the caller already assigned, as the Rising
        /// to fame call does by passing ids.seriesId++ and ids.nextId itself. Only nextId is
        /// advanced here, by the merit count.
        /// </summary>
        private MeritSeries AddExistingSeries(MeritSeries series, ref IdCounter ids) {
            MeritSeries.Add(series);
            AdvanceNextId(series.MeritDefinitions.Count, ref ids);
            return series;
        }

        /// <summary>
        /// Named cash multipliers derived from one base value, so changing CashRewardMp50M rescales
        /// all of them. Worked through, they are 33.34, 66.68, 133.36, 166.7, 333.4, 666.8, 1000.2
        /// and 1333.6 times the base reward.
        /// </summary>
        const double CashRewardMp50M = 33.34;
        const double CashRewardMp100M = CashRewardMp50M * 2;
        const double CashRewardMp200M = CashRewardMp100M * 2;
        const double CashRewardMp250M = CashRewardMp200M * 5d / 4d;
        const double CashRewardMp500M = CashRewardMp200M * 5d / 2d;
        const double CashRewardMp1000M = CashRewardMp200M * 5d;
        const double CashRewardMp1500M = CashRewardMp1000M * 3d / 2d;
        const double CashRewardMp2000M = CashRewardMp1000M * 2;
        /// <summary>
        /// The order of the calls below decides every series id and merit id. Any series referenced
        /// in a requirement or visibility condition must be created before the series that refers
        /// to it.
        /// </summary>
        public MeritCreator(int baseCashReward) {
            _baseCashReward = baseCashReward;
            MeritSeries = new List<MeritSeries>();
            // A struct local must have every field set before it is passed by ref, hence the two
            // assignments.
            IdCounter ids;
            ids.seriesId = 1;
            // With merit ids starting here, Deliberate Practice gets 380 to 419, Bulletproof 420
            // to 459 and Rising to fame 462 to 468, leaving nextId at 470.
            ids.nextId = 380;

            // Forty merits with targets 100 to 40000. Because the per-step factors multiply out, a
            // merit's multiplier equals the start multiplier times (its target ÷ the first target)
            // raised to the exponent. The last merit here therefore gets 0.1 × 400^0.6, about 3.64
            // times the base reward.
            var deliberatePractice = AddSeries("Deliberate Practice", 40, 100, 0.1, 1, false, 0.6, ref ids).AddDescription("Gain $amount skill-ups through training");
            // These locals stay unassigned until their Add call, so the compiler's
            // definite-assignment check rejects any requirement or visibility reference placed
            // before the series it names.
            MeritSeries risingToFame, unstoppable, challengeAccepted, upgrades, dreamTeam, bigGains, winFourNil, winTenNil, specialTreatment, juggler, attendanceAscendance, winning, nextGeneration, outsourcing, crowdPleaser, dailyBread, roadToQuarterFinal, roadToSemiFinal, roadToFinal, ultimateVictory, nailedIt, squadTraining, squadTrainingLevel2, squadTrainingLevel3, managerRankBronze, managerRankSilver, gettingComfortable, managerRankGold, healthClubUnlock, healthClub, strategist442, strategist433, strategist451, strategist541, strategist532, strategist352, strategist343, ultimateStrategist, allCrazy, attendanceAscendanceExtended, strategist442Expert, strategist433Expert, strategist451Expert, strategist541Expert, strategist532Expert, strategist352Expert, strategist343Expert, ultimateStrategist2, ultimateStrategist3, ultimateStrategist4;

            // Worked reward growth: the first merit (target 2) uses 0.125, the second (target 3)
            // uses 0.125 × 1.5^0.6 ≈ 0.159, and the third (target 5) uses about 0.217.
            AddSeries("Bulletproof", 40, 2, 0.125, 1, false, 0.6, ref ids).AddDescription("Win $amount games without conceding goals");

            // The division series takes the next series id and starts at merit id 460. It keeps
            // seven merits, and AdvanceNextId still moves nextId to 470, past the highest id it
            // used, 468.
            risingToFame = AddExistingSeries(CreateReachHigherDivisionSeries(ids.seriesId++, ids.nextId), ref ids);
            AddSeries("Min-maxing", 12, 2, 0.1, 1, false, 0.6, ref ids).AddDescription("Run a training session with a combined trainer level of at least $amount");

            // Three merits with ids consecutive from the current nextId; advancing by 3 then
            // rounds up to the next ten.
            AddCustomSeries("Combined Effort", new long[] { 2, 3, 4 }, new[] { 0.2, 2, 4.0 }, 1, ref ids).AddDescription("Utilize $amount trainers in a single training session");

            AddSeries("Putting in the Work", 40, 2, 0.1, 1, false, 0.6, ref ids).AddDescription("Run $amount training sessions");
            // An exponent above 1 makes rewards grow faster than targets: from target 2 to 3 the
            // multiplier rises by 1.5^1.3, about 1.69.
            AddSeries("What Challenge?", 20, 2, 0.14285714285714285, 1, false, 1.3, ref ids).AddDescription("Be on a $amount day challenge completion streak");

            // With exponent 1 the multiplier is 0.75 × target ÷ 2. The merit at target 50, which
            // Manager Rank: Diamond asks for, therefore carries 18.75 times the base reward.
            unstoppable = AddSeries("Unstoppable", 20, 2, 0.750, 1, false, 1, ref ids).AddTokenRewardToSeries(new[] { 10, 10, 10, 10, 10, 20 }).AddDescription("Complete all of a week's challenges $amount times").AddRewardOtherText(0, "New formation: 4-5-1");

            challengeAccepted = AddSeries("Challenge Accepted", 30, 2, 0.2, 1, false, 0.6, ref ids).AddDescription("Complete $amount sponsor challenges");

            AddSeries("Investing in the Future", 10, 2, 0.125, 1, false, 0.6, ref ids).AddDescription("Upgrade your stadium quality level to $amount");


            AddSeries("Bigger Game", 15, 1, 0.2, 1, false, 0.6, ref ids).AddDescription("Participate in $amount tournaments").AddSingularDescription("Join a tournament!");
            // The multiplier scales only the targets, which run 100,000, 125,000, 150,000 and
            // onward; the reward steps still use the unscaled ladder ratios.
            AddSeries("Fan Favorite", 40, 100, 0.16666666666666666, 1000, false, 0.6, ref ids).AddDescription("Gain $amount fans");

            AddSeries("Showing Off", 40, 2, 0.125, 1, false, 0.6, ref ids).AddTokenRewardToSeries(new[] { 0, 0, 0, 0, 5, 0, 0, 10, 0, 0, 10, 0 }).AddDescription("Score $amount hat-tricks");
            AddSeries("No Such Thing", 40, 2, 0.1, 1, false, 0.6, ref ids).AddDescription("Offer free " + SharedConsts.BeerOrChristmasAle(false, false) + " at $amount home games");

            AddSeries("Can't Touch This", 40, 2, 0.125, 1, false, 1.1, ref ids).AddTokenRewardToSeries(new[] { 0, 0, 10 }).AddDescription("Achieve a longest win streak of $amount").AddRewardOtherText(29, "Star level: Pink");

            upgrades = AddSeries("Upgrades!", 40, 2, 0.16666666666666666, 1, false, 0.6, ref ids).AddTokenRewardToSeries(new[] { 10, 10, 10, 0 }).AddDescription("Buy $amount players at the marketplace").AddRewardOtherText(2, "New formation: 5-4-1");
            AddSeries("Recycling", 40, 2, 0.16666666666666666, 1, false, 0.6, ref ids).AddTokenRewardToSeries(new[] { 10, 10, 10, 0 }).AddDescription("Sell $amount players at the marketplace");
            AddSeries("Finding Neymo", 40, 2, 0.2, 1, false, 0.6, ref ids).AddDescription("Recruit $amount players");
            AddSeries("Lossless", 40, 2, 0.1, 1, false, 1.1, ref ids).AddDescription("Achieve a longest no-loss streak of $amount");

            // A single merit with the ladder target 1 and cash of 13⅓ times the base reward; the
            // exponent has no effect since there is no second step.
            dreamTeam = AddSeries("Dream Team", 1, 1, 13d + 1d / 3d, 1, false, 0.6, ref ids).AddTokenRewardToSeries(new[] { 1000 }).AddDescription("Enter a match where your starting 11 players all have nicknames");

            // Custom lists set each multiplier directly, so these rewards follow no growth rule;
            // Manager Rank: Gold later requires this series at 11, one of its targets.
            bigGains = AddCustomSeries("Big Gains", new long[] { 5, 6, 7, 8, 9, 10, 11, 12, 13, 14 }, new[] { 0.1, 0.125, 0.2, 1, 1.5, 2, 3, 4, 5, 6 }, 1, ref ids).AddDescription("Have a player gain $amount skill-ups in a training session");

            // Each score line is its own one-merit series, so each consumes one series id and ten
            // merit ids.
            AddSeries("Win a match 2-0", 1, 1, 0.1, 1, false, 0.6, ref ids);
            AddSeries("Win a match 3-0", 1, 1, 0.1111111111111111, 1, false, 0.6, ref ids);
            winFourNil = AddSeries("Win a match 4-0", 1, 1, 0.14285714285714285, 1, false, 0.6, ref ids).AddRewardOtherText(0, "New formation: 3-4-3");
            AddSeries("Win a match 5-0", 1, 1, 0.25, 1, false, 0.6, ref ids);
            AddSeries("Win a match 6-0", 1, 1, 1, 1, false, 0.6, ref ids);
            AddSeries("Win a match 7-0", 1, 1, 2, 1, false, 0.6, ref ids);
            AddSeries("Win a match 8-0", 1, 1, 4, 1, false, 0.6, ref ids).AddTokenRewardToSeries(new[] { 50 });
            AddSeries("Win a match 9-0", 1, 1, 8, 1, false, 0.6, ref ids).AddTokenRewardToSeries(new[] { 100 });
            winTenNil = AddSeries("Win a match 10-0", 1, 1, 16, 1, false, 0.6, ref ids).AddTokenRewardToSeries(new[] { 200 });

            // Starts at ladder value 1, so its 40 targets are 1, 2, 3, 5, 7 and onward up to 5000.
            specialTreatment = AddSeries("Special Treatment", 40, 1, 0.25, 1, false, 0.6, ref ids).AddSingularDescription("Treat your players to a training camp & spa resort visit").AddDescription("Run $amount training camps").AddRewardOtherText(3, "New formation: 4-3-3").AddTokenRewardToSeries(new[] { 20, 25, 30, 35, 40, 45, 50 });

            juggler = AddCustomSeries("Juggler", new long[] { 20, 21, 22, 23, 24, 25, 26, 27, 28, 30 }, new[] { (1d / 6d), (1d / 3d), 1, 3, 8, 12, 16, 20, 24, 30 }, 1, ref ids).AddDescription("Increase your maximum squad size to $amount").AddRewardOtherText(2, "New formation: 5-3-2");
            attendanceAscendance = AddCustomSeries("Attendance Ascendance", new long[] { 5, 10, 15, 20, 25, 30, 35, 40, 45, 50, 60, 70, 80, 90, 100, 120, 140, 160, 180, 200 }, new[] { 0.1111111111111111, 0.125, 0.14285714285714285, 0.16666666666666666, 0.25, 0.5, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 12, 14, 16, 18 }, 1, ref ids).AddDescription("Upgrade your stadium to level $amount").AddRewardOtherText(6, "New formation: 3-5-2");

            // The cash argument 5 is a multiplier like every other, giving 5 × base reward before
            // NiceMeritAmount. The six requirements all name series built above.
            AddRequirementSeries("Tactician", 5, new[] { new MeritSeriesRequirement(unstoppable, 2), new MeritSeriesRequirement(upgrades, 5), new MeritSeriesRequirement(winFourNil, 1), new MeritSeriesRequirement(specialTreatment, 5), new MeritSeriesRequirement(juggler, 22), new MeritSeriesRequirement(attendanceAscendance, 35) }, ref ids).AddDescription("Unlock all formations").AddTokenRewardToSeries(new[] { 250 });

            // Disabled entries still pass through AddSeries, so they keep their series id and
            // merit ids, and the ids after them stay where they are.
            AddSeries("DISABLED Join a pub", 1, 1, 0.125, 1, false, 0.6, ref ids).Disable().AddTokenRewardToSeries(new[] { 20 });
            AddSeries("Hello World", 1, 1, 0.1, 1, false, 0.6, ref ids).AddSingularDescription("Chat in a pub").AddTokenRewardToSeries(new[] { 10 });

            // Forty targets from 1. Getting Noticed, the squad training levels, Thermal
            // Therapeutics, Challenge Accepted and Manager Rank Bronze and Silver all use this
            // series as a requirement.
            winning = AddSeries("Winning", 40, 1, 0.06666666666666667, 1, false, 0.6, ref ids).AddSingularDescription("Win a match").AddDescription("Win $amount matches").AddRewardOtherText(6, "Selling players on the marketplace").AddRewardOtherText(9, "Create private pubs!").WillUnlockPlayerSelling(6).WillUnlockPubCreation(9);
            AddSeries("The Favored", 10, 1, 0.25, 1, false, 0.6, ref ids).AddDescription("Name $amount players").AddSingularDescription("Give a player a nickname").AddTokenRewardToSeries(new[] { 50 });
            AddSeries("DISABLED Work Harder", 10, 1, 0.25, 1, false, 0.6, ref ids).Disable().AddDescription("DISABLED Motivate $amount players to perform at their absolute best").AddSingularDescription("DISABLED Motivate a player to perform at his absolute best").AddTokenRewardToSeries(new[] { 50 });

            nextGeneration = AddSeries("Next Generation", 40, 1, 0.14285714285714285, 1, false, 0.6, ref ids).AddSingularDescription("Have your assistant run a scouting mission").AddDescription("Run $amount scouting missions");
            outsourcing = AddSeries("Outsourcing", 1, 1, 0.125, 1, false, 0.6, ref ids).AddSingularDescription("Employ an assistant");

            crowdPleaser = AddSeries("Crowd Pleaser", 40, 2, 0.1, 1, false, 0.6, ref ids).AddDescription("Score $amount goals");

            // Targets run from 1 × 1,000,000 to 5000 × 1,000,000 = 5,000,000,000, beyond the int
            // range. TargetAmount is computed with the long multiplier, so the product is a long.
            dailyBread = AddSeries("The Daily Bread", 40, 1, 0.1, 1000000, false, 0.6, ref ids).AddDescription("Earn $amount from ticket sales");
            // Titles need not be unique: these five Road to Glory series share one title but get
            // distinct series and merit ids, which is all ValidateSeriesOrThrow checks.
            AddSeries("The Road to Glory", 1, 1, 0.5, 1, false, 0.6, ref ids).AddDescription("Finish #1 in your tournament group").AddTokenRewardToSeries(new[] { 25 });
            AddSeries("The Road to Glory", 1, 1, 1, 1, false, 0.6, ref ids).AddDescription("Reach round 10 in the tournament").AddTokenRewardToSeries(new[] { 50 });
            roadToQuarterFinal = AddSeries("The Road to Glory", 1, 1, 2, 1, false, 0.6, ref ids).AddDescription("Reach the tournament quarter-final").AddTokenRewardToSeries(new[] { 100 });
            // Chains visibility: each later round names the series of the round before, so they
            // must be created in this order.
            roadToSemiFinal = AddSeries("The Road to Glory", 1, 1, 3, 1, false, 0.6, ref ids).AddDescription("Reach the tournament semi-final").AddTokenRewardToSeries(new[] { 250 }).OnlyShowWhenCompletedSeries(roadToQuarterFinal);
            roadToFinal = AddSeries("The Road to Glory", 1, 1, 4, 1, false, 0.6, ref ids).AddDescription("Reach the tournament final").AddTokenRewardToSeries(new[] { 250 }).OnlyShowWhenCompletedSeries(roadToSemiFinal);
            ultimateVictory = AddSeries("Ultimate Victory", 40, 1, 5, 1, false, 0.6, ref ids).AddSingularDescription("Win a tournament!").AddDescription("Win the tournament $amount times").AddTokenRewardToSeries(new[] { 250, 250, 250, 500 }).OnlyShowWhenCompletedSeries(roadToFinal);

            // Requirement series with a cash multiplier of 1 and three requirements on earlier
            // series.
            AddRequirementSeries("Getting Noticed", 1, new[] { new MeritSeriesRequirement(challengeAccepted, 10), new MeritSeriesRequirement(winning, 75), new MeritSeriesRequirement(nextGeneration, 5) }, ref ids).AddDescription("Get the attention of sponsors").AddTokenRewardToSeries(new[] { 50 }).AddRewardOtherText(0, "Sponsorship deals").WillUnlockSponsorship(0);
            AddSeries("Sponsorship", 1, 1, 0.125, 1, false, 0.6, ref ids).AddSingularDescription("Sign a sponsorship deal");
            nailedIt = AddSeries("Nailed It!", 40, 1, 1, 1, false, 0.6, ref ids).AddSingularDescription("Claim a sponsorship deal bonus").AddDescription("Claim $amount sponsorship deal bonuses");
            squadTraining = AddRequirementSeries("Squad Training", 1, new[] { new MeritSeriesRequirement(winning, 25) }, ref ids).AddTokenRewardToSeries(new[] { 50 }).AddRewardOtherText(0, "Squad training").WillUnlockSquadTraining(0);
            squadTrainingLevel2 = AddRequirementSeries("Squad Training - Level 2", 2, new[] { new MeritSeriesRequirement(winning, 100) }, ref ids).AddTokenRewardToSeries(new[] { 50 }).AddRewardOtherText(0, "Access to squad trainer #2").OnlyShowWhenCompletedSeries(squadTraining);
            squadTrainingLevel3 = AddRequirementSeries("Squad Training - Level 3", 3, new[] { new MeritSeriesRequirement(winning, 400) }, ref ids).AddTokenRewardToSeries(new[] { 50 }).AddRewardOtherText(0, "Access to squad trainer #3").OnlyShowWhenCompletedSeries(squadTrainingLevel2);
            AddRequirementSeries("Squad Training - Level 4", 4, new[] { new MeritSeriesRequirement(winning, 1000) }, ref ids).AddTokenRewardToSeries(new[] { 50 }).AddRewardOtherText(0, "Access to squad trainer #4").OnlyShowWhenCompletedSeries(squadTrainingLevel3);

            // The dailyBread amount is on the same scale as that series' multiplied targets.
            // 10,000,000 is its sixth target, 10 × 1,000,000, and Silver's 500,000,000 is 500 ×
            // 1,000,000.
            managerRankBronze = AddRequirementSeries("Manager Rank: Bronze", 4, new[] { new MeritSeriesRequirement(winning, 50), new MeritSeriesRequirement(crowdPleaser, 100), new MeritSeriesRequirement(outsourcing, 1), new MeritSeriesRequirement(dailyBread, 10000000) }, ref ids).AddTokenRewardToSeries(new[] { 250 }).AddRewardOtherText(0, "Tournaments and the bronze star unlocked!").WillUnlockTournaments(0);

            managerRankSilver = AddRequirementSeries("Manager Rank: Silver", 10, new[] { new MeritSeriesRequirement(winning, 800), new MeritSeriesRequirement(nextGeneration, 70), new MeritSeriesRequirement(roadToQuarterFinal, 1), new MeritSeriesRequirement(dailyBread, 500000000), new MeritSeriesRequirement(juggler, 23), new MeritSeriesRequirement(managerRankBronze, 1) }, ref ids).AddTokenRewardToSeries(new[] { 500 }).AddRewardOtherText(0, "Silver star").OnlyShowWhenCompletedSeries(managerRankBronze);
            AddSeries("Starstruck", 1, 1, 3, 1, false, 0.6, ref ids).AddDescription("Recruit a player with the greatest Talent possible").AddTokenRewardToSeries(new[] { 50 });
            // A start target of 10 with a single merit gives target 10; the next ladder entry is
            // read only for a step that is never applied.
            AddSeries("Hot Streak", 1, 10, 1, 1, false, 0.6, ref ids).Repeatable().AddDescription("Win 10 games in a row").AddTokenRewardToSeries(new[] { 10 });
            AddSeries("Cream Team", 1, 3, 0.2, 1, false, 0.6, ref ids).Repeatable().AddDescription("Play away 3 league matches in a row").AddTokenRewardToSeries(new[] { 10 });

            AddSeries("Targeted Training", 1, 1, 0.2, 1, false, 0.6, ref ids).AddDescription("Run a private training session for 11 players or less").AddTokenRewardToSeries(new[] { 10 });

            AddSeries("Double Rainbow", 1, 1, 1, 1, false, 0.6, ref ids).Repeatable().AddDescription("Achieve two uninterrupted hat-tricks in a row by the same player, in the same game.").AddTokenRewardToSeries(new[] { 10 });
            AddSeries("DISABLED Updated", 1, 1, 0.1, 1, false, 0.6, ref ids).AddDescription("Discover the changelog").AddTokenRewardToSeries(new[] { 10, 0 }).Disable();

            AddSeries("You Shall Not Pass", 1, 10, 0.5, 1, false, 0.6, ref ids).Repeatable().AddDescription("Play 10 matches in a row without losing");
            AddSeries("Denied", 1, 5, 0.4, 1, false, 0.6, ref ids).Repeatable().AddDescription("Play 5 matches in a row without conceding");
            AddSeries("No Place Like Home", 1, 10, 0.5, 1, false, 0.6, ref ids).Repeatable().AddDescription("Win 10 home games in a row");

            AddSeries("We Come Prepared", 1, 1, 1, 1, false, 0.6, ref ids).Repeatable().AddDescription("Win all of your group stage matches in the tournament").AddTokenRewardToSeries(new[] { 10 });
            AddSeries("Stargazing", 1, 20, 0.25, 1, false, 0.6, ref ids).Repeatable().AddDescription("Wow your home crowd with one or more nicknamed players entering the field");

            AddSeries("Bring It On", 1, 3, 1, 1, false, 0.6, ref ids).Repeatable().AddDescription("Obtain a tournament invite by completing the sponsor challenge 3 days in a row." + Environment.NewLine + Environment.NewLine + "Tournaments must be unlocked in order to use the invitation.").AddRewardOtherText(0, "Invitation to a tournament").AddTokenRewardToSeries(new[] { 10 }).IsTournamentInviteProgressMerit().WillUnlockTournamentInvite(0);

            AddSeries("Would You Look At That?", 30, 1, 0.01, 1, false, 0.6, ref ids).AddSingularDescription("Spectate a pub match").AddDescription("Spectate $amount pub matches");

            // Multipliers may be fractional: 0.5 gives half the base reward before
            // NiceMeritAmount.
            gettingComfortable = AddRequirementSeries("Getting Comfortable", 0.5, new[] { new MeritSeriesRequirement(attendanceAscendance, 15) }, ref ids).AddDescription("Unlock stadium quality upgrades").AddRewardOtherText(0, "Stadium quality upgrades").WillUnlockStadiumQualityUpgrades(0);
            AddRequirementSeries("Getting Comfortabler", 2, new[] { new MeritSeriesRequirement(attendanceAscendance, 50) }, ref ids).AddDescription("Unlock the free " + SharedConsts.BeerOrChristmasAle(false ,false) + " stand").AddRewardOtherText(0, "Free " + SharedConsts.BeerOrChristmasAle(false, false) + " stand").OnlyShowWhenCompletedSeries(gettingComfortable).WillUnlockFreeBeer(0);


            // Requires Deliberate Practice at 10000, one of its ladder targets. It also requires
            // Manager Rank: Silver itself, so the ranks must be built in order.
            managerRankGold = AddRequirementSeries("Manager Rank: Gold", 20, new[] { new MeritSeriesRequirement(deliberatePractice, 10000), new MeritSeriesRequirement(unstoppable, 10), new MeritSeriesRequirement(bigGains, 11), new MeritSeriesRequirement(attendanceAscendance, 180), new MeritSeriesRequirement(roadToSemiFinal, 1), new MeritSeriesRequirement(nailedIt, 10), new MeritSeriesRequirement(managerRankSilver, 1) }, ref ids).AddRewardOtherText(0, "Gold star").AddTokenRewardToSeries(new[] { 2000 }).OnlyShowWhenCompletedSeries(managerRankSilver);

            healthClubUnlock = AddRequirementSeries("Thermal Therapeutics", 5, new[] { new MeritSeriesRequirement(winning, 150) }, ref ids).AddDescription("Unlock the health club").AddRewardOtherText(0, "Health club unlocked!").AddTokenRewardToSeries(new[] { 50 }).WillUnlockHealthClub(0);
            // Eleven merits on targets 1, 2, 3, 5, 7, 10, 15, 20, 25, 30 and 40; Diamond requires
            // this series at 40, its last target.
            healthClub = AddSeries("Thermal Therapeutics", 11, 1, 1d / 3d, 1, false, 0.6, ref ids).AddSingularDescription("Establish a health club").AddDescription("Upgrade your health club to level $amount").AddTokenRewardToSeries(new[] { 10 }).OnlyShowWhenCompletedSeries(healthClubUnlock);
            AddRequirementSeries("Challenge Accepted", 0.1, new[] { new MeritSeriesRequirement(winning, 10) }, ref ids).AddDescription("Unlock sponsor challenges").AddRewardOtherText(0, "Sponsor challenges unlocked!").AddTokenRewardToSeries(new[] { 50 }).WillUnlockSponsorChallenges(0);

            AddSeries("A First Order Of Business", 1, 1, 0.1, 1, false, 0.6, ref ids).AddDescription("Establish your stadium").AddTokenRewardToSeries(new[] { 10 }).IsFirstOrderOfBusinessMerit();

            AddSeries("Masterful", 1, 1, 2, 1, false, 0.6, ref ids).Repeatable().AddDescription("Raise a secondary role to 95%").AddTokenRewardToSeries(new[] { 10 });
            AddSeries("Triple X", 1, 1, 6, 1, false, 0.6, ref ids).Repeatable().AddDescription("Raise three of a player's roles to 95%").AddTokenRewardToSeries(new[] { 30 });
            // CashRewardMp50M gives 33.34 times the base reward; being Repeatable does not change
            // how that amount is computed here.
            AddSeries("All-Star", 1, 1, CashRewardMp50M, 1, false, 0.6, ref ids).Repeatable().AddDescription("Raise all of a player's roles to 95%").AddTokenRewardToSeries(new[] { 100 }).AddRewardOtherText(0, "All-Crazy progress");

            // A one-element custom series with target 4 and multiplier 1; List<long> and
            // List<double> satisfy the IList parameters just as arrays do.
            AddCustomSeries("Unicorn Team", new List<long> { 4 }, new List<double> { 1 }, 1, ref ids).Repeatable().AddDescription("Play away 4 league matches in a row").AddTokenRewardToSeries(new[] { 25 });
            AddSeries("We Are Legion III", 1, 1, 0.13333333333333334, 1, false, 0.6, ref ids).Repeatable().AddDescription("Have 3 different players score in a match");
            AddSeries("We Are Legion IV", 1, 1, 0.3333333333333333, 1, false, 0.6, ref ids).Repeatable().AddDescription("Have 4 different players score in a match");
            AddSeries("We Are Legion V", 1, 1, 1, 1, false, 0.6, ref ids).Repeatable().AddDescription("Have 5 different players score in a match").AddTokenRewardToSeries(new[] { 10 });

            // Twenty merits on targets 50 up to 1000 (ladder indices 11 to 30). Ultimate
            // Strategist and Ultimate Strategist II ask for 250 and 500, both within this range.
            strategist442 = AddSeries("Strategist: 4-4-2", 20, 50, 2, 1, false, 0.6, ref ids).AddDescription("Win $amount matches using the 4-4-2 formation").AddTokenRewardToSeries(new[] { 50, 0 });
            strategist433 = AddSeries("Strategist: 4-3-3", 20, 50, 2, 1, false, 0.6, ref ids).AddDescription("Win $amount matches using the 4-3-3 formation").AddTokenRewardToSeries(new[] { 50, 0 });
            strategist451 = AddSeries("Strategist: 4-5-1", 20, 50, 2, 1, false, 0.6, ref ids).AddDescription("Win $amount matches using the 4-5-1 formation").AddTokenRewardToSeries(new[] { 50, 0 });
            strategist541 = AddSeries("Strategist: 5-4-1", 20, 50, 2, 1, false, 0.6, ref ids).AddDescription("Win $amount matches using the 5-4-1 formation").AddTokenRewardToSeries(new[] { 50, 0 });
            strategist532 = AddSeries("Strategist: 5-3-2", 20, 50, 2, 1, false, 0.6, ref ids).AddDescription("Win $amount matches using the 5-3-2 formation").AddTokenRewardToSeries(new[] { 50, 0 });
            strategist352 = AddSeries("Strategist: 3-5-2", 20, 50, 2, 1, false, 0.6, ref ids).AddDescription("Win $amount matches using the 3-5-2 formation").AddTokenRewardToSeries(new[] { 50, 0 });
            strategist343 = AddSeries("Strategist: 3-4-3", 20, 50, 2, 1, false, 0.6, ref ids).AddDescription("Win $amount matches using the 3-4-3 formation").AddTokenRewardToSeries(new[] { 50, 0 });

            // Pays CashRewardMp200M, which is 133.36 times the base reward before NiceMeritAmount.
            ultimateStrategist = AddRequirementSeries("Ultimate Strategist", CashRewardMp200M, new[] { new MeritSeriesRequirement(strategist442, 250), new MeritSeriesRequirement(strategist433, 250), new MeritSeriesRequirement(strategist451, 250), new MeritSeriesRequirement(strategist541, 250), new MeritSeriesRequirement(strategist532, 250), new MeritSeriesRequirement(strategist352, 250), new MeritSeriesRequirement(strategist343, 250) }, ref ids).AddTokenRewardToSeries(new[] { 1000 });

            AddSeries("Time is of the essence", 1, 1, CashRewardMp50M, 1, false, 0.6, ref ids).AddSingularDescription("Unlock and use Instant Promotion in D2 or lower").AddTokenRewardToSeries(new[] { 100, 0 }).HideAboveDivision(2);
            // One merit whose target is the ladder value 10.
            allCrazy = AddSeries("All-Crazy", 1, 10, CashRewardMp200M, 1, false, 0.6, ref ids).AddDescription("Develop $amount all-stars").AddTokenRewardToSeries(new[] { 500, 0 });
            // Continues the earlier Attendance Ascendance targets above 200; Diamond requires 321,
            // one of these targets.
            attendanceAscendanceExtended = AddCustomSeries("Attendance Ascendance", new long[] { 225, 250, 275, 300, 321, 350, 375, 400 }, new double[] { 20, 22, 24, 27, 30, 33, 37, 41 }, 1, ref ids).AddDescription("Upgrade your stadium to level $amount").OnlyShowWhenCompletedSeries(attendanceAscendance);
            AddRequirementSeries("Manager Rank: Diamond", CashRewardMp2000M, new[] { new MeritSeriesRequirement(ultimateStrategist, 1), new MeritSeriesRequirement(attendanceAscendanceExtended, 321), new MeritSeriesRequirement(winTenNil, 1), new MeritSeriesRequirement(healthClub, 40), new MeritSeriesRequirement(dreamTeam, 1), new MeritSeriesRequirement(ultimateVictory, 1), new MeritSeriesRequirement(unstoppable, 50), new MeritSeriesRequirement(allCrazy, 10), new MeritSeriesRequirement(managerRankGold, 1) }, ref ids).AddDescription("Not for the faint-hearted...").AddRewardOtherText(0, "Diamond rank star").AddTokenRewardToSeries(new[] { 10000 }).OnlyShowWhenCompletedSeries(managerRankGold);
            AddSeries("DISABLED Spinner", 1, 1, 0.5, 1, false, 0.6, ref ids).Disable().AddDescription("???").AddTokenRewardToSeries(new[] { 10 });
            AddSeries("We Are Legion VI", 1, 1, 1.5, 1, false, 0.6, ref ids).Repeatable().AddDescription("Have 6 or more different players score in a match").AddTokenRewardToSeries(new[] { 10 });
            // D7 has no visibility condition; each of the other Economist series depends on one
            // merit of Rising to fame.
            AddCustomSeries("Economist D7", new long[] { 30, 45, 60, 75, 100 }, new double[] { 10, 20, 30, 40, 50 }, 1, ref ids).AddDescription("Reach an Economy Rating of $amount in D7 or higher").AddTokenRewardToSeries(new[] { 50, 100, 150, 200, 300 }).DisableDivisionRewardBoost();
            // Single finds the Rising to fame merit whose target is this division and throws
            // unless exactly one matches. The division series holds one merit for each division
            // from 7 down to 1, so D6 to D1 each resolve to one id.
            AddCustomSeries("Economist D6", new long[] { 30, 45, 60, 75, 100 }, new double[] { 20, 35, 50, 65, 80 }, 1, ref ids).AddDescription("Reach an Economy Rating of $amount in D6 or higher").AddTokenRewardToSeries(new[] { 50, 100, 150, 200, 300 }).DisableDivisionRewardBoost().OnlyShowWhenCompletedSpecificId(risingToFame.MeritDefinitions.Single(m => m.TargetAmount == 6).Id);
            AddCustomSeries("Economist D5", new long[] { 30, 45, 60, 75, 100 }, new double[] { 35, 55, 75, 95, 105 }, 1, ref ids).AddDescription("Reach an Economy Rating of $amount in D5 or higher").AddTokenRewardToSeries(new[] { 50, 100, 150, 200, 300 }).DisableDivisionRewardBoost().OnlyShowWhenCompletedSpecificId(risingToFame.MeritDefinitions.Single(m => m.TargetAmount == 5).Id);
            AddCustomSeries("Economist D4", new long[] { 30, 45, 60, 75, 100 }, new double[] { 55, 80, 105, 130, 155 }, 1, ref ids).AddDescription("Reach an Economy Rating of $amount in D4 or higher").AddTokenRewardToSeries(new[] { 50, 100, 150, 200, 300 }).DisableDivisionRewardBoost().OnlyShowWhenCompletedSpecificId(risingToFame.MeritDefinitions.Single(m => m.TargetAmount == 4).Id);
            AddCustomSeries("Economist D3", new long[] { 30, 45, 60, 75, 100 }, new double[] { 80, 110, 140, 170, 200 }, 1, ref ids).AddDescription("Reach an Economy Rating of $amount in D3 or higher").AddTokenRewardToSeries(new[] { 50, 100, 150, 200, 300 }).DisableDivisionRewardBoost().OnlyShowWhenCompletedSpecificId(risingToFame.MeritDefinitions.Single(m => m.TargetAmount == 3).Id);
            AddCustomSeries("Economist D2", new long[] { 30, 45, 60, 75, 100 }, new double[] { 110, 150, 190, 230, 270 }, 1, ref ids).AddDescription("Reach an Economy Rating of $amount in D2 or higher").AddTokenRewardToSeries(new[] { 50, 100, 150, 200, 300 }).DisableDivisionRewardBoost().OnlyShowWhenCompletedSpecificId(risingToFame.MeritDefinitions.Single(m => m.TargetAmount == 2).Id);
            AddCustomSeries("Economist D1", new long[] { 30, 45, 60, 75, 100 }, new double[] { 150, 200, 250, 300, 350 }, 1, ref ids).AddDescription("Reach an Economy Rating of $amount in D1").AddTokenRewardToSeries(new[] { 50, 100, 150, 200, 300 }).DisableDivisionRewardBoost().OnlyShowWhenCompletedSpecificId(risingToFame.MeritDefinitions.Single(m => m.TargetAmount == 1).Id);


            AddSeries("Rival", 1, 1, CashRewardMp100M, 1, false, 0.6, ref ids).AddSingularDescription("Finish a D1 season ranked #50 or higher").AddTokenRewardToSeries(new[] { 250, 0 });
            AddSeries("Conqueror", 1, 1, CashRewardMp200M, 1, false, 0.6, ref ids).AddSingularDescription("Finish a D1 season ranked #3 or higher").AddTokenRewardToSeries(new[] { 500, 0 });

            AddSeries("Customizer", 1, 1, 0.2, 1, false, 0.6, ref ids).AddDescription("Replace the default Rating with your own");

            AddSeries("Om nom", 1, 1, 0.5, 1, false, 0.6, ref ids).AddDescription("???").AddTokenRewardToSeries(new[] { 10 });

            // Continues Big Gains from 15 upward and is hidden until that series is completed.
            AddCustomSeries("Huge Gains", new long[] { 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 }, new double[] { 7, 8, 9, 10, 12, 14, 16, 18, 20, 25 }, 1, ref ids).AddDescription("Have a player gain $amount skill-ups in a training session").OnlyShowWhenCompletedSeries(bigGains);

            // Twenty explicit targets and multipliers; ids run consecutively from nextId, which
            // then rounds up from the 20 used to the next ten.
            AddCustomSeries("Inspired", new long[] { 10, 20, 30, 50, 75, 100, 150, 200, 250, 300, 400, 500, 600, 800, 1000, 1200, 1400, 1600, 1800, 2000 }, new[] { 0.3, 0.6, 0.9, 1.2, 1.5, 2, 3, 4, 6, 8, 10, 12.5, 15, 17.5, 20, 25, 30, 35, 40, 50 }, 1, ref ids).AddDescription("Acquire $amount Inspiration").MinAppVersionToClaim(3380);
            AddCustomSeries("Terminator", new long[] { 1, 2, 3, 4, 6, 8, 10, 12, 15, 17, 20, 22, 25, 27, 30, 35, 40, 45, 50, 60 }, new[] { 0.6, 0.9, 1.2, 1.5, 2, 3, 4, 6, 8, 10, 12.5, 15, 17.5, 20, 25, 30, 35, 40, 50, 60 }, 1, ref ids).AddSingularDescription("Win the AI-1000 challenge").AddDescription("Win the AI-1000 challenge $amount times").AddTokenRewardToSeries(new[] { 500, 100 }).MinAppVersionToClaim(3380);
            AddCustomSeries("Cybernetician", new long[] { 1, 2, 3, 4, 6, 8, 10, 13, 16, 20, 23, 26, 30, 33, 36, 40, 45, 50, 55, 60 }, new[] { 0.3, 0.5, 0.75, 1, 1.25, 1.5, 2, 2.5, 3, 4, 5, 6, 8, 10, 12.5, 15, 17.5, 20, 25, 30 }, 1, ref ids).AddSingularDescription("Place top 3 in the AI-1000 challenge").AddDescription("Place top 3 in the AI-1000 challenge $amount times").AddTokenRewardToSeries(new[] { 100, 10 }).MinAppVersionToClaim(3380);

            // Twenty merits on targets 1250 up to 25000 (indices 31 to 50, with 51 read for the
            // last step). The last merit gets 33.34 × 20^0.6, about 201 times the base reward.
            strategist442Expert = AddSeries("Strategist: 4-4-2", 20, 1250, CashRewardMp50M, 1, false, 0.6, ref ids).AddDescription("Win $amount matches using the 4-4-2 formation").AddTokenRewardToSeries(new[] { 100, 125, 150, 175, 200 }).OnlyShowWhenCompletedSeries(strategist442);
            strategist433Expert = AddSeries("Strategist: 4-3-3", 20, 1250, CashRewardMp50M, 1, false, 0.6, ref ids).AddDescription("Win $amount matches using the 4-3-3 formation").AddTokenRewardToSeries(new[] { 100, 125, 150, 175, 200 }).OnlyShowWhenCompletedSeries(strategist433);
            strategist451Expert = AddSeries("Strategist: 4-5-1", 20, 1250, CashRewardMp50M, 1, false, 0.6, ref ids).AddDescription("Win $amount matches using the 4-5-1 formation").AddTokenRewardToSeries(new[] { 100, 125, 150, 175, 200 }).OnlyShowWhenCompletedSeries(strategist451);
            strategist541Expert = AddSeries("Strategist: 5-4-1", 20, 1250, CashRewardMp50M, 1, false, 0.6, ref ids).AddDescription("Win $amount matches using the 5-4-1 formation").AddTokenRewardToSeries(new[] { 100, 125, 150, 175, 200 }).OnlyShowWhenCompletedSeries(strategist541);
            strategist532Expert = AddSeries("Strategist: 5-3-2", 20, 1250, CashRewardMp50M, 1, false, 0.6, ref ids).AddDescription("Win $amount matches using the 5-3-2 formation").AddTokenRewardToSeries(new[] { 100, 125, 150, 175, 200 }).OnlyShowWhenCompletedSeries(strategist532);
            strategist352Expert = AddSeries("Strategist: 3-5-2", 20, 1250, CashRewardMp50M, 1, false, 0.6, ref ids).AddDescription("Win $amount matches using the 3-5-2 formation").AddTokenRewardToSeries(new[] { 100, 125, 150, 175, 200 }).OnlyShowWhenCompletedSeries(strategist352);
            strategist343Expert = AddSeries("Strategist: 3-4-3", 20, 1250, CashRewardMp50M, 1, false, 0.6, ref ids).AddDescription("Win $amount matches using the 3-4-3 formation").AddTokenRewardToSeries(new[] { 100, 125, 150, 175, 200 }).OnlyShowWhenCompletedSeries(strategist343);
            // Ultimate Strategist II still counts the base strategist series, at 500 each.
            ultimateStrategist2 = AddRequirementSeries("Ultimate Strategist II", CashRewardMp500M, new[] { new MeritSeriesRequirement(strategist442, 500), new MeritSeriesRequirement(strategist433, 500), new MeritSeriesRequirement(strategist451, 500), new MeritSeriesRequirement(strategist541, 500), new MeritSeriesRequirement(strategist532, 500), new MeritSeriesRequirement(strategist352, 500), new MeritSeriesRequirement(strategist343, 500) }, ref ids).OnlyShowWhenCompletedSeries(ultimateStrategist).AddTokenRewardToSeries(new[] { 1500 });
            // Levels III to V switch to the expert series and ask for 1500, 3000 and 5000, all
            // among their targets.
            ultimateStrategist3 = AddRequirementSeries("Ultimate Strategist III", CashRewardMp1000M, new[] { new MeritSeriesRequirement(strategist442Expert, 1500), new MeritSeriesRequirement(strategist433Expert, 1500), new MeritSeriesRequirement(strategist451Expert, 1500), new MeritSeriesRequirement(strategist541Expert, 1500), new MeritSeriesRequirement(strategist532Expert, 1500), new MeritSeriesRequirement(strategist352Expert, 1500), new MeritSeriesRequirement(strategist343Expert, 1500) }, ref ids).OnlyShowWhenCompletedSeries(ultimateStrategist2).AddTokenRewardToSeries(new[] { 2000 });
            ultimateStrategist4 = AddRequirementSeries("Ultimate Strategist IV", CashRewardMp1500M, new[] { new MeritSeriesRequirement(strategist442Expert, 3000), new MeritSeriesRequirement(strategist433Expert, 3000), new MeritSeriesRequirement(strategist451Expert, 3000), new MeritSeriesRequirement(strategist541Expert, 3000), new MeritSeriesRequirement(strategist532Expert, 3000), new MeritSeriesRequirement(strategist352Expert, 3000), new MeritSeriesRequirement(strategist343Expert, 3000) }, ref ids).OnlyShowWhenCompletedSeries(ultimateStrategist3).AddTokenRewardToSeries(new[] { 2500 });
            AddRequirementSeries("Ultimate Strategist V", CashRewardMp2000M, new[] { new MeritSeriesRequirement(strategist442Expert, 5000), new MeritSeriesRequirement(strategist433Expert, 5000), new MeritSeriesRequirement(strategist451Expert, 5000), new MeritSeriesRequirement(strategist541Expert, 5000), new MeritSeriesRequirement(strategist532Expert, 5000), new MeritSeriesRequirement(strategist352Expert, 5000), new MeritSeriesRequirement(strategist343Expert, 5000) }, ref ids).OnlyShowWhenCompletedSeries(ultimateStrategist4).AddTokenRewardToSeries(new[] { 3000 });

            // Runs after every series is added, so duplicate ids or bad requirements surface as an
            // exception from the constructor.
            ValidateSeriesOrThrow();
        }

        /// <summary>
        /// Custom series: merit i gets id startId + i, target targetAmounts[i] ×
        /// targetAmountMultiplier, and cash rewardMps[i] × base reward; no exponent or ladder is
        /// involved.
        /// </summary>
        private MeritSeries CreateMeritSeries(int seriesId, string description, int startId, IList<long> targetAmounts, IList<double> rewardMps, long targetAmountMultiplier = 1) {
            // A mismatch throws before anything is built, naming the series title.
            if (targetAmounts.Count != rewardMps.Count) {
                throw new Exception("Invalid targets/rewards definition for merit " + description);
            }

            var meritSeries = new MeritSeries {
                SeriesId = seriesId, 
                Title = description
            };
            for (int i = 0; i < targetAmounts.Count; i++) {
                // Convert.ToInt32 rounds half to even and throws OverflowException if the product
                // exceeds the int range.
                meritSeries.MeritDefinitions.Add(new MeritDefinition() {
                    Id = startId + i,
                    TargetAmount = targetAmounts[i] * targetAmountMultiplier,
                    RewardCash = MeritExtensions.NiceMeritAmount(Convert.ToInt32(rewardMps[i] * _baseCashReward))
                });
            }

            return meritSeries;
        }

        /// <summary>
        /// Ladder series: the loop variable is the merit id itself, running from startId to startId
        /// + numMerits − 1.
        /// </summary>
        private MeritSeries CreateMeritSeries(int seriesId, string description, int startId, int numMerits, int startTargetAmount, double startCashRewardMp, long targetAmountMultiplier = 1, bool hasNoTarget = false, double rewardMpExponent = 0.6) {
            // IndexOf returns -1 for a value not in the list. With hasNoTarget false that makes
            // the target lookup throw, so startTargetAmount must be a ladder value.
            int targetAmountListIndex = TargetAmountList.IndexOf(startTargetAmount);
            var currentRewardMp = startCashRewardMp;
            var meritSeries = new MeritSeries {
                SeriesId = seriesId,
                Title = description
            };
            for (int i = startId; i < startId + numMerits; i++) {
                meritSeries.MeritDefinitions.Add(new MeritDefinition() {
                    Id = i,
                    TargetAmount = hasNoTarget ? 0 : targetAmountMultiplier * TargetAmountList[targetAmountListIndex],
                    RewardCash = MeritExtensions.NiceMeritAmount(Convert.ToInt32(currentRewardMp * _baseCashReward))
                });

                // Moves to the next ladder entry. The step is that entry divided by the one just
                // used, e.g. 3 ÷ 2 = 1.5, and 1d forces floating-point division.
                targetAmountListIndex++;
                double step = hasNoTarget ? 0 : (TargetAmountList[targetAmountListIndex] * 1d / TargetAmountList[targetAmountListIndex - 1]);
                
                // The raised multiplier applies to the next merit only; after the last merit the
                // computed value is discarded.
                currentRewardMp *= Math.Pow(step, rewardMpExponent);
            }

            return meritSeries;

        }

        /// <summary>
        /// Builds the division series with fixed rewards that are not scaled by the base reward.
        /// Targets fall from 7 to 1, and IsLowerProgressBetter is set, which ValidateSeriesOrThrow
        /// forbids for any series named in a requirement.
        /// </summary>
        private MeritSeries CreateReachHigherDivisionSeries(int seriesId, int startId) {

            var meritSeries = new MeritSeries {
                SeriesId = seriesId,
                Title = "Rising to fame",
                Description = "Reach division $amount",
                IsLowerProgressBetter = true
        };

            int startTargetAmount = 9;
            var currentId = startId;

            // Counts down from 9, so ids rise as the division number falls.
            for (int i = startTargetAmount; i >= 1; i--) {
                // Tokens go from 100 for division 8 up to 1000 for division 1, with 0 for 9; only
                // the values for 7 and below are kept.
                var currentRewards = new {
                    Tokens = i == 8 ? 100 :
                             i == 7 ? 200 :
                             i == 6 ? 300 :
                             i == 5 ? 400 :
                             i == 4 ? 500 :
                             i == 3 ? 600 :
                             i == 2 ? 800 :
                             i == 1 ? 1000 : 0
                };

                // Cash is 10,000,000 × (11 − i): 40,000,000 for division 7 and 100,000,000 for
                // division 1.
                var newMerit = new MeritDefinition() {
                    Id = currentId++,
                    TargetAmount = i,
                    RewardCash = 10000000 + 10000000 * (10 - i),
                    RewardTokens = currentRewards.Tokens
                };
                // currentId advances for divisions 9 and 8 too, so with start 460 the kept merits
                // get 462 to 468 and ids 460 and 461 are unused.
                if (i < 8) {
                    meritSeries.MeritDefinitions.Add(newMerit);
                }
            }


            return meritSeries;
        }

        /// <summary>
        /// Checks the whole catalogue in order. Series ids must be unique, each series needs a
        /// title and at least one merit, and merit ids must be unique across all series. Each
        /// requirement must name exactly one existing series that is not IsLowerProgressBetter. The
        /// first failure throws a plain Exception.
        /// </summary>
        private void ValidateSeriesOrThrow() {
            var seenSeriesIds = new HashSet<int>();
            var seenMeritIds = new HashSet<int>();

            foreach (var series in MeritSeries) {
                if (seenSeriesIds.Contains(series.SeriesId)) throw new Exception("seenSeriesIds.Contains(series.SeriesId)");
                seenSeriesIds.Add(series.SeriesId);

                // Checks Title; null and empty both fail.
                if (string.IsNullOrEmpty(series.Title)) throw new Exception("string.IsNullOrEmpty(series.Description)");

                // An empty series would cause no id collision, so it is rejected here.
                if (series.MeritDefinitions == null || !series.MeritDefinitions.Any()) throw new Exception("series.MeritDefinitions == null || !series.MeritDefinitions.Any()");

                foreach (var def in series.MeritDefinitions) {
                    // Ids are collected across series, so an overlap between two series fails even
                    // though each series is internally consecutive.
                    if (seenMeritIds.Contains(def.Id)) throw new Exception("seenMeritIds.Contains(def.Id)");
                    seenMeritIds.Add(def.Id);

                    foreach (var req in def.Requirements) {
                        // Single throws if the requirement's SeriesId matches no series or more
                        // than one, so a requirement must point at a series in this catalogue.
                        if (MeritSeries.Single(m => m.SeriesId == req.SeriesId).IsLowerProgressBetter)
                            throw new Exception("IsLowerProgressBetter not supported in merit as merit requirements");
                    }
                }
            }
        }
    }
}
