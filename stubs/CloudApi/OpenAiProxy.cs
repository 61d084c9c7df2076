// Stand-in for the OpenAI-compatible proxy that AIConfig.ProxyServer names (the maker's server in front of
// OpenAI): POST /v1/chat/completions and /v1/responses in the OpenAI wire format, written from the calls of the
// AI module's OpenAI client. In place of a language model it answers by plain rules from the request: the
// assistant is the request's "user", its data come in the system messages (or the instructions).
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;

static class OpenAiProxy
{
    static readonly string[] HardwareWords = { "driver", "audio", "graphics", "chipset", "network", "wireless", "bluetooth", "display", "semiconductor", "nvidia", "realtek" };
    static readonly string[] FileKinds = { "Pictures", "Music", "Video", "Documents" };
    const string Deselect = "Deselect", Transfer = "Transfer";

    public static void Map(WebApplication app)
    {
        // Both routes always answer with one JSON body. A request with stream set to true still
        // gets that body in this stub, where the OpenAI API would send server-sent events instead.
        app.MapPost("/v1/chat/completions", async (HttpRequest req) =>
            await ReadJson(req) is JsonObject body ? Json(Chat(body)) : Error(400, "The request body is not JSON."));
        app.MapPost("/v1/responses", async (HttpRequest req) =>
            await ReadJson(req) is JsonObject body ? Json(Response(body)) : Error(400, "The request body is not JSON."));
    }

    /// <summary>The OpenAI error that the client shows when the proxy refuses its headers.</summary>
    public static IResult Refused() => Error(401, "The proxy refused the request: its LLProxy-Authorization or LLSession header is missing or wrong.");

    static JsonObject Chat(JsonObject body)
    {
        Console.WriteLine($"proxy: chat completion for {body["user"]}");
        var messages = body["messages"]?.AsArray().OfType<JsonObject>().ToList() ?? new();
        string data = string.Join("\n\n", messages.Where(m => (string?)m["role"] == "system").Select(m => Text(m["content"])));
        string question = messages.LastOrDefault(m => (string?)m["role"] == "user") is JsonObject u ? Text(u["content"]) : "";
        string? reply = null;
        JsonObject? call = null;
        // The assistant's name, e.g. "Transfer Details", as the cloud configuration spells it: transferdetails.
        switch (((string?)body["user"] ?? "").Replace(" ", "").ToLowerInvariant())
        {
            case "transferdetails":
                if ((string?)messages.LastOrDefault()?["role"] == "tool")
                    reply = Figures(messages.AsEnumerable().Reverse().TakeWhile(m => (string?)m["role"] == "tool").Select(m => Text(m["content"])));
                else if ((reply = Customize(question, data)) == null && body["tools"] is JsonArray tools && tools.Count > 0
                    && Regex.IsMatch(question, @"\b(files?|folders?|size|space|how (big|many|much))\b|\\", RegexOptions.IgnoreCase))
                    call = ToolCall(question, tools);
                else
                    reply ??= Describe(data);
                break;
            case "appcomponents":
                reply = AppComponents(question);
                break;
            case "riskyapps":
                reply = RiskyApps(question);
                break;
            default:
                reply = Converse(question, data);
                break;
        }
        var message = new JsonObject { ["role"] = "assistant", ["content"] = reply, ["refusal"] = null };
        if (call != null)
            message["tool_calls"] = new JsonArray(call);
        return new JsonObject
        {
            ["id"] = "chatcmpl-" + Guid.NewGuid().ToString("N"),
            ["object"] = "chat.completion",
            ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["model"] = (string?)body["model"],
            ["system_fingerprint"] = "fp_cloudapi",
            ["choices"] = new JsonArray(new JsonObject
            {
                ["index"] = 0,
                ["message"] = message,
                ["logprobs"] = null,
                ["finish_reason"] = call != null ? "tool_calls" : "stop"
            }),
            ["usage"] = Usage("prompt_tokens", "completion_tokens", string.Join(" ", messages.Select(m => Text(m["content"]))), reply ?? call!.ToJsonString())
        };
    }

    static JsonObject Response(JsonObject body)
    {
        // The stored prompt named by prompt.id is only logged here, not applied as the Responses
        // API would apply it; the reply comes from instructions and input alone.
        Console.WriteLine($"proxy: response for prompt {body["prompt"]?["id"]}");
        var input = body["input"];
        string question = input is JsonArray items ? string.Join("\n", items.OfType<JsonObject>().Where(i => (string?)i["role"] == "user").Select(i => Text(i["content"]))) : Text(input);
        string data = (string?)body["instructions"] ?? "";
        string reply = Converse(question, data);
        return new JsonObject
        {
            ["id"] = "resp_" + Guid.NewGuid().ToString("N"),
            ["object"] = "response",
            ["created_at"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            ["status"] = "completed",
            ["model"] = (string?)body["model"],
            ["previous_response_id"] = (string?)body["previous_response_id"],
            ["output"] = new JsonArray(new JsonObject
            {
                ["type"] = "message",
                ["id"] = "msg_" + Guid.NewGuid().ToString("N"),
                ["status"] = "completed",
                ["role"] = "assistant",
                ["content"] = new JsonArray(new JsonObject { ["type"] = "output_text", ["text"] = reply, ["annotations"] = new JsonArray() })
            }),
            ["usage"] = Usage("input_tokens", "output_tokens", data + " " + question, reply)
        };
    }

    /// <summary>The help and application-info assistants: a short reply from the question and the screen it was asked on.</summary>
    static string Converse(string question, string data)
    {
        var app = Regex.Match(question, "application called \"([^\"]+)\"(?: published by \"([^\"]+)\")?");
        if (app.Success)
        {
            string rest = string.Join(" ", Regex.Split(question, @"(?<=\.)\s+").Skip(1));
            return $"{app.Groups[1].Value} is an application{(app.Groups[2].Success ? " by " + app.Groups[2].Value : "")} on your old computer. {rest}".Trim();
        }
        var screen = Regex.Matches(data, "screen is called \"([^\"]*)\"").LastOrDefault();
        return $"You asked: \"{question.Trim()}\"" + (screen != null ? $" You are on the PCmover screen \"{screen.Groups[1].Value}\"; its page and the PCmover help explain this step." : " The PCmover help explains each step of the transfer.");
    }

    /// <summary>A change the user asks for, of an application, user or file type that the data names, as the sentence and JSON block of the instructions.</summary>
    static string? Customize(string question, string data)
    {
        int can = data.LastIndexOf("\"Customizations\"", StringComparison.Ordinal);
        if (can < 0 || can < data.LastIndexOf("cannot be changed now", StringComparison.Ordinal)
            || !Regex.IsMatch(question, @"\b(transfer\w*|move|moving|copy|map|include|exclude|skip|keep|select|deselect|create)\b", RegexOptions.IgnoreCase))
            return null;
        var reports = Reports(data);
        string rejected = data.Contains("The user rejected") ? data.Substring(data.LastIndexOf("The user rejected", StringComparison.Ordinal)) : "";
        var apps = reports.GetValueOrDefault("Applications")?.Elements("Application").Select(a => (string?)a.Attribute("Name") ?? "").ToList() ?? new();
        var users = reports.GetValueOrDefault("UserProfiles");
        var accounts = users?.Elements().SelectMany(u => new[] { (string?)u.Attribute("New"), (string?)u.Attribute("Account") }).OfType<string>().Distinct().ToList() ?? new();
        var kinds = (reports.GetValueOrDefault("Summary")?.Descendants("Filter").Select(f => (string?)f.Attribute("PerceivedType")).OfType<string>() ?? Enumerable.Empty<string>())
            .Concat(FileKinds).Where(k => k != "").DistinctBy(k => k.ToLowerInvariant().TrimEnd('s')).ToList();
        var items = new JsonArray();
        var said = new List<string>();
        // Each clause that starts with a verb asks for its own change: "stop transferring Spotify and map bob to robert".
        foreach (var clause in Regex.Split(question, @"\s*(?:[;.!?,]|\band\b|\bbut\b)\s*(?=(?:please\s+|also\s+)?(?:map|transfer|move|copy|keep|include|exclude|skip|stop|don'?t|do not|create|select|deselect|leave)\b)", RegexOptions.IgnoreCase))
        {
            string action = Regex.IsMatch(clause, @"\b(don'?t|do not|not|stop\w*|exclude|skip|without|deselect|leave)\b", RegexOptions.IgnoreCase) ? Deselect : Transfer;
            void Add(string kind, JsonObject item)
            {
                item["Action"] = action;
                // Not again what the user rejected.
                if (rejected.Split('\n').Any(l => l.StartsWith($"{action} {kind} \"{item["Name"]}\"", StringComparison.OrdinalIgnoreCase)
                    && l.Contains((string?)item["FileType"] ?? "", StringComparison.OrdinalIgnoreCase)))
                    return;
                items.Add(item);
                said.Add($"{(action == Deselect ? "leave out" : "transfer")} {(string?)item["Name"] ?? (string?)item["FileType"] + " files"}{(item["Target"] != null ? " as " + item["Target"] : "")}");
            }

            foreach (var name in apps.Where(n => Names(clause, n) || n.Split(' ').Any(w => w.Length > 3 && Names(clause, w) && apps.Count(o => Names(o, w)) == 1)))
                Add("Application", new JsonObject { ["Type"] = "App", ["Name"] = name });

            foreach (var old in users?.Elements("User").Select(u => (string?)u.Attribute("Old")).OfType<string>().Where(o => Names(clause, o)) ?? Enumerable.Empty<string>())
            {
                var user = new JsonObject { ["Type"] = "User", ["Name"] = old };
                string after = clause.Substring(clause.IndexOf(old, StringComparison.OrdinalIgnoreCase) + old.Length);
                string? target = accounts.FirstOrDefault(a => a != old && Names(after, a));
                if (Regex.IsMatch(clause, @"\b(create|new account)\b", RegexOptions.IgnoreCase))
                {
                    user["Create"] = true;
                    target ??= Regex.Match(after, @"\b(?:as|named|called)\s+""?([\w.-]+)", RegexOptions.IgnoreCase) is { Success: true } m ? m.Groups[1].Value : null;
                }
                if (action == Transfer && target != null)
                    user["Target"] = target;
                Add("User", user);
            }

            foreach (var kind in kinds.Where(k => Regex.IsMatch(clause, $@"\b{Regex.Escape(k.ToLowerInvariant().TrimEnd('s'))}", RegexOptions.IgnoreCase)))
                Add("File", new JsonObject { ["Type"] = "File", ["FileType"] = kind });
            foreach (Match ext in Regex.Matches(clause, @"(?<!\w)\*?\.(\w{2,5})\b"))
                Add("File", new JsonObject { ["Type"] = "File", ["Name"] = "*." + ext.Groups[1].Value.ToLowerInvariant() });
        }

        if (items.Count == 0)
            return null;
        return $"As you asked, I will {string.Join(" and ", said)}.\n```json\n" + new JsonObject { ["Customizations"] = items }.ToJsonString() + "\n```";
    }

    /// <summary>The transfer described from its summary report.</summary>
    static string Describe(string data)
    {
        if (Reports(data).GetValueOrDefault("Summary") is not XElement summary)
            return "I have no details of the transfer yet.";
        var apps = summary.Element("Applications");
        var users = summary.Element("Users");
        var groups = summary.Descendants("Group").Select(g => $"{g.Attribute("Name")?.Value} ({g.Attribute("Files")?.Value} files, {g.Attribute("Bytes")?.Value} bytes)");
        return $"{apps?.Attribute("Selected")?.Value} of {apps?.Attribute("Count")?.Value} applications and {users?.Attribute("Transfer")?.Value} of {users?.Attribute("Count")?.Value} users are set to transfer, " +
            $"with the files of {string.Join(", ", groups)}.";
    }

    /// <summary>The file-system function the question asks for, with its group (and path) taken from the question.</summary>
    static JsonObject ToolCall(string question, JsonArray tools)
    {
        var functions = tools.Select(t => t?["function"]).OfType<JsonObject>().ToList();
        var groups = functions.SelectMany(f => f["parameters"]?["properties"]?["group"]?["enum"]?.AsArray() ?? new JsonArray()).Select(g => (string?)g).OfType<string>().Distinct().ToList();
        var path = Regex.Match(question, @"(?:""([^""]+)""|([A-Za-z]:\\[^\s""?]*|[^\s""?]*\\[^\s""?]*)|\b(?:the\s+)?(\w+)\s+folder\b)", RegexOptions.IgnoreCase);
        string? pathValue = path.Success ? new[] { path.Groups[1], path.Groups[2], path.Groups[3] }.First(g => g.Success).Value.TrimEnd('.') : null;
        string group = groups.FirstOrDefault(g => Regex.IsMatch(question, $@"\b{Regex.Escape(g.TrimEnd('s'))}", RegexOptions.IgnoreCase) && !string.Equals(g, pathValue, StringComparison.OrdinalIgnoreCase))
            ?? (pathValue != null && Regex.IsMatch(pathValue, @"^[A-Za-z]:\\") ? "Other" : groups.FirstOrDefault() ?? "Documents");
        bool folder = pathValue != null && functions.Any(f => (string?)f["name"] == "get_folder_info");
        var arguments = new JsonObject { ["group"] = group };
        if (folder)
            arguments["path"] = pathValue;
        return new JsonObject
        {
            ["id"] = "call_" + Guid.NewGuid().ToString("N").Substring(0, 24),
            ["type"] = "function",
            ["function"] = new JsonObject { ["name"] = folder ? "get_folder_info" : "get_group_info", ["arguments"] = arguments.ToJsonString() }
        };
    }

    /// <summary>The figures of the file-system functions' results.</summary>
    static string Figures(IEnumerable<string> results)
    {
        var lines = new List<string>();
        foreach (var result in results)
        {
            var node = ParseJson(result) as JsonObject;
            if (node?["Group"] != null)
                lines.Add($"The {node["Group"]} group holds {node["FileCount"]} files ({node["Size"]} bytes) in {string.Join(", ", node["RootFolders"]!.AsArray())}.");
            foreach (var f in node?["Folders"]?.AsArray().OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
            {
                var contents = (f["Folders"]?.AsArray() ?? new JsonArray()).Concat(f["Files"]?.AsArray() ?? new JsonArray()).OfType<JsonObject>()
                    .Select(c => $"{c["Name"]} ({(c["FileCount"] != null ? c["FileCount"] + " files, " : "")}{c["Size"]} bytes)");
                lines.Add($"{f["FullPath"]} holds {f["FileCount"]} files ({f["Size"]} bytes): {string.Join(", ", contents)}.");
            }
            foreach (var f in node?["Files"]?.AsArray().OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
                lines.Add($"{f["FullPath"]} is {f["Size"]} bytes.");
        }
        return lines.Count > 0 ? string.Join("\n", lines) : "There is nothing at that place in the transfer.";
    }

    /// <summary>Each Unlisted application paired with the Listed one of the same publisher.</summary>
    static string AppComponents(string question)
    {
        var info = ParseJson(question);
        var listed = info?["ListedApps"]?.AsArray().OfType<JsonObject>().ToList() ?? new();
        var pairs = new JsonArray();
        foreach (var app in info?["UnlistedApps"]?.AsArray().OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
            if (listed.FirstOrDefault(l => !string.IsNullOrEmpty((string?)app["Publisher"]) && (string?)l["Publisher"] == (string?)app["Publisher"]) is JsonObject parent)
                pairs.Add(new JsonObject { ["Component"] = (string?)app["Name"], ["Parent"] = (string?)parent["Name"], ["Confidence"] = 80 });
        return new JsonObject { ["Applications"] = pairs }.ToJsonString();
    }

    /// <summary>Hardware true for the applications whose publisher or service names show hardware.</summary>
    static string RiskyApps(string question)
    {
        var apps = new JsonArray();
        foreach (var app in (ParseJson(question) as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>())
        {
            string words = (string?)app["Publisher"] + " " + string.Join(" ", app["Services"]?.AsArray().Select(s => (string?)s) ?? Enumerable.Empty<string?>());
            apps.Add(new JsonObject { ["Name"] = (string?)app["Name"], ["Hardware"] = HardwareWords.Any(w => words.Contains(w, StringComparison.OrdinalIgnoreCase)) });
        }
        return new JsonObject { ["Applications"] = apps }.ToJsonString();
    }

    /// <summary>The XML reports of the data (each between ``` marks), the last of each kind.</summary>
    static Dictionary<string, XElement> Reports(string data)
    {
        var reports = new Dictionary<string, XElement>();
        foreach (Match block in Regex.Matches(data, "```\n(<.*?)\n```", RegexOptions.Singleline))
            try
            {
                var report = XElement.Parse(block.Groups[1].Value);
                reports[report.Name.LocalName] = report;
            }
            catch (System.Xml.XmlException) { }
        return reports;
    }

    static bool Names(string text, string name) => Regex.IsMatch(text, $@"(?<!\w){Regex.Escape(name)}(?!\w)", RegexOptions.IgnoreCase);

    static string Text(JsonNode? content) => content is JsonArray parts
        ? string.Join("\n", parts.Select(p => (string?)p?["text"] ?? ""))
        : content is JsonValue v && v.TryGetValue(out string? s) ? s : "";

    static JsonObject Usage(string input, string output, string prompt, string reply)
    {
        int i = Words(prompt), o = Words(reply);
        return new JsonObject { [input] = i, [output] = o, ["total_tokens"] = i + o };
    }

    static int Words(string text) => Regex.Matches(text, @"\S+").Count;

    static JsonNode? ParseJson(string text)
    {
        try
        {
            return JsonNode.Parse(text);
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }
    }

    static async Task<JsonNode?> ReadJson(HttpRequest req) => ParseJson(await new StreamReader(req.Body).ReadToEndAsync());

    static IResult Json(JsonNode node) => Results.Text(node.ToJsonString(), "application/json");

    static IResult Error(int status, string message) => Results.Json(new { error = new { message, type = "invalid_request_error", param = (string?)null, code = status == 401 ? "invalid_proxy_auth" : "invalid_body" } }, statusCode: status);
}
