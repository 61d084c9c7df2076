using Microsoft.Practices.Unity;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;

namespace WinGetInstall.ViewModels
{
    public class MainWindowViewModel : BindableBase
    {
        #region Constructor
        public MainWindowViewModel(IUnityContainer container, IEventAggregator eventAggregator, Elretra.Tools.Helpers.LlTraceSource Ts)
        {
            this.eventAggregator = eventAggregator;
            this.container = container;
            ts = Ts;
            Title = Properties.Resources.Title;

            // Create our WinGet instance to do the work of running the winget commands
            winGet = new WinGet(eventAggregator, ts);

            // Wire up all of our command handlers
            Start = new DelegateCommand(OnStart, CanStart);
            AppToggled = new DelegateCommand<InstallableApp>(OnAppToggled);
            SelectAll = new DelegateCommand(OnSelectAll);
            DeselectAll = new DelegateCommand(OnDeselectAll);

            // The ping blocks the constructing thread for up to two seconds.
            if (!IsInternetConnected())
            {
                ts.TraceInformation("No Internet connection");
                Application.Current.Shutdown(0);
                return;
            }

            // Get our list of apps to install from the registry
            Apps = GetAppList(ts);
            if (Apps.Count == 0)
            {
                ts.TraceInformation("No apps to install or uninstall.");
                Application.Current.Shutdown(0);
                return;
            }

            // Set app description based on what install/un-install actions are needed
            if (Apps.Any(app => app.State == AppState.Uninstall) && Apps.Any(app => app.State == AppState.Skip))
            {
                Description = Properties.Resources.Description_Mixed;
            }
            else if (Apps.Any(app => app.State == AppState.Uninstall))
            {
                // Reached when uninstalls exist and no app is in Skip.
                Description = Properties.Resources.Description_Uninsstall;
            }
            else
            {
                Description = Properties.Resources.Description_Install;
            }
        }
        #endregion

        #region ObservableProperties

        public ObservableCollection<InstallableApp> Apps { get => _apps; set => SetProperty(ref _apps, value); }
        public string Title { get => _title; set => SetProperty(ref _title, value); }
        public string Description { get => _description; set => SetProperty(ref _description, value); }
        public string WinGetVersion { get => _winGetVersion; set => SetProperty(ref _winGetVersion, value); }
        public bool DontShowAgain { get => _dontShowAgain; set => SetProperty(ref _dontShowAgain, value); }

        #endregion

        #region Command - Start
        public DelegateCommand Start { get; private set; }
        /// <summary>
        /// Failed counts as startable so that pressing Start again retries installs that failed.
        /// </summary>
        bool CanStart() => !isBusy && Apps.Any(x => x.State == AppState.Install || x.State == AppState.Failed || x.State == AppState.Uninstall);
        async void OnStart()
        {
            // isBusy disables Start while the loops run and makes CanClose show the busy prompt.
            isBusy = true;
            Start.RaiseCanExecuteChanged();

            // Do all of the un-installs first in case we have a winget upgrade
            foreach (var app in Apps.Where(x => x.State == AppState.Uninstall))
            {
                ts.TraceInformation("Uninstalling " + app.Id + " (" + app.Name + ")");
                var result = await winGet.UninstallAsync(app);
                // The undo entry is removed whatever the exit code, so an uninstall is never
                // offered again on a later start.
                RemoveRegistryString(app.Id, UndoValueName);
                ts.TraceInformation($"Exit code for {app.Name}: {result}   (State={app.State})");
                ts.TraceInformation("==========================================================");
            }

            // Now install all of the apps that need to be installed (or upgraded)
            foreach (var app in Apps.Where(x => x.State == AppState.Install || x.State == AppState.Failed && failedInstalls.Contains(x)))
            {
                ts.TraceInformation("Installing " + app.Id + " (" + app.Name + ")");
                var result = await winGet.InstallAsync(app);
                if (app.State == AppState.Failed)
                    failedInstalls.Add(app);
                // Failed, Unknown and NoInternet keep the AppsToInstall entry, so a later start
                // can offer the app again.
                if (app.State == AppState.Finished || app.State == AppState.AlreadyInstalled || app.State == AppState.NotAvailable)
                {
                    RemoveRegistryString(app.Id, InstallValueName);
                }
                ts.TraceInformation($"Exit code for {app.Name}: {result}   (State={app.State})");
                ts.TraceInformation("==========================================================");
            }

            isBusy = false;
            Start.RaiseCanExecuteChanged();
        }
        #endregion

        #region Command = AppToggled

        public DelegateCommand<InstallableApp> AppToggled { get; private set; }
        void OnAppToggled(InstallableApp app)
        {
            // Toggle state from install/skip for apps that need to be installed or from uninstall/skip-uninstall
            switch (app.State)
            {
                case AppState.Install: app.State = AppState.Skip; break;
                case AppState.Skip: app.State = AppState.Install; break;
                case AppState.Uninstall: app.State = AppState.SkipUninstall; break;
                case AppState.SkipUninstall: app.State = AppState.Uninstall; break;
                // States outside the Install/Skip and Uninstall/SkipUninstall pairs, such as
                // Finished or Failed, are left alone, so toggling can't queue a processed app
                // again.
                case AppState.NotAvailable:
                case AppState.NoInternet:
                default:
                    break;
            }
            Start?.RaiseCanExecuteChanged();
        }
        #endregion

        #region Command - SelectAll
        public DelegateCommand SelectAll { get; }
        void OnSelectAll()
        {
            // Only Skip and SkipUninstall change. Apps that have already been processed keep their
            // state.
            foreach (var app in Apps)
            {
                // set skip un-installs to install/un-install and skip installs to install
                if (app.State == AppState.SkipUninstall)
                {
                    app.State = AppState.Uninstall;
                }
                else if (app.State == AppState.Skip)
                {
                    app.State = AppState.Install;
                }
            }
            Start?.RaiseCanExecuteChanged();
        }
        #endregion

        #region Command - DeselectAll
        public DelegateCommand DeselectAll { get; }
        void OnDeselectAll()
        {
            foreach (var app in Apps)
            {
                // set uninstall to skip un-install and install to skip install
                if (app.State == AppState.Uninstall)
                {
                    app.State = AppState.SkipUninstall;
                }
                else if (app.State == AppState.Install)
                {
                    app.State = AppState.Skip;
                }
            }
            Start?.RaiseCanExecuteChanged();
        }
        #endregion

        /// <summary>
        /// This method must be called once immediately after construction to start uup the
        /// WinGet version check, which can't be done in the constructor because it's async.
        /// </summary>
        public async Task InitializeAsync()
        {
            string wgver = await winGet.GetWinGetVersionAsync();
            // "unknown" is not empty, so a failed or timed-out check still shows "WinGet Version:
            // unknown". Only an empty first output line hides the label.
            WinGetVersion = string.IsNullOrEmpty(wgver) ? string.Empty : "WinGet Version: " + wgver;
            ts.TraceInformation("WinGet Version: " + wgver);
            Start?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Read the set of apps to have us install from the registry.
        /// </summary>
        public static ObservableCollection<InstallableApp> GetAppList(Elretra.Tools.Helpers.LlTraceSource ts)
        {
            List<InstallableApp> list = new List<InstallableApp>();

            try
            {

                ts.TraceInformation($"Getting app list for {WindowsIdentity.GetCurrent().User.Value}");
                // Open the registry key for the current user
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Elretra\PCmover", false))
                {
                    if (key != null)
                    {
                        // The value must be a multi-string. Any other kind makes the cast throw,
                        // and the catch below logs it.
                        var strings = (string[])key.GetValue(UndoValueName);
                        if (strings != null)
                        {
                            foreach (var s in strings)
                            {
                                // Each entry is "Id,Name", split at the first comma: "Foo.Bar,Foo
                                // Bar, Inc." gives Id "Foo.Bar" and Name "Foo Bar, Inc.". An entry
                                // without a comma throws, and the list then holds only the entries
                                // read before it.
                                list.Add(new InstallableApp
                                {
                                    Id = s.Substring(0, s.IndexOf(",")),
                                    Name = s.Substring(s.IndexOf(",") + 1),
                                    State = AppState.Uninstall
                                });
                            }
                        }
                        strings = (string[])key.GetValue(InstallValueName);
                        if (strings != null)
                        {
                            foreach (var s in strings)
                            {
                                // Install entries start unselected as Skip. The user or Select All
                                // turns them into Install.
                                list.Add(new InstallableApp
                                {
                                    Id = s.Substring(0, s.IndexOf(",")),
                                    Name = s.Substring(s.IndexOf(",") + 1),
                                    State = AppState.Skip
                                });
                            }
                        }
                    }
                    else
                    {
                        ts.TraceError("Unable to access PCmover registry key");
                    }
                }
            }
            catch (Exception ex)
            {
                ts.TraceException(ex, "GetAppList");
            }
            // Always returns a collection, even when the key is missing or the reading fails.
            return new ObservableCollection<InstallableApp>(list);
        }

        public static void RemoveRunKey()
        {
            try
            {
                // Get the registry key path to the Run value
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true))
                {
                    // A missing Run key leaves key null and the exception is swallowed. An absent
                    // value is not an error because throwOnMissingValue is false.
                    key.DeleteValue(runKeyValueName, false);
                }
            }
            catch
            { }
        }

        public static void RemoveRegistryString(string AppId, string ValueName)
        {
            try
            {
                // Open the registry key for the current user
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Elretra\PCmover", true))
                {
                    // Entries match on AppId plus the comma, so removing "Foo" leaves "Foo.Bar,Foo
                    // Bar" in place. A missing value reads as an empty array, which ends in a
                    // no-op delete.
                    if (key != null)
                    {
                        // Read the multi-string value
                        string[] strings = key?.GetValue(ValueName,
                            new string[0], RegistryValueOptions.DoNotExpandEnvironmentNames) as string[];

                        // Remove the string that starts with the AppId
                        var updatedStrings = strings.Where(s => !s.StartsWith(AppId + ",")).ToArray();

                        // Write the updated multi-string value back to the registry
                        if (updatedStrings.Length > 0)
                        {
                            key.SetValue(ValueName, updatedStrings, RegistryValueKind.MultiString);
                        }
                        else
                        {
                            // Remove the value if there are no strings left
                            key.DeleteValue(ValueName, false);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Determines if the computer is currently connected to the internet.
        /// </summary>
        /// <returns>true if network is available, false otherwise.</returns>
        public static bool IsInternetConnected()
        {
            bool returnValue = false;
            try
            {
                using (Ping myPing = new Ping())
                {
                    // Any reply other than Success within 2000 ms counts as offline, and so does
                    // any exception such as a failed name lookup. The target comes from the
                    // PingAddress setting.
                    returnValue = myPing.Send(Elretra.Tools.Helpers.ConfigHelper.GetStringSetting("PingAddress", "8.8.8.8"), 2000).Status == IPStatus.Success;
                }
            }
            catch
            {
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Returns true without asking when the app is idle and nothing is still selected.
        /// Otherwise only a Yes answer allows closing.
        /// </summary>
        public bool CanClose()
        {
            // Confirm closing the window while installing or while install/uninstall actions are still selected
            if (isBusy || Apps.Any(app => app.State == AppState.Install || app.State == AppState.Uninstall))
            {
                ts.TraceInformation("Displaying Close Confirmation prompt.");
                MessageBoxResult result = MessageBox.Show(
                    isBusy ? Properties.Resources.ConfirmExit : Properties.Resources.ConfirmExitIdle,
                    Properties.Resources.ConfirmExitTitle,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Exclamation);
                ts.TraceInformation($"Close confirmation selection: {result}");
                return result == MessageBoxResult.Yes;
            }
            return true;
        }

        // This method has to be called by whatever is going to use us before allowing the program to exit so that we can clean up the registry
        public void OnClose()
        {
            // Don't show again removes the Run value even while actions are still selected, so the
            // app is no longer started at logon.
            if (DontShowAgain || !Apps.Any(app => app.State == AppState.Install || app.State == AppState.Uninstall))
            {
                // If there are no install/uninstall actions left, remove the run value entry
                RemoveRunKey();
            }
        }

        #region State

        private const string InstallValueName = "AppsToInstall";
        private const string UndoValueName = "AppsToUndo";
        private static readonly string runKeyValueName = "PCmover Windows App Installer";
        private static readonly string assemblyPath = Assembly.GetExecutingAssembly().Location;

        private readonly IEventAggregator eventAggregator;
        private readonly IUnityContainer container;
        private bool isBusy;
        private readonly HashSet<InstallableApp> failedInstalls = new HashSet<InstallableApp>();  // installs that failed: Start tries them again
        private WinGet winGet;
        private Elretra.Tools.Helpers.LlTraceSource ts;
        private ObservableCollection<InstallableApp> _apps;
        private string _title;
        private string _description;
        private string _winGetVersion;
        private bool _dontShowAgain;

        #endregion
    }
}
