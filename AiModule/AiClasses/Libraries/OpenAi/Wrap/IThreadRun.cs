using OpenAI.Assistants;

namespace AiModule.AiClasses.Libraries.OpenAi.Wrap;

/// <summary>Interface wrapping <c>OpenAI.Assistants.ThreadRun</c>; allows one to mock it out when testing.</summary>
internal interface IThreadRun
{
    string Id { get; }
    string Model { get; }
    /// <summary>
    /// Status keeps the SDK's RunStatus type instead of a wrapped one.
    /// </summary>
    RunStatus Status { get; }
    string IncompleteReason { get; }
}
