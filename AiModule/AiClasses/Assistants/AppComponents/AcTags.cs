/*
 * JSON property names used to read the app component reply; they must match the property names the
 * prompt asks for.
 */
namespace AiModule.AiClasses.Assistants.AppComponents
{
    internal class AcTags
    {
        internal const string ListTag = "Applications";
        internal const string ComponentTag = "Component";
        internal const string ParentTag = "Parent";
    }
}
