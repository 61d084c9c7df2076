/*
 * Narrow wrapper over a remote assistant that exposes its id and model and resolves file ids to
 * file names.
 */
using System.Threading;
using System.Threading.Tasks;

namespace AiModule.AiClasses.Libraries.OpenAi.Wrap
{
    internal interface IAssistant
    {
        public string AssistantId { get; }
        public string Model { get; }

        Task<string> GetFileNameAsync(string fileId, CancellationToken ct = default);
    }
}
