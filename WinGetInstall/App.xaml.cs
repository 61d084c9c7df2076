/*
 * Starts the app as a single instance and picks one of two modes. With a -hide or /hide argument
 * it processes pending installs and uninstalls without a window, then shuts down with an exit
 * code. Otherwise the Prism bootstrapper shows the main window. Both modes log through the
 * bootstrapper's logger.
 */
using Elretra.Tools.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WinGetInstall.ViewModels;

namespace WinGetInstall
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private Mutex mutex;
        private LlTraceSource ts;

        public App()
        {
            // Single instance
            mutex = new Mutex(true, "5EA5D847-4A0E-84B7-3247-60ED9436A83B", out bool doesNotExist);
            // doesNotExist is false when the named mutex already exists in another process; this
            // instance then exits with code 0 before any startup work runs.
            if (!doesNotExist)
                Environment.Exit(0);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Always construct the bootstrapper so logging is initialized
            var bootstrapper = new Bootstrapper();
            ts = bootstrapper.Ts;

            // The match is exact and case-sensitive, so "-Hide" falls through to the UI flow.
            var isHide = e.Args.Contains("-hide") || e.Args.Contains("/hide");
            if (isHide)
            {
                // No UI mode: perform installs and exit using the bootstrapper logger
                RunNoUiAsync();
                return;
            }

            // Normal UI flow
            bootstrapper.Run();
        }

        /// <summary>
        /// Shutdown runs on success and failure alike. WinGet catches install and uninstall
        /// failures itself and returns them as -1, so only an exception escaping
        /// ProcessInstallsAsync gives exit code 1.
        /// </summary>
        private async void RunNoUiAsync()
        {
            int exitCode = 0;
            try
            {
                await ProcessInstallsAsync();
            }
            catch
            {
                exitCode = 1;
            }
            // Shutdown the WPF application with the exit code
            Shutdown(exitCode);
        }

        private async Task ProcessInstallsAsync()
        {
            // With no connection, RemoveRunKey at the end is skipped too.
            if (!MainWindowViewModel.IsInternetConnected())
            {
                ts.TraceInformation("No internet connection.");
                return;
            }

            var winGet = new WinGet(ts);

            ObservableCollection<InstallableApp> Apps = MainWindowViewModel.GetAppList(ts);

            // All installs run before any uninstall, each awaited in turn; apps in any other State
            // are left untouched.
            if (Apps.Count == 0)
                ts.TraceInformation("No apps to install");
            else
            {
                // can't parallelize so keep simple on one thread
                foreach (var app in Apps.Where(x => x.State == AppState.Install))
                {
                    var exitCode = await winGet.InstallAsync(app);
                    ts.TraceInformation($"Exit code for {app.Name}: {exitCode}");
                }
                foreach (var app in Apps.Where(x => x.State == AppState.Uninstall))
                {
                    var exitCode = await winGet.UninstallAsync(app);
                    ts.TraceInformation($"Exit code for {app.Name}: {exitCode}");
                }
            }
            MainWindowViewModel.RemoveRunKey();
        }
    }
}
