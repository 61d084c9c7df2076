namespace AiModule.AiClasses.Libraries.OpenAi.Wrap;

/// <summary>Interface wrapping <c>OpenAI.Assistants.RunStep</c>; allows one to mock it out when testing.</summary>
internal interface IRunStep
{
    /// <summary>
    /// Usage is returned as an interface too, so tests can stub it.
    /// </summary>
    ITokenUsage Usage { get; }
}
