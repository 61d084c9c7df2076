using System.Collections.Generic;
using OpenAI.Assistants;

namespace AiModule.AiClasses.Libraries.OpenAi.Wrap;

/// <summary>Interface wrapping <c>OpenAI.Assistants.ThreadMessage</c>; allows one to mock it out when testing.</summary>
internal interface IThreadMessage
{
    /// <summary>
    /// Items stay SDK MessageContent objects; only the message itself is abstracted.
    /// </summary>
    IReadOnlyList<MessageContent> Content { get; }
}
