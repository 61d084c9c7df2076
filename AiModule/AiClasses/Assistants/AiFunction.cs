/*
 * Defines a named tool the model can call. Subclasses set Description and Parameters, and
 * ExecuteAsync returns the reply text.
 */
using Elretra.Tools.Helpers;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace AiModule.AiClasses.Assistants
{
	public abstract class AiFunction
	{
		public string Name { get; }
		public string Description { get; protected set; }
		public BinaryData Parameters { get; protected set; }

		public AiFunction(string name)
		{
			Name = name;
		}

		/// <summary>
		/// d holds the argument names and values parsed from the call's JSON object.
		/// </summary>
		public abstract Task<string> ExecuteAsync(Dictionary<string, string> d, IAiSession session, System.Threading.CancellationToken cancellationToken = default);
	}
}
