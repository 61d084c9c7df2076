/*
 * Tests the WinGet wrapper and MainWindowViewModel of the app installer. It covers installing and
 * uninstalling through the winget under stubs/winget, killing a winget that runs too long, mapping
 * exit codes to AppState values, and the registry and network helpers. Each test instance points
 * WINGET_STATE and WINGET_CATALOG at a new temp folder, where that winget reads its catalog and
 * records installed ids.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Elretra.Tools.Helpers;
using Microsoft.Win32;
using WinGetInstall;
using WinGetInstall.ViewModels;
using Xunit;

namespace Program.Tests
{
    // WinGet runs "winget" from PATH: here the stand-in stubs/winget, with its catalog and state in a temp folder.
    [Collection("Registry")]
    public class WaInstallerTests
    {
        /// <summary>
        /// State file holding one installed id per line.
        /// </summary>
        private readonly string state;
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own WinGet and
        /// temp folder.
        /// </summary>
        private readonly WinGet winGet = new WinGet(new LlTraceSource("Test"));

        public WaInstallerTests()
        {
            // Walks up from the base directory until an ancestor holds stubs/winget.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "winget")))
                dir = dir.Parent;
            var path = Environment.GetEnvironmentVariable("PATH");
            var stub = Path.Combine(dir.FullName, "stubs", "winget");
            // Adds the stub folder only once, so later instances in the same process do not keep
            // lengthening PATH.
            if (!path.StartsWith(stub))
                Environment.SetEnvironmentVariable("PATH", stub + Path.PathSeparator + path);

            var temp = Path.Combine(Path.GetTempPath(), "wainstaller-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(temp);
            state = Path.Combine(temp, "state.txt");
            // Test.Slow carries a 6, the delay the timeout test relies on.
            File.WriteAllLines(Path.Combine(temp, "catalog.txt"), new[] { "Test.App", "Test.Slow 6" });
            Environment.SetEnvironmentVariable("WINGET_STATE", state);
            Environment.SetEnvironmentVariable("WINGET_CATALOG", Path.Combine(temp, "catalog.txt"));
        }

        [Fact]
        public async Task InstallAnswersTheAgreementAndReadsTheOutcomeFromWingetsLines()
        {
            Assert.Equal("1.0.0", await winGet.GetWinGetVersionAsync());

            var app = new InstallableApp { Id = "Test.App", Name = "Test App", State = AppState.Install };
            Assert.Equal(0, await winGet.InstallAsync(app));
            Assert.Equal(AppState.Finished, app.State);
            Assert.Equal(new[] { "Test.App" }, File.ReadAllLines(state));

            // Installing again while the id is in the state file yields AlreadyInstalled; an id
            // missing from the catalog yields NotAvailable.
            await winGet.InstallAsync(app);
            Assert.Equal(AppState.AlreadyInstalled, app.State);

            var missing = new InstallableApp { Id = "No.Such.App", Name = "Missing", State = AppState.Install };
            await winGet.InstallAsync(missing);
            Assert.Equal(AppState.NotAvailable, missing.State);

            // Uninstall removes the id, leaving the state file empty.
            Assert.Equal(0, await winGet.UninstallAsync(app));
            Assert.Equal(AppState.UninstallFinished, app.State);
            Assert.Empty(File.ReadAllLines(state));
        }

        [Fact]
        public async Task InstallAndUninstallKillAWingetThatOutlivesTheTimeout()
        {
            var watch = Stopwatch.StartNew();
            var app = new InstallableApp { Id = "Test.Slow", Name = "Slow", State = AppState.Install };
            // The install is expected to give up before 6 seconds, return -1 and mark the app
            // Failed.
            Assert.Equal(-1, await winGet.InstallAsync(app));
            Assert.Equal(AppState.Failed, app.State);
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(6));

            // killed: the stand-in would have recorded the install 6 seconds in
            await Task.Delay(TimeSpan.FromSeconds(6.5) - watch.Elapsed);
            // The state file is still empty at that point, so the late write never happened.
            Assert.Empty(File.ReadAllLines(state));

            // Marks Test.Slow as installed, so the uninstall also runs the slow path and hits the
            // same timeout.
            File.WriteAllLines(state, new[] { "Test.Slow" });
            Assert.Equal(-1, await winGet.UninstallAsync(app));
            Assert.Equal(AppState.Failed, app.State);
        }

        [Fact]
        public void ExitCodesGiveTheAppStates()
        {
            // 0 gives Finished and a few specific negative codes give NotAvailable,
            // AlreadyInstalled or NoInternet; -1 gives Failed and an unlisted code such as 5 gives
            // Unknown.
            Assert.Equal(AppState.Finished, winGet.GetState(0));
            Assert.Equal(AppState.NotAvailable, winGet.GetState(-1978335212));
            Assert.Equal(AppState.AlreadyInstalled, winGet.GetState(-1978335189));
            Assert.Equal(AppState.NoInternet, winGet.GetState(-2147012889));
            Assert.Equal(AppState.NoInternet, winGet.GetState(-2143309803));
            Assert.Equal(AppState.Failed, winGet.GetState(-1));
            Assert.Equal(AppState.Unknown, winGet.GetState(5));

            // For uninstall, the code that install maps to NotAvailable counts as
            // UninstallFinished.
            Assert.Equal(AppState.UninstallFinished, winGet.GetUninstallState(0));
            Assert.Equal(AppState.UninstallFinished, winGet.GetUninstallState(-1978335212));
            Assert.Equal(AppState.NoInternet, winGet.GetUninstallState(-2147012889));
        }

        [Fact]
        public void RemoveRegistryStringRemovesOnlyTheIdsEntryAndTheValueWhenNoneIsLeft()
        {
            const string keyPath = @"Software\Elretra\PCmover", valueName = "AppsToInstall";
            // Remembers whether the key existed, so finally deletes the key tree only when this
            // test created it.
            var existed = Registry.CurrentUser.OpenSubKey(keyPath) != null;
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(keyPath))
                    key.SetValue(valueName, new[] { "Test.App,Test App", "Test.AppPlus,Test App Plus" }, RegistryValueKind.MultiString);

                // Entries are "id,name"; removing "Test.App" must not remove "Test.AppPlus".
                MainWindowViewModel.RemoveRegistryString("Test.App", valueName);
                using (var key = Registry.CurrentUser.OpenSubKey(keyPath))
                    Assert.Equal(new[] { "Test.AppPlus,Test App Plus" }, (string[])key.GetValue(valueName));

                MainWindowViewModel.RemoveRegistryString("Test.AppPlus", valueName);
                // Once the last entry is gone, the whole value is deleted rather than left empty.
                using (var key = Registry.CurrentUser.OpenSubKey(keyPath))
                    Assert.Null(key.GetValue(valueName));
            }
            finally
            {
                using (var key = Registry.CurrentUser.OpenSubKey(keyPath, true))
                    key?.DeleteValue(valueName, false);
                if (!existed)
                    Registry.CurrentUser.DeleteSubKeyTree(keyPath, false);
            }
        }

        [Fact]
        public void RemoveRunKeyRemovesOnlyTheInstallersRunValue()
        {
            const string runPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
            using (var key = Registry.CurrentUser.CreateSubKey(runPath))
            {
                key.SetValue("PCmover Windows App Installer", "WinGetInstall.exe -hide");
                key.SetValue("Other Test Program", "other.exe");
            }
            try
            {
                // Only the installer's own run value is removed; other programs' entries stay.
                MainWindowViewModel.RemoveRunKey();
                using (var key = Registry.CurrentUser.OpenSubKey(runPath))
                {
                    Assert.Null(key.GetValue("PCmover Windows App Installer"));
                    Assert.Equal("other.exe", key.GetValue("Other Test Program"));
                }
            }
            finally
            {
                using (var key = Registry.CurrentUser.OpenSubKey(runPath, true))
                {
                    // With false, cleanup still passes when the value is already gone, as it is
                    // after a successful RemoveRunKey.
                    key.DeleteValue("PCmover Windows App Installer", false);
                    key.DeleteValue("Other Test Program", false);
                }
            }
        }

        [Fact]
        public void IsInternetConnectedPingsTheConfiguredAddress()
        {
            // The result depends on the machine's network, so this passes only where the
            // configured address answers a ping.
            Assert.True(MainWindowViewModel.IsInternetConnected());
        }
    }
}
