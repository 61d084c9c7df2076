/*
 * Holds the AI module's shared state: local settings, per-session query limits, the AI policy, the
 * server configuration and the list of assistant descriptors. Init first applies the policy, then
 * fetches the configuration and limits for the current edition and build, and builds the
 * assistants once. Each assistant's server config is overridden by local settings keyed on its
 * type, then gated by the policy. ConfigEnabled keeps the pre-policy value, so UpdateSettings can
 * recompute Enabled whenever the policy changes. CreateLibrary turns an assistant's library type
 * into an IAiLibrary.
 */
using AiModule.AiClasses;
using AiModule.AiClasses.Assistants.TransferDetails.Data;
using AiModule.AiClasses.Config;
using AiModule.AiClasses.Libraries.OpenAi;
using Elretra.CloudServices.Interfaces;
using Elretra.Pcmover.Contracts;
using Elretra.Pcmover.Edition;
using Elretra.Tools.Helpers;
using Microsoft.Practices.Unity;
using PCmover.Infrastructure;
using Prism.Events;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;

namespace AiModule
{
    public class AiModuleData
    {
        private IPCmoverEngine _pcmoverEngine;
        private IAiDefinition _aiDef;

        public bool _useOpenAiLibraryForAssistants = true;
        private IUnityContainer _container;

        /// <summary>
        /// Read from settings on each access and defaults to true when absent.
        /// </summary>
        public bool UseOpenAIProxy => ConfigHelper.GetBoolSetting("UseOpenAIProxy", true);
        /// <summary>
        /// With the proxy on, the key is the literal "none"; otherwise it is the configured key, or
        /// "unknown" when the setting is missing.
        /// </summary>
        public string OpenAIKey => UseOpenAIProxy ? "none" : ConfigHelper.GetStringSetting("OpenAIKey", "unknown");
        public string OpenAIProxyClientId { get; }
        public string OpenAIProxyTenantName { get; }
        public string OpenAIProxyScope { get; }

        public List<AiAssistantInfo> Assistants { get; set; } = new List<AiAssistantInfo>();

        public LlTraceSource Ts { get; }
        public bool DoInternalLogging { get; }
        public bool CollectLogprobs { get; }

        public AIConfig AIConfig { get; private set; }
        /// <summary>
        /// Both user-facing limits start at 20 and are replaced by the server's numbers in Init;
        /// the internal limit uses NoLimit, which makes Consume and RollBack leave Remaining at -1.
        /// </summary>
        public AiQueryLimit SessionConversationLimit { get; private set; } = new AiQueryLimit(20);
        public AiQueryLimit SessionRestrictedLimit { get; private set; } = new AiQueryLimit(20);
        public AiQueryLimit SessionInternalLimit { get; } = new AiQueryLimit(AiQueryLimit.NoLimit);

        public AiModelInfo AppInfoModel { get; private set; }
        public AiModelInfo TransferDetailsModel { get; private set; }
        /// <summary>
        /// Only created when a container is supplied, otherwise null.
        /// </summary>
        internal TdProgressData ProgressData { get; }

        public Elretra.CloudServices.Client.CloudServicesClient CloudServicesClient { get; }
        public IAiConfigApi ConfigApi { get; }
        public bool MockAi { get; }

        public AiPolicyData PolicyData { get; private set; }
        
        /// <summary>
        /// With no container, the policy is a fresh AiPolicyData and the AI definition is a local
        /// one with AI enabled; mockAi swaps the cloud config client for MockConfigApi.
        /// </summary>
        public AiModuleData(LlTraceSource ts, Elretra.CloudServices.Client.CloudServicesClient cloudServices, IUnityContainer container = null, bool mockAi = false)
        {
            Ts = ts;
            MockAi = mockAi;
            CloudServicesClient = cloudServices;

            if (MockAi)
                ConfigApi = new MockConfigApi(); 
            else
                ConfigApi = CloudServicesClient.GetAIClient();

            // The property's own value is still false here, so each flag is false unless the
            // setting says otherwise.
            CollectLogprobs = ConfigHelper.GetBoolSetting("AiCollectLogprobs", CollectLogprobs);
            DoInternalLogging = ConfigHelper.GetBoolSetting("AiInternalLogging", DoInternalLogging);

            if (container != null)
            {
                _container = container;
                ProgressData = new TdProgressData(container.Resolve<IEventAggregator>(), ts);
                 _pcmoverEngine = container.Resolve<IPCmoverEngine>();
                PolicyData = _pcmoverEngine.Policy.AI;
                // The migration definition doubles as the AI definition whose per-assistant flags
                // CreateAssistantsAsync sets.
                _aiDef = container.Resolve<IMigrationDefinition>();
            }
            else
            {
                PolicyData = new AiPolicyData();
                _aiDef = new AiDefinition { IsAiEnabled = true };
            }
        }

        /// <summary>
        /// Without a container this returns at once. The engine is resolved again to pick up its
        /// current policy, and each assistant's Enabled is rebuilt from the pre-policy
        /// ConfigEnabled, so a policy change can turn an assistant back on as well as off.
        /// </summary>
        public void UpdateSettings()
        {
            if (_container == null) return;

            Ts.TraceInformation("Updating AI settings.");
            _pcmoverEngine = _container.Resolve<IPCmoverEngine>();
            PolicyData = _pcmoverEngine?.Policy.AI;

            foreach (var assistant in Assistants)
            {
                assistant.AssistantConfig.Enabled = assistant.ConfigEnabled && PolicyData.IsAssistantEnabled(assistant.ConfigName);
                Ts.TraceInformation($"  {assistant.AssistantName} enabled={assistant.AssistantConfig.Enabled}");
            }
        }

        /// <summary>
        ///     Initializes AI.
        /// </summary>
        /// <returns>True if Initialized, False if error.</returns>
        public async Task<bool> Init(CancellationToken ct = default)
        {
            // A repeat call after a successful Init skips all network calls and only reapplies the
            // policy.
            if (AIConfig != null && AIConfig.State == AIState.Enabled)
            {
                UpdateSettings();
                return true;
            }

            if (!PolicyData.IsEnabled)
            {
                Ts.TraceError("AI Disabled by Policy.");
                return false;
            }

            // Edition, sub-edition and engine build (null when there is no engine) form the key
            // for every config request that follows.
            var editionsAndBuild =
                ConfigApi.MakeEditionsAndBuild(PcmEditionInfo.CurrentInfo.EditionId.Edition.ToString(),
                    PcmEditionInfo.CurrentInfo.EditionId.SubEditionId, _pcmoverEngine?.Version.CurrentVersion.Build.ToString());
            AIConfig = await ConfigApi.GetAiConfigAsync(editionsAndBuild, ct);
            ct.ThrowIfCancellationRequested();

            if (AIConfig == null)
            {
                Ts.TraceError("AI disabled due to error getting AI Configuration.");
                return false;
            }

            // A non-enabled AIConfig is kept, but it fails the check at the top of Init, so the
            // next call fetches it again.
            if (AIConfig.State != AIState.Enabled)
            {
                Ts.TraceError($"AI Disabled by API. State: {AIConfig.State}, Reason: {AIConfig.Reason}");
                return false;
            }

            // Only the conversational and restricted limits come from the server; the internal
            // limit stays unlimited.
            var limits = await ConfigApi.GetAiLimitationsAsync(editionsAndBuild, ct);
            SessionConversationLimit = new AiQueryLimit(limits.Conversational);
            SessionRestrictedLimit = new AiQueryLimit(limits.Restricted);
            
            await CreateAssistantsAsync(editionsAndBuild, ct);

            return true;
        }

        public async Task CreateAssistantsAsync(IEditionsAndBuild editionsAndBuild, CancellationToken ct = default)
        {
            // Assistants are built only while the list is empty. An assistant whose config could
            // not be fetched is not added, so the list can hold fewer than five and there is no
            // retry once any was added.
            if (Assistants.Count == 0)
            {
                // Create the Assistants
                _aiDef.IsAppInfoAiEnabled =        await AddAssistantInfo("applicationinfo", AiAssistantType.ApplicationInfo, "Application Info", editionsAndBuild, ct);
                // Each flag on the definition gets the assistant's enabled state after the policy,
                // fetched one assistant at a time.
                _aiDef.IsPcmoverHelpAiEnabled =    await AddAssistantInfo("pcmoverhelp", AiAssistantType.PcmoverHelp, "PCmover Help", editionsAndBuild, ct);
                _aiDef.IsTransferDetailsAiEnabled = await AddAssistantInfo("transferdetails", AiAssistantType.TransferDetails, "Transfer Details", editionsAndBuild, ct);
                _aiDef.IsRiskyAppsAiEnabled =      await AddAssistantInfo("riskyapps", AiAssistantType.RiskyApps, "RiskyApps", editionsAndBuild, ct);
                _aiDef.IsAppComponentsEnabled = await AddAssistantInfo("appcomponents", AiAssistantType.AppComponents, "AppComponents", editionsAndBuild, ct);
            }
        }

        /// <summary>
        /// Local settings are named after the type, e.g. TransferDetails reads
        /// AiTransferDetailsModel, AiTransferDetailsAssistant, AiTransferDetailsPromptVersion and
        /// AiTransferDetailsPromptId, each falling back to the server value.
        /// </summary>
        private async Task<bool> AddAssistantInfo(string configName, AiAssistantType assistantType, string assistantName, IEditionsAndBuild editionsAndBuild, CancellationToken ct = default)
        {
            var assistantConfig = await ConfigApi.GetAiAssistantConfigAsync(configName, editionsAndBuild, ct).ConfigureAwait(false);

            if (assistantConfig == null)
            {
                Ts.TraceError("Unable to get assistantConfig for " + configName);
                return false;
            }

            assistantConfig.ModelName = ConfigHelper.GetStringSetting($"Ai{assistantType}Model", assistantConfig.ModelName);
            assistantConfig.AssistantsApiName = ConfigHelper.GetStringSetting($"Ai{assistantType}Assistant", assistantConfig.AssistantsApiName);
            assistantConfig.PromptVersion = ConfigHelper.GetStringSetting($"Ai{assistantType}PromptVersion", assistantConfig.PromptVersion);
            assistantConfig.PromptId = ConfigHelper.GetStringSetting($"Ai{assistantType}PromptId", assistantConfig.PromptId);

            // A prompt id wins over an assistants-API name: when both are set, the name is
            // cleared.
            if (!string.IsNullOrEmpty(assistantConfig.PromptId))
                assistantConfig.AssistantsApiName = string.Empty;

            // The local setting overrides the server's Enabled; that value is saved as
            // ConfigEnabled before the policy is consulted, and the policy is checked only when it
            // is true.
            assistantConfig.Enabled = ConfigHelper.GetBoolSetting($"Ai{assistantType}Enabled", assistantConfig.Enabled);
            var configEnabled = assistantConfig.Enabled;
            if (assistantConfig.Enabled)
                assistantConfig.Enabled = PolicyData.IsAssistantEnabled(configName);

            // Parsed case-insensitively from Ai{type}Library; an empty or unrecognized value falls
            // back to OpenAi.
            var libraryType = GetConfigLibraryType($"Ai{assistantType}Library", AiLibraryType.OpenAi);

            var assistantInfo = new AiAssistantInfo(assistantType, assistantName, libraryType, assistantConfig) { ConfigName = configName, ConfigEnabled = configEnabled };
            Assistants.Add(assistantInfo);

            return assistantInfo.AssistantConfig.Enabled;
        }

        private AiLibraryType GetConfigLibraryType(string configKey, AiLibraryType defaultLibraryType)
        {
            return System.Enum.TryParse(ConfigHelper.GetStringSetting(configKey, ""), true, out AiLibraryType libraryType)
                    ? libraryType
                    : defaultLibraryType;
        }

        public AiAssistantInfo GetAssistantInfo(AiAssistantType assistantType)
        {
            // Returns null when that assistant was not created.
            return Assistants.FirstOrDefault(a => a.AssistantType == assistantType);
        }

        public IAiLibrary CreateLibrary(AiLibraryType libraryType)
        {
            switch (libraryType)
            {
                // OpenAi is the only supported library; any other value throws
                // InvalidOperationException.
                case AiLibraryType.OpenAi:
                    return new OpenAiLibrary(this);

                default:
                    throw new System.InvalidOperationException($"Invalid AI Library: {libraryType}");
            }
        }
    }
}
