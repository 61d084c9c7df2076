/*
 * Read-only view of an OpenAI ChatCompletion. Most members read straight through to the library
 * object, while Usage is converted once in the constructor.
 */
using OpenAI.Chat;
using System.Collections.Generic;

namespace AiModule.AiClasses.Libraries.OpenAi.Wrap
{
	internal class ChatCompletionWrapper : IChatCompletion
	{
		private ChatCompletion _chatCompletion;
		//--------------------------------------------------------------------------------------
		public ChatCompletionWrapper(ChatCompletion chatCompletion)
		{
			_chatCompletion = chatCompletion;
			// Usage is read eagerly, so its counts are fixed when the wrapper is built.
			Usage = new TokenUsageWrapper(_chatCompletion.Usage);
		}

		//--------------------------------------------------------------------------------------
		public string Model => _chatCompletion.Model;
		public string SystemFingerprint => _chatCompletion.SystemFingerprint;
		public ITokenUsage Usage { get; }
		public ChatFinishReason FinishReason => _chatCompletion.FinishReason;
		public IReadOnlyList<ChatMessageContentPart> Content => _chatCompletion.Content;
		public IReadOnlyList<ChatToolCall> ToolCalls => _chatCompletion.ToolCalls;
		/// <summary>
		/// Builds the history entry from the full completion rather than only its text parts.
		/// </summary>
		public AssistantChatMessage CreateAssistantChatMessage() => new AssistantChatMessage(_chatCompletion);
	}
}
