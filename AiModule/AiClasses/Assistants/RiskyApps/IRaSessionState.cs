/*
 * Lets a caller hand the risky application list to a session state.
 */
using PCmover.Infrastructure;
using System.Collections.Generic;

namespace AiModule.AiClasses.Assistants.RiskyApps
{
    internal interface IRaSessionState
    {
        public IEnumerable<RiskyApp> RiskyApps { get; set; }
    }
}
