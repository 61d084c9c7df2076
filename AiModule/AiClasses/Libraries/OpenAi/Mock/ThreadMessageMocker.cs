/*
 * Fake thread message holding the content parts it was created with.
 */
using AiModule.AiClasses.Libraries.OpenAi.Wrap;
using OpenAI.Assistants;
using System.Collections.Generic;
using System.Linq;

namespace AiModule.AiClasses.Libraries.OpenAi.Mock
{
	internal class ThreadMessageMocker : IThreadMessage
	{
		List<MessageContent> _content;

		public ThreadMessageMocker(IEnumerable<OpenAI.Assistants.MessageContent> content)
		{
			// ToList builds a new list, so later changes to the caller's collection don't alter
			// this message.
			_content = content.ToList();
		}
		//--------------------------------------------------------------------------------------
		public IReadOnlyList<MessageContent> Content => _content;
	}
}
