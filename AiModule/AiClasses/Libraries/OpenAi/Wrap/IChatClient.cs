using OpenAI.Chat;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AiModule.AiClasses.Libraries.OpenAi.Wrap
{
    /// <summary>
    /// This is our limited wrapper around the OpenAI interface, designed to improve unit testability.
    /// </summary>
    internal interface IChatClient
    {
        /// <inheritdoc/>
        Task<IChatCompletion> CompleteChatAsync(IEnumerable<ChatMessage> messages, ChatCompletionOptions options = null, CancellationToken ct = default);
    }

    /// <summary>
    /// Mirrors the chat completion members used here, so test doubles can supply them without
    /// building the library's own type.
    /// </summary>
    internal interface IChatCompletion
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
