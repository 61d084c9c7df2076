/*
 * Provides the PCmover help assistant, whose sessions carry page title and telemetry data that
 * callers push in through SetHelpData.
 */
using AiModule.AiClasses.Assistants.String;

namespace AiModule.AiClasses.Assistants.PcmoverHelp
{
    public class AiPcmoverHelpAssistant : AiStringAssistant
    {
        public AiPcmoverHelpAssistant(AiModuleData aiModuleData) : base(AiAssistantType.PcmoverHelp, aiModuleData)
        {
        }

        /// <summary>
        /// Does nothing when the session is null or its state is not a help state, so data passed
        /// before a help session exists is dropped.
        /// </summary>
        public void SetHelpData(AiPcmoverHelpData helpData, IAiSession session)
        {
            if (session?.SessionState is IPhSessionState phSessionState)
            {
                phSessionState.DataManager.Set(helpData);
            }
        }

        /// <inheritdoc/>
        public override IAiSessionState AllocateSessionState(IAiSession session)
        {
            // Only the OpenAI library has a help state; any other library gets null.
            switch (session.EngineModel.Library.LibraryType)
            {
                case AiLibraryType.OpenAi:
                    return new PhOaSessionState(session);
            }

            return null;
        }
    }
}
