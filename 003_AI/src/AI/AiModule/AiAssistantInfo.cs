using AiModule.AiClasses;
using Elretra.CloudServices.Interfaces;

namespace AiModule
{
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
    }
}
