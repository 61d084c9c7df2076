/*
 * Outcome codes for running a script: success, bad interpreter, or exception.
 */
namespace Elretra.Pcmover.ScriptApi
{
    public enum ScriptResult
    {
        Success,
        InvalidInterpreter,
        UnexpectedException
    }
}
