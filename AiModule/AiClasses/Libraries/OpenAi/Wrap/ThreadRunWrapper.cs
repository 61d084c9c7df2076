/*
 * Read-through view of an OpenAI ThreadRun's status, id, model and incomplete reason.
 */
using OpenAI.Assistants;
using System;
namespace AiModule.AiClasses.Libraries.OpenAi.Wrap
{
	internal class ThreadRunWrapper : IThreadRun
	{
		private ThreadRun _threadRun;

		public ThreadRunWrapper(ThreadRun threadRun)
		{
			_threadRun = threadRun;
		}

		public RunStatus Status => _threadRun.Status;

		public string Id => _threadRun.Id;
		public string Model => _threadRun.Model;
		/// <summary>
		/// Gives an empty string when the run has no incomplete details or reason, so callers never
		/// test for null.
		/// </summary>
		public string IncompleteReason => _threadRun.IncompleteDetails?.Reason?.ToString() ?? String.Empty;
	}
}
