/*
 * Sets up logging and the Prism/Unity shell. The constructor opens a per-user verbose log, so App
 * can use Ts even when no window is shown. The overrides register that logger, resolve and show
 * MainWindow, and add ContentModule to the catalog.
 */
using Elretra.Tools.Helpers;
using Microsoft.Practices.Unity;
using Prism.Modularity;
using Prism.Unity;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using WinGetInstall.Views;

namespace WinGetInstall
{
    internal class Bootstrapper : UnityBootstrapper
    {
        public LlTraceSource Ts { get; private set; }

        public Bootstrapper()
        {
            // logging
            var path = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "VendorData", "MigrationSuite");
            // There is one log file per user name, all in a shared folder under
            // CommonApplicationData.
            var file = $"WaInstaller_{Environment.UserName}.log";

            Ts = new LlTraceSource("WinGet Wrapper");
            Ts.Level = SourceLevels.Verbose;
            Ts.PreviousFileAction = LogFile.PreviousLogFileAction.KeepPrevious;
            Ts.InitLogging(Path.Combine(path, file), null);
        }

        protected override DependencyObject CreateShell()
        {
            // Registered before Resolve so MainWindow, and whatever it pulls from the container,
            // receives this same logger instance.
            Container.RegisterInstance(Ts);
            return Container.Resolve<MainWindow>();
        }

        protected override void InitializeShell()
        {
            Application.Current.MainWindow = (Window)this.Shell;
            Application.Current.MainWindow.Show();
        }

        protected override void ConfigureModuleCatalog()
        {
            base.ConfigureModuleCatalog();
            ((ModuleCatalog)this.ModuleCatalog).AddModule(typeof(ContentModule));
        }
    }
}
