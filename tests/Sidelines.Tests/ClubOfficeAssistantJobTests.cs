/*
 * Drives the app from its start through the club office, recruit-a-friend and assistant screens,
 * then checks both what the screen shows and what the server received. Each test first edits
 * Server.World to shape the server's answers and opens the club page through OpenClubAsync. It
 * then taps, types or slides through App and asserts on the returned Screen, on request bodies
 * read with Requested, on the calls made after a given request via RequestedSince, and on stored
 * preferences. Server.Set and ServerAnswers are called just before a confirming tap, so the
 * screens that follow show the new state that the later WaitFor checks expect. Nth picks one item
 * among several that share the same text.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Sidelines.Tests.Harness;
using Xunit;

namespace Sidelines.Tests
{
    /// <summary>The jobs of the club's office, the recruit-a-friend page and the assistant tab (C13-C28), run from the
    /// program's start against the game-server stand-in.</summary>
    public class ClubOfficeAssistantJobTests : AppTest
    {
        /// <summary>
        /// Scouted-player JSON used by the C25 tests, which expect the name "Tomas Lindqvist" and
        /// an "80k" price from it. The second copy in C25_RejectTheSecondScoutedPlayer is made by
        /// replacing "a1" with "a2" and "Tomas" with "Ivo", so only the id's ending and the first
        /// name differ.
        /// </summary>
        private const string FoundPlayer = "{\"a\":\"20000000-0000-0000-0000-0000000000a1\",\"b\":\"Tomas\",\"c\":\"Lindqvist\",\"e\":3,"
            + "\"h\":210,\"i\":1500,\"j2\":80000,\"t\":[60,150,210,160,120,200,180,190,80,95,100],\"b3\":5,\"b4\":40,\"b5\":100,\"b6\":40,"
            + "\"d1\":20,\"d2\":150,\"d3\":210,\"d4\":160,\"c8\":true}";

        // Home → CLUB (the office tab), then the tab titled so.
        private async Task<Screen> OpenClubAsync(string tab = "OFFICE")
        {
            // Starting at CLUB lands on the office tab, and asserting the page here makes a wrong
            // landing fail at once instead of in some later step.
            var s = await StartAtAsync("CLUB");
            Assert.Equal("ClubTabOffice", s.Page);
            // Any title other than OFFICE is opened through App.Tab, and the screen that call
            // returns is used.
            return tab == "OFFICE" ? s : await App.Tab(tab);
        }

        // The n-th item (from 0) whose text is exactly this.
        private static int Nth(Screen s, string text, int n)
            => s.Items.Where(i => string.Equals(i.Value.Trim(), text, StringComparison.OrdinalIgnoreCase)).Select(i => i.Key).ElementAt(n);

        [Fact]
        public async Task C13_ReviewClubStatsAndEconomy()
        {
            // The values set here are edited in place before the app starts, so the first club
            // screen already carries them.
            var club = Server.World["GetClubInfo"];
            club["o"] = 40;
            club["ai"] = 55.0;
            club["aj"] = 20.0;
            club["p2"] = "[3,1,1,2,1]";
            club["ej"] = 12;
            club["cq"] = JsonNode.Parse("[{\"a\":2,\"b\":7}]"); // merit series 2: flawless victories

            var s = await OpenClubAsync();
            // SkipWhile stops at the "CLUB STATS" heading, and Skip(3) passes the heading plus two
            // more texts, so the 40, 55.0 and 20.0 set above should read "40", "55%" and "20%".
            Assert.Equal(new[] { "40", "55%", "20%" }, s.Texts.SkipWhile(t => t != "CLUB STATS").Skip(3).Take(3));
            Assert.Equal("12", s.LineAfter("LWWDW")); // form, then economy rating

            // The chart icon opens the detailed stats, where the same 40 and the 7 from series 2
            // of "cq" appear.
            s = await App.Tap("chart-line");
            Assert.Equal("40", s.LineAfter("Matches played"));
            Assert.Equal("7", s.LineAfter("Flawless victories"));

            s = await App.Tap("ECO");
            Assert.Equal("ElroFenPopupPage", s.Top);
            Assert.Contains("Economy Rating", s.Texts);
            Assert.Contains("Sum 11 highest player wages", s.Texts);
            // The wage line inside the economy popup leads on to a second view listing match
            // wages.
            s = await App.Tap("high wage player");
            Assert.Contains("MATCH WAGES", s.Texts);
        }

        [Fact]
        public async Task C14_ReadAndDeleteInboxMessages()
        {
            // The first message is three hours old and the second is one hour newer, so the second
            // is the newest. Its ticks are the value OnMessagesReceived must report.
            var sent = DateTime.UtcNow.AddHours(-3).Ticks;
            Server.World["_inbox"] = JsonNode.Parse($"[{{\"b\":{sent},\"c\":\"Welcome to the league\"}},{{\"b\":{sent + TimeSpan.TicksPerHour},\"c\":\"Your pitch was mowed\"}}]");
            Server.World["GetClubInfo"]["ct"] = "zip:$_inbox";

            await StartAppAsync();
            // The app starts at home, and the menu line "] CLUB" is awaited before the flag beside
            // it is read.
            var s = await App.WaitFor("] CLUB");
            Server.Set("_inbox", "[]"); // handed over once
            Assert.Equal("!", s.LineAfter("] CLUB")); // new messages are flagged on the menu
            s = await App.Tap("CLUB");
            s = await App.WaitFor("Your pitch was mowed");
            Assert.Contains("Welcome to the league", s.Texts);
            // Only the newest tick value is sent, which is sent + one hour rather than the older
            // sent.
            Assert.Equal(sent + TimeSpan.TicksPerHour, (long)Requested("OnMessagesReceived").First()["newestMessageUtcTicks"]);

            // The newest is listed first; its own delete link follows the delete-all link in the header.
            s = await App.Do($"tap {Nth(s, "times-circle", 1)}");
            Assert.DoesNotContain("Your pitch was mowed", s.Texts);
            Assert.Contains("Welcome to the league", s.Texts);

            // Index 0 is the header's delete-all link, which asks for confirmation instead of
            // deleting at once.
            s = await App.Do($"tap {Nth(s, "times-circle", 0)}");
            Assert.Contains("Delete all messages?", s.Texts);
            s = await App.Tap("YES");
            Assert.Contains("All caught up!", s.Texts);
            // After deleting all messages, the LocalMessages preference holds an empty JSON array,
            // and returning home clears the "!" flag.
            Assert.Equal("[]", (string)App.Preference("LocalMessages"));
            s = await App.Back();
            Assert.Equal("HomeTabOverview", s.Page);
            Assert.NotEqual("!", s.LineAfter("] CLUB"));
        }

        [Fact]
        public async Task C15_RenameTheManager()
        {
            // With 500 under "k" the prompt shows a 300-token cost and the rename is sent. C15_C16
            // sets 250 there, and the same tap is refused.
            Server.World["GetClubInfo"]["k"] = 500;
            await OpenClubAsync();

            var s = await App.Tap("MANAGER");
            Assert.Equal("prompt", s.Top);
            Assert.True(s.Contains("Cost: 300 tokens"), s.Text);
            // "type 1 ..." enters the text into the prompt's entry and confirms it.
            s = await App.Do("type 1 Sam Carter");

            Assert.Contains("Manager name updated", s.Texts);
            Assert.Equal("Sam Carter", (string)Requested("ChangeManagerName").Single()["newManagerName"]);
            // A successful rename is followed by a fresh club-info request.
            Assert.Contains("GetClubInfo", RequestedSince("ChangeManagerName"));
        }

        [Fact]
        public async Task C15_C16_RenameRefusedForTokensOrName()
        {
            Server.World["GetClubInfo"]["af"] = true;
            Server.World["GetClubInfo"]["k"] = 250;
            // The server refuses the team name with x 180, and the app shows the message text from
            // the answer.
            Server.World["SetTeamName"] = JsonNode.Parse("{\"x\":180,\"a\":\"That name is already taken\"}");
            await OpenClubAsync();

            var s = await App.Tap("MANAGER");
            Assert.Contains("Insufficient tokens", s.Texts);
            s = await App.Back();

            s = await App.Tap("TEAM");
            Assert.True(s.Contains("Cost: 200 tokens"), s.Text);
            s = await App.Do("type 1 Harbour Lions");
            Assert.Contains("That name is already taken", s.Texts);
            // The refused manager rename never reached the server. The team rename was sent and
            // then refused by the server.
            Assert.Empty(Requested("ChangeManagerName"));
            Assert.Equal("Harbour Lions", (string)Requested("SetTeamName").Single()["teamName"]);
        }

        [Fact]
        public async Task C16_RenameTheTeam()
        {
            await OpenClubAsync();

            var s = await App.Tap("TEAM");
            // Without the "af" and "k" values set in C15_C16, the team rename is shown as free
            // instead of 200 tokens.
            Assert.True(s.Contains("Cost: free"), s.Text);
            s = await App.Do("type 1 Harbour Lions");

            Assert.Contains("Team name updated", s.Texts);
            Assert.Equal("Harbour Lions", (string)Requested("SetTeamName").Single()["teamName"]);
        }

        [Fact]
        public async Task C17_RenameTheStadium()
        {
            await OpenClubAsync();

            var s = await App.Do($"tap {Nth(App.Screen, "STADIUM", 1)}"); // the first is the tab
            Assert.True(s.Contains("Rename your stadium?") && s.Contains("Cost: free"), s.Text);
            s = await App.Do("type 1 The Old Quarry");

            Assert.Contains("Stadium name updated", s.Texts);
            Assert.Equal("The Old Quarry", (string)Requested("SetStadiumName").Single()["stadiumName"]);
        }

        [Fact]
        public async Task C18_DesignTheKits()
        {
            await OpenClubAsync();

            var s = await App.Tap("KIT");
            Assert.Contains("Riverside Rovers Kit", s.Texts);
            Assert.Contains("DESIGN 1 OF 44", s.Texts);
            // The slider is set to 10 while design 1 is showing. The saved home kit then has "a" 2
            // after forward and "c.a" 10, while the away kit stays at design 1.
            s = await App.Do($"slide {s.Find("(slider")} 10");
            s = await App.Tap("forward");
            Assert.Contains("DESIGN 2 OF 44", s.Texts);
            s = await App.Tap("Away");
            s = await App.Tap("Save changes");
            s = await App.Tap("YES");

            Assert.Contains("Kit updates saved!", s.Texts);
            var body = Requested("SaveKit").Single();
            Assert.Equal(2, (int)body["kitHome"]["a"]);
            Assert.Equal(10, (int)body["kitHome"]["c"]["a"]);
            Assert.Equal(1, (int)body["kitAway"]["a"]);
        }

        [Fact]
        public async Task C19_SetTheWageBudget()
        {
            var s = await OpenClubAsync();

            // The budget slider spans 0..100. Moving it to 5 sends 5 and shows "5 wages (300k)".
            s = await App.Do($"slide {s.Find("(slider 0..100)")} 5");

            Assert.Equal(5, (int)Requested("SaveNumReservedSalaries").Single()["numReservedSalaries"]);
            Assert.Contains("5 wages (300k)", s.Texts);
            // Adjusting the budget turns the salary-budget tutorial preference off, and club info
            // is then fetched again.
            Assert.False((bool)App.Preference("TutorialAdjustSalaryBudget"));
            Assert.Contains("GetClubInfo", RequestedSince("SaveNumReservedSalaries"));
        }

        [Fact]
        public async Task C20_SetMyReferralCode()
        {
            await OpenClubAsync();
            var s = await App.Tap("user-plus");
            Assert.Equal("RecruitAFriendPage", s.Page);

            // With "short" typed the set button is absent, and with "RIVERSIDE24" it appears.
            s = await App.Type("(entry", "short");
            Assert.Null(s.Find("Set this as my referral code"));
            s = await App.Type("(entry", "RIVERSIDE24");
            s = await App.Tap("Set this as my referral code");

            Assert.Contains("Your code is now active!", s.Texts);
            Assert.Equal("RIVERSIDE24", (string)Requested("SetMyReferralCode").Single()["code"]);
            // Once the code is active, going back shows it and the set button stays hidden.
            s = await App.Back();
            Assert.Contains("RIVERSIDE24", s.Texts);
            Assert.Null(s.Find("Set this as my referral code"));
        }

        [Fact]
        public async Task C20_ReferralCodeInUseIsRefused()
        {
            // An answer of x 611 yields the "Code in use" popup. The single request shows there is
            // no retry.
            Server.World["SetMyReferralCode"] = JsonNode.Parse("{\"x\":611}");
            await OpenClubAsync();
            await App.Tap("user-plus");

            await App.Type("(entry", "RIVERSIDE24");
            var s = await App.Tap("Set this as my referral code");

            Assert.Contains("Code in use", s.Texts);
            Assert.Single(Requested("SetMyReferralCode"));
        }

        [Fact]
        public async Task C21_ShareTheGameLink()
        {
            await OpenClubAsync();
            await App.Tap("user-plus");

            await App.Tap("Link Sidelines (Android)");

            // Sharing is observed through App.Log, which must hold a Share line naming the game
            // and a Play Store link.
            Assert.Contains(App.Log, l => l.Contains("Share: Sidelines") && l.Contains("play.google.com/store/apps/details?id="));
        }

        [Fact]
        public async Task C22_HireAnAssistant()
        {
            // With "ah" at 0 and an assistant answer holding only x, the tab shows the hire view.
            Server.World["GetClubInfo"]["ah"] = 0;
            Server.World["GetMyAssistantInfo"] = JsonNode.Parse("{\"x\":1}");
            var s = await OpenClubAsync("ASSIST");

            s = await App.Tap("View assistants for hire");
            Assert.Contains("Available assistants", s.Texts);
            s = await App.Tap("Hire Ravi Kent");
            Assert.True(s.Contains("Hire Ravi Kent?"), s.Text);
            // The answers are changed before YES so the refresh after hiring shows entry 1 of
            // GetAssistantList. The HireAssistant body must carry id 2.
            ServerAnswers("GetClubInfo", c => c["ah"] = 2);
            Server.Set("GetMyAssistantInfo", "{\"x\":1,\"a\":" + Server.World["GetAssistantList"]["a"][1].ToJsonString() + "}");
            s = await App.Tap("YES");

            Assert.Equal(2, (int)Requested("HireAssistant").Single()["id"]);
            // The refreshed assistant view is awaited, since it arrives after the hire popup.
            s = await App.WaitFor("Ravi is chilling...");
            Assert.Contains("RAVI KENT", s.Texts);
        }

        [Fact]
        public async Task C22_HiringIsRefusedWithoutCashOrTheRightDivision()
        {
            Server.World["GetClubInfo"]["ah"] = 0;
            // With these values the list explains the division limit instead of offering Ravi's
            // hire button. Hiring Nora is refused for funds before any HireAssistant request is
            // sent.
            Server.World["GetClubInfo"]["j"] = 30000;
            Server.World["GetClubInfo"]["eg"] = 7;
            Server.World["GetMyAssistantInfo"] = JsonNode.Parse("{\"x\":1}");
            await OpenClubAsync("ASSIST");

            var s = await App.Tap("View assistants for hire");
            Assert.Contains("I'll work for teams in division 6 or higher", s.Texts);
            Assert.Null(s.Find("Hire Ravi Kent"));
            s = await App.Tap("Hire Nora Quill");

            Assert.Contains("Insufficient funds", s.Texts);
            Assert.Empty(Requested("HireAssistant"));
        }

        [Fact]
        public async Task C23_SackTheAssistant()
        {
            await OpenClubAsync("ASSIST");

            var s = await App.Tap("Sack");
            Assert.Contains("Sack Nora Quill?", s.Texts);
            // The answers are set before YES so the refreshed tab falls back to the hire view.
            ServerAnswers("GetClubInfo", c => c["ah"] = 0);
            Server.Set("GetMyAssistantInfo", "{\"x\":1}");
            s = await App.Tap("YES");

            Assert.Single(Requested("SackAssistant"));
            s = await App.WaitFor("View assistants for hire");
            Assert.Contains("HIRE AN ASSISTANT", s.Texts);
        }

        [Fact]
        public async Task C24_SendTheAssistantOnAScoutingMission()
        {
            Server.World["GetClubInfo"]["dy"] = 1;
            await OpenClubAsync("ASSIST");

            var s = await App.Tap("Scouting mission");
            Assert.Contains("Instructions for Nora", s.Texts);
            // The first "+" is tapped once, and the body then holds workHarderLevel 0 and
            // workFasterLevel 1.
            s = await App.Do($"tap {Nth(s, "+", 0)}");
            // The assistant answer now carries entry 0 of GetAssistantList with a mission time.
            // Going back therefore shows "On a mission until".
            Server.Set("GetMyAssistantInfo", "{\"x\":1,\"a\":" + Server.World["GetAssistantList"]["a"][0].ToJsonString() + ",\"b\":true,\"c\":\"now+2h\"}");
            s = await App.Tap("Start mission");

            Assert.Contains("Nora will do his best!", s.Texts);
            var body = Requested("SendAssistantOnScoutMission").Single();
            Assert.Equal((0, 1), ((int)body["workHarderLevel"], (int)body["workFasterLevel"]));
            s = await App.Back();
            Assert.True(s.Contains("On a mission until"), s.Text);
        }

        [Fact]
        public async Task C24_MissionRefusedForTheWageShowsItsOwnPopup()
        {
            // An answer of x 340 gets a dedicated popup about Nora's mission wage rather than a
            // general error. Only the one request is sent.
            Server.World["SendAssistantOnScoutMission"] = JsonNode.Parse("{\"x\":340}");
            await OpenClubAsync("ASSIST");

            await App.Tap("Scouting mission");
            var s = await App.Tap("Start mission");

            Assert.Contains("You cannot currently afford Nora's mission wage", s.Texts);
            Assert.Single(Requested("SendAssistantOnScoutMission"));
        }

        [Fact]
        public async Task C25_SignTheScoutedPlayer()
        {
            // Putting the player under "d" makes the tab announce one found player and show the
            // position and 210.
            Server.World["GetMyAssistantInfo"]["d"] = JsonNode.Parse(FoundPlayer);
            var s = await OpenClubAsync("ASSIST");
            Assert.Contains("Nora has found a player to consider!", s.Texts);
            Assert.True(s.Contains("Midfielder") && s.Contains("210"), s.Text);
            s = await App.Tap("View");
            // The view popup's second line is the player's full name.
            Assert.Equal(("ElroFenPopupPage", "Tomas Lindqvist"), (s.Top, s.Lines[1]));
            s = await App.Back();

            s = await App.Tap("Sign");
            Assert.Contains("Sign Tomas Lindqvist for 80k?", s.Texts);
            s = await App.Tap("YES");

            Assert.True(s.Contains("Tomas Lindqvist has joined your club!"), s.Text);
            // Signing the player under "d" sends isPlayerTwo false. A note of the signing is added
            // to LocalMessages and the players list is fetched again.
            Assert.False((bool)Requested("SignScoutedPlayer").Single()["isPlayerTwo"]);
            Assert.Contains("You signed Tomas Lindqvist for 80k", App.Preference("LocalMessages").ToString());
            Assert.Contains("GetMyPlayersList", RequestedSince("SignScoutedPlayer"));
        }

        [Fact]
        public async Task C25_RejectTheSecondScoutedPlayer()
        {
            Server.World["GetMyAssistantInfo"]["d"] = JsonNode.Parse(FoundPlayer);
            Server.World["GetMyAssistantInfo"]["d2"] = JsonNode.Parse(FoundPlayer.Replace("a1", "a2").Replace("Tomas", "Ivo"));
            var s = await OpenClubAsync("ASSIST");
            Assert.Contains("Nora has found two players to consider!", s.Texts);

            // Index 1 is the second player's Reject, so after confirming, the discard body carries
            // isPlayerTwo true.
            s = await App.Do($"tap {Nth(s, "Reject", 1)}");
            Assert.Contains("Confirm letdown", s.Texts);
            s = await App.Tap("YES");

            Assert.True((bool)Requested("DiscardScoutedPlayer").Single()["isPlayerTwo"]);
        }

        [Fact]
        public async Task C25_SigningIsRefusedWhenTheSquadIsFull()
        {
            // With "s" at 20 the Sign tap shows the full-squad popup with an "Increase capacity"
            // option, and no request is sent.
            Server.World["GetClubInfo"]["s"] = 20;
            Server.World["GetMyAssistantInfo"]["d"] = JsonNode.Parse(FoundPlayer);
            await OpenClubAsync("ASSIST");

            var s = await App.Tap("Sign");

            Assert.Contains("Your squad is full.", s.Texts);
            Assert.NotNull(s.Find("Increase capacity"));
            Assert.Empty(Requested("SignScoutedPlayer"));
        }

        [Fact]
        public async Task C26_SignASponsorshipContract()
        {
            // A deal answer holding only x makes the tab offer "Select a contract".
            Server.World["MySponsorDeal"] = JsonNode.Parse("{\"x\":1}");
            var s = await OpenClubAsync("ASSIST");

            s = await App.Tap("Select a contract");
            s = await App.WaitFor("Available contracts");
            s = await App.Do($"tap {Nth(s, "Sign this contract", 0)}");
            // After signing, MySponsorDeal returns entry 0 of PresentSponsorDeals. Its id 2 is
            // what SignSponsorDeal must carry, and going back shows "Bad Visor".
            Server.Set("MySponsorDeal", "{\"x\":1,\"a\":" + Server.World["PresentSponsorDeals"]["a"][0].ToJsonString() + "}");
            s = await App.Tap("YES");

            Assert.Contains("You received a 40k signing bonus.", s.Texts);
            Assert.Equal(2, (int)Requested("SignSponsorDeal").Single()["id"]);
            s = await App.Back();
            Assert.Contains("Bad Visor", s.Texts);
        }

        [Fact]
        public async Task C27_ClaimTheSponsorshipBonus()
        {
            var deal = Server.World["MySponsorDeal"]["a"];
            // With these three values the tab reports the requirements as met, and claiming shows
            // "Claimed 100k and 20 tokens".
            deal["m"] = 5;
            deal["n"] = 10;
            deal["p"] = true;
            var s = await OpenClubAsync("ASSIST");
            Assert.Contains("Requirements met!", s.Texts);

            s = await App.Tap("Claim bonus!");

            Assert.Contains("Claimed 100k and 20 tokens", s.Texts);
            Assert.Single(Requested("ClaimSponsorDealBonus"));
        }

        [Fact]
        public async Task C28_TerminateTheSponsorshipContract()
        {
            Server.World["MySponsorDeal"]["a"]["t"] = "now+20s"; // terminable from then on (the app allows 5 s more)
            var s = await OpenClubAsync("ASSIST");
            Assert.Contains("Terminable", s.Texts);
            // Before the terminable time the button is absent, even though "Terminable" is shown.
            Assert.Null(s.Find("Terminate contract"));

            // The wait must outlast the 20 s plus the app's extra 5 s before the button appears.
            s = await App.WaitFor("TERMINATE CONTRACT", 45);
            s = await App.Tap("Terminate contract");
            Assert.Contains("Terminate contract?", s.Texts);
            // An empty deal answer makes the refresh after YES show the contract selection again.
            Server.Set("MySponsorDeal", "{\"x\":1}");
            s = await App.Tap("YES");

            Assert.Single(Requested("TerminateSponsorshipContract"));
            s = await App.WaitFor("Select a contract");
            Assert.Contains("You've unlocked sponsorship contracts!", s.Texts);
        }
    }
}
