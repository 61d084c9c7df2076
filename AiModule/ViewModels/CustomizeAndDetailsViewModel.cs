/*
 * Runs a chat-style conversation with an AI assistant about the transfer plan. It builds
 * application, user and summary reports from the engine and passes them to an assistant session.
 * It then sends the user's questions, checks suggested application and user customizations against
 * the engine's data, and holds them as pending until the user applies or removes them. The pending
 * item list, the lazily created Session and the changed-data flag are shared across the command
 * handlers. Each handler copies the pending state into the migration definition's
 * AiCustomizationsPending. Other modules reach this view model through event-aggregator events
 * that refresh the details data, apply customizations, reset the conversation or update the query
 * limit.
 */
using AiModule.AiClasses;
using AiModule.AiClasses.Assistants.TransferDetails;
using Elretra.Pcmover.Contracts;
using PCmover.Infrastructure;
using PCmover.Infrastructure.Events;
using Elretra.Tools.Popups;
using Microsoft.Practices.Unity;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WizardModule.Engine;
using WizardModule.Engine.ClientReports;
using Elretra.Tools.Helpers;
using System;

namespace AiModule.ViewModels
{
    /// <summary>
    /// Implements INavigationAware only to be reused on every navigation; both navigation handlers
    /// are empty.
    /// </summary>
    public class CustomizeAndDetailsViewModel : BindablePcmoverEngineBase, INavigationAware
    {
        private AiTransferDetailsAssistant _assistant;
        private IUnityContainer _Container;
        private IEventAggregator _EventAggregator;
        /// <summary>
        /// Set by every DetailsData assignment and cleared by OnAsk, so the report data goes to the
        /// session once, before the next question after each rebuild.
        /// </summary>
        private bool _detailsDataChanged = false;
        /// <summary>
        /// Keeps the mode of the last non-null DetailsData; InitialResponse reads its CanCustomize
        /// to pick the greeting text.
        /// </summary>
        private AiDetailsMode _detailsMode;
        private AiTransferDetailsData _detailsData;
        private IMigrationDefinition _migrationDefinition;
        private IPCmoverEngine _pcmoverEngine;
        /// <summary>
        /// Replaced with a fresh instance on each apply, so the one built in the constructor is
        /// used only until the first apply.
        /// </summary>
        private ProcessCustomizations _customizationHelper;

        /// <summary>
        /// A null value leaves _detailsMode unchanged but still marks the data as changed, so OnAsk
        /// would pass null to the session.
        /// </summary>
        private AiTransferDetailsData DetailsData
        {
            get => _detailsData;
            set
            {
                _detailsData = value;
                if(value != null)
                {
                    _detailsMode = value.Mode;
                }
                _detailsDataChanged = true;
            }
        }

        public CustomizeAndDetailsViewModel(
            IUnityContainer container, 
            IEventAggregator eventAggregator, 
            IPCmoverEngine pcmoverEngine, 
            IMigrationDefinition migrationDefinition, 
            AiModuleData aiModuleData) : base(container, eventAggregator, pcmoverEngine)
        {
            // The container, aggregator, definition and engine are kept because apply, reset and
            // report building need them after construction.
            _Container = container;
            _EventAggregator = eventAggregator;
            _migrationDefinition = migrationDefinition;
            _pcmoverEngine = pcmoverEngine;
            ModuleData = aiModuleData;
            // The intro popup starts open each time this view model is created.
            IsIntroPopupOpen = true;

            // Registers this object as the container's instance for its own type, so later
            // resolves of this type return this same view model.
            container.RegisterInstance(typeof(CustomizeAndDetailsViewModel), this);

            // Ask and ViewPending take can-execute checks, and so do ViewApplied and Ask's state
            // setters, which must call RaiseCanExecuteChanged whenever the state they read
            // changes.
            Ask = new DelegateCommand(OnAsk, CanAsk);
            Reset = new DelegateCommand(OnReset);
            Cancel = new DelegateCommand(OnCancel);
            ViewPending = new DelegateCommand(OnViewPending, CanViewPending);
            ViewApplied = new DelegateCommand(OnViewApplied, CanViewApplied);
            ApplyCustomizations = new DelegateCommand(OnApplyCustomizations);
            RemoveItem = new DelegateCommand<AiCustomizedItem>(OnRemoveCustomizationItem);
            RemoveAll = new DelegateCommand(OnRemoveAll);

            // These subscriptions let other modules trigger a details refresh, an apply, a
            // conversation reset or a query-limit refresh without holding a reference to this view
            // model.
            eventAggregator.GetEvent<AiRequestUpdateTransferDetailsData>().Subscribe(OnRequestUpdateTransferDetailsData);
            eventAggregator.GetEvent<AiRequestApplyCustomizations>().Subscribe(OnRequestApplyCustomizations);
            eventAggregator.GetEvent<AiRequestResetConversation>().Subscribe(OnRequestResetConversation);
            eventAggregator.GetEvent<AiUpdateQueryLimit>().Subscribe(OnUpdateQueryLimit);

            AppliedCustomizations = string.Empty;
            // The conversation always starts with one entry that has a greeting response and no
            // question; OnRequestUpdateTransferDetailsData later rewrites this entry's text.
            ConversationData = new ObservableCollection<ProcessedCustomizationData>()
            {
                new ProcessedCustomizationData(Ts)
                {
                    Response = InitialResponse
                }
            };

            // The assistant must exist before OnUpdateQueryLimit and CanAsk run, because both read
            // its QueryLimit.
            _assistant = new AiTransferDetailsAssistant(ModuleData, pcmoverEngine);
            PendingCustomizations = new ProcessedCustomizationData(Ts);
            _customizationHelper = new ProcessCustomizations(container, eventAggregator, migrationDefinition, Ts);

            // The reports are built on a thread-pool thread, always with canCustomize true. The
            // constructor therefore returns before DetailsData is set.
            Task.Run(() =>
            {
                OnRequestUpdateTransferDetailsData(true);
            });

            // Fills the QueryLimit text once at start; later refreshes come through the
            // AiUpdateQueryLimit event.
            OnUpdateQueryLimit();
        }

        public string Title => Properties.Resources.Tab_TransferPlan;

        private AiModuleData ModuleData { get; }

        /// <summary>
        /// Forwards to the module data's trace source, which every log call in this class uses.
        /// </summary>
        private LlTraceSource Ts => ModuleData.Ts;

        public IAiSession Session
        {
            get => _session;
            set => SetProperty(ref _session, value);
        }
        private IAiSession _session;

        public ProcessedCustomizationData PendingCustomizations
        {
            get => _PendingCustomizations;
            set => SetProperty(ref _PendingCustomizations, value);
        }
        private ProcessedCustomizationData _PendingCustomizations;
     
        public string AppliedCustomizations
        {
            get => _AppliedCustomizations;
            set => SetProperty(ref _AppliedCustomizations, value);
        }
        private string _AppliedCustomizations;

        public ObservableCollection<ProcessedCustomizationData> ConversationData
        {
            get => _ConversationData;
            set => SetProperty(ref _ConversationData, value);
        }
        private ObservableCollection<ProcessedCustomizationData> _ConversationData;
        
        /// <summary>
        /// CanAsk requires a non-blank question, so every change re-evaluates the Ask command.
        /// </summary>
        public string Question
        {
            get => _Question;
            set
            {
                SetProperty(ref _Question, value);
                Ask.RaiseCanExecuteChanged();
            }
        }
        private string _Question;
        
        public int SelectedIndex
        {
            get => _SelectedIndex;
            set => SetProperty(ref _SelectedIndex, value);
        }
        private int _SelectedIndex;

        /// <summary>
        /// Non-null only while OnAsk is waiting on the session. CanAsk requires it to be null, so
        /// the setter re-evaluates Ask.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource
        {
            get
            {
                return _CancellationTokenSource;
            }
            private set
            {
                _CancellationTokenSource = value;
                Ask.RaiseCanExecuteChanged();
            }
        }
        private CancellationTokenSource _CancellationTokenSource;

        public bool IsPendingPopupOpen
        {
            get => _IsPendingPopupOpen;
            set => SetProperty(ref _IsPendingPopupOpen, value);
        }
        private bool _IsPendingPopupOpen;

        public bool IsAppliedPopupOpen
        {
            get => _IsAppliedPopupOpen;
            set => SetProperty(ref _IsAppliedPopupOpen, value);
        }
        private bool _IsAppliedPopupOpen;

        public string PendingCustomizationsButtonText
        {
            get
            {
                // Counts the items in the current pending list, treating a null list as 0; with
                // three items the resource format receives 3.
                return string.Format(Properties.Resources.PendingChanges, PendingCustomizations.CustomizationItems == null ? 0 : PendingCustomizations.CustomizationItems.Count);
            }
        }

        public bool IsBusy
        {
            get => _IsBusy;
            set
            {
                SetProperty(ref _IsBusy, value);
                Ask.RaiseCanExecuteChanged();
            }
        }
        private bool _IsBusy;

        public string InitialResponse
        {
            get
            {
                return _detailsMode.CanCustomize ? Properties.Resources.InitialTranserPlanText_Customize : Properties.Resources.InitialTranserPlanText_NoCustomize;
            }
        }

        /// <summary>
        /// The string itself is only displayed. The setter re-evaluates Ask because CanAsk reads
        /// the assistant's remaining query count directly.
        /// </summary>
        public string QueryLimit
        {
            get => _QueryLimit;
            set
            {
                SetProperty(ref _QueryLimit, value);
                Ask.RaiseCanExecuteChanged();
            }
        }
        private string _QueryLimit;

        public bool ShowRemoveAll
        {
            get => _ShowRemoveAll;
            set => SetProperty(ref _ShowRemoveAll, value);
        }
        private bool _ShowRemoveAll;

        public bool IsIntroPopupOpen
        {
            get => _IsIntroPopupOpen;
            set => SetProperty(ref _IsIntroPopupOpen, value);
        }
        private bool _IsIntroPopupOpen;

        public DelegateCommand ViewPending { get; }

        private bool CanViewPending()
        {
            // A null item list makes the lifted comparison false, so the button stays disabled
            // when there is no list as well as when it is empty.
            return !IsBusy && (PendingCustomizations.CustomizationItems?.Count > 0);
        }

        private void OnViewPending()
        {
            // Remove-all is offered only when there are at least two items; a single item is
            // removed through its own remove button.
            ShowRemoveAll = PendingCustomizations?.CustomizationItems?.Count > 1;
            IsPendingPopupOpen = true;
        }

        public DelegateCommand ViewApplied { get; }

        private bool CanViewApplied()
        {
            return !string.IsNullOrEmpty(AppliedCustomizations);
        }

        private void OnViewApplied()
        {
            IsAppliedPopupOpen = true;
        }

        public DelegateCommand ApplyCustomizations { get;  }

        /// <summary>
        /// Applies all pending items through a new helper, appends them to the applied text, then
        /// empties the pending list so the button count falls to zero.
        /// </summary>
        private void OnApplyCustomizations()
        {
            Ts.TraceInformation("User applying AI results.");
            _customizationHelper = new ProcessCustomizations(_Container, _EventAggregator, _migrationDefinition, Ts);
            _customizationHelper.ApplySettings(PendingCustomizations.CustomizationItems, _pcmoverEngine);
            foreach (AiCustomizedItem item in PendingCustomizations.CustomizationItems)
            {
                // Each item becomes one bullet line; two items A and B add "• A\n• B\n" to any
                // text already applied.
                AppliedCustomizations += "• " + item.ToString() + "\n";
            }
            // The list is cleared in place, not replaced. Earlier conversation entries that share
            // this list object see it empty too.
            PendingCustomizations.CustomizationItems.Clear();
            RaisePropertyChanged("PendingCustomizationsButtonText");
            ViewPending.RaiseCanExecuteChanged();
            ViewApplied.RaiseCanExecuteChanged();
            IsPendingPopupOpen = false;
            // Nothing remains pending after an apply, so the definition's flag is cleared without
            // checking the list.
            _migrationDefinition.AiCustomizationsPending = false;
        }
        
        public DelegateCommand<AiCustomizedItem> RemoveItem { get; }

        private void OnRemoveCustomizationItem(AiCustomizedItem item)
        {
            // Without a session there is nothing for the assistant to reject, so the item stays in
            // the list.
            if (Session == null)
            {
                return;
            }

            Ts.TraceInformation($"Removing {item.Type} customization item: {item.Action} {item.Name}");
            // The rejection is recorded in the session before the item leaves the list, so later
            // answers in this session can take it into account.
            _assistant.RejectCustomization(item, Session);

            // Each case removes the item only if its runtime type matches its Type value; an item
            // whose type and class disagree is rejected in the session but stays listed.
            switch (item.Type)
            {
                case AiCustomizedType.Application:
                    if (item is AiCustomizedApp app)
                    {
                        PendingCustomizations.CustomizationItems.Remove(app);
                    }
                    break;

                case AiCustomizedType.User:
                    if (item is AiCustomizedUser user)
                    {
                        PendingCustomizations.CustomizationItems.Remove(user);
                    }
                    break;

                case AiCustomizedType.File:
                    if (item is AiCustomizedFile file)
                    {
                        PendingCustomizations.CustomizationItems.Remove(file);
                    }
                    break;
            }
            RaisePropertyChanged("PendingCustomizationsButtonText");
            // The popup closes by itself when the last item is removed.
            IsPendingPopupOpen = PendingCustomizations.CustomizationItems.Any();
            ViewPending.RaiseCanExecuteChanged();
            _migrationDefinition.AiCustomizationsPending = PendingCustomizations.CustomizationItems.Any();
        }

        public DelegateCommand RemoveAll { get; }

        /// <summary>
        /// Runs as async void because it waits for the confirmation dialog; choosing No changes
        /// nothing.
        /// </summary>
        private async void OnRemoveAll()
        {
            if (Session == null)
            {
                return;
            }
            if (await WPFMessageBox.ShowDialogAsync(container, eventAggregator, Properties.Resources.RemoveAllConfirmation, Properties.Resources.RemoveAllConfirmationTitle,
                PopupEvents.MBType.YesNo) == System.Windows.MessageBoxResult.Yes)
            {
                Ts.TraceInformation("Removing All customization items");
                // The loop walks backwards so removing an item does not shift the indexes still to
                // be visited; for three items it visits 2, 1, then 0.
                for (int i = PendingCustomizations.CustomizationItems.Count - 1; i >= 0; i--)
                {
                    var item = PendingCustomizations.CustomizationItems[i];
                    Ts.TraceInformation($"  Removing {item.Type} customization item: {item.Action} {item.Name}");
                    _assistant.RejectCustomization(item, Session);
                    PendingCustomizations.CustomizationItems.Remove(item);
                }
                RaisePropertyChanged("PendingCustomizationsButtonText");
                IsPendingPopupOpen = false;
                ViewPending.RaiseCanExecuteChanged();
                _migrationDefinition.AiCustomizationsPending = false;
            }
        }

        public DelegateCommand Ask { get; }

        /// <summary>
        /// All four must hold: not busy, a non-blank question, no request in flight, and at least
        /// one query left in the assistant's limit.
        /// </summary>
        private bool CanAsk()
        {
            return !IsBusy && !string.IsNullOrWhiteSpace(Question) && _CancellationTokenSource == null && _assistant.QueryLimit.Remaining > 0;
        }

        /// <summary>
        /// Runs as async void from the command. IsBusy stays true for the whole exchange, including
        /// any retry, and is cleared only at the end.
        /// </summary>
        private async void OnAsk()
        {
            IsBusy = true;
            ViewPending.RaiseCanExecuteChanged();

            if (Session == null)
            {
                // The session is created lazily on the first question, so reset and remove
                // operations before then have no effect.
                Session = await _assistant.CreateSessionAsync();
            }

            // The flag is cleared before the data is sent, so a rebuild that arrives during this
            // call is sent with the next question instead.
            if (_detailsDataChanged)
            {
                _detailsDataChanged = false;
                _assistant.SetTransferDetailsData(DetailsData, Session);
            }

            // A local copy is needed because Question is cleared below, and a retry appends an
            // instruction to this copy only.
            var question = Question;

            // The new entry reuses the previous item list object, so suggestions from earlier
            // answers stay pending and are shown together with new ones.
            PendingCustomizations = new ProcessedCustomizationData(Ts)
            {
                Question = Question,
                CustomizationItems = PendingCustomizations.CustomizationItems
            };
            ConversationData.Add(PendingCustomizations);
            // Selects the entry just added so the view shows the new question.
            SelectedIndex = ConversationData.Count - 1;
            Question = string.Empty;

            // Creating the source disables Ask through its setter until the source is set back to
            // null below.
            CancellationTokenSource = new CancellationTokenSource();
            CancellationToken token = CancellationTokenSource.Token;

            // The loop runs at most twice. A retry happens only on the first pass, when
            // verification fails and the session reports a successful rollback.
            bool retry = true;
            var retryCount = 0;
            while (retry)
            {
                retryCount++;
                retry = false;                

                var response = await Session.ProcessUserInputAsync(question, token);

                switch (response.Status)
                {
                    case AiRequestStatus.Success:
                        if (response is AiTransferDetailsCustomizeResult customizationResponse)
                        {
                            Ts.TraceInformation($"customizationResponse.Data.HasCustomizations = {customizationResponse.Data.HasCustomizations}");
                            // Only a customization result with customizations is verified; any
                            // other successful result falls through to the text response below.
                            if (customizationResponse.Data.HasCustomizations)
                            {
                                // See if we can find the apps and users
                                if (VerifyCustomizationItems(customizationResponse.Data))
                                {
                                    // AiData is stored only after every named application and user
                                    // has been found in the engine data.
                                    PendingCustomizations.AiData = customizationResponse.Data;
                                }
                                else
                                {
                                    Ts.TraceInformation($"Ai returned customization items that don't exist. (retryCount={retryCount})");
                                    // On the second pass a failed verification no retry occurs, so
                                    // the answer text is shown without storing its data.
                                    if (retryCount == 1)
                                    {
                                        if (await Session.RollBackInputAsync(token))
                                        {
                                            // The extra instruction is sent only on the retry;
                                            // Question and the conversation entry keep the user's
                                            // original text.
                                            question += "\n\nDon't include any applications in the transfer plan if they do not exist in the provided data.";
                                            retry = true;
                                        }
                                    }
                                }
                            }
                        }

                        // A pass that sets retry leaves Response unset, so only the final pass
                        // writes the reply. Blank reply text is replaced with the
                        // Response_WillHonor resource.
                        if (!retry)
                        {
                            PendingCustomizations.Response = string.IsNullOrWhiteSpace(response.TextContent) ? 
                            Properties.Resources.Response_WillHonor : 
                            response.TextContent;
                        }
                        break;

                    case AiRequestStatus.NotFormatted:
                        // Every non-success status still writes a message, so each entry added
                        // above ends up with a response.
                        PendingCustomizations.Response = response.TextContent;
                        break;

                    case AiRequestStatus.NoResponse:
                        PendingCustomizations.Response = Properties.Resources.ResponseStatus_NoResponse;
                        break;

                    case AiRequestStatus.MultipleResponses:
                        PendingCustomizations.Response = Properties.Resources.ResponseStatus_MultipleResponses;
                        break;

                    case AiRequestStatus.Exception:
                        PendingCustomizations.Response = response.ErrorMessage;
                        break;

                    case AiRequestStatus.Canceled:
                        PendingCustomizations.Response = Properties.Resources.RequestCancelled;
                        break;

                    case AiRequestStatus.Length:
                        PendingCustomizations.Response = Properties.Resources.ResponseStatus_IncompleteReply + "\n" + response.TextContent;
                        break;

                    default:
                        // Any status not listed shows its raw content, to help diagnose the
                        // unexpected reply.
                        PendingCustomizations.Response = string.Format("Unexpected status {0}\n{1}", response.Status, response.RawContent);
                        break;
                }
            }

            // Disposing and nulling the source re-enables Ask through the setter once the other
            // conditions allow it.
            CancellationTokenSource?.Dispose();
            CancellationTokenSource = null;

            RaisePropertyChanged("PendingCustomizationsButtonText");
            // PendingCustomizations was replaced before the request, but its Response and AiData
            // were set afterwards, so the view is told again.
            RaisePropertyChanged("PendingCustomizations");
            ViewPending.RaiseCanExecuteChanged();
            // The definition's flag mirrors whether any items are pending after this answer; a
            // null list counts as none.
            _migrationDefinition.AiCustomizationsPending = PendingCustomizations.CustomizationItems?.Count > 0;
            // This view model is itself subscribed to this event, so its own QueryLimit text is
            // refreshed along with any other listener.
            _EventAggregator.GetEvent<AiUpdateQueryLimit>().Publish();
            
            IsBusy = false;
        }

        public DelegateCommand Reset { get; }

        private void OnReset()
        {
            ResetConversation();
        }

        public DelegateCommand Cancel { get; }

        private void OnCancel()
        {
            Ts.TraceInformation("User requested cancel");
            // Does nothing when no request is in flight. Otherwise the awaited call in OnAsk can
            // return the Canceled status, which shows RequestCancelled.
            CancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Always true, so the navigation service reuses this instance instead of creating another.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        { 
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        private void ResetConversation()
        {
            // Before the first question there is no session and the conversation holds only the
            // greeting, so there is nothing to reset.
            if ( Session == null)
            {
                return;
            }

            Ts.TraceInformation("Resetting CustomizeAndDetails conversation.");
            // Replaces the whole collection with a fresh greeting entry; the pending items and the
            // applied text are kept.
            ConversationData = new ObservableCollection<ProcessedCustomizationData>()
            {
                new ProcessedCustomizationData(Ts)
                {
                    Response = InitialResponse
                }
            };

            Question = string.Empty;
            ViewPending.RaiseCanExecuteChanged();
            RaisePropertyChanged("PendingCustomizationsButtonText");

            // Later questions go to a child session created from the current one, not to a
            // brand-new session.
            Session = _assistant.CreateChildSession(Session);
            // The pending items survive the reset, so the flag is recomputed from them rather than
            // cleared.
            _migrationDefinition.AiCustomizationsPending = PendingCustomizations.CustomizationItems?.Count > 0;
        }

        /// <summary>
        /// Rebuilds all three reports for the engine's current transfer stage. Assigning
        /// DetailsData marks the data as changed, so the next Ask sends it.
        /// </summary>
        private void OnRequestUpdateTransferDetailsData(bool canCustomize)
        {
            DetailsData = CreateTransferDetailsData(new AiDetailsMode(_pcmoverEngine.TransferStage, canCustomize));

            Ts.TraceInformation($"Updating TransferDetailsData (TransferStage={DetailsData.Mode.TransferStage}, AiStage={DetailsData.Mode.AiStage}, canCustomize={canCustomize})");
            // Rewrites the first conversation entry, the greeting, to match the new mode,
            // including the greeting created by a reset.
            ConversationData[0].Response = _detailsMode.CanCustomize ?
                Properties.Resources.InitialTranserPlanText_Customize :
                Properties.Resources.InitialTranserPlanText_NoCustomize;
        }

        private void OnRequestResetConversation()
        {
            ResetConversation();
        }

        private void OnRequestApplyCustomizations()
        {
            ApplyCustomizations.Execute();
        }

        private AiTransferDetailsData CreateTransferDetailsData(AiDetailsMode mode)
        {
            // The engine is resolved from the container here rather than taken from the
            // constructor field.
            var ipcmoverEngine = container.Resolve<IPCmoverEngine>();
            // Reports are produced as detailed text in a fixed en-US culture, so their content
            // does not depend on the user's locale settings.
            var settings = new ClientReportSettings()
            {
                Detail = ReportDetail.Detail,
                OutputToString = true,
                Culture = new CultureInfo("en-US"),
                Stage = ipcmoverEngine.TransferStage
            };

            var allApps = ipcmoverEngine.ApplicationList.Select(a => a.Data);
            // Apps not marked displayable are left out unless the assistant's UndisplayedApps flag
            // is set.
            var applications = _assistant.UndisplayedApps ? allApps : allApps.Where(a => a.IsDisplayable);            
            var param = new ClientReportParameters(settings, ipcmoverEngine, ipcmoverEngine.CustomizeTaskHandle)
            {
                UserMappings = ipcmoverEngine.Users,
                Applications = applications,
                ReportData = new ReportData() { Format = ReportFormat.ReportStringXml }
            };

            // One parameter object serves all three reports; GetReportString overwrites its report
            // type before each report, and each result is read from the shared settings output.
            return new AiTransferDetailsData(mode)
            {
                Applications = GetReportString(param, ReportType.Applications),
                Users = GetReportString(param, ReportType.UserProfiles),
                Summary = GetReportString(param, ReportType.Summary)
            };
        }

        private string GetReportString(ClientReportParameters p, Elretra.Pcmover.Contracts.ReportType reportType)
        {
            // The type is written into the shared parameters, so each call produces the report it
            // asks for.
            p.ReportData.Type = reportType;
            string result = null;
            // The report format was chosen once in CreateTransferDetailsData as XML text.
            ClientReport r = ClientReport.CreateReport(p, p.ReportData.Format);
            if (r != null)
            {
                try
                {
                    if (r.GenerateReport())
                    {
                        result = p.Settings.ReportOutput;
                    }
                    else
                    {
                        Ts.TraceError($"{reportType} GenerateReport returned failure");
                    }
                }
                catch(Exception e)
                {
                    Ts.TraceException(e, "GetReportString");
                }
            }
            else
            {
                Ts.TraceError($"Unable to create {reportType} client report");
            }
            // Returns null when the report cannot be created, when generation reports failure or
            // when it throws; each case is logged, and callers keep the null as that report's
            // data.
            return result;
        }

        /// <summary>
        /// Fails on the first application or user name not found and logs which one. Empty lists
        /// pass, so a result with no named apps or users always verifies.
        /// </summary>
        private bool VerifyCustomizationItems(AiCustomizeData data)
        {
            Ts.TraceInformation($"Verifying customization items...");
            if (data.CustomizedApps.Any())
            {
                foreach (var app in data.CustomizedApps)
                {
                    if (!FindApplication(app.Name))
                    {
                        Ts.TraceInformation("Verification failed - application " + app.Name + " not found.");
                        return false;
                    }
                }
            }

            // Lists every source-side user name form so a failed user match can be compared
            // against the log.
            Ts.TraceInformation($"PCmoverEngine old users:");
            foreach (UserMapping mapping in pcmoverEngine.Users.Mappings)
            {
                Ts.TraceInformation("    AccountName:" + mapping.Old?.AccountName + ", DisplayName:" + mapping.Old?.DisplayName + ", QualifiedName:" + mapping.Old?.QualifiedName + ", UserName:" + mapping.Old?.UserName + ", FullName:" + mapping.Old?.FullName);
            }

            if (data.CustomizedUsers.Any())
            {
                foreach (var user in data.CustomizedUsers)
                {
                    if (!FindUserAccount(user.Name))
                    {
                        Ts.TraceInformation("Verification failed - user " + user.Name + " not found.");
                        return false;
                    }
                }
            }

            Ts.TraceInformation($"Verifications passed.");
            return true;
        }

        /// <summary>
        /// Matches ignore case. An exact name comes first, then a prefix for names longer than 3
        /// characters, then a substring for names longer than 4. For example, "Office" finds
        /// "Microsoft Office 365" only at the substring step, while "Zip" must match exactly.
        /// </summary>
        private bool FindApplication(string name)
        {
            IEnumerable<ApplicationInfo> matches = pcmoverEngine.ApplicationList.Where(x => x.AppName.ToLower() == name.ToLower());

            if (matches.Count() == 0 && name.Length > 3)
            {
                matches = pcmoverEngine.ApplicationList.Where(x => x.AppName.ToLower().StartsWith(name.ToLower()));
            }

            if (matches.Count() == 0 && name.Length > 4)
            {
                matches = pcmoverEngine.ApplicationList.Where(x => x.AppName.ToLower().Contains(name.ToLower()));
            }

            return matches.Any();
        }

        /// <summary>
        /// Tries exact, case-insensitive matches on UserName, AccountName, DisplayName and FullName
        /// in that order. For names longer than 2 characters it then tries prefix matches and then
        /// substring matches, on UserName, AccountName and FullName only. For example, "ann" finds
        /// UserName "annette" by prefix, while "jo" must match one of the names exactly.
        /// </summary>
        private bool FindUserAccount(string user)
        {
            // Null name fields never match an exact lookup, because the lifted ToLower returns
            // null, which is not equal to the lowered search text.
            UserMapping match = pcmoverEngine.Users.Mappings.FirstOrDefault(x => x.Old.UserName?.ToLower() == user.ToLower());

            if (match == null)
            {
                match = pcmoverEngine.Users.Mappings.FirstOrDefault(x => x.Old.AccountName?.ToLower() == user.ToLower());
            }

            if (match == null)
            {
                match = pcmoverEngine.Users.Mappings.FirstOrDefault(x => x.Old.DisplayName?.ToLower() == user.ToLower());
            }

            if (match == null)
            {
                match = pcmoverEngine.Users.Mappings.FirstOrDefault(x => x.Old.FullName?.ToLower() == user.ToLower());
            }

            if (match == null && user.Length > 2)
            {
                match = pcmoverEngine.Users.Mappings.FirstOrDefault(x => x.Old.UserName != null && x.Old.UserName.ToLower().StartsWith(user.ToLower()));
            }

            if (match == null && user.Length > 2)
            {
                match = pcmoverEngine.Users.Mappings.FirstOrDefault(x => x.Old.AccountName != null && x.Old.AccountName.ToLower().StartsWith(user.ToLower()));
            }

            if (match == null && user.Length > 2)
            {
                match = pcmoverEngine.Users.Mappings.FirstOrDefault(x => x.Old.FullName != null && x.Old.FullName.ToLower().StartsWith(user.ToLower()));
            }

            if (match == null && user.Length > 2)
            {
                match = pcmoverEngine.Users.Mappings.FirstOrDefault(x => x.Old.UserName != null && x.Old.UserName.ToLower().Contains(user.ToLower()));
            }

            if (match == null && user.Length > 2)
            {
                match = pcmoverEngine.Users.Mappings.FirstOrDefault(x => x.Old.AccountName != null && x.Old.AccountName.ToLower().Contains(user.ToLower()));
            }

            if (match == null && user.Length > 2)
            {
                match = pcmoverEngine.Users.Mappings.FirstOrDefault(x => x.Old.FullName != null && x.Old.FullName.ToLower().Contains(user.ToLower()));
            }

            // Only whether some mapping matched matters; the matched mapping itself is not used.
            if (match != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// With no limit the text is empty. Otherwise it shows used over maximum, so Max 10 with
        /// Remaining 7 gives "(3/10)".
        /// </summary>
        private void OnUpdateQueryLimit()
        {
            if (_assistant.QueryLimit.Max == AiQueryLimit.NoLimit)
            {
                QueryLimit = string.Empty;
            }
            else
            {
                QueryLimit = $"({_assistant.QueryLimit.Max - _assistant.QueryLimit.Remaining}/{_assistant.QueryLimit.Max})";
            }
        }
    }
}
