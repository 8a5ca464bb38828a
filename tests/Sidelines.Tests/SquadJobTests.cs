/*
 * Each test puts data into the server's world JSON, opens a squad tab and drives the app by
 * tapping, typing, sliding and picking. It then checks the visible texts and the request bodies
 * that Requested has recorded. Edits made before the app opens go straight to the world. Edits
 * made while it runs go through Change, usually just before the confirming tap, so that the app's
 * next reload already shows the state the server would keep. WaitUntil and WaitFor cover the gap
 * between a tap and that reload.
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
    /// <summary>The squad's jobs (S1-S23): roster, player-card actions, tactics, camp and training, run the host's way.</summary>
    public class SquadJobTests : AppTest
    {
        /// <summary>
        /// These are the player guids that request bodies carry in their playerGuid fields. The
        /// tests pair Ortega with Player(1), Carter with removing index 2, Weber with Player(3) and
        /// Ruiz with Player(15).
        /// </summary>
        private const string Ortega = "10000000-0000-0000-0000-000000000002";
        private const string Carter = "10000000-0000-0000-0000-000000000003";
        private const string Weber = "10000000-0000-0000-0000-000000000004";
        private const string Ruiz = "10000000-0000-0000-0000-000000000016";

        // The world's player (index in the squad list) and the club
        private JsonObject Player(int index) => Server.World["_players"][index].AsObject();
        private JsonObject Club => Server.World["GetClubInfo"].AsObject();

        // A change of the world while the app runs (the stand-in reads it under the same lock)
        private void Change(Action change)
        {
            // The world object is itself the lock, so an edit never interleaves with a read the
            // server makes under that lock.
            lock (Server.World) change();
        }

        // The roster row of the shirt: its texts after the shirt number (hitbox, role, name, rating, energy, vitality)
        private static string[] Row(Screen s, string shirt)
        {
            // The shirt's own line has the form "[index] shirt", so a name or rating that merely
            // contains the digits does not match. If the shirt is missing, FindIndex gives -1,
            // Skip(-1) skips nothing, and the row becomes the screen's first six texts instead of
            // an error.
            var i = s.Lines.ToList().FindIndex(l => l == $"[{s.Find(shirt)}] {shirt}");
            return s.Texts.Skip(i).Take(6).ToArray();
        }

        // Waits (in short steps) until the screen shows what the condition asks for
        private async Task<Screen> WaitUntil(Func<Screen, bool> condition)
        {
            // Checks up to 60 times, 0.3 s apart (about 18 s), and reads App.Screen again each
            // time.
            for (var i = 0; i < 60 && !condition(App.Screen); i++)
                await App.Do("wait 0.3");
            // On timeout the failure message shows the whole screen text.
            Assert.True(condition(App.Screen), App.Screen.Text);
            return App.Screen;
        }

        // The squad's tab, from Home's menu
        private async Task<Screen> OpenAsync(string tab, IDictionary<string, object> preferences = null)
        {
            // Waiting for a player name makes sure the roster has loaded. ROSTER is the tab
            // already open, so it needs no Tab call.
            await StartAtAsync("SQUAD", preferences: preferences);
            await App.WaitFor("L. Ortega");
            return tab == "ROSTER" ? App.Screen : await App.Tab(tab);
        }

        // The card of the roster's player, then the card's action
        private async Task<Screen> CardActionAsync(string player, string action)
        {
            await OpenAsync("ROSTER");
            await App.Tap(player);
            return await App.Tap(action);
        }

        [Fact]
        public async Task S1_ReviewTheSquad()
        {
            var s = await OpenAsync("ROSTER");

            // LineAfter reads the label that follows each average rating.
            Assert.Equal(("SQUAD", "LINE-UP"), (s.LineAfter("377.4"), s.LineAfter("379.8"))); // average ratings
            // Players over capacity: S4 turns this into 16 OF 21 and S8 into 15 OF 20.
            Assert.Contains("16 OF 20", s.Texts);
            Assert.Equal(new[] { "(tap area)", "GK", "T. Harlow", "261", "85", "95" }, Row(s, "01"));
            s = await App.Tap("DATA VIEW");
            Assert.Equal("ElroFenPopupPage", s.Top);
            var names = s.Items.Values.Where(v => v.Contains(". ")).ToList();
            Assert.Equal("M. Ruiz", names.First()); // highest rating first
            Assert.Equal("N. Berg", names.Last());
            // The starting world has no duplicate shirt, so nothing is cleared.
            Assert.Empty(Requested("ClearShirtFor"));
        }

        [Fact]
        public async Task S1_DuplicateShirtIsCleared()
        {
            Player(15)["g"] = 2; // M. Ruiz wears L. Ortega's shirt too

            var s = await OpenAsync("ROSTER");

            // Exactly one clear is sent, for the second wearer, while shirt 02 keeps its first
            // name.
            Assert.Equal(Ruiz, (string)Requested("ClearShirtFor").Single()["playerGuid"]);
            Assert.Equal("L. Ortega", Row(s, "02")[2]);
        }

        [Fact]
        public async Task S2_AssignShirtNumber()
        {
            await OpenAsync("ROSTER");
            await App.Tap("15");
            // Set before the player is picked, so the roster that reloads after AssignRosterNo
            // already shows him on shirt 15.
            Change(() => Player(15)["g"] = 15); // as the server keeps it
            await App.Tap("M. Ruiz");

            await WaitUntil(x => Row(x, "15")[2] == "M. Ruiz");
            var body = Requested("AssignRosterNo").Single();
            Assert.Equal((Ruiz, 15), ((string)body["playerGuid"], (int)body["rosterNum"]));
        }

        [Fact]
        public async Task S2_InjuredPlayerIsRefused()
        {
            // This canned response leads the app to the injured-player dialog instead of a
            // success.
            Server.Set("AssignRosterNo", "{\"x\":140}");
            await OpenAsync("ROSTER");
            await App.Tap("15");
            var s = await App.Tap("M. Ruiz");

            s = await App.WaitFor("Injured player");
            Assert.Contains("The selected player is injured and can therefore not be placed in the line-up", s.Texts);
            // The refused request is sent once and not repeated.
            Assert.Single(Requested("AssignRosterNo"));
        }

        [Fact]
        public async Task S3_AutoAssignShirts()
        {
            await OpenAsync("ROSTER");
            var s = await App.Tap("AUTO-ASSIGN");
            Assert.Contains("Auto-assign unused shirts to your players?", s.Texts);
            // Counting the list loads beforehand shows that confirming triggers at least one more
            // reload.
            var before = Requested("GetMyPlayersList").Count;
            Change(() => { Player(15)["g"] = 15; Player(14)["g"] = 16; });
            s = await App.Tap("YES");

            await WaitUntil(x => Row(x, "15")[2] == "M. Ruiz" && Row(x, "16")[2] == "R. Costa");
            Assert.Single(Requested("AutoAssignRoster"));
            Assert.True(Requested("GetMyPlayersList").Count > before);
            // Confirming an auto-assign also stores this tutorial preference as false.
            Assert.False((bool)App.Preference("TutorialAssignRoster"));
        }

        [Fact]
        public async Task S4_IncreaseSquadCapacity()
        {
            await OpenAsync("ROSTER");
            var s = await App.Tap("16 OF 20");
            Assert.Contains("Increase squad capacity to 21?", s.Texts);
            Assert.Contains("Cost: 100 tokens", s.Texts);
            // Raised before YES so that the reload after the purchase shows 16 OF 21.
            Change(() => Club["t"] = 21);
            s = await App.Tap("YES");

            s = await App.WaitFor("Capacity increased!");
            Assert.Single(Requested("IncreaseMaxSquadSize"));
            s = await App.Tap("(background)");
            Assert.Contains("16 OF 21", s.Texts);
        }

        [Fact]
        public async Task S4_TooFewTokensForCapacity()
        {
            // With this value the capacity tap shows Insufficient tokens instead of the 100-token
            // offer, and no request is sent.
            Club["k"] = 99;
            await OpenAsync("ROSTER");
            var s = await App.Tap("16 OF 20");

            Assert.Contains("Insufficient tokens", s.Texts);
            Assert.Empty(Requested("IncreaseMaxSquadSize"));
        }

        [Fact]
        public async Task S5_NicknamePlayer()
        {
            var s = await CardActionAsync("L. Ortega", "NICK");
            Assert.Contains("Rename player", s.Texts);
            // App.Type is given the entry's current text and the text that replaces it.
            await App.Type("Luis Ortega", "Lucho");
            s = await App.Tap("PROCEED");

            s = await App.WaitFor("Lucho appreciates his new name");
            var body = Requested("RenamePlayer").Single();
            Assert.Equal((Ortega, "Lucho"), ((string)body["playerGuid"], (string)body["alias"]));
        }

        [Fact]
        public async Task S6_GiveWageRaise()
        {
            var s = await CardActionAsync("L. Ortega", "RAISE");
            Assert.Contains("No incentive - regular wage & perf", s.Texts);
            s = await App.Tap("RAISE WAGE");
            Assert.Contains("His wage will increase by 12.5%.", s.Texts);
            s = await App.Tap("GRANT RAISE");

            s = await App.WaitFor("Luis is very happy with the raise!");
            Assert.Equal(Ortega, (string)Requested("RaiseSalary").Single()["playerGuid"]);
            s = await App.Tap("(background)");
            // After the confirmation is closed, the card shows the raise's effect.
            Assert.Contains("+5% match performance", s.Texts);
        }

        [Fact]
        public async Task S6_ResetRaiseBeforeItIsFreeIsPaid()
        {
            // With these two values set, the card offers a reset that is not yet free, so the paid
            // reset request is used and the free one is never sent.
            Player(1)["b7"] = 1;
            Player(1)["b8"] = 5;
            var s = await CardActionAsync("L. Ortega", "RAISE");
            s = await App.Tap("undo");

            Assert.Contains("Reset not yet free", s.Texts);
            s = await App.Tap("Reset Raise for");
            s = await App.WaitFor("Raise reset");
            Assert.Equal(Ortega, (string)Requested("ResetRaisesPaid").Single()["playerGuid"]);
            Assert.Empty(Requested("ResetRaisesFree"));
        }

        [Fact]
        public async Task S7_ListPlayerForSale()
        {
            var s = await CardActionAsync("L. Ortega", "SELL");
            Assert.Contains("Suggested price: 1.39m", s.Texts);
            // The slider is found by the start of its text and set to 1,500,000, which the dialogs
            // round to 1.5m. The request carries the exact amount as a long.
            s = await App.Do($"slide {App.Item("(slider")} 1500000");
            s = await App.Tap("PROCEED");
            Assert.Contains("Luis Ortega will be listed on the market for 1.5m", s.Texts);
            s = await App.Tap("PERFECT!");

            s = await App.WaitFor("Luis Ortega has been listed on the market for 1.5m");
            var body = Requested("ListPlayerForSaleNew").Single();
            Assert.Equal((Ortega, 1500000L), ((string)body["playerGuid"], (long)body["priceLong"]));
        }

        [Fact]
        public async Task S7_TakePlayerOffTheMarket()
        {
            // With these values the player is on the market, so his card offers KEEP.
            Player(1)["l2"] = "now-1h";
            Player(1)["m2"] = 1500000;
            var s = await CardActionAsync("L. Ortega", "KEEP");
            Assert.Contains("Remove Luis Ortega from the market?", s.Texts);
            s = await App.Tap("YES");

            s = await App.WaitFor("Luis Ortega is no longer for sale.");
            Assert.Equal(Ortega, (string)Requested("UnlistPlayerForSale").Single()["playerGuid"]);
        }

        [Fact]
        public async Task S8_SackPlayer()
        {
            var s = await CardActionAsync("B. Carter", "SACK");
            Assert.Contains("You will gain 710k", s.Texts);
            // He is removed before YES so that the reload after sacking counts 15 players.
            Change(() => Server.World["_players"].AsArray().RemoveAt(2));
            s = await App.Tap("YES");

            s = await App.WaitFor("Player sacked");
            Assert.Equal(Carter, (string)Requested("SackPlayer").Single()["playerGuid"]);
            s = await App.Tap("(background)");
            s = await App.WaitFor("15 OF 20");
            Assert.DoesNotContain("B. Carter", s.Texts);
        }

        [Fact]
        public async Task S9_ChangePrimaryRole()
        {
            Player(3)["b5"] = 96; // J. Weber has mastered the midfield
            // The role-mastery dialog opens from the card's plus-circle icon.
            var s = await CardActionAsync("J. Weber", "plus-circle");
            Assert.Contains("Role mastery", s.Texts);
            s = await App.Tap("Mid");
            Assert.Contains("Change the primary role for Jonas to midfielder?", s.Texts);
            s = await App.Tap("YES");

            s = await App.WaitFor("Jonas now considers himself a midfielder");
            var body = Requested("SetPosition").Single();
            // The midfielder role is sent as position 3; defenders are position 2 in S11 and S14.
            Assert.Equal((Weber, 3), ((string)body["playerGuid"], (int)body["newPositionId"]));
        }

        [Fact]
        public async Task S10_MarkFavouritePlayer()
        {
            await OpenAsync("ROSTER", new Dictionary<string, object> { ["EnableRosterStars"] = true });
            // With roster stars enabled, the star item comes just before the name item.
            await App.Do($"tap {App.Item("L. Ortega") - 1}"); // his star

            // FavoritePlayerIds is one string. Only the tapped player's guid is added to it.
            Assert.Contains(Ortega, (string)App.Preference("FavoritePlayerIds"));
            Assert.DoesNotContain(Carter, (string)App.Preference("FavoritePlayerIds"));
        }

        [Fact]
        public async Task S11_CustomRatingIsNotShownWithoutPremium()
        {
            await OpenAsync("ROSTER", new Dictionary<string, object> { ["IsCustomRatingPaused"] = false });
            await App.Tap("L. Ortega");
            var s = await App.Tap("RATING");
            Assert.Contains("Select the importance of each skill for defenders", s.Texts);
            // Moving the slider saves at once, without a save button. The setup holds a single
            // entry with a of 1 and b of 60.
            s = await App.Do($"slide {App.Item("(slider")} 60");

            var body = Requested("SaveCustomRatingSetup").Single();
            Assert.Equal(2, (int)body["positionId"]);
            Assert.Equal("[{\"a\":1,\"b\":60}]", body["setup"]["a"].ToJsonString());
            // The last question-circle on the screen is the one next to Custom Rating.
            s = await App.Do($"tap {s.Items.Last(i => i.Value == "question-circle").Key}"); // about Custom Rating
            Assert.Contains("Premium feature", s.Texts);
            Assert.Contains("Sidelines Premium is required to display Custom Rating instead of (default) Rating", s.Texts);
            // The three Backs close the info dialog, the rating setup and the card, returning to
            // the roster.
            await App.Back();
            await App.Back();
            s = await App.Back();
            // The custom rating is not shown, so the row keeps its default rating.
            Assert.Equal("348", Row(s, "02")[3]); // the default rating still
        }

        [Fact]
        public async Task S12_ChooseCaptain()
        {
            var s = await OpenAsync("TACTICS");
            // Tapping the current captain's name opens the captain picker.
            s = await App.Tap("E. Clarke");
            Assert.Contains("Select a new captain", s.Texts);
            Change(() => Club["ab"]["c"] = Weber);
            await App.Tap("Jonas Weber");

            s = await App.WaitFor("J. Weber");
            // The line after CORNERS has the form "[index] name". Split drops the index.
            Assert.Equal("J. Weber", s.LineAfter("CORNERS").Split("] ")[1]);
            Assert.Equal(Weber, (string)Requested("SetCaptain").Single()["playerGuid"]);
        }

        [Fact]
        public async Task S13_ChooseFormation()
        {
            var s = await OpenAsync("TACTICS");
            s = await App.Tap("4-4-2");
            Assert.Contains("Select a new formation", s.Texts);
            Change(() => Club["ab"]["l"] = 2);
            await App.Tap("4-3-3");

            // The index prefix pins the check to the formation's own item, not the picker entry.
            await App.WaitFor("[11] 4-3-3");
            // 4-3-3 is sent as formation 2, inside the 1 to 7 range that MatchRuleValidator checks
            // for formation rules.
            Assert.Equal(2, (int)Requested("SetFormation").Single()["formationId"]);
        }

        [Fact]
        public async Task S14_ChoosePlaystyle()
        {
            var s = await OpenAsync("TACTICS");
            // The first Balanced item on the tactics page belongs to the defenders.
            s = await App.Tap("Balanced"); // the defenders'
            Assert.Contains("Select defender playstyle", s.Texts);
            Assert.Equal("+30% passing precision", s.LineAfter("-20% offense oriented"));
            Change(() => Club["ab"]["i"] = 1);
            await App.Tap("Defensive");

            await App.WaitFor("[8] Defensive");
            var body = Requested("SetPlaystyle").Single();
            Assert.Equal((2, 1), ((int)body["positionId"], (int)body["playstyleId"]));
        }

        [Fact]
        public async Task S15_AddMatchRule()
        {
            var s = await OpenAsync("TACTICS");
            s = await App.Tap("0 rules");
            s = await App.Tap("NEW RULE");
            s = await App.Tap("Substitute in minute");
            // With only shirt 9 typed, the rule is not valid yet. The entries are looked up again
            // afterwards because the screen has changed.
            s = await App.Do($"type {s.Items.First(i => i.Value.StartsWith("(entry")).Key} 9");
            Assert.Contains("Rule does not yet look valid", s.Texts);
            var entries = s.Items.Where(i => i.Value.StartsWith("(entry")).Select(i => i.Key).ToList();
            await App.Do($"type {entries[1]} 14");
            s = await App.Do($"type {entries[2]} 60");
            await App.Tap("SAVE");

            s = await App.WaitFor("If shirt 9 is on the field, shirt 14 has been benched all game and the match has reached minute 60, swap the two.");
            var rule = Requested("SaveMatchRules").Single()["setup"]["a"].AsArray().Single();
            // Rule type 1 carries shirt out, shirt in and minute. 9, 14 and 60 lie inside the
            // ranges the validator accepts (1 to 11, 12 to 18 and 1 to 120).
            Assert.Equal((1, 9, 14, 60), ((int)rule["z1"], (int)rule["x1"], (int)rule["x2"], (int)rule["x3"]));
            s = await App.Tap("(background)");
            Assert.Contains("1 rule", s.Items.Values);
        }

        [Fact]
        public async Task S15_FreeClubKeepsAtMostSixRules()
        {
            var rule = "{\"z1\":1,\"x1\":9,\"x2\":14,\"x3\":60}";
            // Six copies of one valid rule, stored through the MatchRules preference.
            var rules = "[" + string.Join(",", Enumerable.Repeat(rule, 6)) + "]";
            await OpenAsync("TACTICS", new Dictionary<string, object> { ["MatchRules"] = rules });
            var s = await App.Tap("6 rules");

            Assert.Contains("Max rule count reached. Premium max: 12", s.Texts);
            // Find returns null because a free club cannot add a seventh rule.
            Assert.Null(s.Find("NEW RULE"));
        }

        [Fact]
        public async Task S15_PauseTheRuleShownBehindAnEmptyEntry()
        {
            // An entry with rule id 0, an id the validator rejects, is not counted, so only "1
            // rule" is listed.
            var rules = "[{\"z1\":0},{\"z1\":1,\"x1\":9,\"x2\":14,\"x3\":60}]";
            await OpenAsync("TACTICS", new Dictionary<string, object> { ["MatchRules"] = rules });
            await App.Tap("1 rule");

            await App.Tap("pause");

            var sent = Requested("SaveMatchRules").Single()["setup"]["a"].AsArray();
            // Both stored entries are sent back. Only the one shown, which is stored second, is
            // marked paused.
            Assert.Equal((false, true), ((bool)sent[0]["z2"], (bool)sent[1]["z2"]));
        }

        [Fact]
        public async Task S16_ChooseSubsByRating()
        {
            var s = await OpenAsync("TACTICS");
            s = await App.Tap("0 rules");
            Assert.Contains("Choose subs by rating instead of shirt", s.Texts);
            s = await App.Tap("(checkbox)");

            s = await App.WaitFor("Preference saved");
            // Ticking the box sends the preference at once, with no save step.
            Assert.True((bool)Requested("SelectReserveBySkill").Single()["isEnabled"]);
        }

        [Fact]
        public async Task S17_BookCampAndSpa()
        {
            var s = await OpenAsync("CAMP");
            Assert.Equal(new[] { "Cost:", "coins", "105" }, s.Texts.SkipWhile(t => t != "Cost:").Take(3)); // 30% off: the last camp was long ago
            s = await App.Tap("BOOK CAMP & SPA");
            s = await App.Tap("Book");

            s = await App.WaitFor("VIEW SUMMARY");
            // Booking leads to the results page. Leaving the resort returns to the camp tab.
            Assert.Equal("CampSpaResultsPage", s.Page);
            Assert.Single(Requested("TrainingCampAndSpa"));
            s = await App.Tap("VIEW SUMMARY");
            s = await App.WaitFor("LEAVE RESORT");
            Assert.Contains("ETHAN CLARKE", s.Texts);
            Assert.Contains("KOFI MENSAH", s.Texts);
            s = await App.Tap("LEAVE RESORT");
            Assert.Equal("SquadTabCamp", s.Page);
        }

        [Fact]
        public async Task S18_SetUpTraining()
        {
            var s = await OpenAsync("TRAINING");
            s = await App.WaitFor("T. Harlow");
            // The skill picker is the item right after the player's name, and the trainer picker
            // follows it.
            var skill = App.Item("T. Harlow") + 1;
            await App.Do($"pick {skill} 2");
            s = await App.Do($"pick {skill + 1} 1");
            s = await App.Tap("SAVE CHANGES");
            // Stored before YES so that the reloaded setup matches what was picked.
            Change(() => { Player(0)["a1"] = 2; Player(0)["a2"] = 1; }); // as the server keeps it
            await App.Tap("YES");

            s = await App.WaitFor("Setup saved!");
            var entry = Requested("SaveTrainingSetup").Single()["setup"]["a"].AsArray().Single();
            // The entry carries the second picker's 1 as b and the first picker's 2 as c.
            Assert.Equal(("10000000-0000-0000-0000-000000000001", 1, 2), ((string)entry["a"], (int)entry["b"], (int)entry["c"]));
            Assert.Contains("RUN TRAINING", s.Items.Values);
            Assert.Contains("2=Passing*", s.Items[skill]);
            Assert.Contains("1=L1 TaPa*", s.Items[skill + 1]);
        }

        [Fact]
        public async Task S19_RunTraining()
        {
            Club["ce"] = true; // players rested: the training is free
            Player(0)["a1"] = 2; // T. Harlow works on his passing with trainer 1
            Player(0)["a2"] = 1;
            var s = await OpenAsync("TRAINING");
            s = await App.WaitFor("RUN TRAINING");
            s = await App.Tap("RUN TRAINING");

            s = await App.WaitFor("Training complete!");
            Assert.Single(Requested("StartTraining"));
        }

        [Fact]
        public async Task S19_HastenedTrainingCostsTokens()
        {
            Player(0)["a1"] = 2;
            Player(0)["a2"] = 1;
            var s = await OpenAsync("TRAINING");
            s = await App.WaitFor("RUN TRAINING");
            s = await App.Tap("RUN TRAINING");

            // Without the rested flag, the first run asks for confirmation and sends nothing until
            // START TRAINING.
            Assert.Contains("This is your first hastened training.", s.Texts);
            Assert.Empty(Requested("StartTraining"));
            s = await App.Tap("START TRAINING");
            s = await App.WaitFor("Training complete!");
            Assert.Single(Requested("StartTraining"));
            // After the first warned run, this preference is stored as true.
            Assert.True((bool)App.Preference("HasWarnedTrainingNotFree"));
        }

        [Fact]
        public async Task S19_TrainingWithoutSetupIsRefused()
        {
            // With no skill or trainer set in the starting world, the run is refused before any
            // request.
            var s = await OpenAsync("TRAINING");
            s = await App.WaitFor("RUN TRAINING");
            s = await App.Tap("RUN TRAINING");

            Assert.Contains("Setup incomplete", s.Texts);
            Assert.Empty(Requested("StartTraining"));
        }

        [Fact]
        public async Task S20_HireTrainer()
        {
            Club["cb"] = 3; // a third trainer slot is open
            var s = await OpenAsync("TRAINING");
            s = await App.Tap("HIRE");
            Assert.Contains("LVL 1 TACKLING / PASSING TRAINER", s.Texts); // hired already: on to the next but one
            // Two pages forward from the offer shown first.
            await App.Tap("FORWARD");
            s = await App.Tap("FORWARD");
            Assert.Contains("LVL 1 TACKLING / SHOOTING TRAINER", s.Texts);
            // The last HIRE on the screen belongs to the offer now in view.
            s = await App.Do($"tap {s.Items.Last(i => i.Value == "HIRE").Key}");
            s = await App.Tap("YES");

            s = await App.WaitFor("Trainer hired!");
            Assert.Equal(3, (int)Requested("HireTrainer").Single()["trainerId"]);
        }

        [Fact]
        public async Task S21_FireTrainer()
        {
            var s = await OpenAsync("TRAINING");
            s = await App.Tap("MY TRAINERS");
            s = await App.Tap("FIRE L1 TAPA");
            Assert.Contains("Firing your L1 TaPa will cost 50.2k", s.Texts);
            // The club's value is replaced before YES, so the reload lists no L1 TaPa and shows an
            // open slot.
            Change(() => Club["cv"] = "[2]");
            s = await App.Tap("YES");

            s = await App.WaitFor("Trainer fired!");
            Assert.Equal(1, (int)Requested("FireTrainer").Single()["trainerId"]);
            s = await App.Tap("(background)");
            Assert.Null(s.Find("FIRE L1 TAPA"));
            Assert.Contains("Open trainer slot", s.Texts);
        }

        [Fact]
        public async Task S22_EstablishHealthClub()
        {
            Club["j"] = 20000000;
            var s = await OpenAsync("TRAINING");
            s = await App.Tap("HEALTH CLUB");
            Assert.Equal(new[] { "Establishment cost", "money-bill-alt", "10m", "coins", "250" }, s.Texts.SkipWhile(t => t != "Establishment cost").Take(5));
            // Set before ESTABLISH so that the reload shows a level-1 club with an UPGRADE button.
            Change(() => Club["de"] = 1);
            s = await App.Tap("ESTABLISH");

            s = await App.WaitFor("Facilities established!");
            Assert.Single(Requested("UpgradeHealthClub"));
            s = await App.Tap("(background)");
            Assert.Contains("Lvl 1 Club", s.Texts);
            Assert.Contains("UPGRADE", s.Items.Values);
        }

        [Fact]
        public async Task S23_ComparePlayers()
        {
            var s = await CardActionAsync("J. Weber", "COMPARE");
            Assert.Contains("Select player to compare to", s.Texts);
            s = await App.Tap("Luis Ortega");

            Assert.Contains("Compared to Jonas Weber", s.Texts);
            // In the starting world the comparison shows seven values of -14.
            Assert.Equal(7, s.Items.Values.Count(v => v == "-14"));
        }
    }
}
