/*
 * Exercises shared helpers: the trace source writing a log file, telemetry kept as JSON, brand
 * names read from the registry, TcsMgr completing waiting task sources, and reading a stream into
 * a byte array. Tests that need files work in a new folder under the temp path. The Registry
 * collection keeps this class from running in parallel with other classes that touch the registry.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elretra.Tools.Helpers;
using Microsoft.Win32;
using Xunit;

namespace Program.Tests
{
    [Collection("Registry")]
    public class HelpersTests
    {
        private static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "helpers-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void TraceSourceWritesItsLinesToTheLogFileAndKeepsThePreviousFile()
        {
            var log = Path.Combine(NewFolder(), "test.log");
            // Seeds the log with an earlier run, so KeepPrevious can be seen to move that text to
            // test.previous.log and out of the new log.
            File.WriteAllText(log, "earlier run" + Environment.NewLine);
            var ts = new LlTraceSource("Test") { PreviousFileAction = LogFile.PreviousLogFileAction.KeepPrevious };
            ts.InitLogging(log, null);
            ts.TraceInformation("information {0}", 1);
            ts.TraceError("an error");
            // Verbose is below the source's level, so this line must not reach the file, as
            // ShouldTrace(Verbose) also confirms.
            ts.TraceVerbose("not at this level");
            // TraceCaller is expected to prefix the message with the calling method's name, here
            // this test's name.
            ts.TraceCaller("from the caller");
            // With MessageOnly the line holds the given location, the exception's type name and
            // its message.
            ts.TraceException(new InvalidOperationException("boom"), LlTraceSource.ExceptionDetails.MessageOnly, "Where");

            var lines = File.ReadAllLines(log);
            Assert.Contains(lines, l => l.EndsWith("[Information] information 1"));
            Assert.Contains(lines, l => l.EndsWith("[Error] an error"));
            Assert.Contains(lines, l => l.EndsWith("TraceSourceWritesItsLinesToTheLogFileAndKeepsThePreviousFile: from the caller"));
            Assert.Contains(lines, l => l.EndsWith("Where: exception InvalidOperationException: boom"));
            Assert.DoesNotContain(lines, l => l.Contains("not at this level") || l.Contains("earlier run"));
            Assert.False(ts.ShouldTrace(System.Diagnostics.TraceEventType.Verbose));
            Assert.Equal("earlier run", File.ReadAllText(Path.ChangeExtension(log, ".previous.log")).Trim());
        }

        [Fact]
        public void TelemetrySavesJsonToItsFileAndToAStringButNotWhenDisabled()
        {
            var file = new TelemetryFile { LogFileName = Path.Combine(NewFolder(), "telemetry.json") };
            var telemetry = new TelemetryData(new LlTraceSource("Test"), file) { Title = "Screen", Step = "One" };
            // AddEvent is expected to write the whole telemetry to LogFileName straight away, with
            // no separate save call.
            telemetry.AddEvent("Click", "Next");
            var saved = File.ReadAllText(file.LogFileName);
            Assert.Contains("\"EventType\": \"Click\"", saved);
            // SaveToString gives compact JSON, unlike the file text checked just above, which has
            // a space after each colon.
            Assert.Contains("\"Title\":\"Screen\"", telemetry.SaveToString());

            // With IsEnabled off the event is still kept in memory, as SaveToString shows, but the
            // file keeps its earlier contents.
            file.IsEnabled = false;
            telemetry.AddEvent("Click", "Back");
            Assert.Equal(saved, File.ReadAllText(file.LogFileName));
            Assert.Contains("Back", telemetry.SaveToString());
        }

        [Fact]
        public void BrandNamesComeFromTheRegistryWhenProductAndInstallFolderMatch()
        {
            // The install key goes in the 32-bit view of local machine and the brand key under the
            // current user; finally deletes both trees.
            var install = RegHelper.GetPcmoverKeyPath(RegHelper.PcmoverInstall_Key);
            var reg = RegHelper.GetPcmoverKeyPath(RegHelper.PcmoverReg_Key);
            using (var lm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                try
                {
                    using (var key = lm.CreateSubKey(install))
                    {
                        // Points the install folder at the folder the tests run from and sets
                        // product P1, which the brand key's product id repeats.
                        key.SetValue(RegHelper.PcmoverInstall_InstallDirectory_Value, AppDomain.CurrentDomain.BaseDirectory);
                        key.SetValue(RegHelper.PcmoverInstall_ProductID_Value, "P1");
                    }
                    using (var key = Registry.CurrentUser.CreateSubKey(reg))
                    {
                        key.SetValue(RegHelper.PcmoverReg_Brand_Value, "Acme");
                        key.SetValue(RegHelper.PcmoverReg_BrandUi_Value, "AcmeUi");
                        key.SetValue(RegHelper.PcmoverReg_BrandProductID_Value, "P1");
                    }
                    RegHelper.GetBrandNames(out var brand, out var brandUi);
                    Assert.Equal(("Acme", "AcmeUi"), (brand, brandUi));

                    // Changing only the brand's product id makes GetBrandNames fall back to
                    // PcmBrand and PcmBrandUi.
                    using (var key = Registry.CurrentUser.CreateSubKey(reg))
                        key.SetValue(RegHelper.PcmoverReg_BrandProductID_Value, "OtherProduct");
                    RegHelper.GetBrandNames(out brand, out brandUi);
                    Assert.Equal(("PcmBrand", "PcmBrandUi"), (brand, brandUi));
                }
                finally
                {
                    // With false, DeleteSubKeyTree does not throw for a missing key, so cleanup
                    // works even if setup stopped early.
                    lm.DeleteSubKeyTree(install, false);
                    Registry.CurrentUser.DeleteSubKeyTree(reg, false);
                }
            }
        }

        [Fact]
        public async Task TcsMgrSignalsEveryWaiterAndCancelsThroughItsToken()
        {
            using (var mgr = new TcsMgr<int>())
            using (var cts = new CancellationTokenSource())
            {
                var first = new TaskCompletionSource<int>();
                var second = new TaskCompletionSource<int>();
                var cancelled = new TaskCompletionSource<int>();
                mgr.Add(first);
                mgr.Add(second);
                // This token is cancelled before Signal(7), so only the first two sources complete
                // with 7 and the third is expected to end cancelled.
                mgr.Add(cancelled, cts.Token);
                cts.Cancel();
                mgr.Signal(7);
                Assert.Equal(new[] { 7, 7 }, await Task.WhenAll(first.Task, second.Task));
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => cancelled.Task);
            }
        }

        [Fact]
        public void ReadIntoByteArrayReadsPastOneBufferAndGivesNullForAnEmptyStream()
        {
            // 2500 bytes, which the test name says span more than one buffer; the byte cast wraps
            // values every 256.
            var data = Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray();
            Assert.Equal(data, new MemoryStream(data).ReadIntoByteArray());
            // An empty stream gives null, not an empty array.
            Assert.Null(new MemoryStream().ReadIntoByteArray());
        }
    }
}
