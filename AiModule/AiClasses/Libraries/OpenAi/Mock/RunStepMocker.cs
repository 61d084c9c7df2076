/*
 * Fake run step that carries only token usage, using the input and output counts given at
 * construction.
 */
using AiModule.AiClasses.Libraries.OpenAi.Wrap;

namespace AiModule.AiClasses.Libraries.OpenAi.Mock
{
	internal class RunStepMocker : IRunStep
	{
		public RunStepMocker(int inputTokens, int outputTokens)
		{
			Usage = new TokenUsageMocker(inputTokens, outputTokens);
		}
		//--------------------------------------------------------------------------------------
		public ITokenUsage Usage { get; }
	}
}
