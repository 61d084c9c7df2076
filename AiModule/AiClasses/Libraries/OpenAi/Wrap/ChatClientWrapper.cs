/*
 * Adapts the OpenAI ChatClient for the module. It forwards messages, options and cancellation
 * token to CompleteChatAsync and wraps the returned completion, so callers see only
 * IChatCompletion.
 */
using OpenAI.Chat;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AiModule.AiClasses.Libraries.OpenAi.Wrap
{
	internal class ChatClientWrapper : IChatClient
	{
		private ChatClient _client;
		//--------------------------------------------------------------------------------------
		public ChatClientWrapper(ChatClient client)
		{
			_client = client;
		}

		//--------------------------------------------------------------------------------------
		public async Task<IChatCompletion> CompleteChatAsync(IEnumerable<ChatMessage> messages,
			ChatCompletionOptions options = null,
			CancellationToken ct = default)
		{
			// Null options are passed through unchanged.
			return new ChatCompletionWrapper((await _client.CompleteChatAsync(messages, options, ct)).Value);
		}
	}
}
