/*
 * Lets the app component assistant hand its listed and unlisted application lists to a session
 * state without knowing its library-specific type.
 */
using System.Collections.Generic;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using OpenAI;
using OpenAI.Chat;

namespace AiModule.AiClasses.Assistants.AppComponents
{
    internal interface IAcSessionState
    {
        public IEnumerable<ApplicationData> ListedApps { get; set; }
        public IEnumerable<ApplicationData> UnlistedApps { get; set; }
    }
}
