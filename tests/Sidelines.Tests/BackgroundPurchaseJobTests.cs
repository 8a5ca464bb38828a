/*
 * Drives the running app through its test host against a scripted game server, then checks what
 * the app showed, logged and stored, and which requests the server recorded. Tests first set
 * canned answers with Server.Set or ServerAnswers, act by tapping or waiting, and assert
 * afterwards. Every test starts at Home through HomeAsync. Because Requested only grows, a test
 * notes a count before it acts and waits for a higher one, so that only requests caused by that
 * act are counted. SignalAsync follows the server's side of the event-code exchange: codes are
 * offered until the app sends DelEventCodes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Sidelines.Tests.Harness;
using Xunit;

namespace Sidelines.Tests
{
    /// <summary>Background work (N1-N9: periodic refreshes, event codes, local notifications, scheduler, inbox,
    /// persisted state, telemetry, platform hooks) and purchases (PU1-PU4), run from the program's start against the
    /// game-server stand-in.</summary>
    public class BackgroundPurchaseJobTests : AppTest
    {
        // Starts the app and waits for Home with its menu.
        private async Task<Screen> HomeAsync(IDictionary<string, object> preferences = null)
        {
            await StartAtHomeAsync(preferences: preferences);
            // The leading bracket matches the numbered menu entry, not just any text that contains
            // CLUB, so the menu is ready to tap once this returns.
            return await App.WaitFor("] CLUB");
        }

        // Waits (bounded) until the server has had more than <paramref name="count"/> requests for the endpoint.
        private async Task WaitForRequestAsync(string endpoint, int count = 0, double seconds = 30)
        {
            // The limit is wall-clock time rather than a loop count, because each round also waits
            // for the app to answer.
            var watch = Stopwatch.StartNew();
            // Strictly more than count: the default 0 waits for the first request, and a count of
            // 3 waits for a fourth.
            while (Requested(endpoint).Count <= count)
            {
                // Once the limit passes, the test fails with the endpoint named instead of
                // hanging.
                Assert.True(watch.Elapsed.TotalSeconds < seconds, $"no further {endpoint} within {seconds} s");
                // Each round waits half a second through the app host, so the default 30 s allows
                // about 60 checks.
                await App.Do("wait 0.5");
            }
        }

        // The server signals the event codes until the app deletes them (DelEventCodes), as the game server does.
        private async Task SignalAsync(string codes)
        {
            // The codes are pasted into the JSON array as given, so "6,1,2" becomes [6,1,2].
            Server.Set("GetEventCodes", $"{{\"x\":1,\"a\":[{codes}]}}");
            // This runs beside the wait below so that the codes are cleared as soon as deletion is
            // requested; until then every poll sees the same codes again.
            var deleted = Task.Run(async () =>
            {
                // 1200 rounds of 50 ms give up after 60 s, which is longer than the 30 s wait, so
                // a missing DelEventCodes fails that wait first.
                for (var i = 0; i < 1200 && Requested("DelEventCodes").Count == 0; i++)
                    await Task.Delay(50);
                // The list is emptied even when the loop times out, so later polls find no codes.
                Server.Set("GetEventCodes", """{"x":1,"a":[]}""");
            });
            await WaitForRequestAsync("DelEventCodes");
            // Awaiting here means the list is empty before the test asserts anything.
            await deleted;
        }

        [Fact]
        public async Task N1_PeriodicRefresh_NewTransferReachesHome()
        {
            await HomeAsync();
            // The transfer is added after Home has loaded, so only a periodic refresh can bring it
            // to the screen.
            Server.Set("GetRecentTransfers", """
                {"x":1,"a":[{"a":"30000000-0000-0000-0000-000000000009","b":"Harbour Athletic","c":"Old Mill FC","d2":2300000,
                "e":9,"f":4,"g":371,"h":"Iker Sola","i":[50,300,280,300,420,410,330,360,90,95,100],"l":371}]}
                """);

            // The 40 s limit leaves room for the refresh period.
            var home = await App.WaitFor("Iker Sola", 40);

            // The amount d2 of 2300000 is shown shortened as "2.3m".
            Assert.Contains("2.3m", home.Texts);
            Assert.Contains("Anton Vries", home.Texts);
            // The refresh asks only for transfers after id 7, the one the app already had.
            Assert.Contains(Requested("GetRecentTransfers"), r => (int)r["lastRetrievedTransferId"] == 7);
        }

        [Fact]
        public async Task N2_EventCodes_RefreshTheirDataAndAreDeleted()
        {
            await HomeAsync();
            // Only requests after this index are examined below, so start-up fetches do not count.
            var before = Server.Requests.Count;
            // The changed club answer makes "777" appear only if the club is fetched again after
            // the signal.
            ServerAnswers("GetClubInfo", c => c["k"] = 777);

            await SignalAsync("6,1,2,4,3,1");
            var home = await App.WaitFor("777", 30);

            Assert.Contains("777", home.Texts);
            var after = Server.Requests.Skip(before).Select(r => r.Endpoint).ToList();
            foreach (var endpoint in new[] { "GetClubInfo", "GetMyPlayersList", "GetTournamentInfo", "GetDailyChallengeInfo", "GetMyAssistantInfo" })
                Assert.Contains(endpoint, after);
            // "6,1,2,4,3,1" repeats 1; the deletion lists each code once in first-seen order,
            // 6,1,2,4,3, and comes as a single request.
            Assert.Equal(new[] { 6, 1, 2, 4, 3 }, Requested("DelEventCodes").Single()["codes"].AsArray().Select(c => (int)c));
        }

        [Fact]
        public async Task N2_N6_N7_EventCodes_PutMessagesInTheKeptInboxAndToastASale()
        {
            // One message dated a day back, in ticks, is saved as if by a previous launch; it must
            // survive next to the new ones.
            var kept = $"[{{\"a\":\"m1\",\"b\":{DateTime.UtcNow.AddDays(-1).Ticks},\"c\":\"Kept from the last launch\"}}]";
            await HomeAsync(new Dictionary<string, object> { ["LocalMessages"] = kept });

            await SignalAsync("20,23,24,100,104");

            // App.Screens keeps every screen seen, so a toast that has already gone still counts.
            Assert.Contains(App.Screens, s => s.Contains("One of your players listed on the market was sold!"));
            await App.Tap("CLUB");
            var office = await App.Tab("OFFICE");
            foreach (var text in new[] { "Kept from the last launch", "Congratulations on your promotion!",
                         "The stadium capacity upgrade to 20,500 seats is complete!",
                         "Your players are concerned about getting their wages given the club's economy and recent cash flow.",
                         "Well done placing #1 in your tournament group! You are through to the next stage!" })
                Assert.Contains(text, office.Texts);
            // Five stored messages are the kept one plus the four new texts checked above.
            Assert.Equal(5, JsonNode.Parse((string)App.Preference("LocalMessages")).AsArray().Count);
        }

        [Fact]
        public async Task N2_EventCode101_FriendlyAcceptedStartsTheMatch()
        {
            await HomeAsync();

            await SignalAsync("101");
            var match = await App.WaitFor("==== MatchTabMatch", 30);

            Assert.Contains(App.Screens, s => s.Contains("Your friendly match is starting..."));
            // The accepted friendly is queued exactly once.
            Assert.Single(Requested("QueueForMatch"));
            Assert.True(match.Contains("Harbour Athletic"), match.Text);
        }

        [Fact]
        public async Task N5_EventCode102_SchedulerOffersTheTournamentReplay()
        {
            await HomeAsync();
            // DeepClone lets the copy be edited without changing the match that QueueForMatch
            // returns.
            var match = Server.World["QueueForMatch"].DeepClone().AsObject();
            match["a9"] = true;
            match["b"] = "now-10m";
            Server.Set("_tournamentMatch", match.ToJsonString());
            Server.Set("GetLastTournamentMatchZippedJson", """{"x":1,"a":"zip:$_tournamentMatch"}""");

            await SignalAsync("102");
            var offer = await App.WaitFor("Would you like to watch the replay?", 30);
            Assert.Contains("Harbour Athletic", offer.Texts);
            // Counts are taken before declining, so the waits below need requests made after the
            // tap.
            var refreshed = new[] { "GetClubInfo", "GetTournamentInfo", "GetMyPlayersList" }.ToDictionary(e => e, e => Requested(e).Count);
            await App.Tap("No thx");

            // Each endpoint must be requested again after the replay is declined.
            foreach (var (endpoint, before) in refreshed)
                await WaitForRequestAsync(endpoint, before);
            // Declining leaves the app on the Home overview.
            Assert.Equal("HomeTabOverview", App.Screen.Page);
        }

        // Club > STADIUM > "UPGRADE CAPACITY", the server's club then upgrading its stadium until 22 s from now.
        private async Task UpgradeStadiumAsync(IDictionary<string, object> preferences = null)
        {
            await HomeAsync(preferences);
            await App.Tap("CLUB");
            await App.Tab("STADIUM");
            // Ticks 22 s ahead keep the finish inside the 45 s wait of the test below.
            var finish = DateTime.UtcNow.AddSeconds(22).Ticks;
            // The answer is changed before the tap, so the club fetched after it shows the upgrade
            // running until finish.
            ServerAnswers("GetClubInfo", c => { c["ac"]["l"] = true; c["ac"]["k"] = finish; });
            var s = await App.Tap("UPGRADE CAPACITY");
            Assert.True(s.Contains("The stadium upgrade work has started!"), s.Text);
        }

        [Fact]
        public async Task N3_N4_ScheduledNotificationIsShownAndItsTapRefreshesTheClub()
        {
            await UpgradeStadiumAsync();
            // Starting the upgrade schedules alarm #101.
            Assert.Contains(App.Log, l => l.Contains("Alarm: set #101"));

            // 45 s covers the 22 s upgrade plus the time the alarm takes to be delivered.
            await App.WaitFor("Stadium: Capacity upgrade complete!", 45);
            // The upgrade is done: the job that checks for it fetches the club now.
            ServerAnswers("GetClubInfo", c => { c["ac"]["l"] = false; c["ac"]["d"] = 20750; });
            // The new capacity 20750 is shown with a group separator as "20,750".
            await App.WaitFor("20,750");
            // The count is taken before tapping, so the wait below needs a club fetch caused by
            // the tap.
            var before = Requested("GetClubInfo").Count;
            var s = await App.Tap("Capacity upgrade complete!");

            // Tapping the notification removes it from the screen.
            Assert.DoesNotContain("Capacity upgrade complete!", s.Text);
            await WaitForRequestAsync("GetClubInfo", before);
        }

        [Fact]
        public async Task N3_NotificationToggleOffSchedulesNothing()
        {
            await UpgradeStadiumAsync(new Dictionary<string, object> { ["NotifyAboutStadiumUpgradeComplete"] = false });

            // With the preference off before start, no alarm is set for the upgrade.
            Assert.DoesNotContain(App.Log, l => l.Contains("Alarm: set #101"));
        }

        [Fact]
        public async Task N8_N9_StartWiresTelemetryAndTheAndroidHooks()
        {
            await HomeAsync();

            Assert.Contains("[log] AppCenter: start Crashes, Analytics", App.Log);
            Assert.Contains("[log] AppCenter: user Alex Morgan of Riverside Rovers", App.Log);
            // The device's memory as the Android hook reports it goes with the start package and is kept.
            Assert.Equal(4096, (int)Requested("GetStartPackage").Single()["deviceTotalRam"]);
            Assert.Equal(4096, (int)App.Preference("DeviceTotalRam"));
        }

        // Home > CLUB > ACCOUNT, once the store's prices are shown.
        private async Task<Screen> AccountantAsync()
        {
            await HomeAsync();
            await App.Tap("CLUB");
            await App.Tab("ACCOUNT");
            // The wait is on a price because store prices appear after the tab itself.
            return await App.WaitFor("$0.99");
        }

        // The number of the token offer ("[N] Get") whose lines show <paramref name="tokens"/>.
        private static int TokenOffer(Screen s, string tokens)
        {
            // Lines keeps screen order, which the search below relies on.
            var lines = s.Lines.ToList();
            // The offer's "[N] Get" button comes above its token amount, so the last such line
            // before the amount is taken; an amount not on screen gives IndexOf -1, Take returns
            // nothing and Last throws.
            var get = lines.Take(lines.IndexOf(tokens)).Last(l => Regex.IsMatch(l, @"^\[\d+\] Get$"));
            // The digits between the brackets, so "[12] Get" gives 12.
            return int.Parse(get.Substring(1, get.IndexOf(']') - 1));
        }

        [Fact]
        public async Task PU1_PU3_PU4_TokenPackPurchaseEndsUnpaid()
        {
            var s = await AccountantAsync();
            // The price sits two lines below the token amount.
            Assert.Equal("$0.99", s.Lines[s.Lines.ToList().IndexOf("5,500") + 2]);
            // 5500 tokens at $0.99 is 5555.55…, shown as "5,555.6".
            Assert.Contains("5,555.6", s.Texts); // tokens per dollar at the store's local price

            await App.Do($"tap {TokenOffer(s, "5,500")}");
            s = await App.WaitFor("Purchase error");

            Assert.Contains("Billing is not available on this device.", s.Texts);
            // The server is asked once to authorize the purchase before the store is tried.
            Assert.Single(Requested("RequestPurchaseAuthorization"));
            Assert.Contains(App.Log, l => l.Contains("Billing: purchase of com.quaretia.sidelines.tokens5500 refused"));
            Assert.Empty(Requested("ClaimPurchase")); // nothing paid, and no stuck purchase to recover
            // A crash report is logged for the store's refusal.
            Assert.Contains(App.Log, l => l.StartsWith("[log] Crashes: Plugin.InAppBilling.InAppBillingPurchaseException"));
            // The same report carries attachments, the telemetry among them.
            Assert.Contains(App.Log, l => l.Contains("| attachments:") && l.Contains("Telemetry"));
        }

        [Fact]
        public async Task PU2_PU4_PremiumPurchaseEndsUnpaid()
        {
            var s = await AccountantAsync();
            var texts = s.Texts.ToList();
            // The two texts after "+30 days" are the offer's label and its price.
            Assert.Equal(("premium", "$0.99"), (texts[texts.IndexOf("+30 days") + 1], texts[texts.IndexOf("+30 days") + 2]));

            await App.Tap("+30 days");
            s = await App.WaitFor("Purchase error");

            Assert.Contains("Billing is not available on this device.", s.Texts);
            Assert.Contains(App.Log, l => l.Contains("Billing: purchase of com.quaretia.sidelines.premium30 refused"));
            Assert.Empty(Requested("ClaimPurchase"));
            Assert.DoesNotContain(App.Screens, x => x.Contains("Premium activated"));
        }

        [Fact]
        public async Task PU_PurchaseRefusedByTheServerNeverReachesTheStore()
        {
            // The server refuses authorization and gives the reason in b, which the error shows.
            Server.Set("RequestPurchaseAuthorization", """{"x":1,"a":false,"b":"Purchases are paused for this account"}""");
            var s = await AccountantAsync();

            await App.Do($"tap {TokenOffer(s, "500")}");
            s = await App.WaitFor("Purchase error");

            Assert.Contains("Purchases are paused for this account", s.Texts);
            // With no billing line in the log, the store was never asked.
            Assert.DoesNotContain(App.Log, l => l.Contains("Billing: purchase of"));
            Assert.Empty(Requested("ClaimPurchase"));
        }
    }
}
