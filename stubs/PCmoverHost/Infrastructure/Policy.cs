// Stand-in for the PCmover application's policy (PCmover.Infrastructure): what the policy file of
// the installation allows, here the AI, each AI assistant and the App Components API.
using System;
using System.Collections.Generic;

namespace PCmover.Infrastructure
{
    public class DefaultPolicy
    {
        public AiPolicyData AI { get; set; } = new AiPolicyData();
        public PolicySettings Settings { get; set; } = new PolicySettings();
    }

    public class PolicySettings
    {
        public bool UseAppComponentsApi { get; set; }
    }

    public class AiPolicyData
    {
        public bool IsEnabled { get; set; } = true;

        /// <summary>Switches by assistant name; an assistant not named is enabled.</summary>
        public Dictionary<string, bool> Assistants { get; set; } = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public bool IsAssistantEnabled(string name)
        {
            return IsEnabled && (!Assistants.TryGetValue(name, out bool enabled) || enabled);
        }
    }
}
