/*
 * Stands in for an OpenAI assistant without network calls. It echoes the given id, reports a fixed
 * model name, and resolves every file id to null.
 */
using AiModule.AiClasses.Libraries.OpenAi.Wrap;
using Elretra.Tools.Helpers;
using System.Threading;
using System.Threading.Tasks;

namespace AiModule.AiClasses.Libraries.OpenAi.Mock
{
	internal class AssistantMocker : IAssistant
	{
		public AssistantMocker(string assistantId)
		{
			AssistantId = assistantId;
			// ThreadRunMocker uses the same fixed string, so mocked assistants and runs report one
			// model.
			Model = "gpt-4o-2024-05-13";
		}
		//--------------------------------------------------------------------------------------
		public string AssistantId { get; }

		//--------------------------------------------------------------------------------------
		public string Model { get; }

		//--------------------------------------------------------------------------------------
		public Task<string> GetFileNameAsync(string fileId, CancellationToken ct = default) => Task.FromResult((string)null);
	}
}
