/*
 * Provides the shared base for assistants. The constructor reads the trace source, assistant info,
 * name and query limit from the module data. CreateSessionAsync builds a library from the
 * assistant's library type, asks it for an engine model using the assistant config, and opens a
 * root session. CreateChildSession reuses the parent session's engine model instead. The base
 * AllocateSessionState gives state only to OpenAi library sessions. ProcessFunctionCallAsync
 * parses a tool call's JSON arguments into string pairs and dispatches them to a matching entry in
 * Functions.
 */
using AiModule.AiClasses.Libraries.OpenAi;
using Elretra.Tools.Helpers;
using OpenAI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AiModule.AiClasses.Assistants
{
	public abstract class AiAssistantBase : IAiAssistant
	{
		// Properties needed for assistant.
		public LlTraceSource Ts { get; }
		public AiModuleData ModuleData { get; }
		public AiAssistantInfo AssistantInfo { get; }
		public string Name { get; protected set; }
		public AiQueryLimit QueryLimit { get; protected set; }
		/// <summary>
		/// Subclasses fill this list. Names are matched exactly and case-sensitively, and on
		/// duplicates the earliest entry wins.
		/// </summary>
		public List<AiFunction> Functions { get; } = new List<AiFunction>();


		//--------------------------------------------------------------------------------------

		/// <summary>
		/// Create an Assistant.
		/// </summary>
		/// <param name="assistantType"></param>
		/// <param name="aiModuleData"></param>
		protected AiAssistantBase(AiAssistantType assistantType, AiModuleData aiModuleData)
		{
			// ModuleData must be set first, since each following line reads from it.
			ModuleData = aiModuleData;
			Ts = ModuleData.Ts;
			AssistantInfo = ModuleData.GetAssistantInfo(assistantType);
			Name = AssistantInfo.AssistantName;
			// Starts at the module-wide session conversation limit; subclasses may replace it
			// through the protected setter.
			QueryLimit = ModuleData.SessionConversationLimit;
		}

		//--------------------------------------------------------------------------------------
		public virtual IAiSessionState AllocateSessionState(IAiSession session)
		{
			if (session.EngineModel.Library.LibraryType == AiLibraryType.OpenAi)
				return AllocateOpenAiSessionState(session);
			// Any other library type gets no session state.
			return null;
		}

		//--------------------------------------------------------------------------------------
		public virtual async Task<IAiSession> CreateSessionAsync()
		{
			var engineModel = await ModuleData.CreateLibrary(AssistantInfo.LibraryType).CreateEngineModelAsync(AssistantInfo.AssistantConfig);
			// A null parent marks a root session; CreateChildSession passes the existing session
			// here.
			return engineModel.CreateSession(this, null);
		}

		//--------------------------------------------------------------------------------------
		public abstract IAiResult CreateResult(string content, IAiSession session);

		//--------------------------------------------------------------------------------------
		public virtual IAiSession CreateChildSession(IAiSession session)
		{
			return session.EngineModel.CreateSession(this, session);
		}

		//--------------------------------------------------------------------------------------
		public virtual Task<string> ProcessFunctionCallAsync(string functionName, BinaryData arguments,
			IAiSession session, CancellationToken cancellationToken = default)
		{
			Dictionary<string, string> args;
			try
			{
				// Arguments must be a flat JSON object with string values, such as
				// {"table":"sales"}. A number or nested object fails here and lands in the catch.
				args = arguments.ToObjectFromJson<Dictionary<string, string>>();
			}
			catch (Exception ex)
			{
				Ts.TraceException(ex, nameof(ProcessFunctionCallAsync));
				// Returns null itself rather than a task, so callers must test the task for null
				// before awaiting it.
				return null;
			}

			foreach (var function in Functions)
			{
				if (functionName == function.Name)
				{
					return function.ExecuteAsync(args, session, cancellationToken);
				}
			}
			// An unknown function name also yields null.
			return null;
		}

		//--------------------------------------------------------------------------------------
		internal static string CreateDataPrompt(string csvText)
		{
			// Prompt wording guidance from https://platform.openai.com/docs/guides/prompt-engineering#tactic-use-delimiters-to-clearly-indicate-distinct-parts-of-the-input
			return "I will use \"```\" to mark the beginning and the end of the data.\n" +
			"```\n" +
			csvText + "\n" +
			"```";
		}

		//--------------------------------------------------------------------------------------
		protected virtual OpenAiSessionState AllocateOpenAiSessionState(IAiSession session) => new OpenAiSessionState(session);

	} // class AiAssistantBase
}
