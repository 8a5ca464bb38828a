/*
 * Drives the app's match and tournament screens end to end against a scripted game server. Each
 * test seeds answers in Server.World or with Server.Set, starts the app (often with stored
 * preferences), then taps and waits on screens. It then checks both what is shown and which
 * request bodies the server received through Requested. OpenFindMatchAsync reaches the match
 * finder, and PlayedMatch and TournamentMatch clone the world's QueueForMatch answer and retouch a
 * few fields. WithReplay stores a match as the device's replay, and GroupStage and Playoffs
 * describe the tournament. Several tests swap a server answer mid-flow, after the app has seen the
 * first one, to move a polling job on to its next step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Sidelines.Tests.Harness;
using Xunit;

namespace Sidelines.Tests
{
    /// <summary>The match pages (M1-M7: find match, the live match viewer, history and report) and the tournament
    /// (T1-T5), run the host's way against the game-server stand-in.</summary>
    public class MatchTournamentJobTests : AppTest
    {
        /// <summary>
        /// A queue answer carrying no match: while QueueForMatch returns this, the app stays on
        /// "Looking for an opponent", which the queue tests use to hold the club in the queue.
        /// </summary>
        private const string Queued = "{\"x\":1,\"ma\":true}";

        // Starts the app, Home's main menu → MATCH: the match finder, once it shows the line-up on its pitch.
        private async Task<Screen> OpenFindMatchAsync(IDictionary<string, object> preferences = null)
        {
            // Waiting for the keeper's line-up entry first means the FIND MATCH item looked up
            // next belongs to a fully built match finder.
            await StartAtAsync("MATCH", preferences: preferences);
            await App.WaitFor("] GK");
            return await App.WaitFor("] FIND MATCH");
        }

        // The "Find match" button (the tab has the same title and comes first).
        private Task<Screen> TapFindMatchAsync()
            => App.Do($"tap {App.Screen.Items.Last(i => i.Value == "FIND MATCH").Key}");

        // The world's league match as the app keeps it on the device, played just now.
        private JsonObject PlayedMatch()
        {
            // DeepClone keeps the edits below off the world's own answer, which later
            // QueueForMatch requests in the same test still return unchanged.
            var match = Server.World["QueueForMatch"].DeepClone().AsObject();
            // Field b takes ticks and b1.f a DateTime, both set to the current UTC moment so the
            // stored match counts as just played.
            match["b"] = DateTime.UtcNow.Ticks;
            match["b1"]["f"] = DateTime.UtcNow;
            return match;
        }

        // Preferences with the match kept as the device's one replay, and the fastest speed a free club may watch at.
        private static Dictionary<string, object> WithReplay(JsonObject match) => new Dictionary<string, object>
        {
            ["MatchSpeed"] = 200,
            ["MatchReplaysJson"] = new JsonArray(new JsonObject { ["MatchId"] = match["b8"].DeepClone(), ["MatchResultVm"] = match }).ToJsonString(),
        };

        // The tournament in its group stage, two rounds played: our club (seed 1) leads group 3 of 16 and meets
        // Eastfield Town next.
        private const string GroupStage = """
            {"x":1,"d":true,
             "a":{"a":"Spring Cup","b":64,"c":64,"d":"now-3d","e":"now-2d","f":"now+2h","g":"now+14d","h":true,"i":2,"l":"f0000000-0000-0000-0000-000000000001","m":64,"n":4},
             "b":{"a":3,"b":[
               {"a":"a0000000-0000-0000-0000-000000000001","b":"Alex Morgan","c":"Riverside Rovers","d":6,"e":3,"g":1,"j":[2,3],"k":[1,1],"j2":[],"k2":[]},
               {"a":"a0000000-0000-0000-0000-000000000002","b":"Jordan Reyes","c":"Harbour Athletic","d":6,"e":3,"g":2,"j":[1,2],"k":[2,2],"j2":[],"k2":[]},
               {"a":"a0000000-0000-0000-0000-000000000003","b":"Priya Shah","c":"Northgate United","d":6,"e":3,"g":3,"j":[0,1],"k":[0,3],"j2":[],"k2":[]},
               {"a":"a0000000-0000-0000-0000-000000000004","b":"Chris Novak","c":"Eastfield Town","d":6,"e":3,"g":4,"j":[0,2],"k":[0,2],"j2":[],"k2":[]}]}}
            """;

        // The tournament in its playoffs: round 7 played in our branch (1 of 4); Old Mill FC is next, in round 8.
        private static JsonNode Playoffs()
        {
            // Parsing the group-stage text again gives a fresh tree, so the playoffs start from
            // the same tournament header and our joined flag.
            var info = JsonNode.Parse(GroupStage);
            // Round 7 as the current round, matching the seven-entry score arrays of the branch
            // below.
            info["a"]["i"] = 7;
            info["a"]["m"] = 32;
            info["a"]["o"] = 9;
            // Field c is our playoff branch (a = 1, shown as BRANCH 1 OF 4); index 6 of j and k
            // holds round 7, where Riverside won 2-0 and Old Mill FC 3-1, making Old Mill our next
            // opponent.
            info["c"] = JsonNode.Parse("""
                {"a":1,"b":[
                  {"a":"a0000000-0000-0000-0000-000000000001","b":"Alex Morgan","c":"Riverside Rovers","d":6,"h":1,"j":[0,0,0,0,0,0,2],"k":[0,0,0,0,0,0,0],"j2":[],"k2":[]},
                  {"a":"a0000000-0000-0000-0000-000000000005","b":"Mia Jensen","c":"Valley Wanderers","d":6,"h":2,"l":7,"j":[0,0,0,0,0,0,0],"k":[0,0,0,0,0,0,2],"j2":[],"k2":[]},
                  {"a":"a0000000-0000-0000-0000-000000000006","b":"Sven Ahl","c":"Old Mill FC","d":6,"h":3,"j":[0,0,0,0,0,0,3],"k":[0,0,0,0,0,0,1],"j2":[],"k2":[]},
                  {"a":"a0000000-0000-0000-0000-000000000007","b":"Nora Blake","c":"Kestrel Borough","d":6,"h":4,"l":7,"j":[0,0,0,0,0,0,1],"k":[0,0,0,0,0,0,3],"j2":[],"k2":[]}]}
                """);
            return info;
        }

        // The world's league match as a tournament's: another match id and the tournament's flags.
        private JsonObject TournamentMatch(string flags)
        {
            // Cloned so the league answer the app may still request stays untouched; the fixed id
            // in b8 lets replay tests find this match, not the league one, in MatchReplaysJson.
            var match = Server.World["QueueForMatch"].DeepClone().AsObject();
            match["b8"] = "d0000000-0000-0000-0000-000000000031";
            // Each top-level key in flags adds or overwrites that key on the match; values are
            // deep-cloned because a JsonNode that already has a parent cannot be added to another
            // object.
            foreach (var (key, value) in JsonNode.Parse(flags).AsObject())
                match[key] = value.DeepClone();
            return match;
        }

        [Fact]
        public async Task M1_FindAndPlayALeagueMatch()
        {
            // The real match answer is kept as text before Queued replaces it, so it can be put
            // back later to end the wait.
            var match = Server.World["QueueForMatch"].ToJsonString();
            Server.Set("QueueForMatch", Queued);
            await OpenFindMatchAsync();

            // The first QueueForMatch request gets Queued, so the app shows the waiting screen and
            // keeps polling.
            await TapFindMatchAsync();
            var queued = await App.WaitFor("Looking for an opponent");
            Assert.NotNull(queued.Find("CANCEL"));
            Server.Set("QueueForMatch", match);   // the queue job asks again and gets a match
            var live = await App.WaitFor("==== MatchTabMatch");

            Assert.Contains("Riverside Rovers", live.Texts);
            Assert.Contains("Harbour Athletic", live.Texts);
            // At least two requests prove the queue was polled: the first returned Queued, a later
            // one the restored match.
            var requests = Requested("QueueForMatch");
            Assert.True(requests.Count >= 2, $"{requests.Count} requests");
            // Only the first request is checked for the manager id; every later poll is expected
            // to send the same body.
            Assert.Equal(HostedApp.ManagerId.ToString(), (string)requests[0]["managerId"]);
            // Getting a match ends the queue without the app sending a leave request.
            Assert.Empty(Requested("LeaveMatchQueue"));
        }

        [Fact]
        public async Task M1_QueueRefusedWithoutACaptainLeadsToTactics()
        {
            Server.Set("QueueForMatch", "{\"x\":241}");   // QueueRosterMissingCaptain
            await OpenFindMatchAsync();

            await TapFindMatchAsync();
            var s = await App.WaitFor("Captain missing");
            // The refusal shows as a popup over the match finder, not as a page change.
            Assert.Equal(("MatchTabFindMatch", "ElroFenPopupPage"), (s.Page, s.Top));
            // The popup's Tactics button leads straight to the tactics tab, where the missing
            // captain can be chosen.
            s = await App.Tap("Tactics");

            Assert.Equal(("SquadTabTactics", null), (s.Page, s.Top));
            Assert.Single(Requested("QueueForMatch"));   // not queued: the job does not ask again
        }

        [Fact]
        public async Task M2_LeaveTheMatchQueue()
        {
            Server.Set("QueueForMatch", Queued);
            await OpenFindMatchAsync();
            await TapFindMatchAsync();
            // Kept as s so the loop below can check whether CANCEL is still on screen.
            var s = await App.WaitFor("Looking for an opponent");

            // Cancel holds off for 10 s after Find match: tap it until the queue is left.
            for (var i = 0; i < 20 && Requested("LeaveMatchQueue").Count == 0 && s.Find("CANCEL") != null; i++)
            {
                // Each round taps CANCEL and then waits one second, so the loop covers about
                // twenty seconds. It ends as soon as a LeaveMatchQueue request appears or CANCEL
                // is gone.
                await App.Tap("CANCEL");
                s = await App.Do("wait 1");
            }
            // Leaving the queue brings back the plain match finder with its FIND MATCH button.
            s = await App.WaitFor("] FIND MATCH");

            Assert.DoesNotContain("Looking for an opponent", s.Texts);
            // Single also proves that the repeated taps sent only one leave request, carrying the
            // account's email.
            Assert.Equal(HostedApp.Email, (string)Requested("LeaveMatchQueue").Single()["email"]);
            var asked = Requested("QueueForMatch").Count;
            await App.Do("wait 5");   // the queue job (every 4 s) has stopped
            // An unchanged count over those five seconds shows that polling stopped once the queue
            // was left.
            Assert.Equal(asked, Requested("QueueForMatch").Count);
        }

        [Fact]
        public async Task M3_FixLineUpAndEnergyBeforePlaying()
        {
            Server.World["GetDivision"]["b"][1]["g"] = 6;   // 6th, low score: energy counts
            var s = await OpenFindMatchAsync();
            // The energy warning only appears once the low division standing set above has been
            // read.
            s = await App.WaitFor("Reduced player energy levels.");

            // Edit opens the roster, and its "To match finder" link returns to the same page; the
            // camp link leads to the camp tab.
            s = await App.Tap("edit");
            Assert.Equal("SquadTabRoster", s.Page);
            s = await App.Tap("To match finder");
            Assert.Equal("MatchTabFindMatch", s.Page);
            s = await App.Tap("Book camp and spa");
            Assert.Equal("SquadTabCamp", s.Page);
            // None of these detours queues the club.
            Assert.Empty(Requested("QueueForMatch"));
        }

        [Fact]
        public async Task M4_WatchTheMatchToItsEndAndExit()
        {
            // With MatchSpeed 200 the whole match is expected to finish within the 90 passed to
            // WaitFor below.
            await OpenFindMatchAsync(new Dictionary<string, object> { ["MatchSpeed"] = 200 });
            // Counts taken before the match let the check after it see only the refetches the
            // match itself caused.
            var (clubInfos, divisions) = (Requested("GetClubInfo").Count, Requested("GetDivision").Count);
            await TapFindMatchAsync();
            var s = await App.WaitFor("EXIT THE SIDELINES", 90);

            // The final score and the three scorers' minutes come from the world's QueueForMatch
            // answer.
            Assert.Contains("2 - 1", s.Texts);
            foreach (var scorer in new[] { "24' Mensah", "58' Grant", "81' Walsh" })
                Assert.Contains(s.Texts, t => t.Trim() == scorer);
            Assert.Contains("MATCH STATS", s.Texts);
            // While the finished match is still on screen it is kept under sl_lastmatch; the check
            // after the exit tap shows it is cleared then.
            Assert.NotNull(App.Preference("sl_lastmatch"));
            // After a league match the club and the division are fetched again.
            Assert.True(Requested("GetClubInfo").Count > clubInfos && Requested("GetDivision").Count > divisions);
            s = await App.Tap("EXIT THE SIDELINES");
            // Exiting lands on the match report rather than back on the finder.
            s = await App.WaitFor("==== MatchTabReport");

            Assert.Contains(s.Texts, t => t.Contains("Riverside Rovers") && t.Contains("2 - 1") && t.Contains("Harbour Athletic"));
            Assert.Null(App.Preference("sl_lastmatch"));
            // The league match's id in b8 shows up in MatchReplaysJson, so the finished match is
            // kept for replay.
            Assert.Contains("d0000000-0000-0000-0000-000000000001", (string)App.Preference("MatchReplaysJson"));   // kept as a replay
        }

        [Fact]
        public async Task M5_ResumeAnInterruptedMatch()
        {
            // A stored sl_lastmatch makes the app start as if it had been closed mid-match, and
            // LastMatchEvtIdxSeen 6 marks how far the viewer had got.
            var preferences = new Dictionary<string, object>
            {
                ["sl_lastmatch"] = PlayedMatch().ToJsonString(),
                ["LastMatchEvtIdxSeen"] = 6,
                ["MatchSpeed"] = 200,
            };
            // Started at Home rather than at MATCH: the resume must happen by itself.
            await StartAppAsync(preferences: preferences);

            var popup = await App.WaitFor("Resuming match");
            Assert.True(popup.Contains("Match events previously seen are replayed in fast-forward."), popup.Text);
            var s = await App.WaitFor("EXIT THE SIDELINES", 90);
            Assert.Equal("MatchTabMatch", s.Page);
            Assert.Contains("2 - 1", s.Texts);
            // No queue request shows the match is replayed from the stored copy rather than
            // fetched again.
            Assert.Empty(Requested("QueueForMatch"));
            // Not one recorded screen is the Home overview: the app goes straight into the stored
            // match.
            Assert.DoesNotContain(App.Screens, x => x.Page == "HomeTabOverview");
        }

        [Fact]
        public async Task M6_BrowseHistoryAndWatchAReplay()
        {
            // WithReplay puts the played match into MatchReplaysJson, so the HISTORY tab has one
            // entry to show.
            await OpenFindMatchAsync(WithReplay(PlayedMatch()));
            var s = await App.Tab("HISTORY");
            s = await App.WaitFor("HT 1-0");

            // Attendance and fan-club lines are read from the stored match, so the history needs
            // no server request.
            Assert.True(s.Contains("18,500 fans each paid"), s.Text);
            Assert.Contains("Riverside Rovers fan club: +25", s.Texts);
            s = await App.Tap("REPLAY");
            Assert.Equal("MatchTabMatch", s.Page);
            // A replay ends with CLOSE REPLAY rather than EXIT THE SIDELINES.
            s = await App.WaitFor("CLOSE REPLAY", 90);
            Assert.Contains("Replay", s.Texts);
            s = await App.Tap("CLOSE REPLAY");
            s = await App.WaitFor("==== MatchTabHistory");
            // Watching the replay never touches the match queue.
            Assert.Empty(Requested("QueueForMatch"));
        }

        [Fact]
        public async Task M6_ReplayRefusedWhileInTheQueue()
        {
            // The replay is built before Queued is set, so PlayedMatch still clones the real match
            // answer.
            var replay = WithReplay(PlayedMatch());
            Server.Set("QueueForMatch", Queued);
            await OpenFindMatchAsync(replay);
            await TapFindMatchAsync();
            await App.WaitFor("Looking for an opponent");

            await App.Tab("HISTORY");
            var s = await App.Tap("REPLAY");

            // The refusal is a popup on the history page: the viewer is never opened.
            Assert.Equal(("MatchTabHistory", "ElroFenPopupPage"), (s.Page, s.Top));
            Assert.True(s.Contains("To view a replay, you must first leave the match queue"), s.Text);
        }

        [Fact]
        public async Task M7_ReadTheMatchReport()
        {
            var match = PlayedMatch();
            // Field w gives one player a skill-up, shown below as the up arrow and SHO after K.
            // Mensah.
            match["w"] = JsonNode.Parse("{\"a\":[{\"a\":\"10000000-0000-0000-0000-000000000010\",\"b\":[{\"b\":4,\"c\":60,\"e\":1}]}]}");
            match["a6"][2]["l"] = 2;   // the keeper is out injured for 2 games
            await OpenFindMatchAsync(WithReplay(match));
            await App.Tab("HISTORY");
            await App.WaitFor("HT 1-0");

            // The report opens from the history entry and is built from the stored match.
            var s = await App.Tap("REPORT");
            s = await App.WaitFor("K. Mensah");
            Assert.Equal("MatchTabReport", s.Page);
            // Minutes played, energy left, his skill-ups (shooting) and his performance (1-10).
            Assert.Equal(new[] { "90m", "70", "arrow-alt-circle-up", "SHO", "8" }, s.Texts.SkipWhile(t => t != "K. Mensah").Skip(1).Take(5));
            Assert.Contains("i2", s.Texts);             // Harlow's injury
            Assert.Equal(3, s.Texts.Count(t => t == "90m"));
            // Tapping a player's name in the report opens his details in a popup.
            s = await App.Tap("K. Mensah");
            Assert.Equal("ElroFenPopupPage", s.Top);
            Assert.True(s.Contains("Mensah"), s.Text);
        }

        [Fact]
        public async Task T1_FollowTheTournament()
        {
            // The whole info answer is replaced, so the app reads our club as joined and in the
            // group stage.
            Server.World["GetTournamentInfo"] = JsonNode.Parse(GroupStage);
            await StartAppAsync();
            // Home shows our next fixture in capitals; waiting for it also waits for the
            // tournament info to be read.
            var home = await App.WaitFor("EASTFIELD TOWN");

            Assert.Contains("ROUND 3", home.Texts);
            Assert.Equal(new[] { "vs", "EASTFIELD TOWN" }, home.Texts.SkipWhile(t => t != "RIVERSIDE ROVERS").Skip(1).Take(2));   // our next fixture
            // The trophy icon on Home opens the tournament page.
            var s = await App.Tap("trophy");
            s = await App.WaitFor("GROUP STAGE");

            Assert.Equal("TournamentPage", s.Page);
            // GroupStage records two rounds played, so the page counts the coming round, 3.
            Assert.Contains("Round 3 of 6", s.Texts);
            // The group number comes from b.a = 3.
            Assert.Contains("GROUP 3 OF 16", s.Texts);
            var table = s.Texts.SkipWhile(t => !t.StartsWith("Riverside Rovers")).Skip(1).Take(4);
            // Riverside's j [2,3] sums to 5 and k [1,1] to 2, giving a difference of +3.
            Assert.Equal(new[] { "5", "2", "+3", "6" }, table);   // goals for, against, difference, points
            // Round 1 takes index 0 of the score arrays: Riverside j[0] = 2 against Harbour j[0] =
            // 1.
            Assert.Equal(new[] { "RIVERSIDE ROVERS", "2", "1", "HARBOUR ATHLETIC" }, s.Texts.SkipWhile(t => t != "ROUND 1").Skip(1).Take(4));
        }

        [Fact]
        public async Task T1_SpectatorFollowsTheTournament()
        {
            var info = JsonNode.Parse(GroupStage);
            info["d"] = false;              // not joined: no group of our own
            // Removing b leaves the page with no group of its own, which it shows as "This group
            // has no teams".
            info.AsObject().Remove("b");
            Server.World["GetTournamentInfo"] = info;
            await StartAppAsync();
            // Spectators still get the Home tournament summary, here showing 64 teams remaining.
            await App.WaitFor("64 teams remain");

            var s = await App.Tap("trophy");
            s = await App.WaitFor("GROUP STAGE");

            Assert.Equal("TournamentPage", s.Page);
            Assert.Contains("Spectator mode", s.Texts);
            Assert.Contains("This group has no teams", s.Texts);
            // Browsing other groups stays possible for spectators.
            Assert.NotNull(s.Find("forward"));   // other groups can be browsed
        }

        [Fact]
        public async Task T2_JoinTheTournament()
        {
            Server.World["GetClubInfo"]["cw"] = true;   // invited to the next tournament
            await StartAppAsync();
            await App.WaitFor("Join the tournament!");
            // Set before the tap so the info fetched after joining reports 13 of 64 joined.
            Server.Set("GetTournamentInfo", "{\"x\":1,\"a\":{\"a\":\"Spring Cup\",\"b\":13,\"c\":64,\"d\":\"now-1d\",\"e\":\"now+1d\",\"f\":\"now+1d\",\"p\":true},\"d\":true}");

            var s = await App.Tap("Join the tournament!");
            s = await App.WaitFor("You're in!");
            // The confirmation is a popup over Home; tapping the background closes it below.
            Assert.Equal(("HomeTabOverview", "ElroFenPopupPage"), (s.Page, s.Top));
            await App.Tap("(background)");
            s = await App.WaitFor("Joined: 13 of 64");

            Assert.Contains("You're in!", s.Texts);
            // Once joined, the join button is gone from Home.
            Assert.Null(s.Find("Join the tournament!"));
            Assert.Equal(HostedApp.ManagerId.ToString(), (string)Requested("JoinTournament").Single()["managerId"]);
        }

        [Fact]
        public async Task T2_JoinRefusedWhenTheTournamentIsFull()
        {
            Server.World["GetClubInfo"]["cw"] = true;
            // With this answer the join is refused, and the app shows the full-tournament popup.
            Server.World["JoinTournament"] = JsonNode.Parse("{\"x\":604}");
            await StartAppAsync();
            await App.WaitFor("Join the tournament!");

            var s = await App.Tap("Join the tournament!");
            s = await App.WaitFor("Sorry, the tournament is now full!");

            Assert.Equal("ElroFenPopupPage", s.Top);
            // Exactly one request: the refusal is not followed by another join attempt.
            Assert.Single(Requested("JoinTournament"));
        }

        [Fact]
        public async Task T3_BrowseOtherGroups()
        {
            Server.World["GetTournamentInfo"] = JsonNode.Parse(GroupStage);
            // Group 4's answer, used only when the page steps forward from our own group 3.
            Server.World["GetTournamentGroup"] = JsonNode.Parse("""
                {"x":1,"a":{"a":4,"b":[
                  {"a":"a0000000-0000-0000-0000-000000000005","b":"Mia Jensen","c":"Valley Wanderers","d":6,"e":4,"g":1,"j":[4,1],"k":[0,1],"j2":[],"k2":[]},
                  {"a":"a0000000-0000-0000-0000-000000000006","b":"Sven Ahl","c":"Old Mill FC","d":6,"e":4,"g":2,"j":[0,0],"k":[4,1],"j2":[],"k2":[]},
                  {"a":"a0000000-0000-0000-0000-000000000007","b":"Nora Blake","c":"Kestrel Borough","d":5,"e":4,"g":3,"j":[1,1],"k":[1,0],"j2":[],"k2":[]},
                  {"a":"a0000000-0000-0000-0000-000000000008","b":"Omar Haddad","c":"Lakeside City","d":5,"e":4,"g":4,"j":[1,1],"k":[1,1],"j2":[],"k2":[]}]}}
                """);
            // Starting at the trophy icon opens the tournament page on our own group.
            await StartAtAsync("trophy");
            await App.WaitFor("GROUP 3 OF 16");

            var s = await App.Tap("forward");
            s = await App.WaitFor("GROUP 4 OF 16");

            Assert.Equal("TournamentPage", s.Page);
            Assert.Contains(s.Texts, t => t.StartsWith("Valley Wanderers"));
            Assert.DoesNotContain(s.Texts, t => t.StartsWith("Riverside Rovers"));
            // The forward button asks for group 4, one past ours.
            Assert.Equal(4, (int)Requested("GetTournamentGroup").Single()["groupId"]);
            s = await App.Back();
            // Back from the tournament page returns to the Home overview.
            Assert.Equal("HomeTabOverview", s.Page);
        }

        [Fact]
        public async Task T3_BrowsePlayoffBranches()
        {
            // Playoffs puts our club in branch 1 and round 7 played.
            Server.World["GetTournamentInfo"] = Playoffs();
            // Branch 2's answer, used only when the page steps forward.
            Server.World["GetTournamentBranch"] = JsonNode.Parse("""
                {"x":1,"a":{"a":2,"b":[
                  {"a":"a0000000-0000-0000-0000-000000000008","b":"Omar Haddad","c":"Lakeside City","d":6,"h":1,"j":[0,0,0,0,0,0,4],"k":[0,0,0,0,0,0,0],"j2":[],"k2":[]},
                  {"a":"a0000000-0000-0000-0000-000000000009","b":"Ida Berg","c":"Pine Rangers","d":6,"h":2,"l":7,"j":[0,0,0,0,0,0,0],"k":[0,0,0,0,0,0,4],"j2":[],"k2":[]}]}}
                """);
            await StartAtAsync("trophy");
            await App.WaitFor("BRANCH 1 OF 4");

            var s = await App.Tap("forward");
            s = await App.WaitFor("BRANCH 2 OF 4");

            Assert.Contains(s.Texts, t => t.StartsWith("Lakeside City"));
            // Round 7 reads index 6 of j and k: Lakeside City j[6] = 4 and k[6] = 0, against Pine
            // Rangers.
            Assert.Equal(new[] { "LAKESIDE CITY", "4", "0", "PINE RANGERS" }, s.Texts.SkipWhile(t => t != "ROUND 7").Skip(1).Take(4));
            // The forward tap asked for branch 2 by number.
            Assert.Equal(2, (int)Requested("GetTournamentBranch").Single()["branchId"]);
            await App.Back();
            await App.Tap("trophy");   // a visit Home brings back our own branch
            s = await App.WaitFor("BRANCH 1 OF 4");
            Assert.Contains(s.Texts, t => t.StartsWith("Old Mill FC"));
        }

        [Fact]
        public async Task T4_RevealFixturesHiddenFromSpoilers()
        {
            Server.World["GetTournamentInfo"] = Playoffs();
            await StartAppAsync();
            // Round 8 lies beyond the rounds shown, so Home offers a reveal button instead of the
            // fixture.
            var home = await App.WaitFor("Reveal fixtures");
            Assert.DoesNotContain("OLD MILL FC", home.Texts);   // round 8 is past the rounds revealed (6)

            await App.Tap("Reveal fixtures");
            home = await App.WaitFor("OLD MILL FC");

            Assert.Equal(new[] { "RIVERSIDE ROVERS", "vs", "OLD MILL FC" }, home.Texts.SkipWhile(t => t != "RIVERSIDE ROVERS").Take(3));
            // The reveal is kept as a preference, so the fixture stays shown on the next start.
            Assert.Equal(8, (int)App.Preference("HighestTournamentRoundToReveal"));
        }

        [Fact]
        public async Task T4_WatchTheFinalAndRevealTheResult()
        {
            // A finished tournament with two finalists in k; the winner and runner-up are only
            // shown once the final has been watched.
            Server.World["GetTournamentInfo"] = JsonNode.Parse("""
                {"x":1,"d":true,
                 "a":{"a":"Spring Cup","b":64,"c":64,"d":"now-14d","e":"now-13d","f":"now-1d","g":"now+3d","h":true,"i":12,"j":true,"m":1,"n":4,"o":12,
                   "k":{"a":0,"b":[
                     {"a":"a0000000-0000-0000-0000-000000000001","b":"Alex Morgan","c":"Riverside Rovers","d":6,"i":1,"j":[2,3,1,1,2,1,2,1,3,2,1,2],"k":[1,1,1,0,0,1,0,0,1,1,0,1],"j2":[],"k2":[],"n":true},
                     {"a":"a0000000-0000-0000-0000-000000000002","b":"Jordan Reyes","c":"Harbour Athletic","d":6,"i":2,"j":[1,2,2,2,1,1,1,2,2,3,1,1],"k":[2,2,0,1,1,1,0,1,1,0,0,2],"j2":[],"k2":[],"l":12,"m":true}]}}}
                """);
            // The final is stored under _final with the tournament flags, so the viewer labels it
            // "Tournament".
            Server.World["_final"] = TournamentMatch("{\"a9\":true,\"a91\":12,\"a92\":true,\"b6\":true}");
            // Field a names the _final entry through the zip:$ form, so this request returns that
            // match.
            Server.World["GetLastTournamentFinalZippedJson"]["a"] = "zip:$_final";
            await StartAppAsync(preferences: new Dictionary<string, object> { ["MatchSpeed"] = 200 });
            var home = await App.WaitFor("Watch the final");
            Assert.Contains("1ST PRIZE", home.Texts);   // the result is not shown yet

            var s = await App.Tap("Watch the final");
            // The final opens in the match viewer before its result is shown on Home.
            s = await App.WaitFor("==== MatchTabMatch");
            Assert.Contains("Tournament", s.Texts);
            s = await App.WaitFor("CLOSE REPLAY", 90);
            s = await App.Tap("CLOSE REPLAY");
            // Closing the replay returns Home, where winner and runner-up are now shown.
            s = await App.WaitFor("Runner-up");

            Assert.Equal("HomeTabOverview", s.Page);
            Assert.Contains("WINNER", s.Texts);
            Assert.NotNull(s.Find("Alex Morgan"));
            Assert.NotNull(s.Find("Jordan Reyes"));
            // The final is fetched once for the whole watch.
            Assert.Single(Requested("GetLastTournamentFinalZippedJson"));
            // Watching the final never joins the league queue.
            Assert.Empty(Requested("QueueForMatch"));
        }

        [Fact]
        public async Task T5_WatchMyAutoPlayedTournamentMatch()
        {
            Server.World["GetTournamentInfo"] = JsonNode.Parse(GroupStage);
            // The tournament match keeps the league match's score but gets its own id and the
            // tournament flags.
            Server.World["_tournamentMatch"] = TournamentMatch("{\"a9\":true,\"a91\":3}");
            Server.World["GetLastTournamentMatchZippedJson"]["a"] = "zip:$_tournamentMatch";
            Server.World["GetEventCodes"]["a"] = new JsonArray(102);   // the server played our tournament match
            await StartAppAsync(preferences: new Dictionary<string, object> { ["MatchSpeed"] = 200 });

            var s = await App.WaitFor("Your match vs Harbour Athletic is starting!");
            // Emptied once the popup shows, so later GetEventCodes polls no longer report the
            // played match.
            Server.Set("GetEventCodes", "{\"x\":1,\"a\":[]}");
            s = await App.WaitFor("==== MatchTabMatch");
            Assert.Contains("Tournament", s.Texts);
            // Taken after the viewer opens, so the check below counts only requests made during
            // and after the match.
            var tournamentInfos = Requested("GetTournamentInfo").Count;
            s = await App.WaitFor("EXIT THE SIDELINES", 90);

            Assert.Contains("2 - 1", s.Texts);
            // A finished tournament match makes the app fetch the tournament info again.
            Assert.True(Requested("GetTournamentInfo").Count > tournamentInfos);
            Assert.NotEmpty(Requested("GetLastTournamentMatchZippedJson"));
            // A DelEventCodes body holding exactly 102 shows the app cleared the code it acted on.
            Assert.Contains(Requested("DelEventCodes"), r => r["codes"].AsArray().Select(c => (int)c).SequenceEqual(new[] { 102 }));
            Assert.Empty(Requested("QueueForMatch"));
        }

        [Fact]
        public async Task T5_OlderTournamentMatchIsOfferedAsAReplay()
        {
            Server.World["GetTournamentInfo"] = JsonNode.Parse(GroupStage);
            // Field b set an hour back makes the match older, so the app offers it as a replay
            // instead of starting it.
            Server.World["_tournamentMatch"] = TournamentMatch("{\"a9\":true,\"a91\":3,\"b\":\"now-1h\"}");
            Server.World["GetLastTournamentMatchZippedJson"]["a"] = "zip:$_tournamentMatch";
            Server.World["GetEventCodes"]["a"] = new JsonArray(102);
            await StartAppAsync(preferences: new Dictionary<string, object> { ["MatchSpeed"] = 200 });

            // The offer is a prompt, not the automatic start seen in
            // T5_WatchMyAutoPlayedTournamentMatch.
            var s = await App.WaitFor("Would you like to watch the replay?");
            Server.Set("GetEventCodes", "{\"x\":1,\"a\":[]}");
            // The opponent's name is read from the match.
            Assert.Equal("Harbour Athletic", s.LineAfter("Opponent:"));
            s = await App.Tap("Yes!");
            s = await App.WaitFor("CLOSE REPLAY", 90);

            Assert.Equal("MatchTabMatch", s.Page);
            Assert.Contains("Tournament", s.Texts);
            // Watching the offered match also stores it as a replay, by its own id from
            // TournamentMatch.
            Assert.Contains("d0000000-0000-0000-0000-000000000031", (string)App.Preference("MatchReplaysJson"));
        }
    }
}
