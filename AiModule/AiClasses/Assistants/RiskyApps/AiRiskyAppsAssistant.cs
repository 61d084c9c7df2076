/*
 * Runs a one-off AI query that picks out, from a list of risky applications, those the model
 * judges hardware specific. The constructor caps queries at the module's internal session limit.
 * The two overrides give this assistant's sessions an OaRaSessionState and parse replies into
 * AiRiskyAppsResult. AskAboutRiskyAppsAsync places the apps on the session state, sends empty
 * input, and keeps only the input apps whose names the result lists.
 */
using AiModule.AiClasses.Libraries.OpenAi;
using PCmover.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AiModule.AiClasses.Assistants.RiskyApps
{
    public class AiRiskyAppsAssistant : AiAssistantBase, IAiRiskyApps
    {
        public AiRiskyAppsAssistant(AiModuleData aiModuleData) : base(AiAssistantType.RiskyApps, aiModuleData)
        {
            // An internal administrative call, not a user query.
            QueryLimit = ModuleData.SessionInternalLimit;
        }

        /// <summary>
        /// Wraps reply content in the result type whose HardwareApps set AskAboutRiskyAppsAsync
        /// reads; the "as" cast there gives null for any other result type.
        /// </summary>
        public override IAiResult CreateResult(string content, IAiSession session)
        {
            return new AiRiskyAppsResult(content, session);
        }

        protected override OpenAiSessionState AllocateOpenAiSessionState(IAiSession session)
        {
            return new OaRaSessionState(session);
        }

        /// <summary>
        /// Asks the AI which of the risky applications are hardware specific and returns those.
        /// </summary>
        public async Task<IEnumerable<RiskyApp>> AskAboutRiskyAppsAsync(IEnumerable<RiskyApp> riskyApps, CancellationToken cancellationToken = default)
        {
            var hardwareApps = new List<RiskyApp>();
            try
            {
                // Null or empty input returns an empty list without opening a session.
                if (riskyApps == null || !riskyApps.Any())
                {
                    Ts.TraceCaller("No risky apps to ask about", nameof(AskAboutRiskyAppsAsync));
                    return hardwareApps;
                }

                Ts.TraceCaller($"Asking about {riskyApps.Count()} risky apps.", nameof(AskAboutRiskyAppsAsync));
                IAiSession session = await CreateSessionAsync();
                // The apps reach the model only through this state; if the state is not an
                // IRaSessionState, the query still runs without them.
                if (session.SessionState is IRaSessionState raSessionState)
                {
                    raSessionState.RiskyApps = riskyApps;
                }

                // The state has its own singular purpose, so no user text is needed.
                var result = await session.ProcessUserInputAsync(string.Empty, cancellationToken) as AiRiskyAppsResult;
                if (result != null && result.Status == AiRequestStatus.Success)
                {
                    // Filters the input rather than using the returned names, so names the model
                    // invents are dropped and the set's comparer makes matching ignore case. For
                    // example, input Foo and Bar with reply {foo, Baz} gives [Foo].
                    hardwareApps.AddRange(riskyApps.Where(a => result.HardwareApps.Contains(a.App.AppName)));
                    Ts.TraceCaller($"{hardwareApps.Count} hardware specific apps: {string.Join(", ", hardwareApps.Select(a => a.App.AppName))}", nameof(AskAboutRiskyAppsAsync));
                }
                else
                {
                    Ts.TraceCaller(System.Diagnostics.TraceEventType.Error, $"Unexpected result {result?.Status.ToString() ?? "No result"}", nameof(AskAboutRiskyAppsAsync));
                }
            }
            catch (Exception e)
            {
                // Exceptions are traced and swallowed, and the caller gets whatever the list
                // holds, usually nothing.
                Ts.TraceException(e);
            }

            return hardwareApps;
        }
    }
}
