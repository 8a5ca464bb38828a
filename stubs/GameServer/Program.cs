// Stands in for the Sidelines game server and its hub, so that the app can run here; no game rules live in it.
//
// POST /api/<endpoint> (body JSON, gzip-compressed when Content-Encoding says so) answers the JSON that the data
// file holds under <endpoint>, else {"x":1} (result code 1 = success). The hub's calls are answered too:
// GET /gameservers lists this server itself, POST /account/getserverhost names this server as the account's host,
// POST /account/getreferralcodeinfo answers this server; a data file entry under the path ("gameservers",
// "account/getserverhost", "account/getreferralcodeinfo") takes the place of these answers or adds to them.
// Every request is printed on one line: method, path and body.
//
// Run:       dotnet run --project stubs/GameServer -- [--port 5080] [--data world.json]
// Settings:  --port or SIDELINES_SERVER_PORT   port on 127.0.0.1 (default 5080; 0 takes a free one)
//            --data or SIDELINES_SERVER_DATA   data file (default world.json beside the program)
// The app is pointed at it by its preferences ServerHost and HubHost, both http://127.0.0.1:<port>.
//
// In the data file a string value stands for something else when it reads:
//   "$Name"            the top-level entry Name          "zip:$Name"   that entry zipped as ZippedJsonVm carries it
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

var port = Setting("--port", "SIDELINES_SERVER_PORT", "5080");
var world = JsonNode.Parse(File.ReadAllText(Setting("--data", "SIDELINES_SERVER_DATA", Path.Combine(AppContext.BaseDirectory, "world.json")))).AsObject();
var self = "http://127.0.0.1:" + port;
var plainJson = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
builder.Services.AddRequestDecompression();
var app = builder.Build();
app.UseRequestDecompression();
app.Urls.Add(self);

JsonNode Resolve(JsonNode node, JsonObject request) => node switch
{
    JsonObject o => new JsonObject(o.Select(p => new KeyValuePair<string, JsonNode>(p.Key, Resolve(p.Value, request)))),
    JsonArray a => new JsonArray(a.Select(x => Resolve(x, request)).ToArray()),
    JsonValue v when v.TryGetValue(out string s) => Placeholder(s, request) ?? v.DeepClone(),
    _ => node?.DeepClone()
};

JsonNode Placeholder(string s, JsonObject request)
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
static string Zip(string text)
{
    var raw = Encoding.UTF8.GetBytes(text);
    using var ms = new MemoryStream();
    ms.Write(BitConverter.GetBytes(raw.Length));
    using (var gz = new GZipStream(ms, CompressionMode.Compress, true)) gz.Write(raw);
    return Convert.ToBase64String(ms.ToArray());
}

async Task<JsonObject> ReadRequest(HttpRequest request)
{
    var body = await new StreamReader(request.Body).ReadToEndAsync();
    Console.WriteLine($"{request.Method} {request.Path} {body.ReplaceLineEndings(" ")}".TrimEnd());
    try { return JsonNode.Parse(body) as JsonObject; } catch { return null; }
}

IResult Answer(string key, JsonObject request, JsonNode fallback) =>
    Results.Text((world.ContainsKey(key) ? Resolve(world[key], request) : fallback).ToJsonString(plainJson), "application/json");

app.MapPost("/api/{endpoint}", async (HttpRequest request, string endpoint) => Answer(endpoint, await ReadRequest(request), new JsonObject { ["x"] = 1 }));

app.MapGet("/gameservers", async (HttpRequest request) =>
    Answer("gameservers", await ReadRequest(request), new JsonArray(new JsonObject { ["ServerHost"] = self, ["Description"] = "Stand-in game server" })));

app.MapPost("/account/{call}", async (HttpRequest request, string call) =>
{
    var body = await ReadRequest(request);
    var answer = world.ContainsKey("account/" + call) ? Resolve(world["account/" + call], body).AsObject() : new JsonObject();
    if (call == "getserverhost") answer["Email"] ??= body?["email"]?.DeepClone();
    answer["ServerHost"] ??= self;
    return Results.Text(answer.ToJsonString(plainJson), "application/json");
});

await app.StartAsync();
self = app.Urls.First();
Console.WriteLine("Game server stand-in listening on " + self);
await app.WaitForShutdownAsync();
