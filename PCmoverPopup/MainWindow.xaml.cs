/*
 * Runs a hidden window that, after a delay taken from the app's settings, raises a localized toast
 * offering to start or install the migration program, to open a translated link, or to stop the
 * popup. The constructor starts a dispatcher timer, and the first render hides the window. Each
 * tick shows the window, raises the toast and restarts the timer at double the initial delay.
 * Toast links either launch an installed copy found by Utilities.GetInstallLocation or download a
 * setup file, and the launch and opt-out paths write an "Off" value under the current user's key
 * before shutting the app down.
 */
using System;
using System.Net;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Security.Policy;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using Syroot.Windows.IO;
using Mantin.Controls.Wpf.Notification;
using PCmoverPopup.Localization;


namespace PCmoverPopup
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set on the first content render so that only that render hides the window, and later
        /// renders after a tick leave it visible.
        /// </summary>
        private bool _shown;
        private DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();

        public MainWindow()
        {
            InitializeComponent();

            dispatcherTimer.Tick += dispatcherTimer_Tick;
            // TimeSpan(hours, minutes, seconds) carries excess minutes into hours, so 0 hours and
            // 90 minutes gives a first wait of 1.5 hours.
            dispatcherTimer.Interval = new TimeSpan(App.Singleton.InitialDelayHour, App.Singleton.InitialDelayMinute, 0);
            dispatcherTimer.Start();

            // Places the window toward the bottom-right of the work area, moved in by its actual
            // size plus a 20 pixel margin from the right and bottom edges.
            this.Left = (System.Windows.SystemParameters.WorkArea.Width - (this.ActualWidth + 20));
            this.Top = System.Windows.SystemParameters.WorkArea.Height - (this.ActualHeight + 20);
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            if (_shown)
                return;

            _shown = true;

            // The window is hidden rather than closed, so it and its timer live on until a tick
            // makes it visible.
            Visibility = Visibility.Hidden;
        }

        public bool hasPCmoverBeenRun()
        {
            try
            {
                // Any migration*.txt file in that folder under the common application data folder
                // counts as a run, and a missing folder throws, which gives false.
                int count = Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Elretra\PCmover"), "migration*.txt").Length;
                if (count > 0)
                {
                    return true;
                }
            }
            catch(Exception)
            {
                return false;
            }
            return false;

        }

        /// <summary>
        /// Returns true when the key's EditionID is anything other than "3" (the value of
        /// ProductTypes.eExpress). Edition "3" counts only when hasPCmoverBeenRun finds a log, and
        /// a missing EditionID gives false.
        /// </summary>
        public bool isExeKey(RegistryKey reg)
        {
            // if edition is null
            if ((string)reg.GetValue("EditionID") == null)
            {
                return false;
            }

            if ((string)reg.GetValue("EditionID") != "3")
            {
                return true;
            }
            else
            {
                if (hasPCmoverBeenRun() == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks the current user's install key, then the machine's, then the 32-bit view under
        /// Wow6432Node, and returns true at the first key that isExeKey accepts. A missing key is
        /// skipped, and if none is accepted the result is false.
        /// </summary>
        public bool isPCmoverInstalled()
        {
            try
            {
                using (RegistryKey reg = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Elretra\PCmover\Install", false))
                {
                    if (reg != null)
                    {
                        if(isExeKey(reg))
                        {
                            return true;
                        }
                    }
                }

                using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Elretra\PCmover\Install", false))
                {
                    if (reg != null)
                    {
                        if (isExeKey(reg))
                        {
                            return true;
                        }
                    }
                }

                using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Elretra\PCmover\Install", false))
                {
                    if (reg != null)
                    {
                        if (isExeKey(reg))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Win32Exception)
            {
                return false;
            }
            return false;
        }

        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            Visibility = Visibility.Visible;

            if(!this.IsVisible)
                this.Show();

            if (this.WindowState == WindowState.Minimized)
                this.WindowState = WindowState.Normal;

            this.Activate();
            // Setting Topmost and clearing it again brings the window to the front without keeping
            // it above other windows.
            this.Topmost = true;
            this.Topmost = false;
            this.Focus();

            // Title and link texts are resources "1" to "5" of the current language dictionary,
            // and the handlers wired below decide what each link does.
            ToastPopUp popup = new ToastPopUp(
                LanguageDictionary.Current.Translate<string>("1", "Text"),
                LanguageDictionary.Current.Translate<string>("2", "Text"),
                LanguageDictionary.Current.Translate<string>("3", "Text"),
                LanguageDictionary.Current.Translate<string>("4", "Text"),
                LanguageDictionary.Current.Translate<string>("5", "Text"),
                NotificationType.Information)
            {
                HyperlinkObjectForRaisedEvent = new object()
            };
            popup.HyperlinkClicked += ToastHyperlinkClicked;
            popup.HyperlinkClicked2 += ToastHyperlinkClicked2;
            popup.HyperlinkClicked3 += ToastHyperlinkClicked3;
            popup.ClosedByUser += ToastClosedByUser;
            popup.Show();
            popup.Focus();
            
            dispatcherTimer.Stop();
            // Each later wait is twice the initial setting, not twice the last wait: a 1 hour
            // start is followed by a toast every 2 hours.
            dispatcherTimer.Interval = new TimeSpan(App.Singleton.InitialDelayHour*2, App.Singleton.InitialDelayMinute*2, 0);
            dispatcherTimer.Start();
        }

        void button_Click(object sender, RoutedEventArgs e)
        {
        }

        void ToastHyperlinkClicked(object sender, EventArgs e)
        {
            string product = string.Empty;
            ProductTypes productType = ProductTypes.ePro;
            string unlockKey = string.Empty;
            Visibility = Visibility.Hidden;

            // Returns string.Empty when no install key points at an existing program file; the ref
            // values are filled by the call but not read here.
            string path = Utilities.GetInstallLocation(ref product, ref productType, ref unlockKey);

            if (path != string.Empty)
            {
                dispatcherTimer.Stop();
                Utilities.ExecuteFile(path, "");
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey($@"SOFTWARE\Elretra\PCmover", true))
                    {
                        if (key != null)
                        {
                            // Failures while writing this value are ignored, so the app still
                            // shuts down after the program has been launched.
                            key.SetValue("PCmoverPopup", "Off", RegistryValueKind.String);
                        }
                    }
                }
                catch (Exception)
                {

                }
                
                App.Current.Shutdown();
            }
            else
            {
                // With no installed copy, the setup file is fetched asynchronously into the user's
                // Downloads folder, and wc_DownloadFileCompleted runs it.
                string setupPath = new KnownFolder(KnownFolderType.Downloads).Path;
                setupPath += @"\llsetup.exe";
                using (WebClient wc = new WebClient())
                {
                    wc.DownloadFileCompleted += wc_DownloadFileCompleted;
                    // A Japanese culture picks a separate download source, and every other
                    // language gets the other one.
                    if (LanguageContext.Instance.Culture.TwoLetterISOLanguageName == "ja")
                    {
                        wc.DownloadFileAsync(new Uri("https://dl.example/lg/jpn"), setupPath);
                    }
                    else
                    {
                        wc.DownloadFileAsync(new Uri("https://dl.example/lg/pro"), setupPath);
                    }
                    
                }
            }
        }

        void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // On cancel or error nothing is launched and the timer keeps running, so the toast
            // comes back on a later tick.
            if (e.Cancelled) return;
            if (e.Error != null) return;
            {
                // launch the downloaded installer
                string setupPath = new KnownFolder(KnownFolderType.Downloads).Path;
                // This must match the path the download was saved to in ToastHyperlinkClicked.
                setupPath += @"\llsetup.exe";
                dispatcherTimer.Stop();
                Utilities.ExecuteFile(setupPath, "");
                App.Current.Shutdown();
            }
        }

        void ToastHyperlinkClicked2(object sender, EventArgs e)
        {
            Visibility = Visibility.Hidden;
            try
            {
                // Resource "6" is handed to Process.Start, and any failure is swallowed so the app
                // keeps running.
                Process.Start(LanguageDictionary.Current.Translate<string>("6", "Text"));
            }
            catch (Exception)
            {
                
            }
        }

        void ToastHyperlinkClicked3(object sender, EventArgs e)
        {
            Visibility = Visibility.Hidden;
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            // Writing under HKLM needs administrator rights, so a non-admin process relaunches
            // itself elevated with --remove instead of calling SetStartAtLogon directly.
            if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                string path = Process.GetCurrentProcess().MainModule.FileName;
                Utilities.ExecuteFile(path, "--remove");
            }
            else
            {
                Utilities.SetStartAtLogon(false);
            }
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey($@"SOFTWARE\Elretra\PCmover", true))
                {
                    if (key != null)
                    {
                        key.SetValue("PCmoverPopup", "Off", RegistryValueKind.String);
                    }
                }
            }
            catch(Exception)
            {
                
            }

            Close();
            App.Current.Shutdown();
        }

        void ToastClosedByUser(object sender, EventArgs e)
        {
            // Dismissing the toast ends the app, so no later tick shows it again in this run.
            App.Current.Shutdown();
        }
    }
}
