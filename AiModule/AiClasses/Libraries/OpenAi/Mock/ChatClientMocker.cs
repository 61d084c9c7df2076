/*
 * Fake chat client that replies with a ChatCompletionMocker built from the last message's first
 * text part and the model name given at construction.
 */
using AiModule.AiClasses.Libraries.OpenAi.Wrap;
using OpenAI.Chat;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AiModule.AiClasses.Libraries.OpenAi.Mock
{
	internal class ChatClientMocker : IChatClient
	{
		string _modelName;
		public ChatClientMocker(string modelName)
		{
			_modelName = modelName;
		}
		public Task<IChatCompletion> CompleteChatAsync(IEnumerable<ChatMessage> messages, 
			ChatCompletionOptions options = null,
			CancellationToken ct = default)
		{
			// An empty message list, or a last message with no content parts, throws here.
			return Task.FromResult((IChatCompletion)new ChatCompletionMocker(messages.Last().Content[0].Text, _modelName));
		}
	}
}
