using System.IO;

namespace Elretra.Tools.Helpers
{
    /// <summary>
    /// A file that a log or telemetry is written to; its settings can switch it off or keep the file of the last run.
    /// </summary>
    public class LogFile
    {
        public enum PreviousLogFileAction
        {
            Overwrite,
            KeepPrevious
        }

        public string LogFileName { get; set; }
        public bool IsEnabled { get; set; } = true;
        public bool AllowAppend { get; set; } = true;
        public string EnabledSettingName { get; set; }
        public string PreviousLogFileSettingName { get; set; }
        public PreviousLogFileAction PreviousFileAction { get; set; } = PreviousLogFileAction.Overwrite;

        /// <summary>
        /// Names the file and applies the settings: the enabled setting, then what becomes of a file left by an earlier run.
        /// With KeepPrevious it is moved to previousLogFileName, else to the file the previous-file setting names,
        /// else to "name.previous.ext" beside it.
        /// </summary>
        public void Init(string logFileName, string previousLogFileName = null)
        {
            LogFileName = logFileName;
            if (!string.IsNullOrEmpty(EnabledSettingName))
                IsEnabled = ConfigHelper.GetBoolSetting(EnabledSettingName, IsEnabled);
            // When logging is off or no earlier file exists, there is nothing to move or delete.
            if (!IsEnabled || !File.Exists(logFileName))
                return;

            if (PreviousFileAction == PreviousLogFileAction.KeepPrevious)
            {
                // The default for "C:\logs\app.log" is "C:\logs\app.previous.log".
                var previous = previousLogFileName
                               ?? (string.IsNullOrEmpty(PreviousLogFileSettingName) ? null : ConfigHelper.GetStringSetting(PreviousLogFileSettingName, null))
                               ?? Path.Combine(Path.GetDirectoryName(Path.GetFullPath(logFileName)),
                                   Path.GetFileNameWithoutExtension(logFileName) + ".previous" + Path.GetExtension(logFileName));
                // The copy overwrites an older previous file, which File.Move would refuse to do.
                // IO errors here reach the caller of Init.
                File.Copy(logFileName, previous, true);
                File.Delete(logFileName);
            }
            else if (!AllowAppend)
                File.Delete(logFileName);
        }
    }
}
