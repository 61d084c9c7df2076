/*
 * Tests the popup program: Options.Parse on good and bad command lines, Utilities finding the
 * installed executable and its product data in the registry, the run-at-logon value, and
 * LanguageDictionary lookups by culture. The Registry collection keeps these tests from running
 * alongside other registry tests.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using PCmoverPopup;
using PCmoverPopup.Localization;
using Xunit;

namespace Program.Tests
{
    [Collection("Registry")]
    public class PopupTests
    {
        [Fact]
        public void OptionsParseEachOptionTheDefaultsAndPrintTheUsageForABadCommandLine()
        {
            var error = new StringWriter();
            // Values are accepted both as --name=value and as --name value.
            var o = Options.Parse(new[] { "--lang=ja", "--quick", "--hours", "3", "--minutes=5", "--add", "--remove" }, error);
            Assert.Equal(("ja", true, 3, 5, true, true), (o.language, o.quick, o.hours, o.minutes, o.add, o.remove));
            o = Options.Parse(new string[0], error);
            // Defaults are an empty language, one hour, zero minutes and every switch off; a good
            // parse writes nothing to the error writer.
            Assert.Equal(("", false, 1, 0, false, false), (o.language, o.quick, o.hours, o.minutes, o.add, o.remove));
            Assert.Equal("", error.ToString());

            // A non-numeric hours value and an unknown option both make Parse return null and
            // print usage text that starts with "Toast PopUp" and lists --remove.
            foreach (var bad in new[] { new[] { "--hours", "x" }, new[] { "--later" } })
            {
                error = new StringWriter();
                Assert.Null(Options.Parse(bad, error));
                Assert.StartsWith("Toast PopUp", error.ToString());
                Assert.Contains("--remove", error.ToString());
            }
        }

        [Fact]
        public void GetInstallLocationGivesPCmoverFromTheFirstInstallKeyWhoseFolderHoldsIt()
        {
            var dir = Path.Combine(Path.GetTempPath(), "popup-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "PCmover.exe"), "");
            string product = "", unlockKey = "";
            var type = ProductTypes.ePro;
            try
            {
                // With no install key written yet, the lookup is expected to give an empty string.
                Assert.Equal(string.Empty, Utilities.GetInstallLocation(ref product, ref type, ref unlockKey));

                // This folder does not exist, so the lookup has to pass over the current-user key
                // and use the local machine key, whose folder holds the executable.
                using (var key = Registry.CurrentUser.CreateSubKey(Utilities.InstallKey))
                    key.SetValue("InstallDirectory", Path.Combine(dir, "gone"));
                using (var key = Registry.LocalMachine.CreateSubKey(Utilities.InstallKey))
                {
                    key.SetValue("InstallDirectory", dir);
                    key.SetValue("ProductID", "PCM-HOME");
                    key.SetValue("EditionID", "3");
                    key.SetValue("UnlockKey", "held-by-the-key");
                }
                Assert.Equal(Path.Combine(dir, "PCmover.exe"), Utilities.GetInstallLocation(ref product, ref type, ref unlockKey));
                // The ref arguments are filled from that key, and EditionID "3" becomes
                // ProductTypes.eExpress.
                Assert.Equal(("PCM-HOME", ProductTypes.eExpress, "held-by-the-key"), (product, type, unlockKey));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(Utilities.InstallKey, false);
                Registry.LocalMachine.DeleteSubKeyTree(Utilities.InstallKey, false);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void AddAndRemoveWriteAndDeleteTheValueThatStartsThePopupAtLogon()
        {
            // Adding writes a value under Utilities.RunKey holding the quoted path of an existing
            // file; removing deletes that value.
            Utilities.SetStartAtLogon(true);
            using (var key = Registry.LocalMachine.OpenSubKey(Utilities.RunKey))
                Assert.True(File.Exists(((string)key.GetValue("PCmoverPopup")).Trim('"')));
            Utilities.SetStartAtLogon(false);
            using (var key = Registry.LocalMachine.OpenSubKey(Utilities.RunKey))
                Assert.Null(key.GetValue("PCmoverPopup"));
        }

        [Fact]
        public void TranslateGivesEachStringInEnglishAndInTheLanguageThatLangForces()
        {
            // The culture is shared state, so it is saved here and restored in finally.
            var culture = LanguageContext.Instance.Culture;
            // Looks up the Text property of uids "1" to "6".
            string[] Strings() => new[] { "1", "2", "3", "4", "5", "6" }.Select(uid => LanguageDictionary.Current.Translate<string>(uid, "Text")).ToArray();
            try
            {
                LanguageContext.Instance.Culture = CultureInfo.GetCultureInfo("en-US");
                var en = Strings();
                Assert.All(en, s => Assert.False(string.IsNullOrEmpty(s)));
                Assert.Equal(6, en.Distinct().Count());
                Assert.StartsWith("https://", en[5]);

                // The culture comes from Options.Parse, so this checks that --lang=ja leads to
                // Japanese text that differs from the English in every string.
                LanguageContext.Instance.Culture = CultureInfo.GetCultureInfo(Options.Parse(new[] { "--lang=ja" }, TextWriter.Null).language);
                var ja = Strings();
                Assert.All(ja.Zip(en, (j, e) => (j, e)), p => Assert.NotEqual(p.e, p.j));
                Assert.StartsWith("https://", ja[5]);

                // French has no strings of its own, so the English ones come back; an unknown uid
                // gives null.
                LanguageContext.Instance.Culture = CultureInfo.GetCultureInfo("fr");
                Assert.Equal(en, Strings());
                Assert.Null(LanguageDictionary.Current.Translate<string>("7", "Text"));
            }
            finally
            {
                LanguageContext.Instance.Culture = culture;
            }
        }
    }
}
