namespace Elretra.Tools.Helpers
{
    public interface ILlTraceSource
    {
        LlTraceSource Ts { get; }
    }
}
