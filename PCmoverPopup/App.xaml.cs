/*
 * Starts the popup. It parses the command line and applies any forced language. It then either
 * sets or clears start at logon and exits, or records the delay before the popup shows. It exits
 * quietly if the user switched the popup off in the registry or the product is already installed,
 * and otherwise shows the main window.
 */
using System;
using System.Globalization;
using System.Windows;
using Microsoft.Win32;
using PCmoverPopup.Localization;

namespace PCmoverPopup
{
    public partial class App : Application
    {
        public static App Singleton { get; private set; }

        public int InitialDelayHour { get; private set; }

        public int InitialDelayMinute { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Singleton = this;

            // A null from Parse means the arguments were rejected, so the app exits with code 1.
            Options options = Options.Parse(e.Args, Console.Error);
            if (options == null)
            {
                Shutdown(1);
                return;
            }
            try
            {
                if (!string.IsNullOrEmpty(options.language))
                    LanguageContext.Instance.Culture = CultureInfo.GetCultureInfo(options.language);
                if (options.add || options.remove)
                {
                    Utilities.SetStartAtLogon(options.add);
                    Shutdown();
                    return;
                }
            }
            catch (Exception ex)
            {
                // An unknown culture name or a failed logon registration prints the message and
                // the usage, then exits with code 1.
                Console.Error.WriteLine(ex.Message);
                Console.Error.Write(options.GetUsage());
                Shutdown(1);
                return;
            }

            // The quick option replaces the given hours and minutes with 0 hours and 1 minute.
            InitialDelayHour = options.quick ? 0 : options.hours;
            InitialDelayMinute = options.quick ? 1 : options.minutes;

            // switched off by the toast's links, or PCmover is already there
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Elretra\PCmover", false))
            {
                // A missing key or value does not stop the popup; only the exact string Off does.
                if ((key?.GetValue("PCmoverPopup") as string) == "Off")
                {
                    Shutdown();
                    return;
                }
            }
            var window = new MainWindow();
            if (window.isPCmoverInstalled())
            {
                Shutdown();
                return;
            }
            window.Show();
        }
    }
}
