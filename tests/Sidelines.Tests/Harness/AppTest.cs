using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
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

        /// <summary>Starts the app (see StartAppAsync) and waits for Home; then, when <paramref name="tab"/> is named,
        /// switches Home to that tab (e.g. "LEAGUE").</summary>
        protected async Task<Screen> StartAtHomeAsync(string tab = null, IDictionary<string, object> preferences = null)
        {
            await StartAppAsync(preferences: preferences);
            // Home is recognised by its page header line.
            var s = await App.WaitFor("==== HomeTabOverview");
            return tab == null ? s : await App.Tab(tab);
        }

        /// <summary>Starts the app, waits until Home shows the item <paramref name="item"/> (a menu entry, a widget's
        /// icon) and taps it; then, when <paramref name="tab"/> is named, switches to that tab.</summary>
        protected async Task<Screen> StartAtAsync(string item, string tab = null, IDictionary<string, object> preferences = null)
        {
            await StartAppAsync(preferences: preferences);
            // "] " + item matches the item's own "[N] text" line rather than any text that
            // contains the name.
            await App.WaitFor("] " + item);
            var s = await App.Tap(item);
            return tab == null ? s : await App.Tab(tab);
        }

        /// <summary>From now on the server answers the endpoint with its current entry changed so (the app may be running).</summary>
        protected void ServerAnswers(string endpoint, Action<JsonNode> change)
        {
            // The change is made on a deep copy and handed over as JSON text; the world entry is
            // replaced only through Server.Set.
            var entry = Server.World[endpoint].DeepClone();
            change(entry);
            Server.Set(endpoint, entry.ToJsonString());
        }

        /// <summary>The bodies of the requests the server got for the endpoint (or hub path), oldest first.</summary>
        protected List<JsonObject> Requested(string endpoint)
            => Server.Requests.Where(r => r.Endpoint == endpoint).Select(r => r.Json).ToList();

        /// <summary>The endpoints the server was asked for from the first request to <paramref name="endpoint"/> on.</summary>
        protected List<string> RequestedSince(string endpoint)
        {
            var endpoints = Server.Requests.Select(r => r.Endpoint).ToList();
            // IndexOf gives -1 when the endpoint was never asked for; Skip(-1) skips nothing, so
            // then every endpoint is returned.
            return endpoints.Skip(endpoints.IndexOf(endpoint)).ToList();
        }

        /// <summary>The check box in front of an option's label (on the line before it): its number, null when it is disabled.</summary>
        protected int? CheckBox(string label)
        {
            var lines = App.Screen.Lines.ToList();
            var i = lines.FindIndex(l => l.Contains(label));
            // i > 0 also rules out a label on the first line, which has no line before it.
            Assert.True(i > 0 && lines[i - 1].Contains("(checkbox)"), $"no check box for \"{label}\"\n{App.Screen.Text}");
            var number = Regex.Match(lines[i - 1], @"^\[(\d+)\]");
            // A box printed without a "[N]" prefix counts as disabled and gives null.
            return number.Success ? int.Parse(number.Groups[1].Value) : null;
        }

        /// <summary>Taps the check box in front of the option's label.</summary>
        protected Task<Screen> Toggle(string label) => App.Do($"tap {CheckBox(label)}");

        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own freshly started server.
        /// </summary>
        public async Task InitializeAsync() => Server = await GameServerStandIn.StartAsync();

        public async Task DisposeAsync()
        {
            // App stays null when a test never started it; the app is closed first, while the
            // server it talks to still runs.
            if (App != null)
                await App.DisposeAsync();
            await Server.DisposeAsync();
        }
    }
}
