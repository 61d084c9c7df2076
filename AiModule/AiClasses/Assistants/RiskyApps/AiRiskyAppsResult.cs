/*
 * Parses the AI's JSON reply into the set of application names marked hardware specific. The
 * risky-apps assistant matches that set against its input without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace AiModule.AiClasses.Assistants.RiskyApps
{
    public class AiRiskyAppsResult : AiJsonResult
    {
        /// <summary>
        /// The names of the applications that the AI finds hardware specific.
        /// </summary>
        public HashSet<string> HardwareApps { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <inheritdoc/>
        public AiRiskyAppsResult(string content, IAiSession session) : base(content, session)
        {
            ListTag = RaTags.ListTag;
        }

        /// <inheritdoc/>
        protected override AiRequestStatus AddProperty(string key, JsonElement element)
        {
            // An item with no name, or whose hardware value TryGetBool cannot read, gives
            // ParsingError. An item marked false succeeds but adds nothing, and a repeated name is
            // stored once.
            string name = GetPropertyString(element, RaTags.NameTag);
            if (string.IsNullOrEmpty(name))
            {
                Ts.TraceError($"No {RaTags.NameTag} tag {element}");
                return AiRequestStatus.ParsingError;
            }

            if (!element.TryGetProperty(RaTags.HardwareTag, out JsonElement prop) || !TryGetBool(prop, out bool hardware))
            {
                Ts.TraceError($"No valid {RaTags.HardwareTag} tag {element}");
                return AiRequestStatus.ParsingError;
            }

            if (hardware)
            {
                HardwareApps.Add(name);
            }

            return AiRequestStatus.Success;
        }
    }
}
