/*
 * Wraps an OpenAI RunStep, converting its token usage once in the constructor so IRunStep callers
 * read counts without the library type.
 */
using OpenAI.Assistants;

namespace AiModule.AiClasses.Libraries.OpenAi.Wrap
{
	internal class RunStepWrapper : IRunStep
	{
		private RunStep _step;
		//--------------------------------------------------------------------------------------
		public RunStepWrapper(RunStep step)
		{
			_step = step;
			Usage = new TokenUsageWrapper(step.Usage);
		}

		//--------------------------------------------------------------------------------------
		public ITokenUsage Usage { get; }
	}
}
