/*
 * Wraps an OpenAI ThreadMessage and exposes only its content parts, read from the library object
 * each time Content is used.
 */
using OpenAI.Assistants;
using OpenAI.Files;
using System.Collections.Generic;

namespace AiModule.AiClasses.Libraries.OpenAi.Wrap
{
	internal class ThreadMessageWrapper : IThreadMessage
	{
		private ThreadMessage _threadMessage;
		//--------------------------------------------------------------------------------------
		public ThreadMessageWrapper(ThreadMessage threadMessage)
		{
			_threadMessage = threadMessage;
		}

		//--------------------------------------------------------------------------------------
		public IReadOnlyList<MessageContent> Content => _threadMessage.Content;
	}
}
