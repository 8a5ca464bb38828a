// The host example: does Android's part for the Sidelines app, and no more. It starts MainActivity as Android would
// (on the app's main thread), shows the current screen as text and takes the user's input as lines on standard input:
//   tap N | type N TEXT | enter N | pick N INDEX | slide N VALUE | swipe N left|right | tab NAME | back
//   account NAME | network none|internet | wait SECONDS | quit          (an empty line shows the screen again)
// Shown are the visible texts of the top of the screen (the account chooser, else an open dialog, else the top popup,
// else the current page or tab), in tree order; what can be tapped or typed into is numbered, as [N] at the start of
// a line or [N:text] within one. The notifications on show are listed below and can be tapped. Alarms set through
// AlarmManager fire at their time. After each line the host waits until the screen has settled before showing it.
// Each screen starts with a line "==== <page> ====" and ends with the prompt "> "; lines starting with "!!" are
// exceptions that would end the app on Android.
//
// Settings: SIDELINES_APPDATA or --appdata DIR    the app-data folder (preferences.json), else the user's one
//           SIDELINES_SERVER or --server URL      the game-server stand-in (e.g. http://127.0.0.1:5080): written into
//                                                 the app's settings HubHost and DefaultServerHost before it starts
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Accounts;
using Android.App;
using Android.Content;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Sidelines.Android;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StandIn;
using Activity = Android.App.Activity;
using Page = Xamarin.Forms.Page;
using View = Xamarin.Forms.View;

string Setting(string arg, string env)
{
    var i = Array.IndexOf(args, arg);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable(env);
}

var appData = Setting("--appdata", "SIDELINES_APPDATA");
if (!string.IsNullOrEmpty(appData))
    Environment.SetEnvironmentVariable("SIDELINES_APPDATA", Path.GetFullPath(appData));
var server = Setting("--server", "SIDELINES_SERVER")?.TrimEnd('/');
if (!string.IsNullOrEmpty(server))
{
    // A stored game server that was the stand-in of an earlier run moves along with it.
    if (Preferences.Get("GameServerId", "") == Preferences.Get("HubHost", "") && Preferences.Get("GameServerId", "") != "")
        Preferences.Set("GameServerId", server);
    Preferences.Set("HubHost", server);
    Preferences.Set("DefaultServerHost", server);
}
else if (!Preferences.ContainsKey("HubHost") || !Preferences.ContainsKey("DefaultServerHost"))
{
    Console.Error.WriteLine("Give the game server's address: SIDELINES_SERVER=http://127.0.0.1:<port> or --server <url>.");
    return 2;
}

var events = new List<string>();
HostLog.Written += line =>
{
    if (line.StartsWith("unhandled exception on the main thread"))
        lock (events) events.Add("!! " + line.Split('\n')[0].Trim());
    else if (line.StartsWith("Toast: "))
        lock (events) events.Add("(toast) " + line.Substring(7));
};

// The app's requests in flight (the screen is not settled while one is on its way).
var requests = 0;
DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
{
    if (listener.Name == "HttpHandlerDiagnosticListener")
        listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref requests);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref requests);
        }));
}));

var interactive = !Console.IsInputRedirected;
Screen shown = null;

void Show(Screen screen)
{
    shown = screen;
    List<string> happened;
    lock (events) { happened = events.ToList(); events.Clear(); }
    Console.Write(screen.Text + string.Concat(happened.Select(e => e + "\n")) + "> ");
    Console.Out.Flush();
}

// Runs on the main thread; an exception escaping it would end the app on Android.
async Task Run(Action action)
{
    try { await MainLoop.InvokeAsync(action); }
    catch (Exception e) { lock (events) events.Add("!! exception: " + e.ToString().Split('\n')[0].Trim()); }
}

// The alarms that are due go off (a broadcast is received on the main thread).
Task FireAlarms() => AlarmManager.Pending.Count > 0 && AlarmManager.Pending[0].Time <= DateTime.UtcNow
    ? Run(() => AlarmManager.FireDue(DateTime.UtcNow)) : Task.CompletedTask;

async Task Wait(double seconds)
{
    var until = DateTime.UtcNow.AddSeconds(seconds);
    while (DateTime.UtcNow < until)
    {
        await FireAlarms();
        await Task.Delay(TimeSpan.FromMilliseconds(Math.Min(100, Math.Max(1, (until - DateTime.UtcNow).TotalMilliseconds))));
    }
}

// The screen has settled when for half a second it has not changed (but for its numbers: clocks and countdowns tick
// on), no request was on its way and the program was mostly idle; at most 10 s in all.
async Task<Screen> Settled()
{
    var watch = Stopwatch.StartNew();
    var screen = await MainLoop.InvokeAsync(Screen.Render);
    var (shape, since, cpu, wall) = (Regex.Replace(screen.Text, @"\d+", "#"), watch.Elapsed, Cpu(), watch.Elapsed);
    while (watch.Elapsed - since < TimeSpan.FromSeconds(0.5) && watch.Elapsed < TimeSpan.FromSeconds(10) && Activity.Current != null)
    {
        await Wait(0.05);
        screen = await MainLoop.InvokeAsync(Screen.Render);
        var busy = (Cpu() - cpu) / (watch.Elapsed - wall) > 0.3;
        (cpu, wall) = (Cpu(), watch.Elapsed);
        var newShape = Regex.Replace(screen.Text, @"\d+", "#");
        if (newShape != shape || Volatile.Read(ref requests) > 0 || busy)
            (shape, since) = (newShape, watch.Elapsed);
    }
    return screen;
}

static TimeSpan Cpu()
{
    using var process = Process.GetCurrentProcess();
    return process.TotalProcessorTime;
}

// Android starts the app: the launcher activity is created on the main thread; the screen right after OnCreate
// comes first.
Screen launched = null;
await Run(() =>
{
    Android.App.Application.Context.StartActivity(new Intent(Android.App.Application.Context, typeof(MainActivity)));
    launched = Screen.Render();
});
Console.Write(launched?.Text);
Show(await Settled());

var input = Task.Run(Console.ReadLine);
while (Activity.Current != null)
{
    while (!input.IsCompleted && Activity.Current != null)
    {
        await FireAlarms();
        await Task.WhenAny(input, Task.Delay(100));
    }
    if (Activity.Current == null)
        break;
    var line = (await input)?.Trim();
    if (line == null || line == "quit")
    {
        if (!interactive) Console.WriteLine(line ?? "");
        return 0;
    }
    if (!interactive)
        Console.WriteLine(line);
    input = Task.Run(Console.ReadLine);
    var error = await Do(line);
    if (error != null)
        lock (events) events.Add("?? " + error);
    if (Activity.Current != null)
        Show(await Settled());
}

lock (events) events.ForEach(e => Console.WriteLine(e));
Console.WriteLine("==== the app has closed ====");
return 0;

// Carries out one line; answers what was wrong with it, or null.
async Task<string> Do(string line)
{
    var m = Regex.Match(line, @"^(\w+)(?:\s+(\S+))?(?:\s+(.*))?$");
    var (command, first, rest) = (m.Groups[1].Value.ToLowerInvariant(), m.Groups[2].Value, m.Groups[3].Value);
    var whole = (first + " " + rest).Trim();
    object target = null;
    if (int.TryParse(first, out var n) && shown != null && n >= 1 && n <= shown.Items.Count)
        target = shown.Items[n - 1];
    double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var number);
    switch (command)
    {
        case "":
            return null;
        case "wait" when double.TryParse(first, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds):
            await Wait(seconds);
            return null;
        case "back":
            await Run(Back);
            return null;
        case "account":
            var chooser = Activity.Requests.FirstOrDefault(r => r.Intent.Action == AccountManager.ActionChooseAccount);
            if (chooser == null || whole == "") return "no account is asked for";
            await Run(() => chooser.Answer(Result.Ok, new Intent().PutExtra(AccountManager.KeyAccountName, whole)));
            return null;
        case "network" when Enum.TryParse<NetworkAccess>(first, true, out var access):
            await Run(() => Connectivity.Change(access));
            return null;
        case "tab":
            var tabs = await MainLoop.InvokeAsync(() => HostScreen.CurrentPage as TabbedPage);
            var tab = tabs?.Children.FirstOrDefault(p => string.Equals(p.Title?.Trim(), whole, StringComparison.OrdinalIgnoreCase));
            if (tab == null) return "no tab " + whole;
            await Run(() => tabs.CurrentPage = tab);
            return null;
    }
    if (!new[] { "tap", "type", "enter", "pick", "slide", "swipe" }.Contains(command))
        return $"unknown line \"{line}\" (tap N, type N TEXT, enter N, pick N INDEX, slide N VALUE, swipe N left|right, tab NAME, back, account NAME, network none|internet, wait SECONDS, quit)";
    if (target == null)
        return $"no item {first} on the screen ({line})";
    switch (command, target)
    {
        case ("tap", HostDialogChoice c): await Run(() => c.Dialog.Answer(c.Choice)); break;
        case ("tap", Tab t): await Run(() => t.Tabs.CurrentPage = t.Page); break;
        case ("tap", Notice notice): await Run(() => NotificationManager.Tap(notice.Id)); break;
        case ("tap", PopupBackground b): await Run(b.Popup.SendBackgroundClick); break;
        case ("tap", CheckBox box): await Run(() => box.IsChecked = !box.IsChecked); break;
        case ("tap", RadioButton radio): await Run(() => radio.IsChecked = true); break;
        case ("tap", Entry entry): await Run(() => entry.Focus()); break;
        case ("tap", View): break;
        case ("tap", Span span): await Run(() => Tap(span, span.GestureRecognizers)); break;
        case ("type", Entry entry): await Run(() => entry.Text = rest); break;
        case ("type", HostDialogPrompt p): await Run(() => p.Dialog.Answer(rest)); break;
        case ("enter", Entry entry): await Run(entry.SendCompleted); break;
        case ("pick", Picker picker): await Run(() => picker.SelectedIndex = (int)number); break;
        case ("slide", Slider slider): await Run(() => { slider.Value = number; slider.SendDragCompleted(); }); break;
        case ("swipe", View view) when Enum.TryParse<SwipeDirection>(rest, true, out var direction):
            await Run(() => { foreach (var s in view.GestureRecognizers.OfType<SwipeGestureRecognizer>().ToList()) s.SendSwiped(view, direction); });
            break;
        default: return $"cannot {command} item {first} ({line})";
    }
    if (command == "tap" && target is View tapped)
        await Run(() => Tap(tapped, tapped.GestureRecognizers));
    return null;
}

static void Tap(Element element, IList<IGestureRecognizer> recognizers)
{
    foreach (var t in recognizers.OfType<TapGestureRecognizer>().ToList())
        t.SendTapped(element);
}

// Android's back button: the account chooser, else an open dialog, else the top popup, else the page gets it.
static void Back()
{
    var request = Activity.Requests.LastOrDefault();
    var dialog = HostDialogs.Open.LastOrDefault(d => d.Kind != "loading");
    if (request != null)
        request.Answer(Result.Canceled, null);
    else if (dialog != null)
        dialog.Answer(null);
    else if (!Rg.Plugins.Popup.Popup.SendBackPressed() && HostScreen.CurrentPage?.SendBackButtonPressed() != true)
        HostLog.Write("Back: not handled by the app");
}

sealed record HostDialogChoice(HostDialog Dialog, string Choice);
sealed record HostDialogPrompt(HostDialog Dialog);
sealed record Tab(TabbedPage Tabs, Page Page);
sealed record Notice(int Id);
sealed record PopupBackground(PopupPage Popup);

sealed class Observer<T>(Action<T> next) : IObserver<T>
{
    public void OnNext(T value) => next(value);
    public void OnError(Exception error) { }
    public void OnCompleted() { }
}

/// <summary>The screen as text, with the items that can be tapped or typed into (item N at index N-1).</summary>
sealed class Screen
{
    private readonly StringBuilder _text = new StringBuilder();
    private string _prefix = "";

    public string Text => _text.ToString();
    public List<object> Items { get; } = new List<object>();

    private int Add(object item)
    {
        Items.Add(item);
        return Items.Count;
    }

    private void Line(string text)
    {
        foreach (var part in text.Replace("\r", "").Split('\n').Select(p => p.TrimEnd()).Where(p => p.Length > 0))
        {
            _text.Append(_prefix).Append(part).Append('\n');
            _prefix = "";
        }
    }

    /// <summary>Runs on the main thread.</summary>
    public static Screen Render()
    {
        var screen = new Screen();
        var page = HostScreen.CurrentPage;
        var tabs = page as TabbedPage;
        var shownPage = tabs?.CurrentPage ?? page;
        var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
        var dialogs = HostDialogs.Open;
        var dialog = dialogs.FirstOrDefault(d => d.Kind != "loading");
        var request = Activity.Requests.LastOrDefault();
        var top = request != null ? "account chooser" : dialog != null ? dialog.Kind : popup?.GetType().Name;
        screen._text.Append($"==== {shownPage?.GetType().Name ?? "(no page)"}{(top != null ? " > " + top : "")} ====\n");
        foreach (var loading in dialogs.Where(d => d.Kind == "loading"))
            screen.Line($"(loading) {loading.Title}");
        if (request != null)
        {
            screen.Line(request.Intent.GetStringExtra(AccountManager.KeyDescription) ?? request.Intent.Action);
            screen.Line("(answer with: account NAME, or back)");
        }
        else if (dialog != null)
        {
            screen.Line(string.Join("\n", new[] { dialog.Title, dialog.Message }.Where(t => !string.IsNullOrEmpty(t))));
            if (dialog.Kind == "prompt")
            {
                screen.Line($"[{screen.Add(new HostDialogPrompt(dialog))}] (entry) {dialog.InitialText}");
                screen.Line($"[{screen.Add(new HostDialogChoice(dialog, null))}] Cancel");
            }
            foreach (var choice in dialog.Choices)
                screen.Line($"[{screen.Add(new HostDialogChoice(dialog, choice))}] {choice}");
        }
        else if (popup != null)
        {
            screen.Walk(popup, true);
            screen.Line($"[{screen.Add(new PopupBackground(popup))}] (background)");
        }
        else if (shownPage != null)
        {
            if (tabs != null)
                screen.Line("Tabs: " + string.Join(" ", tabs.Children.Select(p =>
                    $"[{screen.Add(new Tab(tabs, p))}:{p.Title}]{(p == tabs.CurrentPage ? "*" : "")}")));
            screen.Walk(shownPage, true);
        }
        var notices = NotificationManager.Shown;
        if (notices.Count > 0)
        {
            screen.Line("---- notifications ----");
            foreach (var (id, notice) in notices)
                screen.Line($"[{screen.Add(new Notice(id))}] {notice.Title}: {notice.Text}");
        }
        return screen;
    }

    private void Walk(Element element, bool enabled)
    {
        if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity <= 0))
            return;
        if (element is VisualElement v)
            enabled &= v.IsEnabled && !v.InputTransparent;
        var view = element as View;
        var numbered = enabled && (view is Entry || view is Picker || view is Slider || view is CheckBox || view is RadioButton
            || view?.GestureRecognizers.Any(g => g is TapGestureRecognizer || g is SwipeGestureRecognizer) == true);
        var mark = numbered ? $"[{Add(view)}] " : null;
        _prefix += mark;
        switch (element)
        {
            case Label label:
                var text = label.FormattedText == null ? label.Text
                    : string.Concat(label.FormattedText.Spans.Select(s => enabled && s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
                        ? $"[{Add(s)}:{s.Text}]" : s.Text));
                Line(label.TextTransform == TextTransform.Uppercase ? text?.ToUpperInvariant() ?? "" : text ?? "");
                break;
            case Entry entry:
                Line($"(entry{(string.IsNullOrEmpty(entry.Placeholder) ? "" : " \"" + entry.Placeholder + "\"")}) {entry.Text}");
                break;
            case Picker picker:
                Line($"(picker{(string.IsNullOrEmpty(picker.Title) ? "" : " \"" + picker.Title + "\"")}) "
                     + string.Join(" | ", picker.Items.Select((item, i) => $"{i}={item}{(i == picker.SelectedIndex ? "*" : "")}")));
                break;
            case Slider slider:
                Line($"(slider {slider.Minimum:0.##}..{slider.Maximum:0.##}) {slider.Value:0.##}");
                break;
            case CheckBox box:
                Line(box.IsChecked ? "(checkbox) [x]" : "(checkbox) [ ]");
                break;
            case RadioButton radio:
                Line(radio.IsChecked ? "(radio) (o)" : "(radio) ( )");
                break;
        }
        if (element is not Label)
            foreach (var child in element.LogicalChildren.Where(c => c != null && c is not GestureRecognizer))
                Walk(child, enabled);
        // Nothing to read in it (an icon): its image names it.
        if (mark != null && _prefix.EndsWith(mark))
            Line(((element as Image)?.Source as FileImageSource)?.File ?? ((element as ImageButton)?.Source as FileImageSource)?.File ?? "(tap area)");
    }
}
