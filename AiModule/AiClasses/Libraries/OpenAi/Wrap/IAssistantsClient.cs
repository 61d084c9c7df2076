/*
 * Wraps the assistants API calls needed to work with a thread: fetching an assistant, creating a
 * thread, adding a message, starting a run, reading a run and its steps, and listing messages.
 * Because these calls return wrapper interfaces instead of library types, other implementations
 * can be substituted.
 */
using OpenAI.Assistants;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AiModule.AiClasses.Libraries.OpenAi.Wrap
{
    internal interface IAssistantsClient
    {
        Task<IAssistant> GetAssistantAsync(string assistantId, CancellationToken ct = default);
        Task<string> CreateThreadAsync(ThreadCreationOptions options, CancellationToken ct = default);
        Task<IThreadMessage> CreateMessageAsync(string threadId, MessageRole role, IEnumerable<MessageContent> content, MessageCreationOptions options = null, CancellationToken ct = default);
        Task<IThreadRun> CreateRunAsync(string threadId, string assistantId, RunCreationOptions options = null, CancellationToken ct = default);
        Task<IThreadRun> GetRunAsync(string threadId, string runId, CancellationToken ct = default);
        Task<IEnumerable<IRunStep>> GetRunStepsAsync(string threadId, string runId, CancellationToken ct = default);
        Task<IReadOnlyList<IThreadMessage>> GetMessagesAsync(string threadId, CancellationToken ct = default);
    }
}
