// Stand-in for the PCmover application's migration definition (PCmover.Infrastructure): what the
// wizard knows about the migration being set up, here its AI part and the customizations pending.
namespace PCmover.Infrastructure
{
    public interface IAiDefinition
    {
        bool IsAiEnabled { get; set; }
        bool IsAppInfoAiEnabled { get; set; }
        bool IsPcmoverHelpAiEnabled { get; set; }
        bool IsTransferDetailsAiEnabled { get; set; }
        bool IsRiskyAppsAiEnabled { get; set; }
        bool IsAppComponentsEnabled { get; set; }
    }

    public class AiDefinition : IAiDefinition
    {
        public bool IsAiEnabled { get; set; }
        public bool IsAppInfoAiEnabled { get; set; }
        public bool IsPcmoverHelpAiEnabled { get; set; }
        public bool IsTransferDetailsAiEnabled { get; set; }
        public bool IsRiskyAppsAiEnabled { get; set; }
        public bool IsAppComponentsEnabled { get; set; }
    }

    public interface IMigrationDefinition : IAiDefinition
    {
        /// <summary>The AI has proposed customizations that are not applied yet.</summary>
        bool AiCustomizationsPending { get; set; }
        /// <summary>The engine's lists changed and the wizard must build its change lists again.</summary>
        bool BuildChangelistsRequired { get; set; }
        Elretra.Pcmover.Contracts.CustomizationAffects DirtyCustomizationItems { get; set; }
    }

    public class MigrationDefinition : AiDefinition, IMigrationDefinition
    {
        public bool AiCustomizationsPending { get; set; }
        public bool BuildChangelistsRequired { get; set; }
        public Elretra.Pcmover.Contracts.CustomizationAffects DirtyCustomizationItems { get; set; }
    }
}
