/*
 * Runs the app's own serialization, mapping and text code directly on hand-built inputs and checks
 * exact results. Each test builds its input inline: short-key JSON strings for server answers, a
 * gzip-and-base64 payload from Zip for zipped answers, tournament view models from the Team and
 * Info helpers, and stored rules as z1/x1 JSON. G makes distinct, readable GUIDs that tie teams,
 * managers and matches in the input to the expected values. The constructor pins the culture
 * before every test, since xUnit creates a new instance of the class for each one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Sidelines.App.Domain;
using Sidelines.App.Extensions;
using Sidelines.App.Service;
using Sidelines.Shared;
using Sidelines.ViewModels;
using Sidelines.ViewModels.InitData;
using Xunit;

namespace Sidelines.Tests
{
    // The app's own rules the jobs rest on, called in-process: the wire format, the tournament mapper, the match rule texts and the number/time texts.
    public class AppRulesTests
    {
        /// <summary>
        /// Setting the current culture makes every number and time text compared below, such as
        /// 1.05k, come out the same whatever culture the machine runs with.
        /// </summary>
        public AppRulesTests() => CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

        /// <summary>
        /// Pads n with zeros to twelve decimal digits in the last GUID group, so G(7) is
        /// 00000000-0000-0000-0000-000000000007; decimal digits are valid hex, but a negative n
        /// would not parse.
        /// </summary>
        private static Guid G(int n) => new Guid($"00000000-0000-0000-0000-{n:D12}");

        /// <summary>
        /// Deserializing "{}" into each concrete, non-generic class with a parameterless
        /// constructor makes Json.NET build that type's contract, which throws when two properties
        /// share a key; the objects themselves are discarded, and then one answer of each kind is
        /// read and checked.
        /// </summary>
        [Fact]
        public void ServerAnswers_ShortKeysLandInTheirProperties()
        {
            // No view model uses one key for two properties (that would make its every answer unreadable)
            foreach (var type in typeof(BasicResponseVm).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null))
                JsonConvert.DeserializeObject("{}", type);

            // Each value here is distinct, so each assertion below pins one key: j gives CashRaw,
            // k NumTokens, r2 TotalWages and cs the manager GUID.
            var start = JsonConvert.DeserializeObject<StartPackageVm>(
                "{\"x\":1,\"a\":{\"a\":\"Ann\",\"b\":\"Ann FC\",\"j\":1250000,\"k\":42,\"r2\":30000,\"cs\":\"" + G(1) + "\",\"cn\":true,\"cw\":true}," +
                "\"e\":{\"a\":{\"a\":\"Spring Cup\",\"b\":12,\"c\":64,\"p\":true},\"d\":true},\"g\":{\"a\":5,\"b\":[{\"b\":\"Bob United\",\"c\":10,\"d\":4,\"g\":1}]}," +
                "\"l\":{\"a\":[{\"a\":\"" + G(7) + "\",\"b\":\"Carl\",\"c\":\"Cole\",\"e\":3,\"d3\":55}]}}");
            Assert.Equal((1, "Ann FC", 1250000L, 42, 30000L, G(1)), (start.ResultCode, start.ClubInfo.TeamName, start.ClubInfo.CashRaw, start.ClubInfo.NumTokens, start.ClubInfo.TotalWages, start.ClubInfo.MyPublicManagerGuid));
            Assert.True(start.ClubInfo.HasUnlockedTournaments && start.ClubInfo.HasInviteToNextTournament && start.TournamentInfo.HasJoined && start.TournamentInfo.SharedInfo.IsSignupOpen);
            Assert.Equal(("Spring Cup", (short)12, (short)64), (start.TournamentInfo.SharedInfo.Name, start.TournamentInfo.SharedInfo.NumJoined, start.TournamentInfo.SharedInfo.Capacity));
            // Score is not sent as a key; the expected 6 is derived by the view model from the
            // team's other sent values, so a change to that derivation fails here.
            Assert.Equal(((byte)5, "Bob United", 6), (start.MyDivision.DivisionId, start.MyDivision.Teams.Single().TeamName, start.MyDivision.Teams.Single().Score));
            // FullName joins first name b and last name c with a space, so Carl and Cole give Carl
            // Cole.
            Assert.Equal(("Carl Cole", (byte)3, (short)55), (start.PlayerList.Players.Single().FullName, start.PlayerList.Players.Single().PositionId, start.PlayerList.Players.Single().Rating));

            // A maintenance answer: code 270 with message y and the nested z block, all read by
            // the base response type.
            var maintenance = JsonConvert.DeserializeObject<BasicResponseVm>("{\"x\":270,\"y\":\"down\",\"z\":{\"a\":\"Back soon\"}}");
            Assert.Equal((270, "down", "Back soon"), (maintenance.ResultCode, maintenance.Message, maintenance.MaintenanceInfo.Description));

            var match = JsonConvert.DeserializeObject<MatchResultVm>("{\"x\":1,\"a\":true,\"e\":\"Ann FC\",\"k\":\"Bob United\",\"h\":2,\"m\":1,\"a9\":true,\"b8\":\"" + G(9) + "\",\"v2\":[{\"a\":12,\"f\":true,\"l\":\"Goal!\"}]}");
            Assert.True(match.MatchWasPlayed && match.IsTournamentMatch && match.MatchEvents.Single().IsHomeGoal);
            Assert.Equal(("Ann FC", "Bob United", 2, 1, G(9), 12), (match.HomeTeam, match.AwayTeam, match.HomeScore, match.AwayScore, match.MatchId, match.MatchEvents.Single().Minute));

            // Match finances: the older int keys and the newer long keys give the same tickets, wages (negative) and profit
            foreach (var finance in new[] { "{\"a\":50000,\"b\":1000,\"c\":2000,\"d\":-20000,\"e\":500}", "{\"a2\":50000,\"b\":1000,\"c\":2000,\"d2\":-20000,\"e\":500}" })
            {
                var f = JsonConvert.DeserializeObject<MatchFinanceDataVm>(finance);
                // Either key set must give the same result; the expected profit 33500 is the sum
                // of all five values, 50000 + 1000 + 2000 - 20000 + 500.
                Assert.Equal((50000L, -20000L, 33500L), (f.Tickets, f.Wages, f.Profit));
            }
        }

        /// <summary>
        /// Builds a zipped answer payload: the 4-byte length of the UTF-8 text in the machine's
        /// byte order, followed by its gzip data, all in base64. The GZipStream leaves the
        /// MemoryStream open and is disposed before ToArray, because the gzip trailer is only
        /// written on disposal; reading earlier would cut the data short.
        /// </summary>
        private static string Zip(string text)
        {
            var raw = Encoding.UTF8.GetBytes(text);
            var gz = new MemoryStream();
            using (var z = new GZipStream(gz, CompressionMode.Compress, true)) z.Write(raw);
            return Convert.ToBase64String(BitConverter.GetBytes(raw.Length).Concat(gz.ToArray()).ToArray());
        }

        [Theory]
        [InlineData(3)]
        [InlineData(600)]
        public void ZippedMatch_UnzipsWhole_AndKeepsAsReplay(int numEvents)
        {
            // Seeding with numEvents makes the random GUIDs and texts the same on every run of a
            // case.
            var rnd = new Random(numEvents);
            // Minute uses integer division, so 600 events end at 599 * 90 / 600 = 89 and three
            // events take minutes 0, 30 and 60.
            var sent = new MatchResultVm { ResultCode = 1, MatchWasPlayed = true, IsTournamentFinal = true, MatchId = G(5), HomeScore = 3,
                MatchEvents = Enumerable.Range(0, numEvents).Select(i => new MatchEventVm { Minute = i * 90 / numEvents, Player1Guid = new Guid(Enumerable.Range(0, 16).Select(_ => (byte)rnd.Next(256)).ToArray()), Text = $"Event {rnd.Next()}" }).ToList() };
            // Wraps the zipped text in an answer with code 1 so it goes through the same short-key
            // reading as a server answer.
            var answer = JsonConvert.DeserializeObject<ZippedJsonVm>("{\"x\":1,\"a\":\"" + Zip(JsonConvert.SerializeObject(sent)) + "\"}");

            var final = Toolkit.FromZippedJson<MatchResultVm>(answer);

            Assert.NotNull(final);
            Assert.Equal((G(5), 3, numEvents, sent.MatchEvents.Last().Text), (final.MatchId, final.HomeScore, final.MatchEvents.Count, final.MatchEvents.Last().Text));
            // The same payload with result code 0 gives null, so a non-success code yields nothing
            // even when the data is valid.
            Assert.Null(Toolkit.FromZippedJson<MatchResultVm>(new ZippedJsonVm { ResultCode = 0, ZippedJson = answer.ZippedJson }));

            // Saved as a replay (the history keeps replays as JSON) and read back
            Assert.True(JsonTools.TryToJson(new List<MatchReplay> { new MatchReplay(final) }, out var json));
            Assert.True(JsonTools.TryFromJson(json, out List<MatchReplay> replays));
            Assert.Equal((G(5), numEvents), (replays.Single().MatchId, replays.Single().MatchResultVm.MatchEvents.Count));
        }

        /// <summary>
        /// Per-round arrays start at round 1, so index 6 is round 7; both seeds equal seed,
        /// penalties against are always zero and penalties for default to zeros of the same length.
        /// eliminatedInRound 0 marks a team still in, as the playoff test relies on.
        /// </summary>
        private static Tournament3TeamVm Team(int n, int seed, byte[] goalsFor, byte[] goalsAgainst, byte eliminatedInRound = 0, byte[] penaltiesFor = null) =>
            new Tournament3TeamVm { PublicManagerGuid = G(n), TeamName = $"Team {n}", ManagerName = $"Manager {n}", SeedGroup = seed, SeedPlayoffs = seed,
                GoalsFor = goalsFor, GoalsAgainst = goalsAgainst, PenaltiesFor = penaltiesFor ?? new byte[goalsFor.Length], PenaltiesAgainst = new byte[goalsFor.Length], EliminatedInRound = eliminatedInRound };

        /// <summary>
        /// Signup is open exactly when the tournament has not started; the name, 12 joined and
        /// capacity 64 are the same in every test.
        /// </summary>
        private static Tournament3InfoVm Info(bool hasStarted, byte roundsCompleted, bool hasJoined, Tournament3GroupVm group = null, Tournament3PlayoffsBranchVm branch = null, byte firstEndgameRound = 0) =>
            new Tournament3InfoVm { ResultCode = 1, HasJoined = hasJoined, GroupVm = group, PlayoffsBranchVm = branch,
                SharedInfo = new Tournament3SharedInfoVm { Name = "Spring Cup", NumJoined = 12, Capacity = 64, IsSignupOpen = !hasStarted, HasStarted = hasStarted, NumRoundsCompleted = roundsCompleted, FirstEndgameRoundNumber = firstEndgameRound } };

        /// <summary>
        /// The club every mapping below is done for; its manager is G(1).
        /// </summary>
        private static readonly ClubInfoVm Club1 = new ClubInfoVm { MyPublicManagerGuid = G(1), HasUnlockedTournaments = true, HasInviteToNextTournament = true };

        [Fact]
        public void Tournament_GroupStanding_RanksByPointsThenGoalDifferenceThenGoals_AndFixturesFollowSeeds()
        {
            // Three rounds played (seed pairs 1-2 3-4, 3-1 4-2, 1-4 2-3): 0-0 0-1, 0-0 2-0, 1-3 0-0
            var group = new Tournament3GroupVm { GroupId = 2, Teams = new List<Tournament3TeamVm> {
                Team(3, 3, new byte[] { 0, 0, 0 }, new byte[] { 1, 0, 0 }), Team(1, 1, new byte[] { 0, 0, 1 }, new byte[] { 0, 0, 3 }),
                Team(4, 4, new byte[] { 1, 2, 3 }, new byte[] { 0, 0, 1 }), Team(2, 2, new byte[] { 0, 0, 0 }, new byte[] { 0, 2, 0 }) } };

            // Teams are passed in the order 3, 1, 4, 2, so the expected ranks and fixtures do not
            // follow list order.
            var t = TournamentMapper.MapTournament3Info(Club1, Info(true, 3, true, group));

            var standing = t.Group.Teams.OrderBy(x => x.Rank).Select(x => (x.PublicManagerGuid, x.Points, x.GoalsScoredInGroupStage, x.GoalsConcededInGroupStage));
            // Worked from the scores: team 4 wins all three for 9 points, 6-1; teams 3, 1 and 2
            // each draw twice for 2 points and are split by goal difference, 3 at -1 ahead of 1
            // and 2 at -2, then by goals scored, team 1 with one ahead of team 2 with none.
            Assert.Equal(new[] { (G(4), 9, 6, 1), (G(3), 2, 0, 1), (G(1), 2, 1, 3), (G(2), 2, 0, 2) }, standing);
            // With three rounds completed the next round is 4; the club has joined and is not
            // eliminated, and as the tournament has started it cannot join.
            Assert.Equal((4, false, false, (short)16, (short)2), (t.NextRoundNumber, t.IsEliminated, t.CanJoin, t.NumGroups, t.Group.GroupId));
            // A group has six rounds, and only the first NumRoundsCompleted (3) count as complete.
            Assert.Equal(new[] { true, true, true, false, false, false }, t.Group.Rounds.Select(r => r.IsComplete));
            var played = t.Group.Rounds[2].Fixtures[0];
            // Round 3 pairs seeds 1 and 4, shown with team 1's 1-3 loss.
            Assert.Equal((G(1), 1, G(4), 3), (played.Team1PublicMgrId, played.Team1Score, played.Team2PublicMgrId, played.Team2Score));
            var next = t.Group.Rounds[3].Fixtures[0];
            // Round 4 reverses round 1's pairing, 2 against 1, and an unplayed fixture shows 0-0.
            Assert.Equal((G(2), 0, G(1), 0), (next.Team1PublicMgrId, next.Team1Score, next.Team2PublicMgrId, next.Team2Score));
        }

        [Fact]
        public void Tournament_ClubNotInAnyGroup_GetsEmptyGroup_AndCanJoinOnlyWhileSignupOpen()
        {
            // Not started and not joined: signup is open, and the group is empty rather than null.
            var signup = TournamentMapper.MapTournament3Info(Club1, Info(false, 0, false));
            Assert.True(signup.CanJoin);
            Assert.Empty(signup.Group.Teams);
            Assert.Null(signup.PlayoffBranch);

            // Started but not joined: no joining, no elimination, and an empty group yields no
            // rounds either.
            var spectator = TournamentMapper.MapTournament3Info(Club1, Info(true, 2, false, new Tournament3GroupVm { Teams = new List<Tournament3TeamVm>() }));
            Assert.False(spectator.CanJoin || spectator.IsEliminated || spectator.HasJoined);
            Assert.Empty(spectator.Group.Teams);
            Assert.Empty(spectator.Group.Rounds);

            // A bare answer with no shared info still maps, giving a null name instead of
            // throwing.
            Assert.Null(TournamentMapper.MapTournament3Info(Club1, new Tournament3InfoVm { ResultCode = 1 }).Name);
        }

        [Fact]
        public void Tournament_PlayoffBranch_PairsRemainingTeamsBySeed_AndGroupPointsCountOnlySixGroupRounds()
        {
            // Round 7: seed 1 v 2 is 1-1 (penalties 4-3), seed 3 v 4 is 0-2; round 8 (seed 1 v 4) not yet played
            byte[] Six(byte goals, byte last) => new byte[] { goals, goals, goals, goals, goals, goals, last };
            // Six repeats one score over the six group rounds and adds round 7's, so team 1 wins
            // 1-0 six times for 18 points and team 2 draws 1-1 six times for 6; counting round 7's
            // 1-1 draws would give 19 and 7.
            var branch = new Tournament3PlayoffsBranchVm { BranchId = 3, Teams = new List<Tournament3TeamVm> {
                Team(4, 4, Six(1, 2), Six(0, 0)), Team(2, 2, Six(1, 1), Six(1, 1), 7, Six(0, 3)),
                Team(1, 1, Six(1, 1), Six(0, 1), 0, Six(0, 4)), Team(3, 3, Six(0, 0), Six(1, 2), 7) } };

            // Seven rounds completed with the endgame set to start at round 9, and the expected
            // Endgame below is null.
            var t = TournamentMapper.MapTournament3Info(Club1, Info(true, 7, true, null, branch, 9));

            var b = t.PlayoffBranch;
            Assert.Equal(((short)3, true, 18, 6), (b.BranchId, b.IsPlayoffs, b.Teams.Single(x => x.PublicManagerGuid == G(1)).GroupPoints, b.Teams.Single(x => x.PublicManagerGuid == G(2)).GroupPoints));
            // Branch rounds follow the six group rounds: round 7 is complete and round 8 is not.
            Assert.Equal(new[] { (7, true), (8, false) }, b.Rounds.Select(r => (r.RoundNumber, r.IsComplete)));
            // Round 7 pairs seeds 1-2 and 3-4; penalty goals come from index 6 of PenaltiesFor, 4
            // for team 1 and 3 for team 2, while teams 3 and 4 show 0.
            Assert.Equal(new[] { (G(1), 1, 4, G(2), 1, 3), (G(3), 0, 0, G(4), 2, 0) }, b.Rounds[0].Fixtures.Select(f => (f.Team1PublicMgrId, f.Team1Score, f.Team1PenaltiesGoals, f.Team2PublicMgrId, f.Team2Score, f.Team2PenaltiesGoals)));
            // Round 8 pairs the round 7 winners, seeds 1 and 4, at 0-0 as it is unplayed; teams 2
            // and 3 carry EliminatedInRound 7 and do not appear.
            Assert.Equal((G(1), 0, G(4), 0), b.Rounds[1].Fixtures.Select(f => (f.Team1PublicMgrId, f.Team1Score, f.Team2PublicMgrId, f.Team2Score)).Single());
            Assert.Null(t.Endgame);
        }

        // A rule as stored (short keys) becomes its texts; its parameter names follow the order the validator reads
        [Theory]
        [InlineData(1, new byte[] { 5, 14, 60 }, "If |shirt 5| is on the field, |shirt 14| has been benched all game and the match has reached |minute 60|, swap the two.")]
        [InlineData(3, new byte[] { 1, 9, 12, 0, 1 }, "If you're behind by |1| goal or more after your opponent scores, |shirt 9| is on the field and |shirt 12| has been benched all game, swap the two.")]
        [InlineData(6, new byte[] { 2, 1, 3, 5, 75 }, "If you're ahead by |2| goals in |minute 75| or later, set\ndefender playstyle: |defensive|\nmidfielder playstyle: |balanced|\nattacker playstyle: |offensive|")]
        [InlineData(10, new byte[] { 8, 3, 70 }, "If you're ahead by |8| goals in |minute 70| or later, set formation to |4-5-1|")]
        [InlineData(12, new byte[] { 7, 80 }, "When it's a draw in |minute 80| or later, set formation to |3-4-3|")]
        public void MatchRule_StoredRuleGivesItsText_AndParamNamesMatchValidatorOrder(byte ruleId, byte[] parameters, string expectedText)
        {
            // z1 is the rule id and x1, x2 and so on the parameters in order, so rule 12 with 7
            // and 80 gives {"z1":12,"x1":7,"x2":80}.
            var stored = "{\"z1\":" + ruleId + string.Concat(parameters.Select((p, i) => $",\"x{i + 1}\":{p}")) + "}";
            Assert.True(JsonTools.TryFromJson(stored, out MatchRuleVm read));

            // CloneAndPopulate fills in the texts, parameter names and index fields for the rule
            // id; the read object carries only the id and parameters.
            var rule = MatchRuleService.CloneAndPopulate(read);

            // Expected texts are written with \n and converted, so the comparison holds with the
            // platform's newline; each |...| marks a filled-in value.
            Assert.Equal(expectedText.Replace("\n", Environment.NewLine), rule.LongTextWithValues());
            Assert.True(MatchRuleValidator.Validate(rule.RuleId, rule.Parameters));
            // Index arrays may be null for rules without such dropdowns; the empty fallback then
            // lets the check pass.
            Assert.All(rule.FormationDropdownIndexes ?? new byte[0], i => Assert.Equal("Formation", rule.ParamNames[i]));
            Assert.All(rule.PlaystyleDropdownIndexes ?? new byte[0], i => Assert.EndsWith(" style", rule.ParamNames[i]));
            // The minute parameter sits at IdxFirstOptional when that is above 0, otherwise it
            // must be the last name.
            Assert.Equal("Minute", rule.ParamNames[rule.IdxFirstOptional > 0 ? rule.IdxFirstOptional : rule.ParamNames.Count - 1]);
            // When the rule has an or-more switch, its name is OrMore and the first parameter's
            // name begins with Goals.
            if (rule.IdxOrMoreGoals > 0)
                Assert.Equal(("OrMore", "Goals"), (rule.ParamNames[rule.IdxOrMoreGoals], rule.ParamNames[0].Substring(0, 5)));
        }

        [Theory]
        [InlineData(999L, "999")]
        [InlineData(1_000L, "1k")]
        [InlineData(1_050L, "1.05k")]
        [InlineData(1_500L, "1.5k")]
        [InlineData(10_000L, "10k")]
        [InlineData(12_340L, "12.3k")]
        [InlineData(123_456L, "123k")]
        [InlineData(1_500_000L, "1.5m")]
        [InlineData(-2_000_000_000L, "-2b")]
        public void ShortNum_ThreeSignificantDigitsWithUnit_TrailingZerosDropped(long amount, string expected)
        {
            // Three significant digits then the unit: 12340 is 12.34k and shows as 12.3k, 123456
            // as 123k, 1050 as 1.05k; values under 1000 stay whole.
            Assert.Equal(expected, amount.ShortNum());
        }

        [Theory]
        [InlineData(59.0, false, "59s")]
        [InlineData(60.0, false, "1m 0s")]
        [InlineData(307.0, true, "05m 07s")]
        [InlineData(3599.6, false, "1h 0m")]
        [InlineData(93_600.0, false, "1d 2h")]
        [InlineData(691_200.0, false, "1w 1d")]
        public void TimeText_TwoLargestUnits_RoundedSecondsRollOver(double seconds, bool padAllLeft, string expected)
        {
            // Shows the largest unit and the next: 93600 s is 26 h, so 1d 2h, and 691200 s is 8
            // days, so 1w 1d. 3599.6 s rounds to 3600 and rolls over to 1h 0m, not 59m 60s;
            // padAllLeft pads both to two digits, as in 05m 07s.
            Assert.Equal(expected, TimeSpan.FromSeconds(seconds).BuildTimeToString(padAllLeft));
        }

        [Fact]
        public void TimeLeftText_InForFutureAgoForPast_NaForNoTime()
        {
            Assert.Equal("in 1m 30s", DateTime.Now.AddSeconds(90).TimeSinceOrTo());
            Assert.Equal("1m 30s ago", DateTime.Now.AddSeconds(-90).TimeSinceOrTo());
            // DateTime.MinValue stands for no time and gives N/A rather than a huge past span.
            Assert.Equal("N/A", DateTime.MinValue.TimeSinceOrTo());
        }
    }
}
