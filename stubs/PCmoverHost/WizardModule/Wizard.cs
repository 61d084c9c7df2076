// Stand-in for the PCmover wizard's parameters and telemetry (WizardModule), as the AI module reads them.
using Elretra.Tools.Helpers;

namespace WizardModule
{
    public interface IWizardParameters
    {
        string LogFolder { get; }
        /// <summary>The AI answers from its built-in mock, not from the cloud.</summary>
        bool MockAi { get; }
        /// <summary>The cloud client the AI module reads its configuration through when MockAi is off.</summary>
        Elretra.CloudServices.Client.CloudServicesClient CloudServices { get; }
    }

    public class WizardParameters : IWizardParameters
    {
        public string LogFolder { get; set; }
        public bool MockAi { get; set; }
        public Elretra.CloudServices.Client.CloudServicesClient CloudServices { get; set; }
    }

    public class PcmoverTelemetry
    {
        /// <summary>The wizard's telemetry; its Title is the screen the user is on.</summary>
        public TelemetryData Data { get; set; } = new TelemetryData();

        /// <summary>Data changed since the AI last read it.</summary>
        public bool AiTelemetryChanged { get; set; } = true;
    }
}
