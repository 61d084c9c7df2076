using System.Collections.Generic;
using System.Text.Json;

namespace AiModule.AiClasses.Assistants.AppComponents
{
    /// <summary>
    /// Maps each parent application name to the set of component names the model assigned to it.
    /// </summary>
    public class AiAppComponentsResult : AiJsonResult
    {
        public Dictionary<string, HashSet<string>> ResultComponents { get; set; } = new Dictionary<string, HashSet<string>>();

        /// <inheritdoc/>
        public AiAppComponentsResult(string content, IAiSession session) : base(content, session)
        {
            // Set up the key tags for this object
            ListTag = AcTags.ListTag;
        }

        /// <inheritdoc/>
        protected override AiRequestStatus AddProperty(string key, JsonElement element)
        {
            // Get the two values we need
            string component = GetPropertyString(element, AcTags.ComponentTag);
            // A missing or empty Component or Parent fails the whole entry with a parsing error,
            // and nothing is added.
            if (string.IsNullOrEmpty(component))
            {
                Ts.TraceError($"No {AcTags.ComponentTag} tag {element}");
                return AiRequestStatus.ParsingError;
            }

            string parent = GetPropertyString(element, AcTags.ParentTag);
            if (string.IsNullOrEmpty(parent))
            {
                Ts.TraceError($"No {AcTags.ParentTag} tag {element}");
                return AiRequestStatus.ParsingError;
            }

            // If the parent does not exist in the dictionary, add it
            if (!ResultComponents.TryGetValue(parent, out var components))
            {
                // Keys use the default case-sensitive string comparer, so parent names that differ
                // only in case become separate entries.
                components = new HashSet<string>();
                ResultComponents.Add(parent, components);
            }

            // Add the entry. Duplicates will be ignored.
            components.Add(component);

            return AiRequestStatus.Success;
        }
    }
}
