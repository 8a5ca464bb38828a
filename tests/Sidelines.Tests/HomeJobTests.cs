using System.Linq;
using System.Threading.Tasks;
using Sidelines.Tests.Harness;
using Xunit;

namespace Sidelines.Tests
{
    /// <summary>The Home pages (H1-H14) and the player card and manager profile pop-ups (V1, V2), run the host's way
    /// against the game-server stand-in.</summary>
    public class HomeJobTests : AppTest
    {
        [Fact]
        public async Task H1_ClubDashboard()
        {
            // Edits the shared world in place before StartAppAsync, so the app's first fetch of
            // the division already carries this rank.
            Server.World["GetDivision"]["b"][1]["g"] = 5;   // our team's rank
            Server.World["GetClubInfo"]["dc"] = 2;          // two wages reserved: 5m - 2 x 60k

            await StartAppAsync();
            // WaitFor re-sends "wait 0.3" until the text appears, because Home fills in after
            // several fetches rather than on the first settled screen.
            var home = await App.WaitFor("#5 in D6");

            Assert.Equal("45%", home.LineAfter("SPONSOR"));  // 2 of 5 wins, 5 of 10 goals
            Assert.Contains("1h 59m", home.Texts);           // next free training in 2 h
            // Tap resolves the number of the item whose text is exactly "4.88m *", falling back to
            // one that contains it. That figure follows the comment above: 5,000,000 − 2 × 60,000
            // = 4,880,000.
            var popup = await App.Tap("4.88m *");
            Assert.Equal("ElroFenPopupPage", popup.Top);
            Assert.True(popup.Contains("Some of your cash is reserved for player wages"), popup.Text);
            // Single fails when the start package was requested zero times or more than once.
            Assert.Single(Requested("GetStartPackage"));

            // Back closes the popup so the version label on Home can be tapped again.
            await App.Back();
            var changes = await App.Tap("v3.48");
            Assert.Equal("InfoTabChanges", changes.Page);
        }

        [Fact]
        public async Task H2_MainMenu()
        {
            await StartAppAsync();
            // WaitFor matches screen text, so "] OPTIONS" only matches OPTIONS as a line-start
            // item "[N] OPTIONS", not as plain text.
            await App.WaitFor("] OPTIONS");   // the ball menu has faded in

            // Each menu target is checked by its page name, with Back between taps to return to
            // the menu.
            var squad = await App.Tap("SQUAD");
            Assert.Equal("SquadTabRoster", squad.Page);
            await App.Back();
            var club = await App.Tap("CLUB");
            Assert.Equal("ClubTabOffice", club.Page);
            await App.Back();
            var market = await App.Tap("MARKET");
            Assert.Equal("MarketPage", market.Page);
        }

        [Fact]
        public async Task H2_MainMenuLockedByTutorial()
        {
            Server.World["GetClubInfo"]["o"] = 0;    // no games played yet
            Server.World["GetClubInfo"]["ah"] = 0;   // no assistant

            await StartAppAsync();
            var home = await App.WaitFor("] OPTIONS");

            // Find answers null when no item matches, so these asserts check which menu entries
            // are tappable, not whether their words appear at all.
            Assert.Null(home.Find("SQUAD"));
            Assert.Null(home.Find("MATCH"));
            Assert.NotNull(home.Find("CLUB"));
        }

        [Fact]
        public async Task H3_FollowTheTutorial()
        {
            await StartAppAsync();
            // The tutorial hint is the first thing awaited, so the progress check below starts
            // from a settled Home.
            var home = await App.WaitFor("Swipe to the League tab");
            Assert.Contains(home.Texts, t => t.Contains("TUTORIAL") && t.Contains("15%"));

            // Going to LEAGUE and back to HOME is the step the hint asks for; the return screen
            // should show the next hint.
            await App.Tab("LEAGUE");
            home = await App.Tab("HOME");

            Assert.True(home.Contains("click the gift icon"), home.Text);
            // Assert.Equal compares sequences in order, so the recorded tutorialStep values must
            // be 3 then 4, with repeats removed by Distinct and no other step sent.
            Assert.Equal(new[] { 3, 4 }, Requested("SetTutorialProgress").Select(r => (int)r["tutorialStep"]).Distinct());
        }

        [Fact]
        public async Task H3_EndTheCompletedTutorial()
        {
            var done = new[] { "TutorialViewLeague", "TutorialViewLeagueRewards", "TutorialAdjustSalaryBudget", "TutorialAssignRoster",
                "TutorialVisitTactics", "TutorialLearnEnergy", "TutorialRenamePlayer", "TutorialClaimAMerit", "TutorialPlayAMatch",
                "TutorialClaimFreeTokens", "TutorialAdjustTicketPrice", "TutorialLearnAboutTicketPricing" };
            // Each of the twelve names becomes a preference set to false, written into
            // preferences.json by HostedApp.StartAsync next to the known-manager keys.
            await StartAppAsync(preferences: done.ToDictionary(k => k, k => (object)false));
            await App.WaitFor("You've mastered the basics of Sidelines");

            // Tapping the button should both hide the message and be recorded by the server and in
            // the stored preferences.
            var home = await App.Tap("End tutorial");

            Assert.False(home.Contains("You've mastered the basics of Sidelines"), home.Text);
            // Last takes the newest recorded SetTutorialProgress body, so earlier steps sent
            // during start do not matter.
            Assert.Equal(255, (int)Requested("SetTutorialProgress").Last()["tutorialStep"]);
            // Preference reads preferences.json from disk at this moment, so this checks what the
            // app has saved, not a value held in memory.
            Assert.True((bool)App.Preference("DisableTutorial"));
        }

        [Fact]
        public async Task H4_AcceptDailySponsorChallenge()
        {
            await StartAppAsync();
            await App.WaitFor("ACCEPT CHALLENGE");
            // Counted before the tap so the later assert can show that accepting triggers at least
            // one more fetch.
            var before = Requested("GetDailyChallengeInfo").Count;
            // Replaced while the app runs, so any fetch after the accept gets this answer instead
            // of the default world's.
            Server.Set("GetDailyChallengeInfo", "{\"x\":1,\"d\":3,\"g\":\"now+10h\",\"j\":true,\"k\":2,\"l\":2,\"m\":10,\"n\":2.0,\"o\":5}");

            var popup = await App.Tap("ACCEPT CHALLENGE");

            Assert.True(popup.Contains("Challenge accepted!"), popup.Text);
            Assert.Single(Requested("AcceptDailyQuest"));
            Assert.True(Requested("GetDailyChallengeInfo").Count > before);
            // The popup is closed by tapping its backdrop item; Home should then no longer offer
            // the accept button.
            var home = await App.Tap("(background)");
            Assert.Null(home.Find("ACCEPT CHALLENGE"));
        }

        [Fact]
        public async Task H4_AlreadyOnTheChallenge()
        {
            // Set before start, so the very first accept gets this answer, and the popup must show
            // the already-on message instead of success.
            Server.Set("AcceptDailyQuest", "{\"x\":533}");
            await StartAppAsync();
            await App.WaitFor("ACCEPT CHALLENGE");

            var popup = await App.Tap("ACCEPT CHALLENGE");

            Assert.True(popup.Contains("You're already on this challenge."), popup.Text);
        }

        [Fact]
        public async Task H4_DeliverDailySponsorChallenge()
        {
            Server.Set("GetDailyChallengeInfo", "{\"x\":1,\"b\":true,\"d\":3,\"g\":\"now+10h\",\"j\":true,\"k\":5,\"l\":2,\"m\":10,\"n\":2.0,\"o\":5}");
            await StartAppAsync();
            var home = await App.WaitFor("Ready for delivery!");
            // Swapped after Home shows the deliverable state, so the refetch that follows delivery
            // gets the completed challenge.
            Server.Set("GetDailyChallengeInfo", "{\"x\":1,\"c\":true,\"d\":3,\"g\":\"now+10h\",\"l\":3,\"m\":10,\"n\":2.0,\"o\":5}");

            var popup = await App.Tap("DELIVER");

            // Comparing a tuple checks two things at once: the first line under the header, and
            // which popup covers the page.
            Assert.Equal(("Nice", "ElroFenPopupPage"), (popup.Lines[1], popup.Top));
            Assert.Single(Requested("DeliverDailyQuest"));
            home = await App.Tap("(background)");
            Assert.Contains("Challenge completed!", home.Texts);
            Assert.Null(home.Find("DELIVER"));
        }

        [Fact]
        public async Task H5_ClaimRisingToTheTopReward()
        {
            // GetClubInfo is fetched once and edited field by field; the three edits share this
            // node.
            var club = Server.World["GetClubInfo"];
            club["ev"] = 30;             // target: 30 goals
            club["ew"] = 31;             // scored
            club["ey"] = 2500000;        // next cash reward
            Server.Set("ClaimNextRisingD1Reward", "{\"x\":1,\"a\":2500000}");
            await StartAppAsync();
            var home = await App.WaitFor("Score 30 goals this season");
            Assert.Contains("31 / 30", home.Texts);
            // Counted before the claim so the next asserts can show the club info was fetched
            // again afterwards.
            var clubInfoRequests = Requested("GetClubInfo").Count;

            var popup = await App.Tap("CLAIM REWARD");

            Assert.True(popup.Contains("Claimed 2.5m!"), popup.Text);
            Assert.Single(Requested("ClaimNextRisingD1Reward"));
            Assert.True(Requested("GetClubInfo").Count > clubInfoRequests);
        }

        [Fact]
        public async Task H6_NoPubWidget()
        {
            // Set before start, so the widget appears in its no-pub form from the first screen.
            Server.Set("GetMyPubInfo", "{\"x\":1}");
            await StartAppAsync();
            await App.WaitFor("THE PUB");

            var find = await App.Tap("FIND A PUB");
            Assert.Equal("FindPubPage", find.Page);
            // Back returns to Home so the hide button of the same widget can be tapped.
            await App.Back();
            var hidden = await App.Tap("HIDE THIS WIDGET");

            Assert.True(hidden.Contains("Visit the Options page to restore it"), hidden.Text);
            var home = await App.Tap("(background)");
            Assert.Null(home.Find("FIND A PUB"));
            // The hidden state must reach the stored preferences, not only the current screen.
            Assert.True((bool)App.Preference("HidePubWidget"));
        }

        [Fact]
        public async Task H6_PubWidget()
        {
            await StartAppAsync();
            var home = await App.WaitFor("Good luck in the cup, everyone.");
            Assert.Contains("THE CORNER FLAG", home.Texts);

            // Tapping "comments" falls back to the first item that contains the word, since no
            // item is exactly that text.
            var pub = await App.Tap("comments");

            Assert.Equal("Pub", pub.Page);
            Assert.NotEmpty(Requested("GetPubChat"));
        }

        [Fact]
        public async Task H7_RecentTransfersFeed()
        {
            await StartAppAsync();
            var home = await App.WaitFor("Anton Vries");
            Assert.Contains("Old Mill FC long-arrow-alt-right Harbour Athletic", home.Texts);

            var card = await App.Tap("Anton Vries");

            Assert.Equal("ElroFenPopupPage", card.Top);
            Assert.Equal("Anton Vries", card.Texts.First());
            // Single fails unless exactly one player lookup was made, and its body must carry that
            // player's id.
            Assert.Equal("30000000-0000-0000-0000-000000000003", (string)Requested("LookupPlayer").Single()["playerGuid"]);
        }

        [Fact]
        public async Task H8_LeagueTable()
        {
            await StartAtHomeAsync();

            var league = await App.Tab("LEAGUE");

            Assert.Contains("Division 6", league.Texts);
            // Texts keeps screen order, so filtering for the three names and comparing in order
            // checks their ranking, not just that they are shown.
            var names = league.Texts.Where(t => t.Contains("Jordan Reyes") || t.Contains("Alex Morgan") || t.Contains("Sven Ahl")).ToList();
            Assert.Equal(new[] { "Jordan Reyes", "Alex Morgan", "Sven Ahl" }, names);
            Assert.Equal("Riverside Rovers", league.LineAfter("Alex Morgan"));
            // Items iterates in ascending number, so First picks the lowest-numbered item whose
            // text is exactly "14". It is tapped by number through Do, with no text lookup.
            var score = await App.Do($"tap {league.Items.First(i => i.Value == "14").Key}");   // our Score
            Assert.Equal("ElroFenPopupPage", score.Top);
            Assert.Equal("28", score.LineAfter("Goals scored"));
            Assert.Equal("14", score.LineAfter("Goals conceded"));
            Assert.Equal("24", score.LineAfter("Matches played"));
        }

        [Fact]
        public async Task H9_BrowseAnotherDivision()
        {
            await StartAtHomeAsync("LEAGUE");
            // Set after Home is up but before the division is picked, so only the switch to
            // another division fetches this answer.
            Server.Set("GetDivision", "{\"x\":1,\"a\":3,\"e\":\"now+9d\",\"b\":[{\"a\":\"Ines Duarte\",\"b\":\"Lakeside City\",\"c\":40,\"d\":10,\"g\":1,\"h\":\"a0000000-0000-0000-0000-000000000031\",\"j\":3,\"k\":20}]}");

            var selector = await App.Tap("bars");
            Assert.True(selector.Contains("Select division"), selector.Text);
            var league = await App.Tap("Division 3");

            Assert.Contains("Division 3", league.Texts);
            Assert.Contains("Ines Duarte", league.Texts);
            // At least one GetDivision body must ask for id 3; earlier requests for our own
            // division stay in the list too.
            Assert.Contains(Requested("GetDivision"), r => (int)r["id"] == 3);
        }

        [Fact]
        public async Task H10_SeasonRewardsAndPerks()
        {
            await StartAtHomeAsync("LEAGUE");

            var popup = await App.Tap("gift");

            Assert.Contains("END OF SEASON REWARDS", popup.Texts);
            // IndexOf needs a line equal to "1st place"; the values are read at fixed offsets
            // below it, which depend on the popup's layout.
            var first = popup.Lines.ToList().IndexOf("1st place");
            Assert.Equal(new[] { "75m", "600" }, new[] { popup.Lines[first + 2], popup.Lines[first + 4] });
            Assert.Equal("+30%", popup.LineAfter("Sponsorship cash"));
            Assert.Contains("Access to Tier 4 assistants", popup.Texts);
        }

        [Fact]
        public async Task H11_InstantPromotion()
        {
            // World edits made before start take effect at the first fetch; all four together make
            // the promotion offer appear.
            Server.World["GetDivision"]["b"][1]["c"] = 250;      // goals for: score 236, at least 200 for D6
            Server.World["GetDivision"]["e"] = "now+5d";
            Server.World["GetClubInfo"]["ej"] = 120;             // economy rating
            Server.Set("ImmediatePromotion", "{\"x\":1,\"a\":5,\"b\":3000000,\"c\":300}");
            await StartAtHomeAsync("LEAGUE");

            // Promotion goes through three screens: the info popup, a confirm dialog, then the
            // final tap. The result is awaited with WaitFor because it may settle after later
            // screens.
            var info = await App.Tap("Instant promotion with 3x rewards");
            Assert.True(info.Contains("Club economy rating at least 100"), info.Text);
            var confirm = await App.Tap("PROMOTE NOW");
            Assert.True(confirm.Contains("Please confirm your request to promote"), confirm.Text);
            await App.Tap("PROMOTE");
            var welcome = await App.WaitFor("Welcome to Division 5!");

            Assert.NotNull(welcome.Find("RELOAD"));
            Assert.Single(Requested("ImmediatePromotion"));
        }

        [Fact]
        public async Task H11_InstantPromotionRefusedForEconomy()
        {
            Server.World["GetDivision"]["b"][1]["c"] = 250;
            Server.World["GetDivision"]["e"] = "now+5d";
            Server.World["GetClubInfo"]["ej"] = 120;
            // Same world as the successful promotion except for this answer, so only the server's
            // reply decides the outcome.
            Server.Set("ImmediatePromotion", "{\"x\":640}");
            await StartAtHomeAsync("LEAGUE");

            await App.Tap("Instant promotion with 3x rewards");
            await App.Tap("PROMOTE NOW");
            await App.Tap("PROMOTE");
            var refused = await App.WaitFor("Requirements not met");

            Assert.True(refused.Contains("Your current Economy Rating does not meet the requirement"), refused.Text);
        }

        [Fact]
        public async Task H12_UnlockNextD1SeasonMission()
        {
            // The club, division and unlock answer are all set before start, so the
            // completed-mission state shows on the first rewards popup.
            var club = Server.World["GetClubInfo"];
            club["eg"] = 1;
            club["fj"] = 300;      // this season's mission: 300 Score ...
            club["fi"] = 300;      // ... completed
            Server.World["GetDivision"]["a"] = 1;
            Server.Set("UnlockNextD1SeasonMission", "{\"x\":1}");
            await StartAtHomeAsync("LEAGUE");

            var rewards = await App.Tap("gift");
            Assert.True(rewards.Contains("Mission complete!"), rewards.Text);
            var next = await App.Tap("View next");
            Assert.True(next.Contains("Next season's mission"), next.Text);
            // The button text includes the price, so this tap needs the whole label to match
            // exactly or as a substring.
            var confirm = await App.Tap("UNLOCK NOW (200T)");
            Assert.True(confirm.Contains("Unlock next season's mission now?"), confirm.Text);
            await App.Tap("YES");
            await App.WaitFor("Next season's mission unlocked!");

            Assert.Single(Requested("UnlockNextD1SeasonMission"));
        }

        [Fact]
        public async Task H13_PlayNextWeeklyMatch()
        {
            // StartAtHomeAsync switches to FEATS, but the weekly content may arrive later, so it
            // is awaited again.
            var feats = await StartAtHomeAsync("FEATS");
            feats = await App.WaitFor("PLAY NEXT MATCH");
            Assert.Contains("COACH CIRCUIT", feats.Texts);
            var lineUp = await App.Tap("View");
            Assert.Equal(new[] { "Circuit City", "4-3-3" }, lineUp.Lines.Skip(3).Take(2));
            await App.Back();

            await App.Tap("PLAY NEXT MATCH");
            // Waits for the header prefix, which proves the match page itself is shown, not just a
            // mention of it.
            await App.WaitFor("==== MatchTabMatch");

            Assert.Single(Requested("PlayNextWeeklyChallengeMatch"));
        }

        [Fact]
        public async Task H13_StartWeeklyChallenge()
        {
            // Removing the key from the default world before start makes the widget offer START
            // CHALLENGE, not an ongoing entry.
            Server.World["GetWeeklyChallengeInfo"].AsObject().Remove("c");   // no entry this week yet
            Server.Set("StartNewWeeklyChallenge", "{\"x\":1}");
            await StartAtHomeAsync("FEATS");
            await App.WaitFor("START CHALLENGE");
            var before = Requested("GetWeeklyChallengeInfo").Count;

            await App.Tap("START CHALLENGE");
            await App.WaitFor("You're in!");

            Assert.Single(Requested("StartNewWeeklyChallenge"));
            Assert.True(Requested("GetWeeklyChallengeInfo").Count > before);
        }

        [Fact]
        public async Task H14_SpotlightLeaderboards()
        {
            // Written fully qualified because this file does not import System.Text.Json.Nodes;
            // the parsed array replaces the field before start.
            Server.World["GetSpotlightExt"]["a"]["f"] = System.Text.Json.Nodes.JsonNode.Parse(
                "[{\"a\":\"Mia Jensen\",\"b\":\"Valley Wanderers\",\"e\":1234,\"f\":6,\"g\":\"a0000000-0000-0000-0000-000000000005\",\"i\":5}]");
            await StartAtHomeAsync("FEATS");

            var goals = await App.Tap("SPOTLIGHT");
            // LineAfter finds the first line containing the club name and returns the next line,
            // where the value is expected to sit.
            Assert.Equal("2.40", goals.LineAfter("Harbour Athletic"));
            var merits = await App.Tap("MERIT SCORE");
            Assert.Equal("1,234", merits.LineAfter("Valley Wanderers"));
            var manager = await App.Tap("Mia Jensen");

            Assert.Equal("ElroFenPopupPage", manager.Top);
            Assert.Equal("a0000000-0000-0000-0000-000000000005", (string)Requested("GetPublicManagerInfo").Single()["publicManagerGuid"]);
        }

        [Fact]
        public async Task V1_PlayerCard()
        {
            // The history is stored as a JSON string value, not as a nested object.
            Server.World["_players"][0]["b9"] = "{\"a\":[{\"b\":637000000000000000,\"d\":\"a0000000-0000-0000-0000-000000000006\",\"e\":1200000,\"f\":\"Old Mill FC\"}]}";
            // DeepClone is needed because a JsonNode can only have one parent; assigning the same
            // node to a second key would throw.
            Server.World["_players"][0]["q"] = Server.World["_players"][0]["o"].DeepClone();   // career games are this club's games
            await StartAppAsync();
            await App.WaitFor("] OPTIONS");
            await App.Tap("SQUAD");

            var card = await App.Tap("T. Harlow");

            Assert.Contains("Tom Harlow", card.Texts);
            Assert.True(card.Contains("Goalkeeper"), card.Text);
            Assert.Contains("3.2k", card.Texts);             // wage
            Assert.Contains("Sold to Old Mill FC for 1.2m", card.Texts);
            // The swipe targets the item number of the player's name on the card; the next
            // player's card is awaited because it may settle after the step.
            await App.Do($"swipe {card.Find("Tom Harlow")} left");
            var next = await App.WaitFor("Luis Ortega");
            Assert.DoesNotContain("Tom Harlow", next.Texts);
            Assert.DoesNotContain("No transfer history available", next.Texts);   // his career and club stats differ
        }

        [Fact]
        public async Task V2_ManagerProfile()
        {
            await StartAtHomeAsync("LEAGUE");

            var profile = await App.Tap("Priya Shah");

            Assert.Equal("ElroFenPopupPage", profile.Top);
            Assert.Contains("Priya Shah", profile.Texts);
            // The expected text joins club and division with two non-breaking spaces; Contains on
            // Texts needs an element equal to it exactly.
            Assert.Contains("Northgate United\u00A0\u00A0D6", profile.Texts);
            var match = profile.Lines.ToList().IndexOf("NORTHGATE UNITED");
            // Recent matches are checked by position below the uppercase club line, so they depend
            // on the profile's line order.
            Assert.Equal(new[] { "2", "1", "HARBOUR ATHLETIC" }, profile.Lines.Skip(match + 1).Take(3));   // recent matches
            // The merit score is the line just above the "SCORE" caption.
            Assert.Equal("40", profile.Lines[profile.Lines.ToList().IndexOf("SCORE") - 1]);                  // merit score
            Assert.Equal("a0000000-0000-0000-0000-000000000003", (string)Requested("GetPublicManagerInfo").Single()["publicManagerGuid"]);
        }

        [Fact]
        public async Task V2_ManagersMerits()
        {
            // The field is set to a string holding the list, not to a JSON array.
            Server.World["GetPublicManagerInfo"]["h"] = "[380,381]";
            await StartAtHomeAsync("LEAGUE");
            var profile = await App.Tap("Priya Shah");
            Assert.NotNull(profile.Find("Gain 125 skill-ups through training"));   // her recent merits

            var merits = await App.Tap("award");

            // Texts drops item numbers, so the merits popup's first two texts are compared without
            // their "[N]" prefixes.
            Assert.Equal(new[] { "Priya's merits", "DELIBERATE PRACTICE" }, merits.Texts.Take(2));
        }
    }
}
