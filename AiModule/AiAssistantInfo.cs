using AiModule.AiClasses;
using Elretra.CloudServices.Interfaces;

namespace AiModule
{
    /// <summary>
    /// Fixed details of one assistant, set once in the constructor. Only ConfigName and
    /// ConfigEnabled can be set afterwards, so they stay unset until something assigns them.
    /// </summary>
    public class AiAssistantInfo
    {
        public AiAssistantInfo(
            AiAssistantType assistantType,
            string assistantName,
            AiLibraryType libraryType,
            AiAssistantConfig assistantConfig)
        {
            AssistantType = assistantType;
            AssistantName = assistantName;
            LibraryType = libraryType;
            AssistantConfig = assistantConfig;
        }

        public AiAssistantType AssistantType { get; }
        public string AssistantName { get; }
        public AiLibraryType LibraryType { get; }
        public AiAssistantConfig AssistantConfig { get; }

        /// <summary>The name that the cloud configuration and the policy know the assistant by.</summary>
        public string ConfigName { get; set; }

        /// <summary>Enabled as configured (cloud and local setting), before the policy.</summary>
        public bool ConfigEnabled { get; set; }
    }
}
