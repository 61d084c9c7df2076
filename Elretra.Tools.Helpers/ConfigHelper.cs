/*
 * Reads appSettings values with caller-supplied defaults, so a missing or unreadable setting
 * returns the default.
 */
using System.Configuration;

namespace Elretra.Tools.Helpers
{
    /// <summary>
    /// Reads the running program's appSettings.
    /// </summary>
    public static class ConfigHelper
    {
        public static string GetStringSetting(string name, string defaultValue)
        {
            string value = null;
            CodeHelper.trycatch(() => value = ConfigurationManager.AppSettings[name]);
            return value ?? defaultValue;
        }

        public static bool GetBoolSetting(string name, bool defaultValue)
        {
            // A value bool.TryParse rejects, such as "yes", falls back to the default.
            return bool.TryParse(GetStringSetting(name, null), out bool value) ? value : defaultValue;
        }
    }
}
