/*
 * Provides the assistant that describes a single application to the user. CreateApplicationQuery
 * builds a plain-text query from the application's name, publisher, transfer safety, selection
 * state and the caller's reason. Sessions get an OaAppInfoSessionState, whose system prompt asks
 * for a description paragraph and a transfer paragraph.
 */
using AiModule.AiClasses.Assistants.String;
using AiModule.AiClasses.Libraries.OpenAi;
using Elretra.Pcmover.Contracts;

namespace AiModule.AiClasses.Assistants.AppInfo
{
    public class AiApplicationInfoAssistant : AiStringAssistant
    {
        /// <summary>
        /// Uses the restricted session limit, not the internal limit used by the app component
        /// assistant.
        /// </summary>
        public AiApplicationInfoAssistant(AiModuleData aiModuleData) : base(AiAssistantType.ApplicationInfo, aiModuleData)
        {
            // We limit these to the Restricted limit, as they are quantity limited.
            QueryLimit = ModuleData.SessionRestrictedLimit;
        }

        protected override OpenAiSessionState AllocateOpenAiSessionState(IAiSession session)
        {
            return new OaAppInfoSessionState(session);
        }

        /// <summary>
        /// app must not be null, since its fields are read directly. Example: Name "Foo", Publisher
        /// "Bar", Safety Safe, selected, reason "r" gives: The source computer has an application
        /// called "Foo" published by "Bar". This application is known to transfer successfully. It
        /// is configured to transfer because "r".
        /// </summary>
        public string CreateApplicationQuery(ApplicationData app, string reason)
        {
            string name = app.Name;
            string publisher = app.Publisher;
            bool isSelected = app.Selected;

            string query = $"The source computer has an application called \"{name}\"";

            // With no publisher, the name sentence ends right after the quoted name.
            if (!string.IsNullOrEmpty(publisher))
            {
                query += $" published by \"{publisher}\"";
            }

            string transferSafety = string.Empty;
            switch (app.Safety)
            {
                case TransferSafety.Safe:
                    transferSafety = "This application is known to transfer successfully";
                    break;
                case TransferSafety.Unsafe:
                    transferSafety = "This application is known not to transfer successfully";
                    break;
                case TransferSafety.Untested:
                    transferSafety = "This application has not been tested, but it is expected to transfer successfully";
                    break;
                case TransferSafety.Win32:
                    transferSafety = "Because Win32 is on the source computer, it is unsafe to transfer this application";
                    break;
            }

            // Selected apps read 'configured to transfer', deselected ones 'deselected for
            // transfer', each followed by the quoted reason.
            string selectionReason = isSelected ? "configured to" : "deselected for";
            query += ". " + transferSafety + ". It is " + selectionReason + " transfer because \"" + reason + "\".";
            return query;
        }
    }
}
