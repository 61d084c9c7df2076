using AiModule.AiClasses.Assistants.PcmoverHelp.Data;
using AiModule.AiClasses.Libraries.OpenAi;
using System.ComponentModel.Design;
using System.Linq;

namespace AiModule.AiClasses.Assistants.PcmoverHelp
{
    /// <summary>
    /// Session state of the PCmover help assistant. Its data manager supplies the data that changes
    /// between queries.
    /// </summary>
    internal class PhOaSessionState : OpenAiSessionState, IPhSessionState
    {
        /// <summary>
        /// This class has all the varying data the various objects will supply to the assistant.
        /// </summary>
        public PhDataManager DataManager { get; } = new PhDataManager();

        public PhOaSessionState(IAiSession session) : base(session)
        {
        }

        public override void InitSessionState(IAiSessionState prevSessionState)
        {
            // If we had a previous session state manage that.
            if (prevSessionState is IPhSessionState prevPhSessionState)
            {
                // The previous state's data is carried into this one before the base state is
                // initialised.
                DataManager.Set(prevPhSessionState.DataManager.Data);
            }

            base.InitSessionState(prevSessionState);
        }

        /// <inheritdoc/>
        public override string GetSystemPrompt(SystemPromptType systemPromptType)
        {
            // For all cases we start with the basic information where nothing else matters.
            switch (systemPromptType)
            {
                // Fixed text that does not depend on any data.
                case SystemPromptType.InitialInstructions:
                    string instructions =
    "You are a helpful assistant for the PCmover application, by Elretra Software. " +
    "The user is currently using the application and wants to ask a variety of questions about it.\n\n" +
    "Please give short, one or two paragraph, replies. Please restrict your answers only to subjects related to PCmover. " +
    "If the user asks about anything else, politely explain your limitations. " +
    "If you are not sure about the answer, please do not make up anything. Explain to the user that you don't know.";
                    return instructions;

                // For these two, we give whatever data we have from the data items.
                case SystemPromptType.ReplacementAdditionalInstructions:
                case SystemPromptType.AddonSystemMessage:
                    // The same data-driven text serves both as the add-on for one query and as the
                    // replacement instructions.
                    return DataManager.GetSystemPrompt(systemPromptType);
            }
            // Complete and any other type give no text.
            return string.Empty;
        }
    }
}
