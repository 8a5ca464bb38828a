using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

namespace Sidelines.Tests.Harness
{
    /// <summary>The tests that run the app: one at a time (each starts its own host program and stand-in server).</summary>
    [CollectionDefinition("App")]
    public sealed class AppCollection
    {
    }

    /// <summary>Base of a test through the program as joined: a fresh game-server stand-in (the default world, which a
    /// test may change with Server.Set before or while the app runs) and, once started, the app run the host's way.</summary>
    [Collection("App")]
    public abstract class AppTest : IAsyncLifetime
    {
        protected GameServerStandIn Server { get; private set; }

        protected HostedApp App { get; private set; }

        /// <summary>Starts the app against the server (a known manager unless <paramref name="knownManager"/> is
        /// false) and answers its first settled screen.</summary>
        protected async Task<Screen> StartAppAsync(bool knownManager = true, IDictionary<string, object> preferences = null)
        {
            App = await HostedApp.StartAsync(Server, knownManager, preferences);
            return App.Screen;
        }

        /// <summary>The bodies of the requests the server got for the endpoint (or hub path), oldest first.</summary>
        protected List<JsonObject> Requested(string endpoint)
            => Server.Requests.Where(r => r.Endpoint == endpoint).Select(r => r.Json).ToList();

        public async Task InitializeAsync() => Server = await GameServerStandIn.StartAsync();

        public async Task DisposeAsync()
        {
            if (App != null)
                await App.DisposeAsync();
            await Server.DisposeAsync();
        }
    }
}
