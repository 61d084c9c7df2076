namespace AiModule.AiClasses.Assistants.PcmoverHelp.Data
{
    /// <summary>
    /// This class manages multiple AiData items and connects them to the caller.
    /// </summary>
    internal class PhDataManager : AiDataManager<AiPcmoverHelpData, PhData>
    {
        /// <summary>
        /// One data item for each help data property: the page title, then the telemetry.
        /// </summary>
        public PhDataManager()
        {
            // Create the data for this assistant
            Add(new PhTitleData());
            Add(new PhTelemetryData());
        }
    }
}
