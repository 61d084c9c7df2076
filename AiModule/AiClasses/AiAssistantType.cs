using System.Text.Json.Serialization;

namespace AiModule.AiClasses
{
    /// <summary>
    /// The various types of Assistants supported.
    /// </summary>
    public enum AiAssistantType
    {
        /// <summary>
        /// Each assistant class passes its own value to the base constructor, which uses it to look
        /// up its AiAssistantInfo in the module data.
        /// </summary>
        ApplicationInfo, PcmoverHelp, TransferDetails, RiskyApps, AppComponents
    }

    public enum AiLibraryType
    {
        /// <summary>
        /// The only library type. AllocateSessionState returns a null state for any other value.
        /// </summary>
        OpenAi
    }
}

namespace AiModule.AiClasses.Assistants
{
    public enum SystemPromptType
    {
        /// <summary>
        /// These are the insructions you would give the model for the session.
        /// </summary>
        InitialInstructions,

        /// <summary>
        /// This is an additional system message to be passed to the model for a query (e.g., a customized action).
        /// </summary>
        AddonSystemMessage,

        /// <summary>
        /// Replace the additional instructions with this text.
        /// </summary>
        ReplacementAdditionalInstructions,

        /// <summary>
        /// Every data item's prompt, to give a session all its data at once.
        /// </summary>
        Complete
    }
}
