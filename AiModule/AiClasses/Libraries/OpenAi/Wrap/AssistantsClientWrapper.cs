/*
 * Adapts the OpenAI AssistantClient to IAssistantsClient, unwrapping each ClientResult's Value and
 * wrapping the result in the module's own types. Thread creation returns only the new thread's id.
 * Assistant lookups are cached in a static list shared by all instances. Each cached wrapper keeps
 * the file client and trace source of the instance that first fetched it. Run steps and messages
 * are read by enumerating the library's async collections to the end and are returned as in-memory
 * lists.
 */
using Elretra.Tools.Helpers;
using OpenAI;
using OpenAI.Assistants;
using OpenAI.Files;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;

namespace AiModule.AiClasses.Libraries.OpenAi.Wrap
{
	internal class AssistantsClientWrapper : IAssistantsClient
	{
		private AssistantClient _assistantClient;
		private OpenAIFileClient _fileClient;
		LlTraceSource _ts;
		//--------------------------------------------------------------------------------------
		public AssistantsClientWrapper(OpenAIClient client, LlTraceSource ts)
		{
			// Both clients come from the one OpenAIClient, so they share its credentials and
			// endpoint.
			_assistantClient = client.GetAssistantClient();
			_fileClient = client.GetOpenAIFileClient();
			_ts = ts;
		}

		//--------------------------------------------------------------------------------------
		private static List<AssistantWrapper> _assistants = new List<AssistantWrapper>();
		public async Task<IAssistant> GetAssistantAsync(string assistantId, CancellationToken ct = default)
		{
			AssistantWrapper ret;
			lock (_assistants)
				ret = _assistants.FirstOrDefault(a => a.AssistantId == assistantId);
			// The fetch runs outside the lock, so concurrent first lookups of one id can each add
			// a wrapper. Later lookups return the one added first.
			if (ret == null)
			{
				ret = new AssistantWrapper(
					(await _assistantClient.GetAssistantAsync(assistantId, ct)).Value, 
					_fileClient, _ts);
				lock (_assistants)
					_assistants.Add(ret);
			}
			return ret;
		}

		//--------------------------------------------------------------------------------------
		public async Task<string> CreateThreadAsync(ThreadCreationOptions options, CancellationToken ct = default)
		{
			// The rest of the created thread object is dropped.
			return (await _assistantClient.CreateThreadAsync(options, ct)).Value.Id;
		}

		//--------------------------------------------------------------------------------------
		public async Task<IThreadMessage> CreateMessageAsync(string threadId, MessageRole role, IEnumerable<MessageContent> content,
			MessageCreationOptions options = default, CancellationToken ct = default)
		{
			return new ThreadMessageWrapper((await _assistantClient.CreateMessageAsync(threadId, role, content, options, ct)).Value);
		}

		//--------------------------------------------------------------------------------------
		public async Task<IThreadRun> CreateRunAsync(string threadId, string assistantId, RunCreationOptions options = null, CancellationToken ct = default)
		{
			return new ThreadRunWrapper((await _assistantClient.CreateRunAsync(threadId, assistantId, options, ct)).Value);
		}

		//--------------------------------------------------------------------------------------
		public async Task<IThreadRun> GetRunAsync(string threadId, string runId, CancellationToken ct = default)
		{
			return new ThreadRunWrapper((await _assistantClient.GetRunAsync(threadId, runId, ct)).Value);
		}

		//--------------------------------------------------------------------------------------
		public async Task<IEnumerable<IRunStep>> GetRunStepsAsync(string threadId, string runId, CancellationToken ct = default)
		{
			var steps = _assistantClient.GetRunStepsAsync(threadId, runId, null, ct);
			var result = new List<IRunStep>();

			// The collection is lazy-loaded.
			// Need to iterate over the object in order to get everything.
			await foreach (OpenAI.Assistants.RunStep runStep in steps)
			{
				// Each RunStepWrapper copies the step's token usage when constructed.
				result.Add(new RunStepWrapper(runStep));
			}

			return result;
		}

		//--------------------------------------------------------------------------------------
		public async Task<IReadOnlyList<IThreadMessage>> GetMessagesAsync(string threadId, CancellationToken ct = default)
		{
			var threadMessages = _assistantClient.GetMessagesAsync(threadId, null, ct);
			var result = new List<IThreadMessage>();

			// The collection is lazy-loaded.
			// Need to iterate over the object in order to get everything.
			await foreach (OpenAI.Assistants.ThreadMessage message in threadMessages)
			{
				result.Add(new ThreadMessageWrapper(message));
			}
			// Returning a list lets callers count and index messages without triggering more
			// requests.
			return result;
		}
	}
}
