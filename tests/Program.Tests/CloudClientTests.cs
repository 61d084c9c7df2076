using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Elretra.CloudServices.Client;
using Elretra.CloudServices.Interfaces;
using Elretra.Tools.Helpers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Starts the stand-in cloud service (stubs/CloudApi) on the port and secret of app.config, with its shipped
    /// configuration and three more assistants, and stops it at the end.
    /// </summary>
    public sealed class CloudApiServer : IDisposable
    {
#if DEBUG
        private const string Configuration = "Debug";
#else
        private const string Configuration = "Release";
#endif
        private readonly Process _process;

        public CloudApiServer() : this(null) { }

        /// <summary>Starts it with the configuration as edited.</summary>
        internal CloudApiServer(Action<JObject> edit, string moreArgs = "")
        {
            var port = new Uri(ConfigurationManager.AppSettings["AIAPIServer"]).Port;
            var dir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/CloudApi/bin", Configuration, "net10.0"));
            var config = JObject.Parse(File.ReadAllText(Path.Combine(dir, "cloudapi.json")));
            foreach (var api in new[] { "responses", "assistants", "chat" })
                config["Assistants"][api] = new JObject { ["Model"] = "gpt-4o-mini", ["API"] = api, ["Assistant"] = "asst", ["PromptId"] = "p1", ["Options"] = "a=1;bad;b=2" };
            edit?.Invoke(config);
            var file = Path.GetTempFileName();
            File.WriteAllText(file, config.ToString());
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dir}/CloudApi.dll\" --port {port} --secret {ConfigurationManager.AppSettings["APISecret"]} --config \"{file}\" {moreArgs}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            Assert.StartsWith("CloudApi listening", _process.StandardOutput.ReadLine());
        }

        /// <summary>The next line of its output that starts so, or null after 5 seconds.</summary>
        internal string ReadOutput(string start)
        {
            for (var line = _process.StandardOutput.ReadLineAsync(); line.Wait(5000) && line.Result != null; line = _process.StandardOutput.ReadLineAsync())
                if (line.Result.StartsWith(start))
                    return line.Result;
            return null;
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }

    [Collection("CloudApi")]
    public class CloudClientTests : IClassFixture<CloudApiServer>
    {
        private static readonly string Secret = ConfigurationManager.AppSettings["APISecret"];

        private static async Task<CloudServicesClient> LoggedIn(LlTraceSource ts = null)
        {
            var cloud = new CloudServicesClient(ts ?? new LlTraceSource("Test"));
            cloud.SetSessionToken(await cloud.Login("pcmover", Secret, default));
            Assert.True(await cloud.UpdateUrlsAsync());
            return cloud;
        }

        [Fact]
        public async Task LoginGivesATokenTheServiceAcceptsAndAWrongSecretGivesNull()
        {
            var cloud = new CloudServicesClient(new LlTraceSource("Test"));
            Assert.Null(await cloud.Login("pcmover", "wrong", default));
            var token = await cloud.Login("pcmover", Secret, default);
            Assert.NotEqual(Secret, await token.GetTokenAsync());
            cloud.SetSessionToken(token);
            Assert.True(await cloud.UpdateUrlsAsync());
            Assert.True(await cloud.GetTelemetryClient().SendTelemetryAsync("{\"Event\":\"Start\"}"));
        }

        [Fact]
        public async Task AiClientReadsConfigAssistantModelAndLimits()
        {
            var ai = (await LoggedIn()).GetAIClient();
            var eb = ai.MakeEditionsAndBuild("Pro", "Home", "1.2");
            Assert.Equal("edition=Pro&sub=Home&build=1.2", eb.Query);

            var config = await ai.GetAiConfigAsync(eb);
            Assert.Equal(AIState.Enabled, config.State);
            Assert.Equal("OpenAI", config.AIEngine);
            Assert.Equal(Secret, config.OpenAIProxyAuth);
            Assert.False(string.IsNullOrEmpty(config.ProxyServer));

            var help = await ai.GetAiAssistantConfigAsync("pcmoverhelp", eb);
            Assert.Equal("pcmoverhelp", help.Name);
            Assert.True(help.Enabled);
            Assert.Equal("gpt-4o-mini", help.ModelName);

            var model = await ai.GetAiModelInformationAsync("gpt-4o-mini");
            Assert.True(model.SupportsFunctions && model.CanCalculateCost);
            Assert.Equal(0.6, model.CostPer1mOutput);

            var limits = await ai.GetAiLimitationsAsync(eb);
            Assert.Equal(40, limits.Conversational);
            Assert.Equal(60, limits.Restricted);
        }

        [Fact]
        public async Task AssistantApiClearsTheOtherApiNamesOptionsSplitAndModelInfoIsCached()
        {
            var ai = (await LoggedIn()).GetAIClient();
            var eb = ai.MakeEditionsAndBuild(null, null, null);
            var responses = await ai.GetAiAssistantConfigAsync("responses", eb);
            Assert.True(responses.UsesResponsesApi && !responses.UsesAssistantsApi);
            var assistants = await ai.GetAiAssistantConfigAsync("assistants", eb);
            Assert.True(assistants.UsesAssistantsApi && !assistants.UsesResponsesApi);
            var chat = await ai.GetAiAssistantConfigAsync("chat", eb);
            Assert.False(chat.UsesAssistantsApi || chat.UsesResponsesApi);
            Assert.Equal(2, chat.Options.Count);
            Assert.Equal("2", chat.Options["b"]);

            var model = await ai.GetAiModelInformationAsync("gpt-4o-mini");
            Assert.Same(model, await ai.GetAiModelInformationAsync("gpt-4o-mini"));
        }

        [Fact]
        public async Task RiskyAppsReportsDecideTheStateUntilOneIsSet()
        {
            var risky = (await LoggedIn()).GetRiskyAppsClient();
            Assert.True(await risky.ReportRiskyAppsAsync(new[] { new ReportRiskyApp { AppName = "Risky", Dangerous = true, AppId = "r1" } }));
            var check = (await risky.CheckForRiskyAppsAsync(new[] { "Risky", "Never reported" })).ToArray();
            Assert.True(check[0].Dangerous);
            Assert.Null(check[1].Dangerous);
            var info = await risky.GetRiskyAppInfoAsync("Risky");
            Assert.Equal(RiskyAppState.Dangerous, info.AppState);
            Assert.Equal(1, info.ReportedDangerousCount);
            Assert.Equal("r1", info.AppId);

            Assert.True(await risky.SetRiskyAppStatesAsync(new[] { new SetRiskyAppState { AppName = "Risky", AppState = RiskyAppState.Safe } }));
            Assert.False((await risky.CheckForRiskyAppsAsync(new[] { "Risky" })).Single().Dangerous);
            Assert.Equal(RiskyAppState.Safe, (await risky.GetRiskyAppInfoAsync("Risky")).AppState);
        }

        [Fact]
        public async Task AppComponentsReportIsAccepted()
        {
            var components = (await LoggedIn()).GetAppComponentsClient();
            var parent = new AppComponentInfo { AppName = "Office", AppId = "o1", Publisher = "Acme" };
            Assert.True(await components.ReportAppComponents(new[] { new ReportedAppComponent { Parent = parent, Components = new[] { parent } } }));
        }

        [Fact]
        public async Task FailedCallsReturnFalseOrNullAndLog()
        {
            var log = Path.Combine(Path.GetTempPath(), "cloud-tests-" + Guid.NewGuid().ToString("N"), "cloud.log");
            var ts = new LlTraceSource("Test");
            ts.InitLogging(log);
            var cloud = await LoggedIn(ts);
            Assert.False(await cloud.GetTelemetryClient().SendTelemetryAsync("not json"));
            var ai = cloud.GetAIClient();
            Assert.Null(await ai.GetAiModelInformationAsync("no such model"));
            Assert.Null(await ai.GetAiAssistantConfigAsync("no such assistant", ai.MakeEditionsAndBuild(null, null, null)));

            var refused = new CloudServicesClient(ts);
            refused.SetSessionToken(new SharedSecret("wrong"));
            Assert.True(await refused.UpdateUrlsAsync());
            Assert.False(await refused.GetAppComponentsClient().ReportAppComponents(new ReportedAppComponent[0]));
            Assert.Null(await refused.GetRiskyAppsClient().CheckForRiskyAppsAsync(new[] { "Risky" }));
            var eb = refused.GetAIClient().MakeEditionsAndBuild(null, null, null);
            Assert.Null(await refused.GetAIClient().GetAiConfigAsync(eb));
            var limits = await refused.GetAIClient().GetAiLimitationsAsync(eb);
            Assert.Equal(20, limits.Conversational);
            Assert.Equal(20, limits.Restricted);

            var text = File.ReadAllText(log);
            Assert.Contains("SendTelemetryAsync failed, status: BadRequest", text);
            Assert.Contains("GetAiModelInformationAsync", text);
            Assert.Contains("ReportAppComponents", text);
            Assert.Contains("GetAiLimitationsAsync: content", text);
        }

        [Fact]
        public void SetSlotInsertsTheSlotBeforeTheFirstDotOnlyWhenTheVariableIsSet()
        {
            const string variable = "PROGRAM_TESTS_SLOT";
            Environment.SetEnvironmentVariable(variable, null);
            Assert.Equal("https://api.example.com/x", ServerConfig.SetSlot("https://api.example.com/x", variable));
            Environment.SetEnvironmentVariable(variable, "test");
            Assert.Equal("https://api-test.example.com/x", ServerConfig.SetSlot("https://api.example.com/x", variable));
            Assert.Equal("http://localhost", ServerConfig.SetSlot("http://localhost", variable));
            Environment.SetEnvironmentVariable(variable, null);
        }
    }
}
