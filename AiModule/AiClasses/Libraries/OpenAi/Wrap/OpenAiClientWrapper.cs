/*
 * Factory over one OpenAIClient that builds a new module wrapper on every Get call. The shared
 * trace source goes to the assistants and responses clients, and chat clients are bound to the
 * given model name.
 */
using Elretra.Tools.Helpers;
using OpenAI;
using OpenAI.Chat;
using OpenAI.Responses;
using System.Security.Policy;

namespace AiModule.AiClasses.Libraries.OpenAi.Wrap
{
	internal class OpenAiClientWrapper : IOpenAiClient
	{
		private OpenAIClient _client;
		private LlTraceSource _ts;
		//--------------------------------------------------------------------------------------
		public OpenAiClientWrapper(OpenAIClient client, LlTraceSource ts)
		{
			_client = client;
			_ts = ts;
		}

		//--------------------------------------------------------------------------------------
		public IAssistantsClient GetAssistantsClient() => new AssistantsClientWrapper(_client, _ts);

		//--------------------------------------------------------------------------------------
		public IChatClient GetChatClient(string modelName)
		{
			return new ChatClientWrapper(_client.GetChatClient(modelName));
		}

		//--------------------------------------------------------------------------------------
		public IResponsesClient GetResponsesClient(string modelName, string openAiKey)
		{
			// Built from openAiKey alone rather than from _client; the model is supplied on each
			// CreateResponseAsync request instead.
			return new ResponsesClientWrapper(new ResponsesClient(openAiKey), _ts);
		}
	}
}
