/*
 * Tests the app's startup by preparing responses on Server, calling StartAppAsync and then
 * checking the screens recorded in App.Screens and the requests recorded by Server. Server data
 * has to be set before StartAppAsync because the app asks for it while starting. WaitFor waits
 * until a matching screen appears, and Requested gives the bodies sent to one endpoint.
 */
using System.Linq;
using System.Threading.Tasks;
using Sidelines.Tests.Harness;
using Xunit;

namespace Sidelines.Tests
{
    /// <summary>The program's start, run the host's way against the game-server stand-in (B1, B2, B7).</summary>
    public class StartTests : AppTest
    {
        [Fact]
        public async Task StartShowsInitPageThenThePageItRoutesTo()
        {
            await StartAppAsync();

            // Screens[0] is the first screen recorded, so InitPage must come before any routing.
            var first = App.Screens[0];
            Assert.Equal("InitPage", first.Page);
            Assert.True(first.Contains("SIDELINES") && first.Contains("Establishing connection"), first.Text);
            Assert.Equal("HomeTabOverview", (await App.WaitFor("==== HomeTabOverview")).Page);
        }

        [Fact]
        public async Task KnownManagerBootsToHomeWithTheServersClub()
        {
            // These keys are filled in before start so the home screen shows this club.
            var club = Server.World["GetClubInfo"];
            club["a"] = "Dana Whitfield";
            club["b"] = "Kestrel Borough";
            club["j"] = 3250000;
            club["dc"] = 0;
            club["k"] = 777;

            await StartAppAsync();
            var home = await App.WaitFor("==== HomeTabOverview");

            // The value 3250000 from key "j" is expected to show as "3.25m".
            Assert.Contains("3.25m", home.Texts);
            Assert.Contains("777", home.Texts);
            // The header shows the manager's and the team's name in turn.
            foreach (var name in new[] { "Dana Whitfield", "Kestrel Borough" })
                if (!App.Screens.Any(s => s.Page == "HomeTabOverview" && s.Contains(name)))
                    await App.WaitFor(name);
            // Single() fails unless GetStartPackage was requested exactly once.
            Assert.Equal(HostedApp.ManagerId.ToString(), (string)Requested("GetStartPackage").Single()["managerId"]);
            Assert.Equal(HostedApp.Email, (string)Requested("GetInitData").Single()["email"]);
            var endpoints = Server.Requests.Select(r => r.Endpoint).ToList();
            // Init data must be requested before the start package, and the failure message lists
            // the full call order.
            Assert.True(endpoints.IndexOf("GetInitData") < endpoints.IndexOf("GetStartPackage"), string.Join(", ", endpoints));
        }

        [Fact]
        public async Task ServerInMaintenanceLeadsToTheMaintenancePage()
        {
            const string maintenance = "{\"x\":270,\"z\":{\"a\":\"Patching the match engine\",\"b\":\"date:now+20m\"}}";
            // Both endpoints return the same body, so maintenance is reported whichever one the
            // app calls.
            Server.Set("GetStartPackage", maintenance);
            Server.Set("GetIsMaintenance", maintenance);

            await StartAppAsync();
            var screen = await App.WaitFor("==== MaintenancePage");

            Assert.Contains("Patching the match engine", screen.Texts);
            Assert.DoesNotContain(App.Screens, s => s.Page == "HomeTabOverview");
        }

        [Fact]
        public async Task NewInstallGoesThroughTheAccountChooserAndTheHubToTheServer()
        {
            // With knownManager false, startup stops at the account chooser.
            var chooser = await StartAppAsync(knownManager: false);
            Assert.Equal(("UnknownManagerPage", "account chooser"), (chooser.Page, chooser.Top));

            var next = await App.Account("newbie@example.com");

            Assert.Equal("newbie@example.com", (string)Requested("account/getserverhost").Single()["email"]);
            Assert.Equal("newbie@example.com", (string)Requested("ForgotManagerId").Single()["email"]);
            // The server address found for the e-mail is saved as the GameServerId preference.
            Assert.Equal(Server.Address, (string)App.Preference("GameServerId"));
            Assert.Equal(("UnknownManagerPage", null), (next.Page, next.Top));
            Assert.True(next.Contains("A code has been e-mailed to you"), next.Text);
            Assert.NotNull(next.Find("Click this box and enter the code"));
        }
    }
}
