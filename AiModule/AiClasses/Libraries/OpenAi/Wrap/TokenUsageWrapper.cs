/*
 * Copies input and output token counts from either a chat completion's usage or a run step's
 * usage. Both paths then report usage through the same ITokenUsage type.
 */
using OpenAI.Assistants;
using OpenAI.Chat;

namespace AiModule.AiClasses.Libraries.OpenAi.Wrap
{
	internal class TokenUsageWrapper : ITokenUsage
	{
		public TokenUsageWrapper(ChatTokenUsage usage)
		{
			InputTokenCount = usage.InputTokenCount;
			OutputTokenCount = usage.OutputTokenCount;
		}

		public TokenUsageWrapper(RunStepTokenUsage usage)
		{
			InputTokenCount = usage.InputTokenCount;
			OutputTokenCount = usage.OutputTokenCount;
		}

		//--------------------------------------------------------------------------------------
		public int InputTokenCount { get; }
		public int OutputTokenCount { get; }
	}
}
