/*
 * Holds fixed token counts for fake completions and run steps, storing the values as given without
 * checks.
 */
using AiModule.AiClasses.Libraries.OpenAi.Wrap;

namespace AiModule.AiClasses.Libraries.OpenAi.Mock
{
	internal class TokenUsageMocker : ITokenUsage
	{
		public TokenUsageMocker(int inputTokens, int outputTokens)
		{
			InputTokenCount = inputTokens;
			OutputTokenCount = outputTokens;
		}
		//--------------------------------------------------------------------------------------
		public int InputTokenCount { get; }
		public int OutputTokenCount { get; }
	}
}
