/*
 * Supplies the system prompt for the application info assistant. It asks for one paragraph
 * describing the application and one on whether it will transfer, written in the user's interface
 * language.
 */
using System.Linq;
using System.Globalization;
using Elretra.Pcmover.Contracts;
using AiModule.AiClasses.Libraries.OpenAi;

namespace AiModule.AiClasses.Assistants.AppInfo
{
    internal class OaAppInfoSessionState : OpenAiSessionState
    {
        /// <summary>
        /// Captured once at construction, so a later UI culture change does not affect this
        /// session. EnglishName gives text such as "French (France)".
        /// </summary>
        private string _language;

        public OaAppInfoSessionState(IAiSession session): base(session)
        {
            // Set the language for the response
            _language = CultureInfo.CurrentUICulture.EnglishName;
        }

        /// <summary>
        /// Only the initial instructions have text; all other prompt types return an empty string.
        /// </summary>
        public override string GetSystemPrompt(SystemPromptType systemPromptType)
        {
            // On Initial instructions, this is it
            if (systemPromptType == SystemPromptType.InitialInstructions)
            {
                string systemPrompt =
"You are a helpful assistant for the PCmover application, by Elretra Software. " +
"The user is currently using the application. The user is looking at the list of applications from the old computer and wants to know about one of them.\n\n" +
"The user will give you the name and publisher of the application, as well as whether it is set to transfer and why. " +
"Please provide one paragraph describing the application and another explaining whether it will transfer. " +
"If you do not know anything about the application, please just explain that and do not make anything up.\n\n" +
"Please give your reply in " + _language + ".";
                return systemPrompt;
            }
            return string.Empty;
        }
    }
}
