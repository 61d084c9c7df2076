using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Windows;
using System.Windows.Interop;

namespace PCmoverPopup
{
    /// <summary>
    /// These numbers are the EditionID values read from the install key. GetInstallLocation casts
    /// the parsed number straight to this type, so renumbering changes every mapping, and unlisted
    /// numbers still cast.
    /// </summary>
    public enum ProductTypes
    {
        ePro = 0,

        eEnterprise = 1,

        eHome = 2,

        eExpress = 3,

        eOEMPro = 4,

        eOEMExpress = 5,

        // business license
        eBusiness = 6,

        // laptop
        eNotebook = 7,

        eUpgradeAssistant = 8
    }

    public static class Utilities
    {
        public const string InstallKey = @"SOFTWARE\Elretra\PCmover\Install";
        public const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        // The PCmover program named by the first install key (in MainWindow's order) whose InstallDirectory holds it,
        // with the product, the type (EditionID) and the unlock key that the key holds; string.Empty when there is none.
        public static string GetInstallLocation(ref string product, ref ProductTypes productType, ref string unlockKey)
        {
            try
            {
                // Per-user key first, then the machine key, then its 32-bit view; the first with
                // an existing PCmover.exe wins.
                foreach (var (hive, path) in new[] { (Registry.CurrentUser, InstallKey), (Registry.LocalMachine, InstallKey), (Registry.LocalMachine, @"SOFTWARE\Wow6432Node\Elretra\PCmover\Install") })
                {
                    using (RegistryKey key = hive.OpenSubKey(path, false))
                    {
                        string dir = key?.GetValue("InstallDirectory") as string;
                        // A missing or empty InstallDirectory skips the key, as does a directory
                        // without PCmover.exe.
                        string exe = string.IsNullOrEmpty(dir) ? null : Path.Combine(dir, "PCmover.exe");
                        if (exe == null || !File.Exists(exe))
                            continue;
                        // Values the key lacks leave the caller's ref arguments as they were.
                        product = key.GetValue("ProductID") as string ?? product;
                        // EditionID must be a numeric string, e.g. "3" gives eExpress; any other
                        // value keeps productType.
                        if (int.TryParse(key.GetValue("EditionID") as string, out int edition))
                            productType = (ProductTypes)edition;
                        unlockKey = key.GetValue("UnlockKey") as string ?? unlockKey;
                        return exe;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Any exception while reading ends the search with string.Empty.
            return string.Empty;
        }

        // Starts a program elevated: PCmover, the downloaded installer, or this program with --remove.
        public static bool ExecuteFile(string path, string args)
        {
            try
            {
                // The runas verb takes effect only through the shell, hence UseShellExecute.
                Process.Start(new ProcessStartInfo(path, args) { UseShellExecute = true, Verb = "runas" });
                return true;
            }
            catch (Win32Exception)
            {
                // A declined elevation prompt or a missing file ends up here; other exceptions
                // reach the caller.
                return false;
            }
        }

        // --add / --remove: the value of the machine's Run key that starts this program at logon.
        public static void SetStartAtLogon(bool on)
        {
            // Writing the machine's Run key needs administrator rights.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RunKey))
            {
                // The path is quoted so a path with spaces still starts; deleting an absent value
                // does not throw.
                if (on)
                    key.SetValue("PCmoverPopup", $"\"{typeof(Utilities).Assembly.Location}\"", RegistryValueKind.String);
                else
                    key.DeleteValue("PCmoverPopup", false);
            }
        }
    }
}
