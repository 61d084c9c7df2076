/*
 * Fakes the assistants client so thread flows run offline, with every call returning an already
 * completed task. Assistant lookups give a new AssistantMocker each time, and every thread is
 * named "Mock thread". Created messages echo the content passed in. A new run starts InProgress,
 * and any later GetRunAsync reports Completed, so the first status check after creation already
 * sees the run finished. Reading messages always yields one "Mock message" text.
 */
using AiModule.AiClasses.Libraries.OpenAi.Wrap;
using OpenAI.VectorStores;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AiModule.AiClasses.Libraries.OpenAi.Mock
{
	internal class AssistantsClientMocker : IAssistantsClient
	{
		public Task<IAssistant> GetAssistantAsync(string assistantId, CancellationToken ct = default)
		{
			// A fresh mocker on every call; nothing is cached, unlike AssistantsClientWrapper.
			return Task.FromResult((IAssistant)new AssistantMocker(assistantId));
		}

		//--------------------------------------------------------------------------------------
		public Task<string> CreateThreadAsync(OpenAI.Assistants.ThreadCreationOptions options, CancellationToken ct = default)
		{
			return Task.FromResult("Mock thread");
		}

		//--------------------------------------------------------------------------------------
		public Task<IThreadMessage> CreateMessageAsync(string threadId, OpenAI.Assistants.MessageRole role, IEnumerable<OpenAI.Assistants.MessageContent> content,
			OpenAI.Assistants.MessageCreationOptions options = default, CancellationToken ct = default)
		{
			return Task.FromResult((IThreadMessage)new ThreadMessageMocker(content));
		}

		//--------------------------------------------------------------------------------------
		public Task<IThreadRun> CreateRunAsync(string threadId, string assistantId, OpenAI.Assistants.RunCreationOptions options = null, CancellationToken ct = default)
		{
			// The assistantId is ignored, and every run gets the id "MockRun".
			return Task.FromResult((IThreadRun)new ThreadRunMocker("MockRun", threadId, OpenAI.Assistants.RunStatus.InProgress));
		}

		//--------------------------------------------------------------------------------------
		public Task<IThreadRun> GetRunAsync(string threadId, string runId, CancellationToken ct = default)
		{
			// Echoes the run and thread ids it is given.
			return Task.FromResult((IThreadRun)new ThreadRunMocker(runId, threadId, OpenAI.Assistants.RunStatus.Completed));
		}

		//--------------------------------------------------------------------------------------
		public Task<IEnumerable<IRunStep>> GetRunStepsAsync(string threadId, string runId, CancellationToken ct = default)
		{
			// The task's result is null rather than an empty list, so callers reading step usage
			// must handle null.
			return Task.FromResult<IEnumerable<IRunStep>>(null);
		}

		//--------------------------------------------------------------------------------------
		public Task<IReadOnlyList<IThreadMessage>> GetMessagesAsync(string threadId, CancellationToken ct = default)
		{
			var ret = new List<IThreadMessage>();
			var content = new List<OpenAI.Assistants.MessageContent>();
			content.Add(OpenAI.Assistants.MessageContent.FromText("Mock message"));
			ret.Add(new ThreadMessageMocker(content));
			return Task.FromResult((IReadOnlyList<IThreadMessage>)ret);
		}
	}
}
