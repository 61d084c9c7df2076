/*
 * View model for the help chat tab. It keeps a conversation list that starts with an intro
 * message, sends the user's question to an AI session and fills in the reply, and shows how many
 * queries have been used. The session is created on the first question and replaced by a child
 * session on reset. Before each send, page telemetry is pushed to the assistant only if it
 * changed. A cancellation source exists only while a request runs. That source, the busy flag, a
 * blank question or no remaining queries each disable Ask. Query-limit updates arrive through an
 * event that this view model also publishes after each answer.
 */
using AiModule.AiClasses;
using AiModule.AiClasses.Assistants.PcmoverHelp;
using AiModule.Properties;
using Elretra.Tools.Helpers;
using Microsoft.Practices.Unity;
using PCmover.Infrastructure;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using WizardModule;

namespace AiModule.ViewModels
{
	public class PcmoverHelpViewModel : BindablePcmoverEngineBase, Prism.Regions.INavigationAware
	{
		public PcmoverHelpViewModel(IUnityContainer container, IEventAggregator eventAggregator, IPCmoverEngine pcmoverEngine, AiModuleData aiModuleData)
			: base(container, eventAggregator, pcmoverEngine)
		{
			ModuleData = aiModuleData;
			_assistant = new AiPcmoverHelpAssistant(aiModuleData);
			_telemetry = container.Resolve<PcmoverTelemetry>();

			ConversationData = new ObservableCollection<UiAiResponseData>
			{
				new UiAiResponseData
				{
					Response = Resources.InitialPCmoverHelpText
				}
			};

			Ask = new DelegateCommand(OnAsk, CanAsk);
			Reset = new DelegateCommand(OnReset);
			Cancel = new DelegateCommand(OnCancel);

			eventAggregator.GetEvent<PCmover.Infrastructure.Events.AiUpdateQueryLimit>().Subscribe(OnUpdateQueryLimit);
			// Called once here so the label is set before any event is published.
			OnUpdateQueryLimit();
		}

		public string Title => Resources.Tab_PCmoverHelp;

		private AiModuleData ModuleData { get; }
		private LlTraceSource Ts => ModuleData.Ts;

		private AiPcmoverHelpData PcmoverHelpData
		{
			get { return _pcmoverHelpData; }
			set
			{
				_pcmoverHelpData = value;
			}
		}

		public IAiSession Session
		{
			get { return _session; }
			set
			{
				SetProperty(ref _session, value);
			}
		}

		public ObservableCollection<UiAiResponseData> ConversationData
		{
			get { return _ConversationData; }
			set { SetProperty(ref _ConversationData, value); }
		}

		public string Question
		{
			get { return _Question; }
			set
			{
				SetProperty(ref _Question, value);
				// Ask depends on several properties, so each of their setters re-evaluates whether
				// it can run.
				Ask.RaiseCanExecuteChanged();
			}
		}

		public int SelectedIndex
		{
			get { return _SelectedIndex; }
			set { SetProperty(ref _SelectedIndex, value); }
		}

		public CancellationTokenSource CancellationTokenSource
		{
			get { return _CancellationTokenSource; }
			private set
			{
				_CancellationTokenSource = value;
				Ask.RaiseCanExecuteChanged();
			}
		}

		public bool IsBusy
		{
			get { return _IsBusy; }
			set
			{
				SetProperty(ref _IsBusy, value);
				Ask.RaiseCanExecuteChanged();
			}
		}

		public string QueryLimit
		{
			get { return _QueryLimit; }
			set
			{
				SetProperty(ref _QueryLimit, value);
				Ask.RaiseCanExecuteChanged();
			}
		}

		public DelegateCommand Ask { get; }
		private bool CanAsk()
		{
			return !IsBusy
				&& !string.IsNullOrWhiteSpace(Question)
				&& (_CancellationTokenSource == null)
				&& (_assistant.QueryLimit.Remaining > 0);
		}
		private async void OnAsk()
		{
			// Order matters: mark busy, ensure a session, refresh help data, add the question row,
			// then await the reply, so the question is shown while the answer is pending.
			IsBusy = true;

			if (Session == null)
			{
				Session = await _assistant.CreateSessionAsync();
				Ts.TraceInformation("Created new PcmoverHelp AI session. (Type=" + Session.GetType().Name + ")");
			}

			// The flag is cleared before sending, so unchanged telemetry is not resent on later
			// questions.
			if (_telemetry.AiTelemetryChanged)
			{
				_telemetry.AiTelemetryChanged = false;
				PcmoverHelpData = CreatePcmoverHelpData();
				_assistant.SetHelpData(PcmoverHelpData, Session);
			}

			var data = new UiAiResponseData
			{
				Question = Question
			};
			ConversationData.Add(data);
			// Points the selection at the row just added for this question.
			SelectedIndex = ConversationData.Count - 1;

			CancellationTokenSource = new CancellationTokenSource();
			var cancellationToken = CancellationTokenSource.Token;
			// Question is read here before it is cleared below, once the reply has been handled.
			var aiResult = await Session.ProcessUserInputAsync(Question, cancellationToken);

			if (aiResult != null)
			{
				// Statuses not listed here leave the row's response unset.
				switch (aiResult.Status)
				{
					case AiRequestStatus.Success:
						data.Response = aiResult.TextContent;
						break;
					case AiRequestStatus.NoResponse:
						data.Response = Resources.ResponseStatus_NoResponse;
						break;
					case AiRequestStatus.MultipleResponses:
						data.Response = Resources.ResponseStatus_MultipleResponses;
						break;
					case AiRequestStatus.Exception:
						data.Response = aiResult.ErrorMessage;
						break;
					case AiRequestStatus.Canceled:
						data.Response = Resources.RequestCancelled;
						break;
				}
			}
			else
			{
				data.Response = "AI Assistant is currently unavailable";
			}

			Question = string.Empty;
			// Disposed and cleared after the request so CanAsk can turn true again; Cancel does
			// nothing while no source exists.
			CancellationTokenSource?.Dispose();
			CancellationTokenSource = null;
			// Publishing runs OnUpdateQueryLimit through the constructor's subscription,
			// refreshing the used and max label.
			eventAggregator.GetEvent<PCmover.Infrastructure.Events.AiUpdateQueryLimit>().Publish();
			IsBusy = false;
			Session.Status = string.Empty;
		}
		public DelegateCommand Reset { get; }
		private void OnReset()
		{
			// Before the first question no session exists, so there is nothing to reset.
			if (Session == null)
			{
				return;
			}

			Ts.TraceInformation("Resetting PcmoverHelp conversation.");

			ConversationData = new ObservableCollection<UiAiResponseData>
			{
				new UiAiResponseData
				{
					Response = Resources.InitialPCmoverHelpText
				}
			};

			// Replaces the current session with one the assistant creates from it, while the
			// visible history restarts from the intro message.
			Session = _assistant.CreateChildSession(Session);

			Question = string.Empty;
		}

		public DelegateCommand Cancel { get; }

		private void OnCancel()
		{
			CancellationTokenSource?.Cancel();
		}

		private AiPcmoverHelpData CreatePcmoverHelpData()
		{
			return new AiPcmoverHelpData
			{
				TitleOfCurrentPage = _telemetry.Data.Title,
				TelemetryString = _telemetry.Data.SaveToString()
			};
		}

		public bool IsNavigationTarget(Prism.Regions.NavigationContext navigationContext)
		{
			return true;
		}

		public void OnNavigatedFrom(Prism.Regions.NavigationContext navigationContext)
		{
		}

		public void OnNavigatedTo(Prism.Regions.NavigationContext navigationContext)
		{
		}

		private void OnUpdateQueryLimit()
		{
			// With no query limit, no label is shown.
			if (_assistant.QueryLimit.Max == AiQueryLimit.NoLimit)
			{
				QueryLimit = string.Empty;
				return;
			}

			// Shows used over max; for example, Max 20 and Remaining 15 give (5/20).
			QueryLimit = $"({_assistant.QueryLimit.Max - _assistant.QueryLimit.Remaining}/{_assistant.QueryLimit.Max})";
		}

		private readonly AiPcmoverHelpAssistant _assistant;
		private readonly PcmoverTelemetry _telemetry;
		private AiPcmoverHelpData _pcmoverHelpData;
		private IAiSession _session;
		private ObservableCollection<UiAiResponseData> _ConversationData;
		private string _Question;
		private int _SelectedIndex;
		private CancellationTokenSource _CancellationTokenSource;
		private bool _IsBusy;
		private string _QueryLimit;
	}

	public class UiAiResponseData : BindableBase
	{
		public string Question
		{
			get { return _Question; }
			set { SetProperty(ref _Question, value); }
		}

		public string Response
		{
			get { return _Response; }
			set { SetProperty(ref _Response, value); }
		}

		private string _Question;
		private string _Response;
	}
}
