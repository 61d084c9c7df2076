/*
 * A LogFile preset for telemetry: appending is off, it is enabled by default, and it uses its own
 * setting names.
 */
namespace Elretra.Tools.Helpers
{
    public class TelemetryFile : LogFile
    {
        public TelemetryFile()
        {
            AllowAppend = false;
            EnabledSettingName = "TelemetryEnabled";
            IsEnabled = true;
            PreviousLogFileSettingName = "PreviousTelemetryFile";
        }
    }
}
