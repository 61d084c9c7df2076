/*
 * Drives the AI module's jobs with the mock turned off and checks what they leave behind: engine
 * selections, user mappings and component lists, the view-models' pending items and replies, and
 * text the server writes out. xUnit builds a new instance for each test, so every test gets its
 * own certificate run, server and host, and its own deferred initialization. The server is stopped
 * after each test. Tests in the CloudApi collection never run in parallel with one another.
 * Questions go through the view-models resolved from the host's container, and the answers are
 * then checked against the engine.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AiModule.AiClasses.Libraries.OpenAi;
using AiModule.ViewModels;
using Elretra.Pcmover.Contracts;
using Microsoft.Practices.Unity;
using PCmover.Infrastructure;
using PCmover.Infrastructure.Events;
using Prism.Events;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The AI jobs with MockAi off, through the module as the host joins it, against the stand-in cloud service and
    /// its OpenAI-compatible proxy (https on ProxyPort, with the certificate that stubs/CloudApi/cert.sh makes and trusts).
    /// </summary>
    [Collection("CloudApi")]
    public class AiEndToEndTests : IDisposable
    {
        private const int ProxyPort = 47312;
        private readonly CloudApiServer _server;
        /// <summary>
        /// Built with mockAi false, so the module reads its configuration and answers through the
        /// cloud client rather than from its built-in mock.
        /// </summary>
        private readonly AiTestHost _host = new AiTestHost(mockAi: false);

        public AiEndToEndTests()
        {
            // Five levels up from a base folder such as tests/Program.Tests/bin/Debug/<framework>/
            // is the repository root. The path holds only when the tests run from that depth.
            var script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/CloudApi/cert.sh"));
            // The script path is quoted so that a path with spaces reaches bash as one argument.
            var cert = Process.Start(new ProcessStartInfo("bash", $"\"{script}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // All of the output is read before WaitForExit, so the script cannot block on a full
            // output pipe while the test waits for it to exit. The trimmed output is handed to the
            // server as its certificate arguments.
            string certArgs = cert.StandardOutput.ReadToEnd().Trim();
            cert.WaitForExit();
            _server = new CloudApiServer(config => config["Config"]["ProxyServer"] = $"127.0.0.1:{ProxyPort}", certArgs);
            // Result blocks until the deferred initialization finishes, and a false result fails
            // the test before its body runs.
            Assert.True(_host.Module.DeferredInitializeAsync().Result);
        }

        public void Dispose() => _server.Dispose();

        /// <summary>
        /// Resolves the customize screen's view-model, then publishes the event, and hands back
        /// that same instance.
        /// </summary>
        private CustomizeAndDetailsViewModel Details()
        {
            var details = _host.Container.Resolve<CustomizeAndDetailsViewModel>();
            // The host tells the screen that the migration may be customized now.
            _host.Container.Resolve<IEventAggregator>().GetEvent<AiRequestUpdateTransferDetailsData>().Publish(true);
            return details;
        }

        /// <summary>
        /// Once Wait returns, the Response of the last conversation entry is taken as the reply to
        /// this question.
        /// </summary>
        private static string Ask(CustomizeAndDetailsViewModel details, string question)
        {
            details.Question = question;
            details.Ask.Execute();
            AiTestHost.Wait(() => details.IsBusy);
            return details.ConversationData.Last().Response;
        }

        /// <summary>
        /// Single throws unless exactly one application has that name, so a misspelled name fails
        /// the test at once.
        /// </summary>
        private ApplicationData App(string name) => _host.Engine.ApplicationList.Single(a => a.AppName == name).Data;
        private UserMapping User(string name) => _host.Engine.Users.Mappings.Single(m => m.Old.AccountName == name);

        [Fact]
        public void CustomizationAskedThenAppliedChangesTheEngine()
        {
            var details = Details();
            var definition = _host.Container.Resolve<IMigrationDefinition>();
            // Asking only stages the changes, so Spotify is still selected until they are applied.
            Assert.StartsWith("As you asked, I will leave out Spotify and transfer bob as robert.", Ask(details, "Please stop transferring Spotify and map bob to robert"));
            // There is one pending item for each requested change: leaving out Spotify and mapping
            // bob.
            Assert.Equal(2, details.PendingCustomizations.CustomizationItems.Count);
            Assert.True(definition.AiCustomizationsPending);
            Assert.True(App("Spotify").Selected);

            details.ApplyCustomizations.Execute();
            Assert.False(App("Spotify").Selected);
            Assert.Equal("robert", User("bob").New.AccountName);
            // Robert is taken as an existing account of the new computer and is not created.
            Assert.False(User("bob").Create);
            Assert.Equal(CustomizationAffects.Applications | CustomizationAffects.UserMapping, definition.DirtyCustomizationItems);
            Assert.False(definition.AiCustomizationsPending);
            Assert.Empty(details.PendingCustomizations.CustomizationItems);
        }

        [Fact]
        public void RemovedCustomizationIsNotAppliedAndAppearsInTheNextPrompt()
        {
            var details = Details();
            Ask(details, "Please stop transferring Spotify and map bob to robert");
            // Only the Spotify item is removed, so applying changes the bob mapping but leaves
            // Spotify selected.
            details.RemoveItem.Execute(details.PendingCustomizations.CustomizationItems.Single(i => i.Name == "Spotify"));
            details.ApplyCustomizations.Execute();
            Assert.True(App("Spotify").Selected);
            Assert.Equal("robert", User("bob").New.AccountName);

            // The model is told of the rejection with the next question, and does not propose it again.
            string reply = Ask(details, "Stop transferring Spotify");
            // Reads the text of the last system message in the session, which is the prompt sent
            // with the second question.
            var prompt = ((OpenAiSessionState)details.Session.SessionState).Messages.Last(m => m is OpenAI.Chat.SystemChatMessage).Content[0].Text;
            Assert.Contains("The user rejected these changes", prompt);
            Assert.Contains("Deselect Application \"Spotify\"", prompt);
            Assert.DoesNotContain("```json", reply);
        }

        [Fact]
        public void ToolCallIsExecutedAndItsResultReturnedToTheModel()
        {
            var details = Details();
            // The total is the sum of the two files: 1048576 + 983040 = 2031616 bytes.
            Assert.Equal(@"C:\Users\alice\Documents\Taxes holds 2 files (2031616 bytes): 2025.pdf (1048576 bytes), 2024.pdf (983040 bytes).",
                Ask(details, "How big is the Taxes folder in Documents?"));
            Assert.Equal(@"The Pictures group holds 2 files (55574528 bytes) in C:\Users\alice\Pictures.", Ask(details, "How many files are in my Pictures?"));
            // Null rather than empty: these questions only ask about data and produce no
            // customization list.
            Assert.Null(details.PendingCustomizations.CustomizationItems);
            // A group the engine lacks: the function gives no result, and the module reports the failure.
            Assert.StartsWith("Unexpected status Failure", Ask(details, "How many files are in my Videos?"));
        }

        [Fact]
        public async Task AppComponentsAreAddedToTheParentAndReported()
        {
            // Afterwards each component's id is recorded on its parent application: 104 on Acrobat
            // Reader and 102 on Office.
            await _host.Container.Resolve<IAiAppComponents>().AskAboutAppComponentsAsync(_host.Engine, _host.Engine.MachineHandle);
            Assert.Equal(new ulong[] { 104 }, App("Adobe Acrobat Reader DC").ComponentIds);
            Assert.Equal(new ulong[] { 102 }, App("Microsoft Office Professional Plus 2019").ComponentIds);
            // ReadOutput is given the start of the line, and the full reported line must then
            // appear in what it returns.
            Assert.Contains("app components reported: Adobe Acrobat Reader DC <- Adobe Genuine Service", _server.ReadOutput("app components reported: Adobe"));
        }

        [Fact]
        public async Task RiskyAppsAreFlaggedFromTheAiAnswer()
        {
            // Every application whose Safety is not Safe is sent, each with an empty service list.
            var risky = _host.Engine.ApplicationList.Where(a => a.Data.Safety != TransferSafety.Safe).Select(a => new RiskyApp { App = a, Services = new string[0] }).ToList();
            var hardware = await _host.Container.Resolve<IAiRiskyApps>().AskAboutRiskyAppsAsync(risky);
            // The comparison is order-sensitive, and only these two drivers come back as hardware.
            Assert.Equal(new[] { "Realtek High Definition Audio Driver", "NVIDIA Graphics Driver" }, hardware.Select(r => r.App.AppName));
        }

        [Fact]
        public void ARefusedProxyHeaderGivesTheUserTheErrorText()
        {
            // The wrong proxy credential is set before the help view-model is resolved, so its
            // question goes out with a header the proxy refuses.
            _host.Data.AIConfig.OpenAIProxyAuth = "wrong";
            var help = _host.Container.Resolve<PcmoverHelpViewModel>();
            help.Question = "Where are the logs?";
            help.Ask.Execute();
            AiTestHost.Wait(() => help.IsBusy);
            Assert.Contains("The proxy refused the request", help.ConversationData.Last().Response);
        }
    }
}
