using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Sidelines.Tests.Harness
{
    /// <summary>The app run the host's way: the host program (stubs/Sidelines.Host) as a child process with its own
    /// app-data folder, pointed at a game-server stand-in, driven through its standard input and output.
    /// Every step answers the settled screen that follows it; a screen reporting an exception on the main thread
    /// ("!!") or a refused line ("??") fails the step.</summary>
    public sealed class HostedApp : IAsyncDisposable
    {
        public static readonly Guid ManagerId = new Guid("7d2c1f5e-1111-4a3b-9c2d-000000000001");
        public const string Email = "manager@example.com";
        private static readonly TimeSpan StepTimeout = TimeSpan.FromSeconds(45);

        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();
        private readonly List<string> _log = new List<string>();
        private readonly List<Screen> _screens = new List<Screen>();
        private int _consumed;
        private volatile bool _outputEnded;

        private HostedApp(Process process, string appData)
        {
            _process = process;
            AppData = appData;
        }

        /// <summary>The app's app-data folder (preferences.json).</summary>
        public string AppData { get; }

        /// <summary>The screen shown now (the last one printed).</summary>
        public Screen Screen => _screens.Last();

        /// <summary>Every screen printed so far, the first one (right after OnCreate) included.</summary>
        public IReadOnlyList<Screen> Screens => _screens;

        /// <summary>The stand-ins' log (the host's standard error), e.g. "[log] Toast: ...".</summary>
        public IReadOnlyList<string> Log { get { lock (_log) return _log.ToList(); } }

        /// <summary>Starts the host program against the server. A known manager (the default) is seeded into a fresh
        /// app-data folder: ManagerId, AccountEmail and the server as its ServerHost; else the app starts as a new
        /// install. <paramref name="preferences"/> adds or replaces preferences (key → value) before the start.</summary>
        public static async Task<HostedApp> StartAsync(GameServerStandIn server, bool knownManager = true,
            IDictionary<string, object> preferences = null)
        {
            var appData = Path.Combine(Path.GetTempPath(), "sidelines-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(appData);
            var prefs = new JsonObject();
            if (knownManager)
            {
                prefs["ManagerId"] = ManagerId.ToString();
                prefs["AccountEmail"] = Email;
                prefs["GameServerId"] = server.Address;
            }
            // Applied after the seeded keys, so a test's preferences replace them.
            foreach (var (key, value) in preferences ?? new Dictionary<string, object>())
                prefs[key] = JsonValue.Create(value);
            File.WriteAllText(Path.Combine(appData, "preferences.json"), prefs.ToJsonString());

            // The host program from the tests' output, run with the tests' dependencies (which hold its own).
            var tests = typeof(HostedApp).Assembly.Location;
            // DOTNET_HOST_PATH when set; else this process if it is itself dotnet; else "dotnet"
            // from the PATH.
            var dotnet = Environment.GetEnvironmentVariable("DOTNET_HOST_PATH")
                ?? (Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet" ? Environment.ProcessPath : "dotnet");
            var start = new ProcessStartInfo(dotnet)
            {
                ArgumentList =
                {
                    "exec", "--runtimeconfig", Path.ChangeExtension(tests, ".runtimeconfig.json"),
                    "--depsfile", Path.ChangeExtension(tests, ".deps.json"), Path.Combine(AppContext.BaseDirectory, "Sidelines.Host.dll")
                },
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
                UseShellExecute = false,
                WorkingDirectory = appData,
            };
            start.Environment["SIDELINES_APPDATA"] = appData;
            start.Environment["SIDELINES_SERVER"] = server.Address;
            start.Environment["DOTNET_TieredCompilation"] = "0"; // as the host's own settings have it
            var app = new HostedApp(Process.Start(start), appData);
            // Standard error arrives on another thread, so the list is locked here and where Log
            // copies it; null Data marks the stream's end.
            app._process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (app._log) app._log.Add(e.Data); };
            app._process.BeginErrorReadLine();
            // Runs in the background for the host's whole life and sets _outputEnded when the
            // output closes.
            _ = app.ReadOutputAsync();
            try
            {
                // A host that prints no first screen is disposed, so no child process or app-data
                // folder outlives the failed start.
                await app.NextAsync("start");
            }
            catch
            {
                await app.DisposeAsync();
                throw;
            }
            return app;
        }

        /// <summary>Sends one line to the host (tap N, type N TEXT, enter N, pick N INDEX, slide N VALUE,
        /// swipe N left|right, tab NAME, back, account NAME, wait SECONDS) and answers the settled screen after it.</summary>
        public async Task<Screen> Do(string line)
        {
            await _process.StandardInput.WriteLineAsync(line);
            // Flushed so the host gets the line now; otherwise the wait for the next prompt could
            // time out.
            await _process.StandardInput.FlushAsync();
            return await NextAsync(line);
        }

        /// <summary>Taps the item whose text is (else contains) <paramref name="text"/>.</summary>
        public Task<Screen> Tap(string text) => Do($"tap {Item(text)}");

        /// <summary>Types into the entry whose text or placeholder is (else contains) <paramref name="entry"/>.</summary>
        public Task<Screen> Type(string entry, string text) => Do($"type {Item(entry)} {text}");

        public Task<Screen> Back() => Do("back");

        /// <summary>Switches the shown tab container to its tab titled <paramref name="title"/> (e.g. "LEAGUE").</summary>
        public Task<Screen> Tab(string title) => Do($"tab {title}");

        /// <summary>Answers the account chooser with the account <paramref name="name"/>.</summary>
        public Task<Screen> Account(string name) => Do($"account {name}");

        /// <summary>Waits (in short steps) until the screen contains <paramref name="text"/> (the header included, so
        /// a page's class name works too); fails after <paramref name="seconds"/>.</summary>
        public async Task<Screen> WaitFor(string text, double seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            while (!Screen.Contains(text))
            {
                // Each poll is a full "wait 0.3" step, so the screens in between are recorded and
                // an error on any of them fails the wait at once.
                if (watch.Elapsed.TotalSeconds > seconds || _process.HasExited)
                    throw Failure($"\"{text}\" did not show within {seconds} s");
                await Do("wait 0.3");
            }
            return Screen;
        }

        /// <summary>The number of the item on the current screen whose text is (else contains) <paramref name="text"/>.</summary>
        public int Item(string text) => Screen.Find(text) ?? throw Failure($"no item \"{text}\" on the screen");

        /// <summary>A preference as the app has stored it now (null when unset).</summary>
        public JsonNode Preference(string key)
            => (JsonNode.Parse(File.ReadAllText(Path.Combine(AppData, "preferences.json"))) as JsonObject)?[key];

        /// <summary>True once the app has closed (its activity finished) and the host has ended.</summary>
        public bool HasExited => _process.HasExited;

        public async ValueTask DisposeAsync()
        {
            try
            {
                // The IOException catch covers a host that exits between this check and the write.
                if (!_process.HasExited)
                {
                    await _process.StandardInput.WriteLineAsync("quit");
                    _process.StandardInput.Close();
                }
            }
            catch (IOException)
            {
            }
            // After 5 s the host and any processes it started are killed.
            if (!_process.WaitForExit(5000))
                _process.Kill(true);
            _process.Dispose();
            // A folder still in use is left behind rather than failing the cleanup.
            try { Directory.Delete(AppData, true); } catch (IOException) { }
        }

        private async Task ReadOutputAsync()
        {
            var buffer = new char[8192];
            int n;
            // Raw chunks, not lines: the prompt "> " has no newline, so a line read would block on
            // it.
            while ((n = await _process.StandardOutput.ReadAsync(buffer, 0, buffer.Length)) > 0)
                lock (_output) _output.Append(buffer, 0, n);
            _outputEnded = true;
        }

        // Waits for the host's next prompt (or its end) and takes in the screens printed before it.
        private async Task<Screen> NextAsync(string step)
        {
            var watch = Stopwatch.StartNew();
            string chunk = null;
            while (chunk == null)
            {
                // Read before the buffer: the flag is set only after the last append, so when it
                // is true the buffer already holds everything.
                var ended = _outputEnded;
                lock (_output)
                {
                    var text = _output.ToString();
                    // Only new text counts, so a prompt already taken is not taken again; "> "
                    // alone is the first prompt with nothing printed before it.
                    var done = text.Length > _consumed && (text.EndsWith("\n> ") || text == "> ");
                    // Once output has ended, whatever is left is taken even without a prompt, so
                    // the host's last screens are still checked.
                    if (done || (ended && text.Length > _consumed))
                    {
                        chunk = text.Substring(_consumed);
                        _consumed = text.Length;
                    }
                }
                if (chunk == null && (watch.Elapsed > StepTimeout || ended))
                    throw Failure(ended ? $"the host ended after \"{step}\"" : $"no screen within {StepTimeout.TotalSeconds} s after \"{step}\"");
                if (chunk == null)
                    await Task.Delay(20);
            }
            // Each screen starts at a "====" header line; text before the first header is dropped.
            var starts = chunk.Split('\n').Select((l, i) => (l, i)).Where(x => x.l.StartsWith("==== ")).Select(x => x.i).ToList();
            var lines = chunk.Split('\n');
            for (var k = 0; k < starts.Count; k++)
            {
                var end = k + 1 < starts.Count ? starts[k + 1] : lines.Length;
                var text = string.Join("\n", lines.Skip(starts[k]).Take(end - starts[k]));
                // The next prompt's "> " is cut off the last screen.
                _screens.Add(new Screen(text.EndsWith("> ") ? text.Substring(0, text.Length - 2) : text));
            }
            if (starts.Count == 0)
                throw Failure($"no screen after \"{step}\"");
            // Only this step's screens are checked, so an error shown earlier does not fail every
            // later step.
            var errors = _screens.Skip(_screens.Count - starts.Count).SelectMany(s => s.Errors).ToList();
            if (errors.Count > 0)
                throw Failure($"after \"{step}\": {string.Join("; ", errors)}");
            return Screen;
        }

        private Exception Failure(string what)
        {
            var log = Log;
            // Only the last 40 log lines keep the message short; the screen part reads "(none)"
            // before any screen.
            return new InvalidOperationException($"{what}\n--- screen ---\n{(_screens.Count > 0 ? Screen.Text : "(none)")}\n"
                + $"--- log (last 40 lines) ---\n{string.Join("\n", log.Skip(Math.Max(0, log.Count - 40)))}");
        }
    }
}
