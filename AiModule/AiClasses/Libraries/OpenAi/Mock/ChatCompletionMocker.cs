/*
 * Fake completion that quotes the prompt in a fixed reply, finishes with Stop, has no tool calls,
 * and estimates token counts from string lengths.
 */
using AiModule.AiClasses.Libraries.OpenAi.Wrap;
using OpenAI.Chat;
using System.Collections.Generic;

namespace AiModule.AiClasses.Libraries.OpenAi.Mock
{
	internal class ChatCompletionMocker : IChatCompletion
	{
		List<ChatMessageContentPart> _content;
		string _prompt;
		string _reply;
		public ChatCompletionMocker(string prompt, string modelName)
		{
			Model = modelName;
			_prompt = prompt;
			_reply = "I'm a mocker. I don't know what \"" + _prompt + "\" means.";
			// Counts are characters divided by five, rounded up: a 12-character prompt gives (12 +
			// 4) / 5 = 3 input tokens.
			Usage = new TokenUsageMocker((_prompt.Length + 4) / 5, (_reply.Length + 4) / 5);
			_content = new List<ChatMessageContentPart>() { ChatMessageContentPart.CreateTextPart(_reply) };
		}

		//--------------------------------------------------------------------------------------
		public string Model { get; }
		public string SystemFingerprint => "Mock Fingerprint";
		public ITokenUsage Usage { get; }
		public ChatFinishReason FinishReason => ChatFinishReason.Stop;

		//--------------------------------------------------------------------------------------
		public IReadOnlyList<ChatMessageContentPart> Content => _content;
		/// <summary>
		/// Null rather than an empty list when there are no tool calls.
		/// </summary>
		public IReadOnlyList<ChatToolCall> ToolCalls => null;
		public AssistantChatMessage CreateAssistantChatMessage() => new AssistantChatMessage(_reply);
	}
}
