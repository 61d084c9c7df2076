/*
 * Base for chat sessions: it stores the assistant, its module data and trace source, and an
 * optional previous session. The typed session state is created lazily on first access, allocated
 * by the assistant and seeded from the previous session's state, so a new session can start from
 * earlier knowledge. Status changes are traced with the assistant name and a per-session id.
 * Subclasses implement input processing, and CreateErrorData builds failure results through the
 * assistant.
 */
using AiModule.AiClasses.Assistants;
using Azure.Core;
using Elretra.Tools.Helpers;
using OpenAI.Files;
using Prism.Mvvm;
using System.ClientModel;
using System.ClientModel.Primitives;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace AiModule.AiClasses.Libraries
{
	public abstract class AiSessionBase<TState> : BindableBase, IAiSession
		where TState : IAiSessionState
	{
		public abstract Task<IAiResult> ProcessUserInputAsync(string userText, CancellationToken cancellationToken = default);

		public virtual IAiEngineModel EngineModel { get; protected set; }
		public IAiAssistant Assistant { get; }
		protected IAiSession PrevSession { get; }
		protected TState State
		{
			get
			{
				InitState();
				return _state;
			}
		}

		public IAiSessionState SessionState
		{
			get
			{
				return State;
			}
		}

		private TState _state;

		public string Status
		{
			get => _status;
			set
			{
				// Traces only when the value actually changes, so repeated assignments of the same
				// status are silent.
				if(SetProperty(ref _status, value))
				{
					Trace("Session Status: " + _status);
				}
			}
		}
		private string _status;

		protected LlTraceSource Ts { get; }

		protected AiModuleData ModuleData { get; }

		/// <summary>
		/// Each new session takes the next number from a static counter shared by all session
		/// types, starting at 0.
		/// </summary>
		protected int _id = _nextId++;
		private static int _nextId;

		protected AiSessionBase(
			IAiAssistant assistant,
			IAiSession prevSession)
		{
			Assistant = assistant;
			ModuleData = assistant.ModuleData;
			Ts = ModuleData.Ts;
			PrevSession = prevSession;
		}

		/// <summary>
		/// Alloc the derived session state class, and then copy knowledge from the session
		/// </summary>
		protected void InitState()
		{
			// Allocation and seeding happen once; if the assistant returns null, State and
			// SessionState stay null and allocation is tried again on the next access.
			if (_state == null)
			{
				_state = (TState)Assistant.AllocateSessionState(this);
				_state?.InitSessionState(PrevSession?.SessionState);
			}
		}

		protected void Trace(string message)
		{
			Ts.TraceInformation($"AI {Assistant.Name} {_id} {message}");
		}

		protected IAiResult CreateErrorData(AiRequestStatus status, string errorMessage = null)
		{
			var results = Assistant.CreateResult(null, this);
			results.Status = status;
			results.ErrorMessage = errorMessage;
			return results;
		}

		public virtual Task<bool> RollBackInputAsync(CancellationToken cancellationToken = default)
		{
			return Task.FromResult(false);
		}
	}

	public class AiSessionStateBase
	{
		public IAiSession Session { get; }

		protected LlTraceSource Ts { get; }

		protected AiModuleData ModuleData { get; }

		public AiSessionStateBase(IAiSession session)
		{
			Session = session;
			ModuleData = Session.Assistant.ModuleData;
			Ts = ModuleData.Ts;
		}

		public virtual string GetSystemPrompt(SystemPromptType systemPromptType)
		{
			return string.Empty;
		}
	}
}
