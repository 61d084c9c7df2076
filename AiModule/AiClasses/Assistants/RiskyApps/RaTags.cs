/*
 * JSON property names for reading the risky apps reply; they must match the prompt's wording.
 */
namespace AiModule.AiClasses.Assistants.RiskyApps
{
    internal class RaTags
    {
        internal const string ListTag = "Applications";
        internal const string NameTag = "Name";
        internal const string HardwareTag = "Hardware";
    }
}
