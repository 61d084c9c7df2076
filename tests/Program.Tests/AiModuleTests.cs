/*
 * Covers the AI module against a host built in code. AiTestHost loads the sample migration into a
 * PcmoverEngine, registers it in a Unity container with the Prism services, the migration
 * definition, telemetry and wizard parameters, then constructs AiModuleModule; StartedAsync then
 * runs DeferredInitializeAsync, after which view-models, assistants and AiModuleData are resolved
 * from the same container. Result classes are fed raw model text and their ProcessContent status
 * is checked. The cloud test class runs its own CloudApiServer in the "CloudApi" collection and
 * starts the host with MockAi off, so configuration comes from that server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AiModule;
using AiModule.AiClasses;
using AiModule.AiClasses.Assistants;
using AiModule.AiClasses.Assistants.AppComponents;
using AiModule.AiClasses.Assistants.AppInfo;
using AiModule.AiClasses.Assistants.PcmoverHelp;
using AiModule.AiClasses.Assistants.PcmoverHelp.Data;
using AiModule.AiClasses.Assistants.RiskyApps;
using AiModule.AiClasses.Assistants.TransferDetails;
using AiModule.AiClasses.Libraries.OpenAi;
using AiModule.ViewModels;
using Elretra.CloudServices.Client;
using Elretra.CloudServices.Interfaces;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using Microsoft.Practices.Unity;
using PCmover.Infrastructure;
using Prism.Events;
using Prism.Regions;
using WizardModule;
using WizardModule.Engine;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Builds the container as the PCmover host does, on the sample migration of the host stand-in, and makes the AI module.
    /// </summary>
    internal sealed class AiTestHost
    {
        /// <summary>
        /// Resolved five folders up from the test assembly's output folder, so changing the depth
        /// of the build output breaks every test that builds a host.
        /// </summary>
        public static readonly string SampleMigration = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/PCmoverHost/SampleMigration.json"));

        public AiTestHost(bool mockAi = true, Action<PcmoverEngine> edit = null)
        {
            Engine = new PcmoverEngine(SampleMigration);
            edit?.Invoke(Engine);
            Container.RegisterInstance<IPCmoverEngine>(Engine);
            Container.RegisterInstance<IEventAggregator>(new EventAggregator());
            Container.RegisterInstance<IRegionManager>(new RegionManager(Container));
            Container.RegisterInstance<IMigrationDefinition>(new MigrationDefinition { IsAiEnabled = true });
            Container.RegisterInstance(new PcmoverTelemetry());
            Container.RegisterInstance<IWizardParameters>(new WizardParameters
            {
                // Each module keeps its log open.
                LogFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "AiModuleTests", Guid.NewGuid().ToString("N"))).FullName,
                MockAi = mockAi,
                CloudServices = new CloudServicesClient(new LlTraceSource("Test"))
            });
            // Constructing the module does not start it; DeferredInitializeAsync does, and returns
            // false when AI is not allowed, so every registration above must already be in the
            // container.
            Module = new AiModuleModule(Container, Container.Resolve<IRegionManager>());
        }

        /// <summary>
        /// The property initializer runs before the constructor body, which is why the constructor
        /// can register into Container straight away.
        /// </summary>
        public UnityContainer Container { get; } = new UnityContainer();
        public PcmoverEngine Engine { get; }
        public AiModuleModule Module { get; }
        /// <summary>
        /// Resolved on each access rather than held in a field, so it reflects whatever the
        /// container has after initialization.
        /// </summary>
        public AiModuleData Data => Container.Resolve<AiModuleData>();

        /// <summary>
        /// Asserts that initialization succeeded, so a test fails here rather than later on a
        /// half-started module.
        /// </summary>
        public static async Task<AiTestHost> StartedAsync()
        {
            var host = new AiTestHost();
            Assert.True(await host.Module.DeferredInitializeAsync());
            return host;
        }

        /// <summary>Waits for a command that the view-model runs asynchronously.</summary>
        public static void Wait(Func<bool> busy)
        {
            // Polls at most 2000 times at 10 ms, about 20 seconds; the final assert turns a
            // command that never finishes into a failure instead of a hang.
            for (int i = 0; busy() && i < 2000; i++)
                Thread.Sleep(10);
            Assert.False(busy());
        }
    }

    public class AiModuleTests
    {
        [Fact]
        public async Task ModuleStartsOnMockAiAndNotWhenThePolicyDisablesAi()
        {
            var host = await AiTestHost.StartedAsync();
            Assert.Equal(5, host.Data.Assistants.Count(a => a.AssistantConfig.Enabled));
            Assert.IsType<AiRiskyAppsAssistant>(host.Container.Resolve<IAiRiskyApps>());
            Assert.IsType<AiAppComponentsAssistant>(host.Container.Resolve<IAiAppComponents>());
            var definition = host.Container.Resolve<IMigrationDefinition>();
            Assert.True(definition.IsPcmoverHelpAiEnabled && definition.IsAppInfoAiEnabled && definition.IsTransferDetailsAiEnabled);

            // Started again, the module applies the policy as it stands, by the assistant's configuration name.
            host.Engine.Policy.AI.Assistants["pcmoverhelp"] = false;
            // The second start reads the edited policy, so the policy is applied on each
            // initialization, not only the first.
            Assert.True(await host.Module.DeferredInitializeAsync());
            Assert.False(host.Data.GetAssistantInfo(AiAssistantType.PcmoverHelp).AssistantConfig.Enabled);
            Assert.Equal(4, host.Data.Assistants.Count(a => a.AssistantConfig.Enabled));

            // With AI off in the engine's policy the module refuses to start, even though the
            // migration definition registered in the host has IsAiEnabled set.
            var disabled = new AiTestHost(edit: engine => engine.Policy.AI.IsEnabled = false);
            Assert.False(await disabled.Module.DeferredInitializeAsync());
        }

        [Fact]
        public async Task HelpQuestionGetsTheAnswerAndCountsAgainstTheLimitUntilAskIsRefused()
        {
            var host = await AiTestHost.StartedAsync();
            var help = host.Container.Resolve<PcmoverHelpViewModel>();
            Assert.Equal("(0/20)", help.QueryLimit);

            help.Question = "Where are the logs?";
            help.Ask.Execute();
            // Ask runs asynchronously, so the response and the counter are only checked once
            // IsBusy clears.
            AiTestHost.Wait(() => help.IsBusy);
            // The reply is expected to quote the question, and the question box is cleared after a
            // successful ask.
            Assert.Contains("\"Where are the logs?\"", help.ConversationData.Last().Response);
            Assert.Equal("(1/20)", help.QueryLimit);
            Assert.Equal(string.Empty, help.Question);

            var limit = host.Data.SessionConversationLimit;
            // Drains the shared SessionConversationLimit directly; the view-model's counter and
            // the session both read this same object.
            while (limit.Remaining > 0)
                limit.Consume();
            help.Question = "One more?";
            Assert.False(help.Ask.CanExecute());
            // The session refuses on its own too, so the limit holds even for a caller that skips
            // CanExecute.
            Assert.Equal(AiRequestStatus.LimitExceeded, (await help.Session.ProcessUserInputAsync(help.Question)).Status);
        }

        [Fact]
        public async Task AppInfoAsksAboutTheApplicationWithItsPublisherSafetyAndReason()
        {
            var host = await AiTestHost.StartedAsync();
            var appInfo = host.Container.Resolve<AppInfoViewModel>();
            // OnNavigatedTo reads the application and the reason from the "AppInfo" and "Reason"
            // parameters; no navigation service is needed for that.
            var context = new NavigationContext(null, new Uri("AppInfo", UriKind.Relative));
            context.Parameters.Add("AppInfo", host.Engine.ApplicationList.Single(a => a.AppName == "Mozilla Firefox"));
            context.Parameters.Add("Reason", "the user chose it");
            appInfo.OnNavigatedTo(context);
            AiTestHost.Wait(() => appInfo.IsBusy);
            // The question joins the name, the publisher, a sentence chosen by the transfer safety
            // and the quoted reason; the answer is expected to contain the question.
            Assert.Equal("The source computer has an application called \"Mozilla Firefox\" published by \"Mozilla\". " +
                "This application is known to transfer successfully. It is configured to transfer because \"the user chose it\".", appInfo.Question);
            Assert.Contains(appInfo.Question, appInfo.AiResponse);

            // No publisher, Win32 safety and Selected false: the publisher clause is dropped, the
            // safety value is named as the cause, and "deselected" replaces "configured".
            var driver = new ApplicationData { Name = "Audio Driver", Safety = TransferSafety.Win32, Selected = false };
            Assert.Equal("The source computer has an application called \"Audio Driver\". Because Win32 is on the source computer, " +
                "it is unsafe to transfer this application. It is deselected for transfer because \"policy\".",
                new AiApplicationInfoAssistant(host.Data).CreateApplicationQuery(driver, "policy"));
        }

        private static async Task<IAiSession> SessionAsync(AiAssistantBase assistant) => await assistant.CreateSessionAsync();

        [Fact]
        public async Task JsonResultReadsFencedAndBareJsonAndTellsPlainTextAndAMissingEndFence()
        {
            var host = await AiTestHost.StartedAsync();
            var session = await SessionAsync(new AiAppComponentsAssistant(host.Data));
            const string json = "{\"Applications\":[{\"Component\":\"Adobe Genuine Service\",\"Parent\":\"Adobe Acrobat Reader DC\"}]}";

            // Text before the fence becomes TextContent, trimmed of the newline; the fenced JSON
            // fills ResultComponents keyed by parent.
            var fenced = new AiAppComponentsResult("Here they are:\n```json\n" + json + "\n```", session);
            Assert.Equal(AiRequestStatus.Success, fenced.ProcessContent());
            Assert.Equal("Here they are:", fenced.TextContent);
            Assert.Equal(new[] { "Adobe Genuine Service" }, fenced.ResultComponents["Adobe Acrobat Reader DC"]);

            // JSON with no fence parses too and leaves TextContent empty.
            var bare = new AiAppComponentsResult(json, session);
            Assert.Equal(AiRequestStatus.Success, bare.ProcessContent());
            Assert.Equal(string.Empty, bare.TextContent);
            Assert.Single(bare.ResultComponents);

            // Text with no JSON gives NotFormatted, not an error, and is kept as TextContent.
            var text = new AiAppComponentsResult("I cannot tell.", session);
            Assert.Equal(AiRequestStatus.NotFormatted, text.ProcessContent());
            Assert.Equal("I cannot tell.", text.TextContent);

            // An opening fence with no closing one is a ParsingError, while blank or
            // whitespace-only content is NoResponse.
            Assert.Equal(AiRequestStatus.ParsingError, new AiAppComponentsResult("Here:\n```json\n" + json, session).ProcessContent());
            Assert.Equal(AiRequestStatus.NoResponse, new AiAppComponentsResult("  ", session).ProcessContent());
        }

        [Fact]
        public async Task CustomizeResultReadsAppFileAndUserItemsAndRefusesAnInvalidActionOrType()
        {
            var host = await AiTestHost.StartedAsync();
            var session = await SessionAsync(new AiTransferDetailsAssistant(host.Data, host.Engine));
            // Create is accepted both as the string "true" and as the boolean false.
            var result = new AiTransferDetailsCustomizeResult("OK.\n```json\n{\"Customizations\":[" +
                "{\"Type\":\"App\",\"Action\":\"Deselect\",\"Name\":\"Spotify\"}," +
                "{\"Type\":\"File\",\"Action\":\"Deselect\",\"FileType\":\"video\"}," +
                "{\"Type\":\"User\",\"Action\":\"Transfer\",\"Name\":\"bob\",\"Create\":\"true\",\"Target\":\"robert\"}," +
                "{\"Type\":\"User\",\"Action\":\"Transfer\",\"Name\":\"alice\",\"Create\":false}]}\n```", session);
            Assert.Equal(AiRequestStatus.Success, result.ProcessContent());
            var app = Assert.Single(result.Data.CustomizedApps);
            Assert.Equal((AiCustomizedAction.Deselect, "Spotify"), (app.Action, app.Name));
            var file = Assert.Single(result.Data.CustomizedFiles);
            // A file item with no Name gets an empty Name rather than null.
            Assert.Equal(("video", ""), (file.FileType, file.Name));
            // A user item with no Target leaves TargetUser null.
            Assert.Equal(new[] { ("bob", true, "robert"), ("alice", false, (string)null) },
                result.Data.CustomizedUsers.Select(u => (u.Name, u.Create, u.TargetUser)));

            // Each entry breaks one rule: an unknown action, an unknown type, a Create value that
            // is neither true nor false, and an App item with no Name.
            foreach (var bad in new[]
            {
                "{\"Type\":\"App\",\"Action\":\"Remove\",\"Name\":\"Spotify\"}",
                "{\"Type\":\"Folder\",\"Action\":\"Deselect\",\"Name\":\"C:\\\\Data\"}",
                "{\"Type\":\"User\",\"Action\":\"Transfer\",\"Name\":\"bob\",\"Create\":\"maybe\"}",
                "{\"Type\":\"App\",\"Action\":\"Transfer\"}",
            })
            {
                // Given as bare JSON, so a refusal here comes from validating the items, not from
                // finding the JSON.
                var refused = new AiTransferDetailsCustomizeResult("{\"Customizations\":[" + bad + "]}", session);
                Assert.Equal(AiRequestStatus.ParsingError, refused.ProcessContent());
                Assert.False(string.IsNullOrEmpty(refused.ErrorMessage));
            }
        }

        [Fact]
        public async Task AppComponentsAndRiskyAppsResultsNeedTheirTags()
        {
            var host = await AiTestHost.StartedAsync();
            var acSession = await SessionAsync(new AiAppComponentsAssistant(host.Data));
            // Components are grouped by Parent and the repeated A1 under A appears once, leaving A
            // with A1 and A2.
            var components = new AiAppComponentsResult("{\"Applications\":[" +
                "{\"Component\":\"A1\",\"Parent\":\"A\"},{\"Component\":\"A2\",\"Parent\":\"A\"},{\"Component\":\"A1\",\"Parent\":\"A\"},{\"Component\":\"B1\",\"Parent\":\"B\"}]}", acSession);
            Assert.Equal(AiRequestStatus.Success, components.ProcessContent());
            Assert.Equal(new[] { "A1", "A2" }, components.ResultComponents["A"]);
            Assert.Equal(new[] { "B1" }, components.ResultComponents["B"]);
            Assert.Equal(AiRequestStatus.ParsingError, new AiAppComponentsResult("{\"Applications\":[{\"Component\":\"A1\"}]}", acSession).ProcessContent());

            var raSession = await SessionAsync(new AiRiskyAppsAssistant(host.Data));
            // Hardware is read from a boolean or a string, and only entries that are true reach
            // HardwareApps.
            var risky = new AiRiskyAppsResult("{\"Applications\":[{\"Name\":\"NVIDIA Graphics Driver\",\"Hardware\":true}," +
                "{\"Name\":\"Spotify\",\"Hardware\":\"false\"},{\"Name\":\"Realtek High Definition Audio Driver\",\"Hardware\":\"true\"}]}", raSession);
            Assert.Equal(AiRequestStatus.Success, risky.ProcessContent());
            // Sorted before comparing, so the test does not depend on the order HardwareApps
            // keeps.
            Assert.Equal(new[] { "NVIDIA Graphics Driver", "Realtek High Definition Audio Driver" }, risky.HardwareApps.OrderBy(n => n));
            Assert.Equal(AiRequestStatus.ParsingError, new AiRiskyAppsResult("{\"Applications\":[{\"Name\":\"Spotify\"}]}", raSession).ProcessContent());
            Assert.Equal(AiRequestStatus.ParsingError, new AiRiskyAppsResult("{\"Applications\":[{\"Hardware\":true}]}", raSession).ProcessContent());
        }

        [Fact]
        public void HelpDataManagerSendsOnlyChangedItemsExceptForComplete()
        {
            // PhDataManager remembers what it last returned: AddonSystemMessage carries only items
            // changed since then, so the second call drops the unchanged telemetry and a third
            // call with no Set returns an empty string.
            var manager = new PhDataManager();
            manager.Set(new AiPcmoverHelpData { TitleOfCurrentPage = "Users", TelemetryString = "{\"Step\":1}" });
            var first = manager.GetSystemPrompt(SystemPromptType.AddonSystemMessage);
            Assert.Contains("\"Users\"", first);
            Assert.Contains("{\"Step\":1}", first);

            manager.Set(new AiPcmoverHelpData { TitleOfCurrentPage = "Files", TelemetryString = "{\"Step\":1}" });
            var second = manager.GetSystemPrompt(SystemPromptType.AddonSystemMessage);
            Assert.Contains("\"Files\"", second);
            Assert.DoesNotContain("Step", second);
            Assert.Equal(string.Empty, manager.GetSystemPrompt(SystemPromptType.AddonSystemMessage));

            // Complete ignores that tracking and always carries every current item.
            var complete = manager.GetSystemPrompt(SystemPromptType.Complete);
            Assert.Contains("\"Files\"", complete);
            Assert.Contains("{\"Step\":1}", complete);

            // A cleared item is a change too.
            manager.Set(new AiPcmoverHelpData { TitleOfCurrentPage = "", TelemetryString = "{\"Step\":1}" });
            Assert.Contains("called \"\"", manager.GetSystemPrompt(SystemPromptType.AddonSystemMessage));
        }

        [Fact]
        public void DetailsModeGivesTheStageAndTenseOfTheTransfer()
        {
            // Each stage is mapped with the second argument true; NotDefined gives NoTransfer,
            // Defined gives Minimal, and the tense moves from future to present to past as the
            // transfer runs and completes.
            var modes = new[] { TransferStage.NotDefined, TransferStage.Defined, TransferStage.Analyzed, TransferStage.RunningTransfer, TransferStage.TransferComplete }
                .Select(s => new AiDetailsMode(s, true)).Select(m => (m.AiStage, m.Tense));
            Assert.Equal(new[]
            {
                (AiDetailsStage.NoTransfer, AiTense.Future),
                (AiDetailsStage.Minimal, AiTense.Future),
                (AiDetailsStage.Full, AiTense.Future),
                (AiDetailsStage.Full, AiTense.Present),
                (AiDetailsStage.TransferComplete, AiTense.Past),
            }, modes);
        }

        [Fact]
        public void CalculateCostPricesInputAndOutputTokensApart()
        {
            var data = new AiModuleData(new LlTraceSource("Test"), null, mockAi: true);
            var info = new AiModelInfo { CanCalculateCost = true, CostPer1mInput = 1, CostPer1mOutput = 4 };
            var model = new GptEngineModel(new AiModelNameConfig(), info, new OpenAiLibrary(data));
            // 1,000,000 input tokens at 1 per million cost 1, 500,000 output tokens at 4 per
            // million cost 2, so 3, compared to 6 decimal places.
            Assert.Equal(3.0, model.CalculateCost(1000000, 500000), 6);
            info.CanCalculateCost = false;
            // The model reads CanCalculateCost from the info object when it calculates, so
            // changing the flag after construction takes effect and the cost is 0 with prices
            // still set.
            Assert.Equal(0.0, model.CalculateCost(1000000, 500000));
        }

        [Fact]
        public async Task FileSystemFunctionsAnswerFromTheEnginesGroups()
        {
            var host = await AiTestHost.StartedAsync();
            var assistant = new AiTransferDetailsAssistant(host.Data, host.Engine);
            // Arguments go in as JSON text wrapped in BinaryData, with null as the third argument.
            Task<string> Call(string function, string arguments) => assistant.ProcessFunctionCallAsync(function, BinaryData.FromString(arguments), null);

            // The group answer lists the group's root folders with its total size and file count.
            Assert.Equal("{\"Group\":\"Documents\",\"RootFolders\":[\"C:\\\\Users\\\\alice\\\\Documents\",\"C:\\\\Users\\\\bob\\\\Documents\"],\"Size\":2101509,\"FileCount\":5}",
                await Call("get_group_info", "{\"group\":\"Documents\"}"));
            Assert.Null(Call("get_group_info", "{\"group\":\"Nowhere\"}"));

            // An absolute path under one root folder: its contents.
            var taxes = await Call("get_folder_info", "{\"group\":\"Documents\",\"path\":\"C:\\\\Users\\\\alice\\\\Documents\\\\Taxes\"}");
            Assert.Equal("{\"Folders\":[{\"FullPath\":\"C:\\\\Users\\\\alice\\\\Documents\\\\Taxes\",\"Size\":2031616,\"FileCount\":2,\"Folders\":[]," +
                "\"Files\":[{\"Name\":\"2025.pdf\",\"Size\":1048576},{\"Name\":\"2024.pdf\",\"Size\":983040}]}]}", taxes);
            // A relative path that starts with the tail of a root folder.
            Assert.Equal("{\"Files\":[{\"FullPath\":\"C:\\\\Users\\\\alice\\\\Documents\\\\Taxes\\\\2025.pdf\",\"Size\":1048576}]}",
                await Call("get_folder_info", "{\"group\":\"Documents\",\"path\":\"alice\\\\Documents\\\\Taxes\\\\2025.pdf\"}"));
            // A path under no root folder.
            Assert.Equal("{}", await Call("get_folder_info", "{\"group\":\"Other\",\"path\":\"D:\\\\Elsewhere\"}"));
        }

        [Fact]
        public async Task AssistantsApiSessionRunsThroughTheMock()
        {
            var host = await AiTestHost.StartedAsync();
            // Naming an Assistants API assistant makes CreateSessionAsync return an
            // AssistantsSession instead of the default session kind.
            host.Data.GetAssistantInfo(AiAssistantType.PcmoverHelp).AssistantConfig.AssistantsApiName = "asst_help";
            var session = await new AiPcmoverHelpAssistant(host.Data).CreateSessionAsync();
            Assert.IsType<AssistantsSession>(session);
            var result = await session.ProcessUserInputAsync("Hello");
            Assert.Equal(AiRequestStatus.Success, result.Status);
            Assert.Equal("Mock message", result.TextContent);
            // One exchange consumes exactly one unit of the conversation limit.
            Assert.Equal(1, host.Data.SessionConversationLimit.Max - host.Data.SessionConversationLimit.Remaining);
        }
    }

    /// <summary>
    /// Shares the "CloudApi" collection with the cloud client tests, so xunit does not run them in
    /// parallel against the server's single configured port.
    /// </summary>
    [Collection("CloudApi")]
    public class AiModuleCloudTests
    {
        [Fact]
        public async Task ModuleReadsTheCloudConfigurationAndDoesNotStartWhenAiIsNotEnabled()
        {
            using (new CloudApiServer(config => config["Assistants"]["riskyapps"]["Enabled"] = false))
            {
                // With MockAi off, initialization reads the conversation limit and the assistant
                // settings from the server started above.
                var host = new AiTestHost(mockAi: false);
                Assert.True(await host.Module.DeferredInitializeAsync());
                Assert.Equal(40, host.Data.SessionConversationLimit.Max);
                Assert.Equal("gpt-4o-mini", host.Data.GetAssistantInfo(AiAssistantType.PcmoverHelp).AssistantConfig.ModelName);
                // An assistant that the cloud disables stays so when the module is started again.
                Assert.True(await host.Module.DeferredInitializeAsync());
                // The second start keeps riskyapps disabled, as the cloud configuration still
                // says.
                Assert.False(host.Data.GetAssistantInfo(AiAssistantType.RiskyApps).AssistantConfig.Enabled);
            }

            using (new CloudApiServer(config => config["Config"]["AIState"] = "NotAuthorized"))
            {
                var host = new AiTestHost(mockAi: false);
                // A NotAuthorized state stops initialization, is kept in AIConfig.State, and a
                // retry is refused the same way.
                Assert.False(await host.Module.DeferredInitializeAsync());
                Assert.Equal(AIState.NotAuthorized, host.Data.AIConfig.State);
                Assert.False(await host.Module.DeferredInitializeAsync());
            }
        }
    }
}
