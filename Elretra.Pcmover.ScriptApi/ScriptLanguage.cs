/*
 * Supported script languages; None marks an unset or unrecognised language.
 */
namespace Elretra.Pcmover.ScriptApi
{
    public enum ScriptLanguage
    {
        None,
        CSCS,
        Python
    }
}
