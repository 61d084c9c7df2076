// Stand-in for the PCmover engine's contract types of an application (Elretra.Pcmover.Contracts):
// the data the engine keeps for each application of the old computer, as the AI module reads it.
using System;
using System.Collections.Generic;

namespace Elretra.Pcmover.Contracts
{
    public enum AppProfileType
    {
        Unknown,
        Ineligible,
        Win32,
        Installer,
        Appx,
        CompiledRule,
        CompiledRuleDeselected,
        CondExe,
    }

    [Flags]
    public enum AppProfileFlagBits
    {
        /// <summary>A CondExe application that the AI may take as a component of another one.</summary>
        AIComponent = 1,
    }

    public enum TransferSafety
    {
        Safe,
        Unsafe,
        Untested,
        Win32,
    }

    public enum SelectedReason
    {
        ApplicationReason,
    }

    public class ApplicationData
    {
        public ulong Id { get; set; }
        public string Name { get; set; }
        public string Publisher { get; set; }
        public string AppId { get; set; }
        /// <summary>The user the application is installed for; null for all users.</summary>
        public string User { get; set; }
        public AppProfileType AppType { get; set; }
        public AppProfileFlagBits Flags { get; set; }
        public TransferSafety Safety { get; set; }
        public bool Selected { get; set; }
        public bool IsDisplayable { get; set; }
        public IEnumerable<ulong> ComponentIds { get; set; }
    }

    public class GetApplicationsParameters
    {
    }
}
