/*
 * Drives the stadium and accountant tabs of the club from the app's start and checks popups,
 * requests and refreshed screens. Each test may edit GetClubInfo in Server.World, opens the tab
 * with StartAtAsync("CLUB", tab), and calls ServerAnswers before the acting tap so the club info
 * fetched afterwards carries the changed state. Assertions read the popup on top, the single
 * request body, texts awaited with WaitFor, preferences, and App.Log lines for alarms. Beer is
 * computed once when the class loads and feeds the free-beer texts.
 */
using System.Linq;
using System.Threading.Tasks;
using Sidelines.Shared;
using Sidelines.Tests.Harness;
using Xunit;

namespace Sidelines.Tests
{
    /// <summary>The jobs of the club's stadium and accountant tabs (C1-C12), run from the program's start against the
    /// game-server stand-in.</summary>
    public class ClubStadiumAccountantJobTests : AppTest
    {
        // "beer", around Christmas "christmas ale"
        private static readonly string Beer = SharedConsts.BeerOrChristmasAle();

        [Fact]
        public async Task C1_BuyTheFirstStadium()
        {
            // With "ac.c" at 0 the stadium tab offers a purchase instead of the stadium view.
            Server.World["GetClubInfo"]["ac"]["c"] = 0;

            var s = await StartAtAsync("CLUB", "STADIUM");
            Assert.Contains("A stadium is listed for sale in the local newspapers.", s.Texts);
            ServerAnswers("GetClubInfo", c => c["ac"]["c"] = 1);
            s = await App.Tap("PURCHASE STADIUM");

            Assert.Single(Requested("EstablishStadium"));
            Assert.Equal("ElroFenPopupPage", s.Top);
            Assert.Contains("Your club now owns a Stadium!", s.Texts);
            // Tapping the background dismisses the popup and shows the owned stadium with its
            // capacity button.
            s = await App.Tap("(background)");
            Assert.Contains("Riverside Park", s.Texts);
            Assert.Contains("UPGRADE CAPACITY", s.Items.Values);
        }

        [Fact]
        public async Task C2_UpgradeStadiumCapacity()
        {
            var s = await StartAtAsync("CLUB", "STADIUM");
            Assert.Contains("1.54m", s.Texts);
            // The refreshed state has an upgrade in progress. That makes "TIME LEFT" appear and
            // the upgrade button go away.
            ServerAnswers("GetClubInfo", c => { c["ac"]["l"] = true; c["ac"]["k"] = "now+1h"; });
            s = await App.Tap("UPGRADE CAPACITY");

            Assert.Single(Requested("UpgradeStadium"));
            Assert.True(s.Contains("The stadium upgrade work has started!"), s.Text);
            s = await App.WaitFor("TIME LEFT");
            Assert.DoesNotContain("UPGRADE CAPACITY", s.Items.Values);
            Assert.Contains(App.Log, l => l.Contains("Alarm: set #101")); // "Capacity upgrade complete!"
        }

        [Fact]
        public async Task C2_UpgradeStadiumCapacity_RefusedWithoutTheCash()
        {
            // A large "ac.h" makes the upgrade unaffordable. The refusal popup appears and no
            // UpgradeStadium request is sent.
            Server.World["GetClubInfo"]["ac"]["h"] = 9000000;

            await StartAtAsync("CLUB", "STADIUM");
            var s = await App.Tap("UPGRADE CAPACITY");

            Assert.Equal("ElroFenPopupPage", s.Top);
            Assert.Contains("Insufficient funds", s.Texts);
            Assert.Empty(Requested("UpgradeStadium"));
        }

        [Fact]
        public async Task C3_HireExpertsToSpeedUpTheUpgrade()
        {
            var stadium = Server.World["GetClubInfo"]["ac"];
            stadium["c"] = 5;
            stadium["l"] = true;
            stadium["k"] = "now+1h";

            await StartAtAsync("CLUB", "STADIUM");
            var s = await App.Tap("BRING IN SOME EXPERTS");
            // Two taps of "+20 EXPERTS" add up to 40. The hire costs 20 tokens for 140% speed, and
            // the body sends 40.
            await App.Tap("+20 EXPERTS");
            s = await App.Tap("+20 EXPERTS");
            s = await App.Tap("HIRE (20T)");
            Assert.Equal("Cost: 20 tokens", s.LineAfter("Increase upgrade speed to 140%?"));
            s = await App.Tap("YES");

            Assert.Equal(40, (int)Requested("HireMoreStadiumCapacityWorkers").Single()["number"]);
            Assert.True(s.Contains("The newly hired experts have arrived!"), s.Text);
        }

        [Fact]
        public async Task C4_UseAFreeSeatUpgrade()
        {
            Server.World["GetClubInfo"]["ac"]["c"] = 5;
            Server.World["GetClubInfo"]["ez"] = 250;

            await StartAtAsync("CLUB", "STADIUM");
            // After the free upgrade is used, the refreshed 0 under "ez" removes its button.
            ServerAnswers("GetClubInfo", c => c["ez"] = 0);
            var s = await App.Tap("FREE +250 SEATS UPGRADE");

            Assert.Single(Requested("UseFreeSeatUpgrade"));
            Assert.Contains("New seats installed!", s.Texts);
            s = await App.Tap("(background)");
            Assert.Null(s.Find("FREE +250 SEATS UPGRADE"));
        }

        [Fact]
        public async Task C5_UpgradeSeatQuality()
        {
            var s = await StartAtAsync("CLUB", "STADIUM");
            // After the "STADIUM QUALITY" heading and one more text come the current and next
            // multipliers. After the upgrade both move one step, from x1.00/x1.03 to x1.03/x1.06.
            Assert.Equal(new[] { "x1.00", "x1.03" }, s.Texts.SkipWhile(t => t != "STADIUM QUALITY").Skip(2).Take(2));
            ServerAnswers("GetClubInfo", c => c["ac"]["m"] = 2);
            s = await App.Tap("UPGRADE QUALITY");

            Assert.Single(Requested("UpgradeSeatQuality"));
            Assert.True(s.Contains("Quality upgraded!"), s.Text);
            s = await App.WaitFor("x1.06");
            Assert.Equal(new[] { "x1.03", "x1.06" }, s.Texts.SkipWhile(t => t != "STADIUM QUALITY").Skip(2).Take(2));
        }

        [Fact]
        public async Task C6_SetTheTicketPrice()
        {
            var s = await StartAtAsync("CLUB", "STADIUM");
            s = await App.Tap("12");
            Assert.Equal("prompt", s.Top);
            Assert.Contains("Enter a new ticket price", s.Texts);

            ServerAnswers("GetClubInfo", c => c["ac"]["f"] = 40);
            // The 40 typed is sent. The refreshed answer also holds 40, so the old 12 disappears
            // from the items.
            s = await App.Type("(entry)", "40");

            Assert.Equal(40, (int)Requested("SetTicketPrice").Single()["ticketPrice"]);
            Assert.True(s.Contains("New ticket price: 40"), s.Text);
            s = await App.WaitFor("] 40"); // the price, as the server now has it
            Assert.DoesNotContain("12", s.Items.Values);
        }

        [Fact]
        public async Task C6_NudgeTheTicketPriceTo11_CompletesTheTutorialStep()
        {
            await StartAtAsync("CLUB", "STADIUM");
            var s = await App.Tap("minus-square");

            // 12 / 1.005 rounds back to 12: the nudge takes one off instead.
            Assert.Equal(11, (int)Requested("SetTicketPrice").Single()["ticketPrice"]);
            Assert.True(s.Contains("New ticket price: 11"), s.Text);
            // Nudging the price turns off the ticket-price tutorial preference.
            Assert.False((bool)App.Preference("TutorialAdjustTicketPrice"));
        }

        [Fact]
        public async Task C7_AskTheAssistantForATicketPrice()
        {
            await StartAtAsync("CLUB", "STADIUM");
            var s = await App.Tap("ASSISTANT'S RECOMMENDATION");
            Assert.Contains("Pricing recommendation", s.Texts);
            s = await App.Tap("YES");
            s = await App.WaitFor("I recommend a ticket price");

            Assert.Single(Requested("RecommendTicketPrice"));
            // The recommendation quotes 14, and "USE THIS PRICE" sends exactly that value.
            Assert.Contains("around 14\"", s.Text);
            s = await App.Tap("USE THIS PRICE");
            Assert.Equal(14, (int)Requested("SetTicketPrice").Single()["ticketPrice"]);
        }

        [Fact]
        public async Task C8_OfferFreeBeer()
        {
            var s = await StartAtAsync("CLUB", "STADIUM");
            ServerAnswers("GetClubInfo", c => c["ac"]["g"] = true);
            // The button text uses Beer in upper case, so the test matches the app in either
            // season.
            s = await App.Tap($"OFFER FREE {Beer.ToUpper()}");

            Assert.True((bool)Requested("SetFreeBeerState").Single()["isEnabled"]);
            Assert.True(s.Contains($"Free {Beer} now available!!"), s.Text);
            Assert.NotNull((await App.WaitFor($"STOP OFFERING FREE {Beer.ToUpper()}")).Find("STOP OFFERING"));
        }

        [Fact]
        public async Task C9_FindTheOmNomEasterEggMerit()
        {
            var s = await StartAtAsync("CLUB", "STADIUM");
            // The refreshed answer marks the merit as found, so the second tap of the icon sends
            // no new request.
            ServerAnswers("GetClubInfo", c => c["et"] = true);
            s = await App.Tap("beer");

            Assert.Single(Requested("SetOmNomMeritComplete"));
            Assert.Contains("An easter egg merit has been unlocked!", s.Texts);

            // Found once: the icon only says so from then on.
            await App.Tap("(background)");
            s = await App.Tap("beer");
            // The text shown depends on FormulaService.IsChristmas at run time.
            Assert.Contains(FormulaService.IsChristmas() ? "ho ho ho" : "om nom nom", s.Texts);
            Assert.Single(Requested("SetOmNomMeritComplete"));
        }

        [Fact]
        public async Task C10_ClaimDailyFreeTokens()
        {
            var s = await StartAtAsync("CLUB", "ACCOUNT");
            // Starting at "Get", five texts form the offer line, with 10 as the amount.
            Assert.Equal(new[] { "Get", "coins", "10", " for", "free" }, s.Texts.SkipWhile(t => t != "Get").Take(5));
            // The refreshed answer holds 260 and "m2" false. After the popup closes, the token
            // line reads 260 and the "free" text is gone.
            ServerAnswers("GetClubInfo", c => { c["m2"] = false; c["k"] = 260; });
            s = await App.Tap("Get");

            Assert.Single(Requested("ClaimFreeTokens"));
            Assert.Contains("Gained 10 tokens", s.Texts);
            Assert.Contains("More tokens appear in 20 hours.", s.Texts);
            Assert.Contains(App.Log, l => l.Contains("Alarm: set #105")); // "Today's free tokens are ready"
            s = await App.Tap("(background)");
            Assert.Equal("260", s.LineAfter("TOKEN OFFERS"));
            Assert.DoesNotContain("free", s.Texts);
        }

        [Fact]
        public async Task C11_ExchangeTokensForCash()
        {
            var s = await StartAtAsync("CLUB", "ACCOUNT");
            s = await App.Tap("money-bill-alt");
            Assert.Contains("Exchange 25 tokens for 250k?", s.Texts);
            s = await App.Tap("YES");

            // The exchange of 25 tokens for 250k is sent as offer id 1.
            Assert.Equal(1, (int)Requested("BuyCashOffer").Single()["offerId"]);
            Assert.Contains("Gained 250k!", s.Texts);
        }

        [Fact]
        public async Task C11_ExchangeTokensForCash_RefusedWithoutTheTokens()
        {
            // 20 is below the 25 tokens the exchange asks, so it is refused without a request.
            Server.World["GetClubInfo"]["k"] = 20;

            await StartAtAsync("CLUB", "ACCOUNT");
            var s = await App.Tap("money-bill-alt");

            Assert.Contains("Insufficient tokens", s.Texts);
            Assert.Empty(Requested("BuyCashOffer"));
        }

        [Fact]
        public async Task C12_GetAFreePremiumTrial()
        {
            Server.World["GetClubInfo"]["eh"] = true;
            // The answer's "a" of 3 matches the "3 days" in the button and the popup.
            Server.Set("GetFreePremium", "{\"x\":1,\"a\":3}");

            var s = await StartAtAsync("CLUB", "ACCOUNT");
            Assert.DoesNotContain(s.Texts, t => t.StartsWith("Premium active until"));
            ServerAnswers("GetClubInfo", c => { c["eh"] = false; c["dm"] = "now+3d"; });
            s = await App.Tap("Get 3 days of free Premium!");

            Assert.Single(Requested("GetFreePremium"));
            Assert.Contains("Enjoy 3 days of free Premium!", s.Texts);
            // Popups are dismissed one by one until none is left on top, and only then is the base
            // tab read.
            while (s.Top != null)
                s = await App.Tap("(background)");
            Assert.Contains(s.Texts, t => t.StartsWith("Premium active until"));
            Assert.Null(s.Find("Get 3 days of free Premium!"));
        }
    }
}
