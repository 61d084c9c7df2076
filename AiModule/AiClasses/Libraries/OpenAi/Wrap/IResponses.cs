/*
 * Mirrors IChatCompletion member for member, giving replies from the responses client the same
 * shape as chat completions.
 */
using System.Collections.Generic;
using OpenAI.Chat;

namespace AiModule.AiClasses.Libraries.OpenAi.Wrap
{
    internal interface IResponses
    {
        string Model { get; }
        string SystemFingerprint { get; }
        ITokenUsage Usage { get; }
        ChatFinishReason FinishReason { get; }
        IReadOnlyList<ChatMessageContentPart> Content { get; }
        IReadOnlyList<ChatToolCall> ToolCalls { get; }
        AssistantChatMessage CreateAssistantChatMessage();
    }
}
