using PCmover.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Elretra.Pcmover.Contracts;
using Elretra.CloudServices.Interfaces;
using System.Threading.Tasks.Sources;
using AiModule.AiClasses.Libraries.OpenAi;

namespace AiModule.AiClasses.Assistants.AppComponents
{
    /// <summary>
    /// Asks the model which unlisted applications are components of which listed ones, attaches
    /// them on the engine and optionally reports them to the cloud.
    /// </summary>
    public class AiAppComponentsAssistant : AiAssistantBase, IAiAppComponents
    {
        public AiAppComponentsAssistant(AiModuleData aiModuleData) : base(AiAssistantType.AppComponents, aiModuleData)
        {
            // Note that in YIP these can be called as users are moving to the right place, creating a
            // large quantity, so we try to limit it as an internal administrative type call. 
            QueryLimit = ModuleData.SessionInternalLimit;
        }

        public override IAiResult CreateResult(string content, IAiSession session)
        {
            return new AiAppComponentsResult(content, session);
        }

        protected override OpenAiSessionState AllocateOpenAiSessionState(IAiSession session)
        {
            return new OaAcSessionState(session);
        }

        /// <summary>
        /// Displayable apps are the possible parents; every other candidate is a possible
        /// component.
        /// </summary>
        private void Add(ApplicationData app, List<ApplicationData> listedApps, List<ApplicationData> unlistedApps)
        {
            if (app == null)
            {
                return;
            }

            if (app.IsDisplayable)
            {
                listedApps.Add(app);
                return;
            }

            unlistedApps.Add(app);
        }

        private bool IsCandidate(ApplicationData app)
        {
            if (app == null)
            {
                return false;
            }

            // Ignore HP printers with names like this, since we apparently already fail on them.
            if (app.Name.StartsWith("<{") && app.Name.EndsWith("}>"))
            {
                return false;
            }
            
            // We use Appx and CompiledRule applications, and CondExe ones flagged as AI components.
            switch (app.AppType)
            {
                case AppProfileType.Ineligible:
                case AppProfileType.Win32:
                case AppProfileType.Unknown:
                case AppProfileType.CompiledRuleDeselected:
                case AppProfileType.Installer:
                    return false;

                case AppProfileType.Appx:
                case AppProfileType.CompiledRule:
                    return true;

                case AppProfileType.CondExe:
                    return app.Flags.HasFlag(AppProfileFlagBits.AIComponent);

                // Any other type is excluded.
                default:
                    return false;
            }
        }

        /// <summary>
        /// This function asynchronously asks the AI to find component applications for the listed
        /// base applications from a list of unlisted applications from this computer.
        /// It then updates the PCmover settings with its discovery and reports them to the cloud.
        /// </summary>
        public async Task AskAboutAppComponentsAsync(
                    IPCmoverEngine pcmoverEngine, 
                    int machineHandle, 
                    CancellationToken cancellationToken = default)
        {
            try
            {
                // Get the list of installed applications
                Ts.TraceCaller($"Retrieving list of Applications", nameof(AskAboutAppComponentsAsync));
                // Default parameters are used; a null list is handled below as no apps.
                List<ApplicationData> installedApps = pcmoverEngine.GetMachineApplications(machineHandle, new GetApplicationsParameters());
                List<ApplicationData> unlistedApps = new List<ApplicationData>();
                List<ApplicationData> listedApps = new List<ApplicationData>();

                // Sort the candidate applications into listed and unlisted ones.
                if (installedApps != null)
                {
                    foreach (var app in installedApps)
                    {
                        if (IsCandidate(app))
                        {
                            Add(app, listedApps, unlistedApps);
                        }
                    }
                }

                // Both lists are needed to make a pair, so with either one empty no session is
                // created.
                if (!unlistedApps.Any())
                {
                    Ts.TraceCaller($"No unlisted apps to ask about", nameof(AskAboutAppComponentsAsync));
                    return;
                }

                if (!listedApps.Any())
                {
                    Ts.TraceCaller($"No listed apps to ask about", nameof(AskAboutAppComponentsAsync));
                    return;
                }

                Ts.TraceCaller($"Asking about {unlistedApps.Count} unlisted apps with {listedApps.Count} listed apps.", nameof(AskAboutAppComponentsAsync));
                IAiSession session = await CreateSessionAsync();
                // Only an app-components state takes the lists; with any other state, or none, the
                // query runs without them.
                var oaAcSessionState = session.SessionState as IAcSessionState;
                if (oaAcSessionState != null)
                {
                    oaAcSessionState.UnlistedApps = unlistedApps;
                    oaAcSessionState.ListedApps = listedApps;
                }

                // We know the state has its own singular purpose, so none is needed.
                var result = await session.ProcessUserInputAsync(string.Empty, cancellationToken) as AiAppComponentsResult;
                if (result != null && result.Status == AiRequestStatus.Success)
                {
                    List<ReportedAppComponent> reportedAppComponents = new List<ReportedAppComponent>();
                    // Cloud reporting depends on the policy. When it is off, the engine is still
                    // updated and the JSON is still traced.
                    IAppComponents appComponentsApi = pcmoverEngine.Policy.Settings.UseAppComponentsApi ? ModuleData.CloudServicesClient.GetAppComponentsClient() : null;

                    // Go through each parent/component we received
                    foreach (var parentData in result.ResultComponents)
                    {
                        // Names come from the model, so they are matched case-insensitively and
                        // only against listed apps; unknown names are traced and skipped.
                        IEnumerable<ApplicationData> parentApps = FindApplications(listedApps, parentData.Key);
                        if (parentApps == null || !parentApps.Any())
                        {
                            Ts.TraceError($"Invalid parent name from AI: {parentData.Key}");
                            continue;
                        }

                        // To get the same component for different installations (e.g., User vs. Machine) we need to add it to every parent.
                        foreach (ApplicationData parentApp in parentApps)
                        {
                            List<AppComponentInfo> reportedComponents = new List<AppComponentInfo>();
                            // The parent's existing ids are the starting point, so nothing is
                            // dropped and components already present are skipped.
                            List<ulong> componentIds = parentApp.ComponentIds?.ToList() ?? new List<ulong>();
                            bool updated = false;
                            foreach (string componentName in parentData.Value)
                            {
                                // Components are looked up only among the unlisted apps.
                                IEnumerable<ApplicationData> componentApps = FindApplications(unlistedApps, componentName);
                                if (componentApps == null || !componentApps.Any())
                                {
                                    Ts.TraceError($"Invalid component {componentName} from AI for parent {parentData.Key}");
                                    continue;
                                }

                                // Create a list of reported components and Applications, which is the same for all specified applications
                                foreach(ApplicationData componentApp in componentApps)
                                {
                                    // This skips ids that were already on the parent or were added
                                    // earlier in this loop, e.g. when two returned names match the
                                    // same app.
                                    if (componentIds.Contains(componentApp.Id))
                                    {
                                        continue;
                                    }

                                    // A per-user install only attaches to the same user, and a
                                    // null user on either side matches any user. E.g. a component
                                    // of user A is never added to a parent of user B.
                                    if (componentApp.User == parentApp.User || componentApp.User == null || parentApp.User == null)
                                    {
                                        updated = true;
                                        Ts.TraceCaller($"Adding component {componentApp.Name} to {parentApp.Name}", nameof(AskAboutAppComponentsAsync));
                                        componentIds.Add(componentApp.Id);
                                        reportedComponents.Add(NewAppComponentInfo(componentApp));
                                    }
                                    else
                                    {
                                        Ts.TraceCaller(System.Diagnostics.TraceEventType.Error, $"User mismatch between component {componentApp.Name} ({componentApp.User}) and parent {parentApp.Name} ({parentApp.User})", nameof(AskAboutAppComponentsAsync));
                                    }
                                }
                            }

                            // Only report the ones that are actually updated
                            if (updated)
                            {
                                // Save the ApplicationData back onto the pcmover engine
                                parentApp.ComponentIds = componentIds;
                                // The merged id list is written back only when something new was
                                // added.
                                pcmoverEngine.ChangeApplicationComponents(machineHandle, parentApp);

                                // The parent is reported with only the components added in this
                                // run, not with all of its ids.
                                AppComponentInfo parent = NewAppComponentInfo(parentApp);
                                ReportedAppComponent reportedAppComponent = new ReportedAppComponent()
                                {
                                    Parent = parent,
                                    Components = reportedComponents.ToArray()
                                };

                                reportedAppComponents.Add(reportedAppComponent);
                            }
                        }
                    }

                    // We send the compiled list of all App Components reported
                    if (reportedAppComponents.Count > 0)
                    {
                        if (appComponentsApi != null)
                        {
                            await appComponentsApi.ReportAppComponents(reportedAppComponents, cancellationToken);
                        }

                        // If we are going to be writing out the database, then do it here in Json format.
                        if (Ts.ShouldTrace(System.Diagnostics.TraceEventType.Information))
                        {
                            // Serialising is skipped unless Information tracing is on.
                            var jsonOptions = new System.Text.Json.JsonSerializerOptions() { WriteIndented = true };
                            string jsonString = BinaryData.FromObjectAsJson(reportedAppComponents, jsonOptions).ToString();
                            Ts.TraceInformation($"AppComponents API data:\n{jsonString}");
                        }
                    }
                    else
                    {
                        Ts.TraceCaller($"No App Components reported from AI", nameof(AskAboutAppComponentsAsync));
                    }
                }
                else
                {
                    // This branch is also taken when the result is not an AiAppComponentsResult.
                    Ts.TraceCaller(System.Diagnostics.TraceEventType.Error, $"Unexpected result {result?.Status.ToString() ?? "No result"}", nameof(AskAboutAppComponentsAsync));
                }
            }
            catch (Exception e)
            {
                // Every failure, cancellation included, is traced and swallowed, so the caller
                // never sees an exception.
                Ts.TraceException(e);
            }
        }

        /// <summary>
        /// Create an AppComponentInfo from ApplicationData above and beyond the AppName
        /// </summary>
        private AppComponentInfo NewAppComponentInfo(ApplicationData appData)
        {
            // Only the name, app id and publisher are reported.
            return new AppComponentInfo
            {
                AppName = appData.Name,
                AppId = appData.AppId,
                Publisher = appData.Publisher
            };
        }

        /// <summary>
        /// Find applications by Name.
        /// </summary>
        private IEnumerable<ApplicationData> FindApplications(IEnumerable<ApplicationData> applications, string appName)
        {
            if (applications == null)
            {
                return null;
            }

            // This is a case-insensitive, culture-sensitive comparison of whole names. It returns
            // a lazy query that is evaluated again each time it is enumerated.
            return applications.Where(a => string.Compare(a.Name, appName, true) == 0);
        }
    }
}
