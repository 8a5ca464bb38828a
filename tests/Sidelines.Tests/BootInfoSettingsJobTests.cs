/*
 * Covers account recovery and creation, boot outcomes, the Info tab and the Options, each test
 * starting the app through the shared base helpers. Server answers are set or edited in
 * Server.World before the start when the start-up fetches depend on them, and with ServerAnswers
 * just before an act when only the fetch that follows should see the change. Tests drive the app
 * by tapping, typing and host commands, then assert on screens, the log, stored preferences and
 * recorded requests. Logged and Closed poll with limits for effects that come later, the launcher
 * being asked to open something and the app closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sidelines.Tests.Harness;
using Xunit;

namespace Sidelines.Tests
{
    /// <summary>Boot and account (B3-B10), Info (I1-I3) and the Options (ST1-ST8), run the host's way against the
    /// game-server stand-in. The start itself, the maintenance page and the way to the code entry are in StartTests.</summary>
    public class BootInfoSettingsJobTests : AppTest
    {
        /// <summary>
        /// The manager id the server returns on reclaim and on creation, compared with the stored
        /// preference and with the start package request.
        /// </summary>
        private const string RestoredManager = "b0000000-0000-0000-0000-000000000001";

        // Waits until the stand-ins' log has the line (e.g. what the launcher was asked to open).
        private async Task Logged(string line)
        {
            // Twenty rounds of 0.3 s allow about 6 s; the host writes these lines with a "[log] "
            // prefix.
            for (var i = 0; i < 20 && !App.Log.Contains("[log] " + line); i++)
                await App.Do("wait 0.3");
            // Asserting again after the loop fails the test if the line never came.
            Assert.Contains("[log] " + line, App.Log);
        }

        // Waits until the app has closed (its activity finished).
        private async Task Closed()
        {
            // A hundred rounds of 100 ms allow 10 s for the activity to finish.
            for (var i = 0; i < 100 && !App.HasExited; i++)
                await Task.Delay(100);
            // On failure, the message shows the screen last seen.
            Assert.True(App.HasExited, App.Screen.Text);
        }

        [Fact]
        public async Task B3_RestoreAccountWithTheEmailedCode()
        {
            // With no known manager, the app starts on account entry.
            await StartAppAsync(knownManager: false);
            await App.Account("back@example.com");
            // The code is typed with a space; the reclaim request below carries "123456", so the
            // app removes it.
            await App.Type("Click this box and enter the code", "123 456");
            await App.Tap("SUBMIT CODE");
            var popup = await App.WaitFor("Account restored! Welcome back, Alex Morgan.");

            // Top names the popup shown over the current page.
            Assert.Equal("ElroFenPopupPage", popup.Top);
            var reclaim = Requested("ReclaimManagerId").Single();
            Assert.Equal(("back@example.com", "123456"), ((string)reclaim["email"], (string)reclaim["code"]));
            // Tapping outside the popup closes it and lets the start go on.
            await App.Tap("(background)");
            await App.WaitFor("==== HomeTabOverview");
            // The reclaimed id is stored and then used for the start package.
            Assert.Equal(RestoredManager, (string)App.Preference("ManagerId"));
            Assert.Equal(RestoredManager, (string)Requested("GetStartPackage").Single()["managerId"]);
        }

        [Fact]
        public async Task B3_ShortOrInvalidCodeIsRefused()
        {
            // The reclaim answers with x 200, which the app shows as an invalid code.
            Server.Set("ReclaimManagerId", "{\"x\":200}");
            await StartAppAsync(knownManager: false);
            await App.Account("back@example.com");

            await App.Type("Click this box and enter the code", "12");
            var tooShort = await App.Tap("SUBMIT CODE");
            // Two digits are rejected by the app itself, without asking the server.
            Assert.True(tooShort.Contains("Please enter the code e-mailed to you"), tooShort.Text);
            Assert.Empty(Requested("ReclaimManagerId"));
            await App.Tap("(background)");
            await App.Type("Click this box and enter the code", "999999");
            await App.Tap("SUBMIT CODE");
            await App.WaitFor("The provided code is not valid");
            var again = await App.Tap("(background)");

            // Only the six-digit code reached the server.
            Assert.Equal("999999", (string)Requested("ReclaimManagerId").Single()["code"]);
            // After the error, the code entry is still on screen for another try.
            Assert.Equal("(entry \"Click this box and enter the code\")", again.Items[again.Find("Click this box").Value].Trim());
            // A refused code stores no manager.
            Assert.Null(App.Preference("ManagerId"));
        }

        [Fact]
        public async Task B4_CreateManagerOnTheChosenServer()
        {
            Server.Set("ForgotManagerId", "{\"x\":190}");   // no account for this e-mail
            // Two servers are offered; only the second points at the test server, and that is the
            // one tapped below.
            Server.Set("gameservers", $"[{{\"ServerHost\":\"http://127.0.0.1:9\",\"Description\":\"Asia East\"}},"
                + $"{{\"ServerHost\":\"{Server.Address}\",\"Description\":\"Europe West\"}}]");
            await StartAppAsync(knownManager: false);
            await App.Account("new@example.com");
            await App.Type("Enter name...", "Dana Whitfield");
            await App.Tap("THIS WILL BE MY MANAGER NAME");
            var servers = await App.Do($"tap {App.Screen.Items.First(i => i.Value.Contains("(radio)")).Key}");   // continue without code

            Assert.True(servers.Contains("Select game server"), servers.Text);
            // Both servers are listed, in capitals.
            Assert.NotNull(servers.Find("ASIA EAST"));
            await App.Tap("EUROPE WEST");
            await App.WaitFor("==== TeamIntroductionPage");

            var create = Requested("CreateManager").Single();
            Assert.Equal(("Dana Whitfield", "new@example.com", Server.Address),
                ((string)create["managerName"], (string)create["email"], (string)create["serverHost"]));
            // Without a referral, the referrer is sent as the empty Guid.
            Assert.Equal(Guid.Empty.ToString(), (string)create["referrerPublicManagerGuid"]);
            // Maintenance is checked once, on the chosen server.
            Assert.Single(Requested("GetIsMaintenance"));
            // The chosen host and the returned id are both stored.
            Assert.Equal((Server.Address, RestoredManager),
                ((string)App.Preference("GameServerId"), (string)App.Preference("ManagerId")));
            Assert.Equal(RestoredManager, (string)Requested("GetStartPackage").Single()["managerId"]);
        }

        [Fact]
        public async Task B4_ManagerNameRules()
        {
            Server.Set("ForgotManagerId", "{\"x\":190}");
            // CreateManager refuses with code x 175 and a reason in c, which the popup shows.
            Server.Set("CreateManager", "{\"x\":175,\"c\":\"Someone already manages under this name.\"}");
            await StartAppAsync(knownManager: false);
            await App.Account("new@example.com");

            // "Al" has 2 characters, below the minimum of 3, so the error shows and the confirm
            // button is hidden.
            var tooShort = await App.Type("Enter name...", "Al");
            Assert.True(tooShort.Contains("Name must contain 3 to 16 characters"), tooShort.Text);
            Assert.Null(tooShort.Find("THIS WILL BE MY MANAGER NAME"));
            await App.Type("Enter name...", "Alex Morgan");
            await App.Tap("THIS WILL BE MY MANAGER NAME");
            await App.Do($"tap {App.Screen.Items.First(i => i.Value.Contains("(radio)")).Key}");
            await App.Tap("CONTINUE");
            var refused = await App.WaitFor("Manager name unavailable");

            Assert.True(refused.Contains("Someone already manages under this name."), refused.Text);
            // The name sent is the accepted retry, not the short one.
            Assert.Equal("Alex Morgan", (string)Requested("CreateManager").Single()["managerName"]);
            // A refused creation stores no manager.
            Assert.Null(App.Preference("ManagerId"));
            var again = await App.Tap("(background)");
            Assert.NotNull(again.Find("THIS WILL BE MY MANAGER NAME"));   // another name can be chosen
        }

        [Fact]
        public async Task B5_SignUpWithAFriendsReferralCode()
        {
            Server.Set("ForgotManagerId", "{\"x\":190}");
            await StartAppAsync(knownManager: false);
            await App.Account("new@example.com");
            await App.Type("Enter name...", "Dana Whitfield");
            await App.Tap("THIS WILL BE MY MANAGER NAME");
            var popup = await App.Do($"tap {App.Screen.Items.Last(i => i.Value.Contains("(radio)")).Key}");   // yes, I have a code

            Assert.True(popup.Contains("Enter the code your friend provided you with:"), popup.Text);
            // The code is typed in mixed case; the lookup below sends it lower-cased as
            // "friend-code-42".
            await App.Type("Click here to enter code...", "FRIEND-Code-42");
            await App.Tap("USE THIS CODE");
            await App.WaitFor("==== TeamIntroductionPage", 30);

            var lookup = Requested("account/getreferralcodeinfo").Single();
            Assert.Equal(("friend-code-42", "new@example.com"), ((string)lookup["code"], (string)lookup["email"]));
            Assert.Empty(Requested("gameservers"));   // the referrer's server is taken
            var create = Requested("CreateManager").Single();
            // The referrer's public guid comes from the code lookup, and the manager is created on
            // the referrer's host.
            Assert.Equal(("a0000000-0000-0000-0000-000000000003", Server.Address),
                ((string)create["referrerPublicManagerGuid"], (string)create["serverHost"]));
        }

        [Fact]
        public async Task B6_PickTheStartingSquad()
        {
            Server.World["GetClubInfo"]["dk"] = true;   // starting players not chosen yet
            var players = Server.World["_players"].AsArray();
            // Goalkeepers come first and then two defenders, so keep[0] is the first goalkeeper
            // and keep[3] is the second defender.
            var keep = players.Where(p => (int)p["e"] == 1).Concat(players.Where(p => (int)p["e"] == 2).Take(2))
                .Select(p => p.DeepClone()).ToList();   // two goalkeepers, two defenders
            players.Clear();
            keep.ForEach(players.Add);
            await StartAppAsync();
            // With one player per position to pick, the page counts "1 of 1".
            var intro = await App.WaitFor("1 of 1");
            Assert.Equal("TeamIntroductionPage", intro.Page);

            await App.Tap("CHOOSE");
            await App.WaitFor("Defender 1 of 1");
            // The last CHOOSE on screen is the second defender, keep[3].
            var second = App.Screen.Items.Where(i => i.Value.Trim() == "CHOOSE").Last().Key;
            await App.Do($"tap {second}");
            await App.Tap("FINISH PLAYER SELECTION");
            // The club answer is changed before confirming, so the restart sees the squad chosen
            // and goes Home.
            ServerAnswers("GetClubInfo", c => c["dk"] = false);
            await App.Tap("YES");
            await App.WaitFor("==== HomeTabOverview");

            var kept = Requested("ChooseStartingPlayers").Single()["playerGuidsToKeep"].AsArray().Select(g => (string)g).ToList();
            // The first CHOOSE took keep[0] and the second took keep[3], in that order.
            Assert.Equal(new[] { (string)keep[0]["a"], (string)keep[3]["a"] }, kept);
            Assert.Equal(2, Requested("GetStartPackage").Count);   // the app restarted
        }

        [Fact]
        public async Task B8_MissingServerHostIsAskedOfTheHub()
        {
            // A code was asked for before the server host got lost; submitting it needs the host.
            await StartAppAsync(knownManager: false, new Dictionary<string, object>
            {
                ["AccountEmail"] = "back@example.com", ["LastReclaimCodeAssociatedEmail"] = "back@example.com",
                ["LastReclaimCodeInfo"] = "Sent. ", ["LastReclaimCodeValidUntil"] = DateTime.Now.AddMinutes(10).ToBinary(),
            });
            await App.WaitFor("Account restoration");
            await App.Type("Click this box and enter the code", "123456");
            await App.Tap("SUBMIT CODE");
            await App.WaitFor("Account restored!");

            // The missing host is looked up by the stored e-mail.
            Assert.Equal("back@example.com", (string)Requested("account/getserverhost").Single()["email"]);
            Assert.Single(Requested("ReclaimManagerId"));
            // The host returned by the lookup is stored for later starts.
            Assert.Equal(Server.Address, (string)App.Preference("GameServerId"));
        }

        [Fact]
        public async Task B9_ForcedAppUpdate()
        {
            // A start package with x 520 stops the start with the update popup.
            Server.Set("GetStartPackage", "{\"x\":520}");
            await StartAppAsync();
            var popup = await App.WaitFor("App update needed");

            // The popup covers InitPage; Home is never reached.
            Assert.Equal(("InitPage", "ElroFenPopupPage"), (popup.Page, popup.Top));
            await App.Tap("UPDATE APP");
            // The update button asks the launcher to open the store page.
            await Logged("Launcher: open market://details/?id=com.example.sidelines");
            var after = await App.Tap("(background)");
            while (after.Top == "ElroFenPopupPage")   // the popup stays up for its first seconds
                after = await App.Tap("(background)");
            // Leaving the popup closes the app.
            await Closed();
            Assert.DoesNotContain(App.Screens, s => s.Page == "HomeTabOverview");
        }

        [Fact]
        public async Task B9_NewVersionNoticeAtHome()
        {
            Server.World["GetStartPackage"]["i"] = true;   // IsAppVersionOld
            await StartAppAsync();
            var home = await App.WaitFor("A new version is available!");

            Assert.Equal("HomeTabOverview", home.Page);
            Assert.NotNull(home.Find("UPDATE"));
            // With the notice shown, tapping the version opens the store page instead of the
            // changelog that I2 reaches.
            await App.Tap("v3.48");
            await Logged("Launcher: open market://details/?id=com.example.sidelines");
            // The store opens outside the app, so Home stays on screen.
            Assert.Equal("HomeTabOverview", App.Screen.Page);
        }

        [Fact]
        public async Task B10_ServerBannerOnEveryPage()
        {
            // Text in er is shown as a banner, checked here on two tabs.
            Server.World["GetClubInfo"]["er"] = "Server restart at 20:00 UTC";
            await StartAppAsync();
            var home = await App.WaitFor("] OPTIONS");

            Assert.Contains("Server restart at 20:00 UTC", home.Texts);
            var club = await App.Tap("CLUB");
            Assert.Equal("ClubTabOffice", club.Page);
            Assert.Contains("Server restart at 20:00 UTC", club.Texts);
        }

        [Fact]
        public async Task B10_ConnectionDownWarning()
        {
            await StartAppAsync();
            await App.WaitFor("] OPTIONS");
            // The host command takes away the network, which makes the warning appear.
            var down = await App.Do("network none");

            Assert.Contains("Internet connection down", down.Texts);
            // The last Dismiss on screen is the warning's own.
            var dismissed = await App.Do($"tap {down.Items.Last(i => i.Value.Trim() == "Dismiss").Key}");
            Assert.DoesNotContain("Internet connection down", dismissed.Texts);
            // Dismissing once leaves a hint toward the option that turns the warning off.
            Assert.True(dismissed.Contains("For permanent disabling of this message, see Options"), dismissed.Text);

            // The option turns the warning off.
            await App.Do("network internet");
            await App.Tap("OPTIONS");
            await Toggle("Disable connection down warning");
            var off = await App.Do("network none");
            // With the option on, losing the network shows no warning.
            Assert.DoesNotContain("Internet connection down", off.Texts);
        }

        [Fact]
        public async Task I1_GameInfoAndCommunityLinks()
        {
            var info = await StartAtAsync("INFO");

            Assert.Equal("InfoTabInfo", info.Page);
            Assert.True(info.Contains("Roadmap - informal") && info.Contains("I'm ElroFen, from Oslo, Norway."), info.Text);
            await App.Tap("Discord");
            await App.Tap("CONTACT ME");
            // Each of the two taps makes its own launcher request, checked in tap order.
            await Logged("Launcher: open https://discord.example/invite");
            await Logged("Launcher: open mailto:support@game.example");
            // The Info page leads to the same changes page as the version label.
            var changes = await App.Tap("View minor changes");
            Assert.Equal("InfoTabChanges", changes.Page);
        }

        [Fact]
        public async Task I2_ReadTheChangelog()
        {
            await StartAtHomeAsync();
            // Without an update notice, the version label on Home opens the changelog.
            var changes = await App.Tap("v3.48");

            Assert.Equal("InfoTabChanges", changes.Page);
            Assert.True(changes.Contains("Changelog"), changes.Text);
            Assert.True(changes.Contains("Version 3.48") && changes.Contains("Version 3.45"), changes.Text);
            Assert.True(changes.Contains("Added season length info to League (?)"), changes.Text);   // a minor change of the latest version
        }

        [Fact]
        public async Task I3_HelpTabLeadsToThePub()
        {
            var help = await StartAtAsync("INFO", "Help");

            Assert.Equal("InfoTabHelp", help.Page);
            Assert.True(help.Contains("THE PUB"), help.Text);
            var pub = await App.Tap("Go to the pub");
            Assert.Equal("Pub", pub.Page);
        }

        [Fact]
        public async Task ST1_RosterShowsFullNames()
        {
            await StartAtAsync("OPTIONS");
            // The option starts off; one toggle turns it on.
            await Toggle("Show full names");
            await App.Back();
            var roster = await App.Tap("SQUAD");

            Assert.Equal("SquadTabRoster", roster.Page);
            // The roster shows the full name and no longer the initial-and-surname form.
            Assert.NotNull(roster.Find("Tom Harlow"));
            Assert.Null(roster.Find("T. Harlow"));
            // The toggle is stored as a preference.
            Assert.True((bool)App.Preference("EnableRosterFullNames"));
        }

        [Fact]
        public async Task ST2_UsePinkStar()
        {
            Server.World["GetClubInfo"]["dz"] = true;   // pink star unlocked
            await StartAtAsync("OPTIONS");
            Assert.Null(CheckBox("Show premium badge"));   // premium only: the club is not premium
            Assert.Null(CheckBox("Use supporter star"));   // never supported the game

            // The answer is changed before the toggle, so the club fetched after it shows the star
            // on.
            ServerAnswers("GetClubInfo", c => c["ea"] = true);
            await Toggle("Use pink star");
            var saved = await App.WaitFor("Preference saved");

            Assert.Equal("ElroFenPopupPage", saved.Top);
            Assert.True((bool)Requested("UsePinkStar").Single()["isEnabled"]);
            // RequestedSince holds the requests made after UsePinkStar, so the club was fetched
            // again after saving.
            Assert.Contains("GetClubInfo", RequestedSince("UsePinkStar"));
        }

        [Fact]
        public async Task ST3_NoFreeTokensNotificationWhenTurnedOff()
        {
            await StartAtAsync("OPTIONS");
            // The notification starts on; this toggle turns it off.
            await Toggle("Notify of free tokens from the Accountant");
            await App.Back();
            await App.Tap("CLUB");
            var accountant = await App.Tab("ACCOUNT");
            await App.Do($"tap {accountant.Items.First(i => i.Value.Trim() == "Get").Key}");   // the free tokens
            await App.WaitFor("More tokens appear in 20 hours.");

            // The free tokens are claimed once.
            Assert.Single(Requested("ClaimFreeTokens"));
            Assert.False((bool)App.Preference("NotifyFreeTokensReady"));
            // Claiming still sets alarm #104, while #105 stays unset with its option off.
            Assert.Contains(App.Log, l => l.StartsWith("[log] Alarm: set #104"));   // the sponsorship one, still on
            Assert.DoesNotContain(App.Log, l => l.StartsWith("[log] Alarm: set #105"));
        }

        [Fact]
        public async Task ST4_HidePubWidgetAndPremiumAutoAcceptLocked()
        {
            await StartAtAsync("OPTIONS");
            Assert.Null(CheckBox("Auto-accept & deliver challenges"));   // premium only

            await Toggle("Home: hide pub widget");
            var home = await App.Back();

            // The widget was on Home before the toggle.
            Assert.Contains(App.Screens, s => s.Page == "HomeTabOverview" && s.Contains("THE CORNER FLAG"));   // before
            Assert.Equal("HomeTabOverview", home.Page);
            Assert.False(home.Contains("THE CORNER FLAG"), home.Text);
        }

        [Fact]
        public async Task ST5_BookCampWithoutConfirmation()
        {
            await StartAtAsync("OPTIONS");
            // Turning confirmation off means booking goes straight to the results.
            await Toggle("Camp & Spa: confirm booking");
            await App.Back();
            await App.Tap("SQUAD");
            await App.Tab("CAMP");
            await App.Tap("BOOK CAMP & SPA");
            await App.WaitFor("==== CampSpaResultsPage");

            // One booking request, with no confirmation popup at any point.
            Assert.Single(Requested("TrainingCampAndSpa"));
            Assert.DoesNotContain(App.Screens, s => s.Contains("Book camp & spa?"));
        }

        [Fact]
        public async Task ST6_KeepMyMeritsPrivate()
        {
            await StartAtAsync("OPTIONS");
            ServerAnswers("GetClubInfo", c => c["eb"] = true);
            await Toggle("Keep my merits private");

            var request = Requested("KeepMyMeritsPrivate").Single();
            // The request names the running manager and the new state.
            Assert.Equal((HostedApp.ManagerId.ToString(), true), ((string)request["managerId"], (bool)request["isEnabled"]));
            // The club is fetched again after the change.
            Assert.Contains("GetClubInfo", RequestedSince("KeepMyMeritsPrivate"));
        }

        [Fact]
        public async Task ST7_DeleteMyAccount()
        {
            await StartAtAsync("OPTIONS");
            await App.WaitFor("] ACCOUNT DELETION");   // enabled after its countdown
            var confirm = await App.Tap("ACCOUNT DELETION");

            Assert.True(confirm.Contains("Deleting your account is permanent."), confirm.Text);
            // The confirmation takes a typed reason before deleting.
            await App.Type("(entry", "Too little time");
            await App.Tap("DELETE EVERYTHING");
            await Closed();

            // Deletion is requested once, after which both the manager id and the server host are
            // cleared.
            Assert.Single(Requested("DeleteMe"));
            Assert.Null(App.Preference("ManagerId"));
            Assert.Null(App.Preference("GameServerId"));
        }

        [Fact]
        public async Task ST8_MatchViewingPreferences()
        {
            var finder = await StartAtAsync("MATCH");
            await App.Do($"tap {finder.Items.Last(i => i.Value.Trim() == "FIND MATCH").Key}");   // the button, not the tab
            await App.WaitFor("==== MatchTabMatch");
            var prefs = await App.Tap("cog");

            Assert.True(prefs.Contains("Match preferences"), prefs.Text);
            Assert.NotNull(prefs.Find("(slider 25..200)"));   // 500 % is premium
            // Find returns the key of the matched item, which the slide command takes.
            prefs = await App.Do($"slide {prefs.Find("(slider 25..200)")} 175");
            prefs = await App.Do($"slide {prefs.Find("(slider 0..50)")} 40");
            await Toggle("Disable goal flashing");

            // The chosen speed is shown as a percentage.
            Assert.Contains("175%", App.Screen.Texts);
            Assert.Equal(175, (int)App.Preference("MatchSpeed"));
            // The slider's 40 is stored as 0.4, that is divided by 100.
            Assert.Equal(0.4, (double)App.Preference("MatchPlayerViewArrowOpacity"), 3);
            Assert.True((bool)App.Preference("DisableGoalFlashing"));
        }
    }
}
