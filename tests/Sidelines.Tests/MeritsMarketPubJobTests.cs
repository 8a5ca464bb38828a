/*
 * Exercises the merits, transfer market and pub screens from the app's start against a scripted
 * game server. Tests change GetClubInfo fields or set whole answers with Server.Set before
 * starting, then drive the screens with taps, typing, slides and swipes. They check the shown
 * texts, the stored preferences and the request bodies recorded by Requested. NotInAPub removes
 * the club's pub, IOwnThePub moves ownership to our manager, AddChat appends entries to the pub
 * chat answer, and the StartAt helpers wait for a known text before a test goes on. The ids Priya,
 * Chris and Me are shared by chat entries and expected request bodies.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Sidelines.Tests.Harness;
using Xunit;

namespace Sidelines.Tests
{
    /// <summary>The jobs of the merits (ME), the market (MK) and the pub (P), run from the program's start.</summary>
    public class MeritsMarketPubJobTests : AppTest
    {
        // Merit progress only in "Deliberate Practice" (series 1): its first rank (id 380, 100 skill-ups) is claimable.
        private void OnlyDeliberatePracticeProgress() => Server.World["GetClubInfo"]["cq"] = JsonNode.Parse("[{\"a\":1,\"b\":120}]");

        /// <summary>
        /// Empties both the club's pub field and the pub answer, so neither the club info nor the
        /// pub info reports a pub.
        /// </summary>
        private void NotInAPub()
        {
            Server.World["GetClubInfo"]["i"] = "";
            Server.Set("GetMyPubInfo", "{\"x\":1}");
        }

        /// <summary>
        /// Me is Alex Morgan, our manager; the chat entries below use these ids as their authors.
        /// </summary>
        private const string Priya = "a0000000-0000-0000-0000-000000000003", Chris = "a0000000-0000-0000-0000-000000000004", Me = "a0000000-0000-0000-0000-000000000001";

        // Adds entries (JSON in the short keys of PubChatEntryVm) to the pub chat the server answers.
        private void AddChat(params string[] entries) => ServerAnswers("GetPubChat", chat =>
        {
            // Each entry is parsed and added to the end of the chat's b array, after the entries
            // already in the answer.
            foreach (var entry in entries)
                chat["b"].AsArray().Add(JsonNode.Parse(entry));
        });

        // I (Alex Morgan) own the pub instead of Priya Shah.
        private void IOwnThePub()
        {
            // Changes the world's own pub answer, so every later GetMyPubInfo request sees the new
            // owner.
            var pub = Server.World["GetMyPubInfo"];
            pub["e"] = "Alex Morgan";
            // The owner flag f moves from the first member entry to the second.
            pub["j"][0]["f"] = false;
            pub["j"][1]["f"] = true;
        }

        private async Task<Screen> StartAtPubAsync()
        {
            await StartAtAsync("comments"); // the pub widget on Home
            // Waiting for a line of the pub chat makes sure the chat has loaded before the test
            // taps anything.
            return await App.WaitFor("Good luck in the cup, everyone.");
        }

        private async Task<Screen> StartAtMeritsAsync()
        {
            await StartAtAsync("MERITS");
            // The first merit series' title shows once the merits list has loaded.
            return await App.WaitFor("DELIBERATE PRACTICE");
        }

        [Fact]
        public async Task ME1_SeeMeritsInProgress()
        {
            // A recognisable merit score, found below on the line after the tabs.
            Server.World["GetClubInfo"]["el"] = 123;
            OnlyDeliberatePracticeProgress();

            var s = await StartAtMeritsAsync();

            Assert.Equal("MeritsTabInProgress", s.Page);
            Assert.Equal("123", s.LineAfter("Tabs:")); // the merit score
            Assert.Equal("Gain 100 skill-ups through training", s.LineAfter("DELIBERATE PRACTICE"));
            // Only one CLAIM REWARD, since only series 1 has progress.
            Assert.Single(s.Items.Values, v => v == "CLAIM REWARD");
            // Merits without progress are still listed, with no button to claim them.
            Assert.Contains("Win 2 games without conceding goals", s.Texts); // Bulletproof, no progress: listed, not claimable
        }

        [Fact]
        public async Task ME2_ClaimMeritReward()
        {
            OnlyDeliberatePracticeProgress();
            await StartAtMeritsAsync();

            await App.Tap("CLAIM REWARD");

            var s = await App.WaitFor("Reward claimed!");
            // The claim sends the rank's id, 380, the first rank of series 1.
            Assert.Equal(380, (int)Requested("CompleteMerit").Single()["id"]);
            Assert.Equal("ElroFenPopupPage", s.Top);
            // The popup names the merit and lists its rewards as icon-and-amount pairs.
            Assert.Equal(new[] { "Reward claimed!", "Deliberate Practice", "money-bill-alt", "1k", "coins", "5" }, s.Texts.Take(6));
            s = await App.Back();
            Assert.Equal("Gain 125 skill-ups through training", s.LineAfter("DELIBERATE PRACTICE")); // the next rank
            // After the claim, no rank is claimable.
            Assert.DoesNotContain("CLAIM REWARD", s.Items.Values);
        }

        [Fact]
        public async Task ME2_ClaimOfAMeritAlreadyClaimed()
        {
            OnlyDeliberatePracticeProgress();
            // The server refuses the claim, and the app reads this answer as already claimed.
            Server.Set("CompleteMerit", "{\"x\":280}");
            await StartAtMeritsAsync();

            var s = await App.Tap("CLAIM REWARD");

            // The request is sent just as in a normal claim; only the answer differs.
            Assert.Equal(380, (int)Requested("CompleteMerit").Single()["id"]);
            Assert.Equal(new[] { ":)", "You've already claimed this merit." }, s.Texts.Take(2));
        }

        [Fact]
        public async Task ME3_ClaimAllRewardsIsPremiumOnly()
        {
            await StartAtMeritsAsync();

            // Without premium, the claim-all button shows an upsell popup rather than claiming.
            var s = await App.Tap("CLAIM ALL REWARDS");
            Assert.Equal(("ElroFenPopupPage", "Claim all rewards"), (s.Top, s.Texts.First()));
            Assert.Contains(s.Texts, t => t.Contains("Premium") && t.EndsWith("feature"));
            s = await App.Tap("GET PREMIUM");

            Assert.Equal("ClubTabAccountant", s.Page);
            // No bulk claim request is made from the upsell.
            Assert.Empty(Requested("ClaimMostMeritRewards"));
        }

        [Fact]
        public async Task ME4_SeeCompletedMerits()
        {
            // Completed merit ids are given as the text of a JSON array, not as an array node.
            Server.World["GetClubInfo"]["cu"] = "[380,420]";
            await StartAtMeritsAsync();

            var s = await App.Tab("COMPLETED");

            Assert.Equal("MeritsTabCompleted", s.Page);
            Assert.Equal("Gain 100 skill-ups through training", s.LineAfter("DELIBERATE PRACTICE"));
            Assert.Equal("Win 2 games without conceding goals", s.LineAfter("BULLETPROOF"));
        }

        [Fact]
        public async Task ME5_LockedFeatureNamesTheMeritToComplete()
        {
            NotInAPub();
            // With cm false, CREATE A PUB shows the locked-feature notice.
            Server.World["GetClubInfo"]["cm"] = false;
            var s = await StartAtAsync("CREATE A PUB");
            Assert.Equal("CreatePubPage", s.Page);
            Assert.Contains("Feature not yet unlocked", s.Texts);
            // The button names the merit needed and its target; tapping it explains that merit.
            s = await App.Tap("Winning | 30");

            Assert.Equal("ElroFenPopupPage", s.Top);
            Assert.Equal("Win 30 matches", s.LineAfter("WINNING"));
        }

        [Fact]
        public async Task MK1_SearchTheTransferMarket()
        {
            var s = await StartAtAsync("MARKET");
            Assert.Equal("MarketPage", s.Page);
            // Felix Novak below is in the same default search result.
            s = await App.WaitFor("Hugo Brandt"); // the first search runs by itself
            Assert.NotNull(s.Find("Felix Novak"));

            // Emptied before searching, so the new search shows the empty-result message.
            Server.Set("GetPlayersOnMarketPlace", "{\"x\":1,\"a\":[]}");
            await App.Tap("DEFENDER");
            // The position slider is moved from 85 to 60.
            await App.Do($"slide {App.Item("(slider 1..100) 85")} 60");
            s = await App.Tap("SEARCH");

            var criteria = Requested("GetPlayersOnMarketPlace").Last()["searchCriteria"];
            // The DEFENDER tap is sent as a = 2 and the slider value as b = 60.
            Assert.Equal((2, 60), ((int)criteria["a"], (int)criteria["b"]));
            Assert.Contains("No players matching your criteria are for sale.", s.Texts);
            Assert.Null(s.Find("Hugo Brandt"));
        }

        private async Task<Screen> OpenListedPlayerAsync()
        {
            await StartAtAsync("MARKET");
            await App.WaitFor("Felix Novak");
            // Tapping a listed player opens his details, which asks the server to look him up.
            return await App.Tap("Felix Novak");
        }

        [Fact]
        public async Task MK2_InspectAListedPlayer()
        {
            var s = await OpenListedPlayerAsync();

            Assert.Equal("30000000-0000-0000-0000-000000000001", (string)Requested("LookupPlayer").Single()["playerGuid"]);
            Assert.Equal("ElroFenPopupPage", s.Top);
            Assert.Equal("Felix Novak", s.Items[1]);
            // Listing time and price come from the market listing, not from the player lookup.
            Assert.Contains("Listed for in 1d 23h, at 2.05m", s.Texts);
            Assert.NotNull(s.Find("BUY"));

            await App.Do($"swipe {s.Find("Felix Novak")} left");    // the next listed player, looked up
            s = await App.WaitFor("Hugo Brandt");
            Assert.True(s.Contains("Defender") && s.Texts.Contains("430"), s.Text);   // his own position and skills
            Assert.Equal("4.4k", s.LineAfter("RATING"));                              // the listing's wage
            await App.Do($"swipe {s.Find("Hugo Brandt")} right");
            await App.WaitFor("Felix Novak");
            // Exactly two lookups, in order: swiping back to Felix Novak reused his first lookup.
            Assert.Equal(new[] { "30000000-0000-0000-0000-000000000001", "30000000-0000-0000-0000-000000000002" },
                Requested("LookupPlayer").Select(r => (string)r["playerGuid"]));
        }

        [Fact]
        public async Task MK3_BuyAPlayer()
        {
            await OpenListedPlayerAsync();

            // BUY first asks for confirmation with the listed price.
            var s = await App.Tap("BUY");
            Assert.Contains("Sign Felix Novak for 2.05m?", s.Texts);
            await App.Tap("YES");

            s = await App.WaitFor("Felix Novak has joined your club!");
            // The signing request carries the listed player's id.
            Assert.Equal("30000000-0000-0000-0000-000000000001", (string)Requested("SignPlayer").Single()["playerGuid"]);
        }

        [Fact]
        public async Task MK3_BuyRefusedWithoutTheCash()
        {
            Server.World["GetClubInfo"]["j"] = 1500000; // 1.38m unreserved, the player costs 2.05m
            await OpenListedPlayerAsync();

            var s = await App.Tap("BUY");

            // The refusal is a plain alert; no signing request is made.
            Assert.Equal(("alert", "Not enough cash for this purchase"), (s.Top, s.LineAfter("====")));
            Assert.Empty(Requested("SignPlayer"));
        }

        [Fact]
        public async Task P1_FindAndJoinAPub()
        {
            // The default pub answer is kept as text before NotInAPub clears it. It serves as the
            // search result and later as the pub that took the club in.
            var pub = Server.World["GetMyPubInfo"].ToJsonString();
            NotInAPub();
            Server.Set("FindOpenPubs", "{\"x\":1,\"a\":[" + pub + "]}");
            await StartAtAsync("FIND A PUB");
            await App.Type("Specific pub name", "Corner");
            var s = await App.Tap("LIST PUBS");
            // The typed text is sent as the name filter.
            Assert.Equal("Corner", (string)Requested("FindOpenPubs").Single()["nameFilter"]);
            Assert.Contains("Friendly managers, friendly matches.", s.Texts);

            s = await App.Tap("Join");
            Assert.Contains("Join the pub The Corner Flag?", s.Texts);
            // Set before YES so the pub info fetched after joining shows the joined pub.
            Server.Set("GetMyPubInfo", pub); // the server has taken the club in
            s = await App.Tap("YES");

            // The join sends the pub's id from the search result.
            Assert.Equal("c0000000-0000-0000-0000-000000000001", (string)Requested("JoinPub").Single()["guid"]);
            s = await App.WaitFor("Good luck in the cup, everyone.");
            Assert.Equal(("Pub", "The Corner Flag"), (s.Page, s.LineAfter("====")));
        }

        [Fact]
        public async Task P1_JoinRefusedOnCooldown()
        {
            var pub = Server.World["GetMyPubInfo"].ToJsonString();
            NotInAPub();
            Server.Set("FindOpenPubs", "{\"x\":1,\"a\":[" + pub + "]}");
            // The refusal carries a time an hour ahead, which the app shows in the cooldown
            // message.
            Server.Set("JoinPub", "{\"x\":220,\"a\":\"now+1h\"}");
            await StartAtAsync("FIND A PUB");
            await App.Tap("LIST PUBS");
            await App.Tap("Join");

            var s = await App.Tap("YES");

            Assert.Single(Requested("JoinPub"));
            // The refusal shows on the find page; the club stays outside a pub.
            Assert.Equal(("FindPubPage", "Action on cooldown"), (s.Page, s.Texts.First()));
            Assert.StartsWith("Joining a pub is on cooldown until ", s.Texts.ElementAt(1));
        }

        [Fact]
        public async Task P2_CreateAPub()
        {
            NotInAPub();
            await StartAtAsync("CREATE A PUB");
            await App.Type("The name of your pub", "The Golden Goal");
            await App.Type("A description for your pub", "Late kick-offs and cold drinks.");
            // Set before the tap so the pub info fetched after creating describes the new pub,
            // owned by Me.
            Server.Set("GetMyPubInfo", "{\"x\":1,\"a\":\"c0000000-0000-0000-0000-000000000002\",\"c\":\"The Golden Goal\",\"e\":\"Alex Morgan\",\"f\":1,\"g\":25,\"i\":true,\"l\":\"" + Me + "\",\"j\":[{\"b\":\"Alex Morgan\",\"c\":\"Riverside Rovers\",\"f\":true,\"i\":6,\"j\":\"" + Me + "\",\"l\":2}]}");
            var s = await App.Tap("CREATE PUB");

            var body = Requested("CreatePub").Single();
            // Name and description are sent exactly as typed.
            Assert.Equal(("The Golden Goal", "Late kick-offs and cold drinks."), ((string)body["name"], (string)body["description"]));
            s = await App.WaitFor("==== Pub");
            Assert.Equal("The Golden Goal", s.LineAfter("===="));
        }

        [Fact]
        public async Task P2_CreatePubRefusesAShortNameBeforeAsking()
        {
            NotInAPub();
            await StartAtAsync("CREATE A PUB");
            // Three characters is below the five the app accepts.
            await App.Type("The name of your pub", "Pub");

            var s = await App.Tap("CREATE PUB");

            Assert.Contains("Name length must be between 5 and 40 characters", s.Texts);
            // The length check runs in the app, so nothing is sent.
            Assert.Empty(Requested("CreatePub"));
        }

        [Fact]
        public async Task P3_ChatInThePub()
        {
            await StartAtPubAsync();
            await App.Type("...", "Hello @Priya Shah, up for a friendly?");
            // Added before sending, so the chat the app fetches next already holds the message.
            AddChat("{\"b\":\"now\",\"c\":\"" + Me + "\",\"f\":\"Hello @Priya Shah, up for a friendly?\",\"g2\":\"e0000000-0000-0000-0000-000000000020\"}");

            await App.Tap("Send");
            var s = await App.WaitFor("up for a friendly?");

            // The mention is sent as plain text; the app turns it into a link only when showing
            // it.
            Assert.Equal("Hello @Priya Shah, up for a friendly?", (string)Requested("WriteInPubChat").Single()["text"]);
            Assert.Contains(s.Lines, l => l.Contains("Hello") && l.Contains(":Priya Shah]")); // the mention is a link
        }

        [Fact]
        public async Task P4_ReadTheChatHistory()
        {
            // The history answer is the current chat plus one entry five hours old.
            var history = Server.World["GetPubChat"].DeepClone();
            history["b"].AsArray().Add(JsonNode.Parse("{\"b\":\"now-5h\",\"c\":\"" + Chris + "\",\"f\":\"Morning all, who is up early?\",\"g2\":\"e0000000-0000-0000-0000-000000000021\"}"));
            Server.World["GetPubChatHistory"] = history;
            await StartAtPubAsync();

            var s = await App.Tap("\uf1da"); // the history icon
            Assert.Equal("Chat history", s.Texts.First());
            // The default window is two hours, so the five-hour-old entry is left out.
            Assert.Contains("Showing entries from the last 2 hours", s.Texts);
            Assert.DoesNotContain("Morning all, who is up early?", s.Texts);
            s = await App.Tap("6H");

            Assert.Contains("Morning all, who is up early?", s.Texts);
            // Only one history request across both windows.
            Assert.Single(Requested("GetPubChatHistory"));
        }

        [Fact]
        public async Task P5_TuneThePubDisplay()
        {
            var s = await StartAtPubAsync();
            Assert.DoesNotContain("Chris Novak joined the pub", s.Text, System.StringComparison.OrdinalIgnoreCase); // hidden by default

            s = await App.Tap("cog");
            // Hide manager joins is on by default; this toggle turns it off.
            s = await Toggle("Hide manager joins");
            // The entries-per-page slider runs from 20 to 200; here it is set to 120.
            await App.Do($"slide {App.Item("(slider 20..200)")} 120");
            s = await App.Back();

            Assert.False((bool)App.Preference("PubHideManagerJoins"));
            Assert.Equal(120, (int)App.Preference("PubMaxNumEntriesToShow"));
            // With joins no longer hidden, the join notice appears in the chat.
            await App.WaitFor("Chris Novak joined the pub");
        }

        [Fact]
        public async Task P6_SeeMembersAndPromoteOne()
        {
            IOwnThePub();
            await StartAtPubAsync();

            var s = await App.Tap("MEMBERS");
            // No-break spaces in the labels are turned into plain spaces before comparing; only
            // non-owners get Promote and Kick.
            Assert.Equal(new[] { "Members", "Alex Morgan owner  D6 #2", "Priya Shah  D6 #3", "Promote  |  Kick", "Chris Novak  D6 #4", "Promote  |  Kick" },
                s.Texts.Take(6).Select(t => t.Replace('\u00A0', ' ')));
            s = await App.Tap("Promote");
            Assert.Equal("confirm", s.Top);
            Assert.Contains("Promote Priya Shah to co-owner?", s.Texts);
            // The confirmation names the member, and Yes sends the promotion.
            await App.Tap("Yes");

            // The first Promote belongs to Priya Shah, so her id is sent.
            Assert.Equal(Priya, (string)Requested("PromotePubMember").Single()["publicManagerGuid"]);
        }

        [Fact]
        public async Task P7_OwnerEditsThePub()
        {
            IOwnThePub();
            await StartAtPubAsync();
            await App.Tap("INFO");

            // EDIT asks one prompt after another: description, division, member limit, then
            // whether the pub is open.
            var s = await App.Tap("EDIT");
            Assert.Equal(("prompt", "Change description?"), (s.Top, s.LineAfter("====")));
            await App.Type("(entry)", "Cup nights every Friday.");
            await App.Type("(entry)", "4");
            await App.Type("(entry)", "20");
            s = await App.Tap("No"); // not open to new members
            Assert.Contains("Division requirement: D4 or better", s.Texts);
            s = await App.Tap("YES");

            var body = Requested("EditPub").Single();
            // Typed 4 then 20 arrive as divisionRequirement 4 and maxNumMembers 20, and the No
            // answer gives openState 0.
            Assert.Equal(("Cup nights every Friday.", 20, 4, 0), ((string)body["description"], (int)body["maxNumMembers"], (int)body["divisionRequirement"], (int)body["openState"]));
            await App.WaitFor("Pub settings updated");
        }

        [Fact]
        public async Task P7_OwnerRenamesThePub()
        {
            IOwnThePub();
            Server.World["GetClubInfo"]["k"] = 600; // renaming costs 500 tokens
            await StartAtPubAsync();
            await App.Tap("INFO");

            var s = await App.Tap("RENAME");
            Assert.Equal(("prompt", "Change pub name?"), (s.Top, s.LineAfter("====")));
            // Typing the name completes the prompt and sends the rename with no further tap.
            await App.Type("(entry)", "The Golden Goal");

            Assert.Equal("The Golden Goal", (string)Requested("RenamePub").Single()["newName"]);
            await App.WaitFor("Pub settings updated");
        }

        [Fact]
        public async Task P7_BrowseOpenPubs()
        {
            await StartAtPubAsync();
            await App.Tap("INFO");

            var s = await App.Tap("OPEN PUBS");

            // OPEN PUBS searches with an empty name filter.
            Assert.Equal("", (string)Requested("FindOpenPubs").Single()["nameFilter"]);
            Assert.Equal(("Open pubs", "THE CORNER FLAG"), (s.Texts.First(), s.Texts.ElementAt(1).ToUpperInvariant()));
            // The pub's member count is shown against its limit.
            Assert.Contains("3 of 25", s.Texts);
        }

        [Fact]
        public async Task P8_LeaveThePub()
        {
            await StartAtPubAsync();
            await App.Tap("INFO");
            var s = await App.Tap("LEAVE");
            Assert.Contains("Leave your pub?", s.Texts);
            // Set before YES so the pub info fetched after leaving reports no pub.
            Server.Set("GetMyPubInfo", "{\"x\":1}");

            await App.Tap("YES");

            // With no pub, Home offers FIND A PUB again.
            s = await App.WaitFor("] FIND A PUB");
            Assert.Equal("HomeTabOverview", s.Page);
            Assert.Single(Requested("LeavePub"));
        }

        [Fact]
        public async Task P9_InviteToAFriendly()
        {
            await StartAtPubAsync();

            var s = await App.Tap("FRIENDLY");
            Assert.Equal(("prompt", "Create a friendly match invite?"), (s.Top, s.LineAfter("====")));
            // Typing the message completes the prompt and sends the invite.
            await App.Type("(entry)", "Winner buys the first round");

            await App.WaitFor("Friendly invite created!");
            Assert.Equal("Winner buys the first round", (string)Requested("InviteToFriendly").Single()["invitationMessage"]);
        }

        [Fact]
        public async Task P9_AFailedInviteIsNotReportedCreated()
        {
            // With this answer the invite fails, and the app shows its generic request error.
            Server.Set("InviteToFriendly", "{\"x\":0}");
            await StartAtPubAsync();
            await App.Tap("FRIENDLY");

            var s = await App.Type("(entry)", "Winner buys the first round");

            Assert.Single(Requested("InviteToFriendly"));
            // The request was sent once; only the answer failed.
            Assert.True(s.Contains("A request could not be completed."), s.Text);
            Assert.DoesNotContain("Friendly invite created!", s.Texts);
        }

        [Fact]
        public async Task P9_FriendlyNeedsARegularMatchFirst()
        {
            Server.World["GetClubInfo"]["o"] = 0; // no match played
            await StartAtPubAsync();

            var s = await App.Tap("FRIENDLY");

            Assert.Contains("You must first play a regular match", s.Texts);
            // The check runs in the app, so nothing is sent.
            Assert.Empty(Requested("InviteToFriendly"));
        }

        [Fact]
        public async Task P9_AcceptAFriendlyInvite()
        {
            // A friendly invite from Priya Shah, whose match id m2 is what accepting sends.
            AddChat("{\"b\":\"now-5m\",\"c\":\"" + Priya + "\",\"g2\":\"e0000000-0000-0000-0000-000000000010\",\"i\":6,\"m2\":\"f0000000-0000-0000-0000-000000000001\",\"o\":\"Northgate United\",\"q\":\"Fancy a kickabout?\"}");
            var s = await StartAtPubAsync();
            Assert.Contains("Fancy a kickabout?", s.Texts);

            // The accept button names the inviting club from the entry's o field.
            await App.Tap("PLAY FRIENDLY VS NORTHGATE UNITED");

            await App.WaitFor("Invite accepted! Please stand by...");
            // The accept request carries the invite's match id.
            Assert.Equal("f0000000-0000-0000-0000-000000000001", (string)Requested("AcceptFriendlyInvite").Single()["matchId"]);
        }

        [Fact]
        public async Task P9_WithdrawMyFriendlyInvite()
        {
            // An invite written by Me, so the chat offers to withdraw it rather than to accept.
            AddChat("{\"b\":\"now-4m\",\"c\":\"" + Me + "\",\"g2\":\"e0000000-0000-0000-0000-000000000011\",\"i\":6,\"m2\":\"f0000000-0000-0000-0000-000000000002\",\"o\":\"Riverside Rovers\"}");
            await StartAtPubAsync();

            var s = await App.Tap("WITHDRAW INVITE TO FRIENDLY");

            // Withdrawing sends the invite's match id, and the invite line leaves the chat.
            Assert.Equal("f0000000-0000-0000-0000-000000000002", (string)Requested("CancelFriendlyInvite").Single()["matchId"]);
            Assert.DoesNotContain("is looking for a friendly match...", s.Texts);
        }

        [Fact]
        public async Task P10_SpectateAPubMembersMatch()
        {
            // The spectated match is the league match with b7 set.
            var match = Server.World["QueueForMatch"].DeepClone();
            match["b7"] = true; // the spectator's view
            Server.World["Spectate"] = match;
            await StartAtPubAsync();
            // Chris starts a match: a pop-in shows for 40 s
            AddChat("{\"b\":\"now\",\"c\":\"" + Chris + "\",\"g2\":\"e0000000-0000-0000-0000-000000000015\",\"i\":11,\"m2\":\"f0000000-0000-0000-0000-000000000004\",\"o\":\"Eastfield Town\",\"n\":\"Harbour Athletic\"}");
            // The pop-in names both clubs from the entry's o and n fields.
            var s = await App.WaitFor("Eastfield Town vs Harbour Athletic");

            s = await App.Tap("Watch");
            // Watch asks to spectate the match id from the chat entry.
            Assert.Equal("f0000000-0000-0000-0000-000000000004", (string)Requested("Spectate").Single()["matchId"]);
            Assert.Equal("MatchTabMatch", s.Page);
            // The spectator viewer ends with EXIT rather than EXIT THE SIDELINES.
            await App.WaitFor("] EXIT", 40);
            await App.Tap("EXIT");

            // Leaving the spectator view returns to the pub.
            Assert.Equal("Pub", (await App.WaitFor("==== Pub")).Page);
        }

        [Fact]
        public async Task P10_SpectateAFriendlyNoLongerLive()
        {
            // With this answer the spectate request is refused, and the app reports the match is
            // no longer live.
            Server.Set("Spectate", "{\"x\":570}");
            AddChat("{\"b\":\"now-3m\",\"c\":\"" + Chris + "\",\"g2\":\"e0000000-0000-0000-0000-000000000012\",\"i\":8,\"m2\":\"f0000000-0000-0000-0000-000000000003\",\"o\":\"Eastfield Town\",\"n\":\"Northgate United\",\"p\":\"now-2m\"}");
            await StartAtPubAsync();

            var s = await App.Tap("Live!"); // the friendly's "Watch"

            Assert.Equal("f0000000-0000-0000-0000-000000000003", (string)Requested("Spectate").Single()["matchId"]);
            // The refusal is a popup over the pub page.
            Assert.Equal(("Pub", "ElroFenPopupPage"), (s.Page, s.Top));
            Assert.Contains("Sorry, this match is no longer live!", s.Texts);
        }

        [Fact]
        public async Task P11_OpenAPlayerLinkedInTheChat()
        {
            // A chat entry linking a player by id (h2) and name (j).
            AddChat("{\"b\":\"now-1m\",\"c\":\"" + Priya + "\",\"g2\":\"e0000000-0000-0000-0000-000000000013\",\"i\":4,\"h2\":\"30000000-0000-0000-0000-000000000001\",\"j\":\"Felix Novak\"}");
            var s = await StartAtPubAsync();
            // The linked line ends with the player's name after its "] " prefix.
            Assert.Equal("Felix Novak", s.LineAfter("Linked").Split("] ").Last());

            s = await App.Tap("Felix Novak");

            // Tapping the link looks the player up by the entry's id.
            Assert.Equal("30000000-0000-0000-0000-000000000001", (string)Requested("LookupPlayer").Single()["playerGuid"]);
            Assert.Equal(("ElroFenPopupPage", "Felix Novak"), (s.Top, s.Texts.First()));
        }

        [Fact]
        public async Task P12_ShareOneOfMyPlayersInThePub()
        {
            await StartAtAsync("SQUAD");
            // Opens one of our own players, whose details have the share button.
            await App.Tap("T. Harlow");

            var s = await App.Tap("share-alt");
            // Sharing sends the player's id and full name.
            var body = Requested("LinkPlayer").Single();
            Assert.Equal(("10000000-0000-0000-0000-000000000001", "Tom Harlow"), ((string)body["playerGuid"], (string)body["playerName"]));
            Assert.Contains("Tom Harlow linked in pub chat", s.Texts);
            // The chat entry the server returns once the player is shared, so the pub shows the
            // link.
            AddChat("{\"b\":\"now\",\"c\":\"" + Me + "\",\"g2\":\"e0000000-0000-0000-0000-000000000014\",\"i\":4,\"h2\":\"10000000-0000-0000-0000-000000000001\",\"j\":\"Tom Harlow\"}");
            // The toast's Go to pub button leads straight to the pub page.
            await App.Tap("Go to pub");

            s = await App.WaitFor("Tom Harlow");
            Assert.Equal("Pub", s.Page);
        }
    }
}
