/*
 * Asks an AI assistant about one application and shows the answer in a Prism view. When the view
 * is navigated to with an "AppInfo" parameter, the assistant builds a question from that
 * application and a "Reason" parameter. The question goes to an AI session, and the outcome is
 * turned into AiResponse text. The cancellation token source also marks a request in flight: while
 * it exists, later navigations are ignored. Cancel signals it, and it is disposed and cleared once
 * a result arrives. The first request opens a new session, and each later one runs in a child of
 * the previous session.
 */
using AiModule.AiClasses;
using AiModule.AiClasses.Assistants.AppInfo;
using AiModule.Properties;
using Elretra.Pcmover.Contracts;
using Elretra.Tools.Helpers;
using Elretra.Tools.Popups;
using Microsoft.Practices.Unity;
using PCmover.Infrastructure;
using PCmover.Infrastructure.Events;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Threading;

namespace AiModule.ViewModels
{
    public class AppInfoViewModel : BindablePcmoverEngineBase, INavigationAware
    {
        /// <summary>
        /// Non-null only between the start of a request and its result, which is how OnNavigatedTo
        /// refuses to start a second request while one is still running.
        /// </summary>
        private CancellationTokenSource _CancellationTokenSource;
        
        private AiApplicationInfoAssistant _assistant;

        private IAiSession _session;
        /// <summary>
        /// Replaced on every request after the first by a child of the current session, so each new
        /// question is asked in a session derived from the earlier one.
        /// </summary>
        public IAiSession Session
        {
            get { return _session; }
            set { SetProperty(ref _session, value); }
        }

        private string _AiResponse;
        public string AiResponse
        {
            get { return _AiResponse; }
            set { SetProperty(ref _AiResponse, value); }
        }
        private string _Question;
        public string Question
        {
            get { return _Question; }
            set { SetProperty(ref _Question, value); }
        }
        private bool _IsBusy;
        public bool IsBusy
        {
            get { return _IsBusy; }
            set { SetProperty(ref _IsBusy, value); }
        }
        private ApplicationInfo _AppInfo;
        public ApplicationInfo AppInfo
        {
            get { return _AppInfo; }
            set { SetProperty(ref _AppInfo, value); }
        }

        public DelegateCommand Close { get; }
        private void OnClose()
        {
            // Only publishes AiCloseApplicationInfo; whatever subscribes to that event does the
            // actual closing.
            eventAggregator.GetEvent<AiCloseApplicationInfo>().Publish();
        }
        public DelegateCommand Cancel { get; }
        private void OnCancel()
        {
            // The null-conditional lets Cancel be invoked when no request is running, in which
            // case it does nothing.
            _CancellationTokenSource?.Cancel();
        }
        public AppInfoViewModel(IUnityContainer container, IEventAggregator eventAggregator, IPCmoverEngine pcmoverEngine, AiModuleData aiModuleData) : base(container, eventAggregator, pcmoverEngine)
        {
            _assistant = new AiApplicationInfoAssistant(aiModuleData);
            Close = new DelegateCommand(OnClose);
            Cancel = new DelegateCommand(OnCancel);
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so Prism reuses this instance on each navigation and Session survives
            // between requests.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            NavigationParameters navParams = navigationContext.Parameters;
            // A navigation without "AppInfo", or one that arrives while a request is pending,
            // leaves the view unchanged.
            if (navParams["AppInfo"] != null && _CancellationTokenSource == null)
            {
                IsBusy = true;
                // Cleared first, so a status the switch below does not handle leaves an empty
                // response rather than the previous answer.
                AiResponse = string.Empty;
                AppInfo = (ApplicationInfo)navParams["AppInfo"];
                Question = _assistant.CreateApplicationQuery(AppInfo.Data, (string)navParams["Reason"]);
                _CancellationTokenSource = new CancellationTokenSource();
                CancellationToken ct = _CancellationTokenSource.Token;

                // The first call awaits a new session; after that, CreateChildSession derives one
                // synchronously from the last session.
                if (Session == null)
                {
                    Session = await _assistant.CreateSessionAsync();
                }
                else
                {
                    Session = _assistant.CreateChildSession(Session);
                }
                IAiResult result = await Session.ProcessUserInputAsync(Question, ct);
                switch (result.Status)
                {

                    case AiRequestStatus.Success:
                        AiResponse = result.TextContent;
                        break;
                    case AiRequestStatus.NoResponse:
                        AiResponse = Resources.ResponseStatus_NoResponse;
                        break;
                    case AiRequestStatus.MultipleResponses:
                        AiResponse = Resources.ResponseStatus_MultipleResponses;
                        break;
                    case AiRequestStatus.Exception:
                        AiResponse = result.ErrorMessage;
                        break;
                    case AiRequestStatus.Canceled:
                        AiResponse = Resources.RequestCancelled;
                        break;
                    default:
                        break;
                }
                // Clearing the source reopens the guard above, so the next navigation can start a
                // new request.
                IsBusy = false;
                _CancellationTokenSource?.Dispose();
                _CancellationTokenSource = null;
            }
        }        
    }
}
