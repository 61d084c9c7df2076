using System.Linq;

namespace AiModule.AiClasses.Assistants.PcmoverHelp
{
    /// <summary>
    /// The caller fills this in. The title and telemetry data items each read one of its
    /// properties.
    /// </summary>
    public class AiPcmoverHelpData
    {
        /// <summary>
        /// The title of the help page the user is currently viewing.
        /// </summary>
        public string TitleOfCurrentPage { get; set; }

        /// <summary>
        /// A string with the telemetry collected from the user since they started PCmover.
        /// This should be suppied in JSON format.
        /// </summary>
        public string TelemetryString { get; set; }
    }
}
