using System.Collections.Generic;

namespace Elretra.CloudServices.Interfaces
{
	/// <summary>
	/// the two api flags are derived independently, so a config can report both at once; null and
	/// empty both count as unset.
	/// </summary>
	public class AiModelNameConfig
	{
		/// <summary>
		/// the name of the assistant
		/// only used by assistants api
		/// 
		/// if name is empty, indicates that assistants api should not be used
		/// </summary>
		public string AssistantsApiName { get; set; }

		/// <summary>
		/// the name of the model to use
		/// only used by chat completions api and responses api
		/// </summary>
		public string ModelName { get; set; }

		/// <summary>
		/// if assistantsApiName is empty, indicates that assistants api should not be used
		/// </summary>
		public bool UsesAssistantsApi => !string.IsNullOrEmpty(AssistantsApiName);

		/// <summary>
		/// if promptid is empty, indicates that responses api should not be used
		/// </summary>
		public bool UsesResponsesApi => !string.IsNullOrEmpty(PromptId);

		/// <summary>
		/// a non-empty PromptId alone turns on UsesResponsesApi, whatever ModelName holds.
		/// </summary>
		public string PromptId { get; set; }

		public string PromptVersion { get; set; }
	}

	/// <summary>
	/// Options has no setter, so callers add entries to the existing dictionary rather than
	/// assigning a new one.
	/// </summary>
	public class AiAssistantConfig : AiModelNameConfig
	{
		/// <summary>
		/// the logical assistant name
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// indicates whether this assistant should be available in the application
		/// </summary>
		public bool Enabled { get; set; }

		/// <summary>
		/// Additional options for the assistant, if needed
		/// ex - pdf enabled
		/// </summary>
		public Dictionary<string, string> Options { get; } = new Dictionary<string, string>();
	}
}
