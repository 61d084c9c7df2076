// Stand-in for the Elretra cloud service (login, paths, AI config, risky apps, app components, telemetry),
// written from the calls of Elretra.CloudServices.Client. Bound to 127.0.0.1 only.
// CloudApi --port N --secret S --config FILE [--cert PEM --key PEM]
using System.Collections.Concurrent;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;

var opts = new Dictionary<string, string>();
for (int i = 0; i + 1 < args.Length; i += 2)
    opts[args[i].TrimStart('-')] = args[i + 1];
if (!opts.TryGetValue("secret", out var secret) || !opts.TryGetValue("config", out var configFile))
{
    Console.Error.WriteLine("CloudApi --port N --secret S --config FILE [--cert PEM --key PEM]");
    return 1;
}
int port = int.Parse(opts.GetValueOrDefault("port", "5080"));
bool https = opts.ContainsKey("cert");
var config = JsonNode.Parse(File.ReadAllText(configFile), documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip })!;
var api = $"{(https ? "https" : "http")}://127.0.0.1:{port}/llapi/1.0";

var tokens = new ConcurrentDictionary<string, bool>();
var riskyApps = new Dictionary<string, RiskyApp>(StringComparer.OrdinalIgnoreCase);
var appComponents = new ConcurrentQueue<JsonNode>();
var telemetry = new ConcurrentQueue<string>();

var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l =>
{
    if (https)
        l.UseHttps(X509Certificate2.CreateFromPemFile(opts["cert"], opts["key"]));
}));
var app = builder.Build();

// Every call but login and paths carries the secret or an issued token.
app.Use(async (ctx, next) =>
{
    var path = ctx.Request.Path.Value ?? "";
    var auth = ctx.Request.Headers["LLProxy-Authorization"].ToString();
    var token = auth.StartsWith("Bearer ") ? auth.Substring(7) : "";
    if (path == "/llapi/1.0/login" || path == "/llapi/1.0/paths" || token == secret || tokens.ContainsKey(token))
        await next();
    else
        ctx.Response.StatusCode = 401;
});

app.MapPost("/llapi/1.0/login", async (HttpRequest req) =>
{
    var body = await ReadJson(req);
    if ((string?)body?["secret"] != secret)
        return Results.Unauthorized();
    var token = Guid.NewGuid().ToString("N");
    tokens[token] = true;
    return Json(new JsonObject { ["token"] = token });
});

app.MapGet("/llapi/1.0/paths", () => Json(new JsonObject
{
    ["aiBaseUrl"] = $"{api}/ai",
    ["riskyAppsBaseUrl"] = $"{api}/ai/riskyapps",
    ["appComponentsBaseUrl"] = $"{api}/ai/appcomponents",
    ["telemetryBaseUrl"] = $"{api}/telem/pcmover"
}));

app.MapGet("/llapi/1.0/ai/config", () => Json(config["Config"]));
app.MapGet("/llapi/1.0/ai/limitations", () => Json(config["Limitations"]));
app.MapGet("/llapi/1.0/ai/gptmodel", (string? model) =>
    config["Models"]?[model ?? ""] is JsonNode info ? Json(info) : Results.NotFound());
app.MapGet("/llapi/1.0/ai/assistant/{name}", (string name) =>
{
    if (config["Assistants"]?[name]?.DeepClone() is not JsonObject assistant)
        return Results.NotFound();
    assistant["Name"] = name;
    if (config["Models"]?[(string?)assistant["Model"] ?? ""] is JsonNode info)
        assistant["ModelInformation"] = info.DeepClone();
    return Json(assistant);
});

app.MapPost("/llapi/1.0/ai/riskyapps/report", async (HttpRequest req) =>
{
    if (await ReadJson(req) is not JsonArray reports)
        return Refused();
    lock (riskyApps)
        foreach (var r in reports)
        {
            var entry = Entry((string)r!["AppName"]!, (string?)r["AppId"]);
            if ((bool)r["Dangerous"]!) entry.Dangerous++; else entry.Safe++;
        }
    return Success();
});

app.MapPost("/llapi/1.0/ai/riskyapps/set", async (HttpRequest req) =>
{
    if (await ReadJson(req) is not JsonArray states)
        return Refused();
    lock (riskyApps)
        foreach (var s in states)
            Entry((string)s!["AppName"]!, (string?)s["AppId"]).State = (int)s["AppState"]!;
    return Success();
});

app.MapPost("/llapi/1.0/ai/riskyapps/check", async (HttpRequest req) =>
{
    if (await ReadJson(req) is not JsonArray names)
        return Refused();
    lock (riskyApps)
        return Json(new JsonArray(names.Select(n => (JsonNode)new JsonObject
        {
            ["AppName"] = (string?)n,
            ["Dangerous"] = State((string?)n ?? "")
        }).ToArray()));
});

app.MapGet("/llapi/1.0/ai/riskyapps", (string? appname) =>
{
    lock (riskyApps)
    {
        riskyApps.TryGetValue(appname ?? "", out var entry);
        return Json(new JsonArray(new JsonObject
        {
            ["AppName"] = appname,
            ["AppId"] = entry?.AppId ?? "",
            ["ReportedDangerousCount"] = entry?.Dangerous ?? 0,
            ["ReportedSafeCount"] = entry?.Safe ?? 0,
            ["Dangerous"] = State(appname ?? "")
        }));
    }
});

app.MapPost("/llapi/1.0/ai/appcomponents/add", async (HttpRequest req) =>
{
    if ((await ReadJson(req))?["Applications"] is not JsonArray apps)
        return Refused();
    foreach (var a in apps)
        appComponents.Enqueue(a!.DeepClone());
    return Success();
});

app.MapPost("/llapi/1.0/telem/pcmover", async (HttpRequest req) =>
{
    var data = await new StreamReader(req.Body).ReadToEndAsync();
    try
    {
        if (req.ContentType?.Contains("xml") == true)
            XDocument.Parse(data);
        else
            JsonNode.Parse(data);
    }
    catch (Exception)
    {
        return Refused();
    }
    telemetry.Enqueue(data);
    return Success();
});

await app.StartAsync();
Console.WriteLine($"CloudApi listening on {api}");
await app.WaitForShutdownAsync();
return 0;

// Unknown when never reported; a state set wins; else the reports' majority decides.
int State(string name)
{
    if (!riskyApps.TryGetValue(name, out var e))
        return 0;
    if (e.State is int state)
        return state;
    return e.Dangerous + e.Safe == 0 ? 0 : e.Dangerous > e.Safe ? 2 : 1;
}

RiskyApp Entry(string name, string? appId)
{
    if (!riskyApps.TryGetValue(name, out var entry))
        riskyApps[name] = entry = new RiskyApp();
    if (!string.IsNullOrEmpty(appId))
        entry.AppId = appId;
    return entry;
}

static async Task<JsonNode?> ReadJson(HttpRequest req)
{
    try
    {
        return JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync());
    }
    catch (Exception)
    {
        return null;
    }
}

static IResult Json(JsonNode? node) => Results.Text(node?.ToJsonString() ?? "null", "application/json");
static IResult Success() => Json(new JsonObject { ["message"] = "success" });
static IResult Refused() => Results.Json(new { message = "malformed body" }, statusCode: 400);

class RiskyApp
{
    public string AppId = "";
    public int Dangerous, Safe;
    public int? State;
}
