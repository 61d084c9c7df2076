namespace AiModule.AiClasses.Libraries.OpenAi.Wrap;

/// <summary>Interface wrapping <c>OpenAI.Chat.ChatTokenUsage</c> and <c>OpenAI.Assistants.RunStepTokenUsage</c>; allows one to mock it out when testing.</summary>
internal interface ITokenUsage
{
    /// <summary>
    /// Token counts copied from whichever usage object is being wrapped.
    /// </summary>
    int InputTokenCount { get; }
    int OutputTokenCount { get; }
}
