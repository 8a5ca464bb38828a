// Stands in for the Sidelines game server and its hub, so that the app can run here; no game rules live in it.
//
// POST /api/<endpoint> (body JSON, gzip-compressed when Content-Encoding says so) answers the JSON that the data
// file holds under <endpoint>, else {"x":1} (result code 1 = success). The hub's calls are answered too:
// GET /gameservers lists this server itself, POST /account/getserverhost names this server as the account's host,
// POST /account/getreferralcodeinfo answers this server; a data file entry under the path ("gameservers",
// "account/getserverhost", "account/getreferralcodeinfo") takes the place of these answers or adds to them.
// Every request is printed on one line: method, path and body, and kept in GameServerStandIn.Requests.
//
// Run:       dotnet run --project stubs/GameServer -- [--port 5080] [--data world.json]
// Settings:  --port or SIDELINES_SERVER_PORT   port on 127.0.0.1 (default 5080; 0 takes a free one)
//            --data or SIDELINES_SERVER_DATA   data file (default world.json beside the program)
// The app is pointed at it by its preferences ServerHost and HubHost, both http://127.0.0.1:<port>.
// In a test's own process: await GameServerStandIn.StartAsync(port, dataFile) (port 0 takes a free one); World's
// entries may be changed (Set) while it runs.
//
// In the data file a string value stands for something else when it reads:
//   "$Name"            the top-level entry Name          "zip:$Name"   that entry zipped as ZippedJsonVm carries it
//   "$Name[field]"     the member of the entry Name that the request's field names (null when it has none)
//   "now", "now+2h"    .NET UTC ticks at answer time (s, m, h, d; + or -)   "date:now-1d"  the same as a date
//   "req:field"        the request's field               "reqjson:field"  the request's field as a JSON string

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

string Setting(string arg, string env, string fallback)
{
    var i = Array.IndexOf(args, arg);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable(env) ?? fallback;
}

var server = await GameServerStandIn.StartAsync(int.Parse(Setting("--port", "SIDELINES_SERVER_PORT", "5080")),
    Setting("--data", "SIDELINES_SERVER_DATA", Path.Combine(AppContext.BaseDirectory, "world.json")), Console.Out);
Console.WriteLine("Game server stand-in listening on " + server.Address);
await server.WaitForShutdownAsync();

/// <summary>A request the stand-in got: its endpoint ("GetInitData", or the hub's "gameservers",
/// "account/getserverhost", ...) and its body.</summary>
public sealed record StandInRequest(string Endpoint, string Body)
{
    public JsonObject Json => (string.IsNullOrEmpty(Body) ? null : JsonNode.Parse(Body)) as JsonObject ?? new JsonObject();
}

public sealed class GameServerStandIn : IAsyncDisposable
{
    private readonly JsonSerializerOptions plainJson = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    private readonly List<StandInRequest> requests = new List<StandInRequest>();
    private readonly JsonObject world;
    private readonly WebApplication app;
    private readonly TextWriter output;
    private string self;

    /// <summary>Starts the stand-in on the port (0: a free one) with the data file (null: world.json beside the
    /// program); each request is printed to <paramref name="output"/> when one is given.</summary>
    public static async Task<GameServerStandIn> StartAsync(int port = 0, string dataFile = null, TextWriter output = null)
    {
        var server = new GameServerStandIn(port, dataFile ?? Path.Combine(AppContext.BaseDirectory, "world.json"), output);
        await server.app.StartAsync();
        server.self = server.app.Urls.First();
        return server;
    }

    /// <summary>http://127.0.0.1:port</summary>
    public string Address => self;

    /// <summary>The data file's entries: change them before the app starts, or with <see cref="Set"/> while it runs.</summary>
    public JsonObject World => world;

    /// <summary>The requests got so far, oldest first.</summary>
    public IReadOnlyList<StandInRequest> Requests { get { lock (requests) return requests.ToList(); } }

    /// <summary>From now on the entry (an endpoint, a hub path or a $-entry) holds this JSON.</summary>
    public void Set(string key, string json)
    {
        lock (world) world[key] = JsonNode.Parse(json);
    }

    public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

    public ValueTask DisposeAsync() => app.DisposeAsync();

    private GameServerStandIn(int port, string dataFile, TextWriter output)
    {
        this.output = output;
        world = JsonNode.Parse(File.ReadAllText(dataFile)).AsObject();
        self = "http://127.0.0.1:" + port;

        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.Services.AddRequestDecompression();
        app = builder.Build();
        app.UseRequestDecompression();
        app.Urls.Add(self);

        app.MapPost("/api/{endpoint}", async (HttpRequest request, string endpoint) => Answer(endpoint, await ReadRequest(request), new JsonObject { ["x"] = 1 }));

        app.MapGet("/gameservers", async (HttpRequest request) =>
            Answer("gameservers", await ReadRequest(request), new JsonArray(new JsonObject { ["ServerHost"] = self, ["Description"] = "Stand-in game server" })));

        app.MapPost("/account/{call}", async (HttpRequest request, string call) =>
        {
            var body = await ReadRequest(request);
            JsonObject answer;
            lock (world) answer = world.ContainsKey("account/" + call) ? Resolve(world["account/" + call], body).AsObject() : new JsonObject();
            if (call == "getserverhost") answer["Email"] ??= body?["email"]?.DeepClone();
            answer["ServerHost"] ??= self;
            return Results.Text(answer.ToJsonString(plainJson), "application/json");
        });
    }

    private JsonNode Resolve(JsonNode node, JsonObject request) => node switch
    {
        JsonObject o => new JsonObject(o.Select(p => new KeyValuePair<string, JsonNode>(p.Key, Resolve(p.Value, request)))),
        JsonArray a => new JsonArray(a.Select(x => Resolve(x, request)).ToArray()),
        JsonValue v when v.TryGetValue(out string s) && Regex.Match(s, @"^\$(\w+)\[(\w+)\]$") is { Success: true } m
            => Resolve(world[m.Groups[1].Value]?[(string)request?[m.Groups[2].Value] ?? ""], request),
        JsonValue v when v.TryGetValue(out string s) => Placeholder(s, request) ?? v.DeepClone(),
        _ => node?.DeepClone()
    };

    private JsonNode Placeholder(string s, JsonObject request)
    {
        if (s.StartsWith('$') && world.ContainsKey(s[1..])) return Resolve(world[s[1..]], request);
        if (s.StartsWith("zip:$") && world.ContainsKey(s[5..])) return Zip(Resolve(world[s[5..]], request).ToJsonString(plainJson));
        if (s.StartsWith("req:")) return request?[s[4..]]?.DeepClone();
        if (s.StartsWith("reqjson:")) return request?[s[8..]]?.ToJsonString(plainJson);
        var m = Regex.Match(s, @"^(date:)?now(?:([+-]\d+)([smhd]))?$");
        if (!m.Success) return null;
        var time = DateTime.UtcNow.AddSeconds(m.Groups[2].Success ? int.Parse(m.Groups[2].Value) * new[] { 1, 60, 3600, 86400 }["smhd".IndexOf(m.Groups[3].Value)] : 0);
        return m.Groups[1].Success ? JsonValue.Create(time) : JsonValue.Create(time.Ticks);
    }

    // base64 of the length (int32) and the gzip of the text
    private static string Zip(string text)
    {
        var raw = Encoding.UTF8.GetBytes(text);
        using var ms = new MemoryStream();
        ms.Write(BitConverter.GetBytes(raw.Length));
        using (var gz = new GZipStream(ms, CompressionMode.Compress, true)) gz.Write(raw);
        return Convert.ToBase64String(ms.ToArray());
    }

    private async Task<JsonObject> ReadRequest(HttpRequest request)
    {
        var body = await new StreamReader(request.Body).ReadToEndAsync();
        output?.WriteLine($"{request.Method} {request.Path} {body.ReplaceLineEndings(" ")}".TrimEnd());
        var path = request.Path.Value ?? "";
        lock (requests) requests.Add(new StandInRequest(path.StartsWith("/api/") ? path[5..] : path.TrimStart('/'), body));
        try { return JsonNode.Parse(body) as JsonObject; } catch { return null; }
    }

    private IResult Answer(string key, JsonObject request, JsonNode fallback)
    {
        lock (world) return Results.Text((world.ContainsKey(key) ? Resolve(world[key], request) : fallback).ToJsonString(plainJson), "application/json");
    }
}
