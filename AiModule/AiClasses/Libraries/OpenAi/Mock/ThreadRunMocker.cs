/*
 * Fake run that keeps the id, thread id and status passed in, with a fixed model name.
 */
using AiModule.AiClasses.Libraries.OpenAi.Wrap;
using OpenAI.Assistants;

namespace AiModule.AiClasses.Libraries.OpenAi.Mock
{
	internal class ThreadRunMocker : IThreadRun
	{
		public ThreadRunMocker(string id, string threadId, RunStatus status)
		{
			Id = id;
			ThreadId = threadId;
			Status = status;
			Model = "gpt-4o-2024-05-13";
		}
		public string Id { get; }
		public string ThreadId { get; }
		public RunStatus Status { get; }
		//--------------------------------------------------------------------------------------
		public string Model { get; }
		/// <summary>
		/// An empty string, not null, matching what ThreadRunWrapper gives when a run has no
		/// incomplete details.
		/// </summary>
		public string IncompleteReason => string.Empty;
	}
}
