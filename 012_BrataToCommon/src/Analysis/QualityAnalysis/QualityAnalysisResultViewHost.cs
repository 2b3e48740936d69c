/*
 * Hosts a WPF quality-analysis result view inside a Windows Forms control and connects it to the
 * document. Setup must run after the constructor, because it stores every collaborator, builds the
 * view and view model, and subscribes the handlers that the other methods and Dispose rely on.
 * List events such as requirement, problem, EARS component and glossary term selection become
 * document selection plus highlighting that is posted to the dispatcher. Removals, whether from
 * the list or from the document, keep the problem counters, the shown-requirement count and the
 * overall-score display in step. Rewrite requests go through one cancellable lifecycle that sets
 * the requirement's outcome and failure reason, while suggestion actions and rewrite milestones
 * are queued as batched cloud telemetry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using log4net;
using BrataTo.Common.Configuration.Permissions;
using BrataTo.Common.Debugging;
using BrataTo.Common.Licensing;
using BrataTo.Common.Model;
using BrataTo.Common.Properties;
using BrataTo.Common.Telemetry;
using BrataTo.Common.Utils;
using BrataTo.Controls;
using BrataTo.Analysis;
using BrataTo.Analysis.Quality;
using BrataTo.Common.Main;
using BrataTo.Common.RequirementMarking;
using System.Windows.Media;
using BrataTo.Rewriter;
using BrataTo.Common.Telemetry.Cloud;
using Color = System.Drawing.Color;
using BrataTo.Core;
using BrataTo.Telemetry;

namespace BrataTo.Common.Analysis.QualityAnalysis {
    /// <summary>
    /// Implements IQvsView so a navigation host can tell it about entry and document-side removals,
    /// and IDisposable so Dispose releases the rewrite resources and event subscriptions that Setup
    /// created.
    /// </summary>
    public class QualityAnalysisResultViewHost : UserControl, IQvsView, IDisposable {

        private static readonly ILog _logger =
            LogManager.GetLogger(typeof(QualityAnalysisResultViewHost));
        /// <summary>
        /// Sends navigation, remove and filter events; it is separate from the cloud batcher that
        /// carries the rewrite and suggestion telemetry.
        /// </summary>
        private readonly ITelemetryClient _telemetryClient = new TelemetryClient();
        /// <summary>
        /// Holds the TimeOfAnalysis of the last results passed to ShowResults.
        /// </summary>
        private DateTime _lastAnalyzedDateTime;
        /// <summary>
        /// Counts the requirements currently shown. ShowResults sets it to the analyzed count, each
        /// removal decrements it by one, and it is reported as RequirementsShownCount.
        /// </summary>
        private int _viewCount = 0;
        /// <summary>
        /// True only while a document selection is being mirrored into the list. While it is set,
        /// _alertList_RequirementSelected does not push the selection back to the document, which
        /// stops the two sides from re-triggering each other.
        /// </summary>
        private bool _selectionReflectionLock = false;

        //Views
        private AnalysisListView _analysisList;
        /// <summary>
        /// The view and view model are both created in Setup, not in InitializeComponent, so they
        /// are null until Setup has run.
        /// </summary>
        private QualityAnalysisResultView _qualityAnalysisResultView;
        private QualityAnalysisResultViewModel _qualityAnalysisResultViewModel;

        /// <summary>
        /// Problem types that PopulateProbTypeCounters skips when it creates the per-type counters.
        /// </summary>
        private static readonly ProblemTypeDetails[] EXCLUDED_FILTERS = new ProblemTypeDetails[]
        {
            ProblemTypeDetails.TemplateSection
        };

        /// <summary>
        /// All of these collaborators are assigned in Setup, which rejects null for each of them.
        /// </summary>
        private AnalysisResultManager _analysisResultManager;
        private ConnectionManager _connectionManager;
        private ConfigurationManager _configurationManager;
        private IRequirementsModel _qvsRequirementsModel;
        private IRequirementSelectionProvider _selectionProvider;
        private IRequirementTextReplacer _textReplacer;
        private IHighlightingService _highlighting;

        /// <summary>
        /// Optional. When it is null, rewrite requests are only logged, and the view model gets the
        /// default thresholds of 5 and 4.
        /// </summary>
        private RewriteService _rewriteService;
        /// <summary>
        /// Optional. When it is null, no batcher is created, so funnel and suggestion-action
        /// telemetry is dropped without error.
        /// </summary>
        private CloudTelemetryService _cloudTelemetryService;

        // Cloud telemetry batcher for high-volume usage analytics
        private CloudTelemetryEventBatcher _rewriteTelemetryBatcher;

        /// <summary>
        /// Used by RemoveRequirement to erase the document marks of a requirement that has been
        /// removed.
        /// </summary>
        private IMarkingEraser _markingEraser;

        /// <summary>
        /// Reported as the "application" property on every suggestion-action telemetry event.
        /// </summary>
        private OfficeAppType _officeAppType;

        // Cancellation token source for ongoing rewrite operation for a given document
        private CancellationTokenSource _rewriteCancellationTokenSource;

        //Rewrite 2.0 features
        private CancellationReason _rewriteCancelltationReason = CancellationReason.None;

        // Designer controls
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// resultPanel stacks three fill-docked children: the WPF host, the cancelled control and
        /// the error control. SetErrorState decides which of the status controls is visible over
        /// the host.
        /// </summary>
        private System.Windows.Forms.Panel resultPanel;
        private System.Windows.Forms.Integration.ElementHost wpfHost;
        private AnalysisCancelledControl analysisCancelledControl;
        private AnalysisErrorControl analysisErrorControl;
        private System.Windows.Forms.TableLayoutPanel tblAnalysisResult;

        /// <summary>
        /// Raised after a suggestion's text has been written into the document, so a parent can
        /// react to the edit.
        /// </summary>
        public event EventHandler SuggestedRequirementUsed;

        // Telemetry helper methods
        private Dictionary<string, string> CurrentControlState {
            // Builds a new dictionary on every read, so callers may add keys freely. Only the
            // first entry uses null-conditional access. If the manager or its results are null,
            // the later dereferences throw, and the catch returns an empty dictionary, so
            // telemetry never breaks the UI.
            get {
                try {
                    return new Dictionary<string, string>() {
                        { "RequirementsTotalCount", _analysisResultManager?.AnalysisResults?.AnalyzedRequirements?.Count.ToString() },
                        { "RequirementsShownCount", _viewCount.ToString() },
                        { "OverAllScore", _analysisResultManager.AnalysisResults.OverallScore.ToString() },
                        { "WarningCount", _analysisResultManager.AnalysisResults.WarningCount.ToString() },
                        { ProblemsPresentKey, GetProblemTypesPresent()}
                    };
                }
                catch(System.Exception ex){
                    _logger.Warn("Problem Capturing State for Quality Control", ex);
                    return new Dictionary<string, string>();
                }
            }
        }

        /// <summary>
        /// Key under which GetProblemTypesPresent's summary string is stored in
        /// CurrentControlState.
        /// </summary>
        private const string ProblemsPresentKey = "ProblemsPresent";

        /// <summary>
        /// Flattens the counters into "Type=Count" pairs joined by commas. For example, counters
        /// &lt;type1&gt; with 3 and &lt;type2&gt; with 0 give "&lt;type1&gt;=3,&lt;type2&gt;=0". It
        /// returns an empty string before Setup, and two counters of the same type would make Add
        /// throw.
        /// </summary>
        private string GetProblemTypesPresent(){
            if (_qualityAnalysisResultViewModel?.ProblemTypeInstanceCounters != null)
            {
                Dictionary<string, string> problemCount = new();
                foreach (var pt in _qualityAnalysisResultViewModel.ProblemTypeInstanceCounters)
                {
                    problemCount.Add(pt.Type.ToString(), pt.Count.ToString());
                }

                return string.Join(",",
                    problemCount.Select(x => x.Key + "=" + x.Value).ToArray());
            }

            return string.Empty;
        }

        /// <summary>
        /// Location is implemented explicitly, so it is read through an IQvsView cast. Failures are
        /// only logged.
        /// </summary>
        private void TrackViewEnterTelemetry()
        {
            try
            {

                _telemetryClient.TrackNavigation(((IQvsView)this).Location);
            }
            catch (System.Exception ex)
            {
                _logger.Warn("There was a problem tracking Quality view entry telemetry ", ex);
            }

        }

        /// <summary>
        /// The "prior" values are strings captured by RemoveRequirement before anything changes.
        /// They are added next to the post-removal state, so one event carries both the before and
        /// after values.
        /// </summary>
        private void TrackRemoveTelemetry(string totalRequirementsPrior, string overAllScorePrior, string warningCountPrior, string caller)
        {
            try
            {

                var properties = CurrentControlState;

                properties.Add("RequirementsBeforeRemoveCount", totalRequirementsPrior);
                properties.Add("OverAllScoreBeforeRemove", overAllScorePrior);
                properties.Add("WarningCountBeforeRemove", warningCountPrior);

                _telemetryClient.Track(TelemetryClient.TelemetryEvent.Remove_Requirements, caller, properties);
            }
            catch (System.Exception ex)
            {
                _logger.Warn("There was a problem tracking Remove telemetry ", ex);
            }
        }

        /// <summary>
        /// Skips tracking until Setup has supplied a result manager; without one the state snapshot
        /// would be empty.
        /// </summary>
        private void TrackProblemsFilterTelemetry()
        {
            try
            {
                if (_analysisResultManager != null)
                {
                    _telemetryClient.Track(TelemetryClient.TelemetryEvent.Dropdown_Change, "ProblemFilter", CurrentControlState);
                }
            }
            catch (System.Exception ex)
            {
                _logger.Warn("There was a problem tracking Problems Filter telemetry ", ex);
            }
        }

        /// <summary>
        /// Builds only the designer controls. Setup must be called before the control is used.
        /// </summary>
        public QualityAnalysisResultViewHost()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the collaborators, creates the WPF view and its view model, subscribes list,
        /// selection and routed rewrite events, creates the telemetry batcher when a cloud service
        /// is given, and fills the problem-type counters. The rewrite service, cloud telemetry and
        /// document id may be null.
        /// </summary>
        public void Setup(Action rerunAnalysisAction, ConnectionManager connectionManager, ConfigurationManager configurationManager,
            IRequirementsModel qvsRequirementsModel, IRequirementSelectionProvider selectionProvider, IRequirementTextReplacer textReplacer,
            IHighlightingService highlighting, IMarkingEraser markingEraser, AnalysisResultManager analysisResultManager, OfficeAppType OfficeAppType, RewriteService rewriteService = null, CloudTelemetryService cloudTelemetryService = null, string documentId = null)
        {

            // The rerun action is not stored; it is only handed to the error and cancelled
            // controls, whose retry buttons call it.
            if (rerunAnalysisAction == null)
            {
                throw new ArgumentNullException(nameof(rerunAnalysisAction));
            }

            _qvsRequirementsModel = qvsRequirementsModel ?? throw new ArgumentNullException(nameof(qvsRequirementsModel));
            _analysisResultManager = analysisResultManager ?? throw new ArgumentNullException(nameof(analysisResultManager));
            this._selectionProvider = selectionProvider ?? throw new ArgumentNullException(nameof(selectionProvider));
            this._highlighting = highlighting ?? throw new ArgumentNullException(nameof(highlighting));
            this._markingEraser = markingEraser ?? throw new ArgumentNullException(nameof(markingEraser));
            _connectionManager = connectionManager ?? throw new ArgumentNullException(nameof(connectionManager));
            _configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
            _rewriteService = rewriteService;
            _textReplacer = textReplacer ?? throw new ArgumentNullException(nameof(textReplacer));
            _cloudTelemetryService = cloudTelemetryService;

            _officeAppType = OfficeAppType;


            // Both status controls get the same rerun action, so retrying from an error and
            // retrying from a cancellation behave the same.
            analysisErrorControl.Setup(rerunAnalysisAction);
            analysisCancelledControl.Setup(AnalysisType.Quality, rerunAnalysisAction);
            // Document-side selection changes are mirrored into the list through
            // RequirementsModel_RequirementsSelectionChanged.
            _selectionProvider.SelectionChanged += RequirementsModel_RequirementsSelectionChanged;

            // The view is attached as the ElementHost child here, because the designer leaves
            // Child null.
            _qualityAnalysisResultView = new();
            wpfHost.Child = _qualityAnalysisResultView;

            bool canRewrite = false;

            var settings = _rewriteService?.RewriteSettings;

            // The view model receives false for the rewrite flag and the thresholds from the
            // rewrite settings, falling back to 5 (manual) and 4 (automatic) when there is no
            // service or no settings.
            _qualityAnalysisResultViewModel = new QualityAnalysisResultViewModel(analysisResultManager, connectionManager, canRewrite, settings?.ManualRewriteThreshold ?? 5, settings?.AutomaticRewriteThreshold ?? 4);

            _qualityAnalysisResultView.DataContext = _qualityAnalysisResultViewModel;
            // RewriteControl raises routed events that bubble up to the view. Handling them here
            // avoids a reference to each control, and the handlers set Handled so the events stop
            // at this level.
            _qualityAnalysisResultView.AddHandler(RewriteControl.RewriteRequestedEvent, new RewriteRequestedEventHandler(_rewriteControl_RewriteRequested));
            _qualityAnalysisResultView.AddHandler(RewriteControl.SuggestionUserActionEvent, new SuggestionUserActionEventHandler(_rewriteControl_HandleUserAction));

            // Initialize cloud telemetry batcher
            if (_cloudTelemetryService != null)
            {
                // Each payload the batcher emits is posted through the cloud service. Named
                // arguments set a batch size of 20, no flush interval, a queue limit of 500 and
                // the document id.
                _rewriteTelemetryBatcher = new CloudTelemetryEventBatcher(
                    async payload => { await _cloudTelemetryService.PostTelemetryAsync(payload); },
                    batchSize: 20,
                    flushInterval: null,
                    maxQueue: 500,
                    documentId: documentId
                );
            }

            // The list view comes from the WPF view; its selection and removal events drive
            // highlighting, document selection and removal.
            _analysisList = _qualityAnalysisResultView.AnalysisListView;
            _analysisList.RequirementSelected += _alertList_RequirementSelected;
            _analysisList.ProblemSelected += _alertList_ProblemSelected;
            _analysisList.TemplateResultSelected += _analysisList_TemplateResultSelected;
            _analysisList.EarsComponentSelected += _alertList_EarsComponentSelected;
            _analysisList.RequirementRemoved += _analysisList_RequirementRemoved;
            _analysisList.GlossaryTermSelected += _analysisList_GlossaryTermSelected;

            // Any view-model property change cancels an in-flight rewrite. The reason is set to
            // Manual first, so the lifecycle reports Cancelled and not a timeout.
            _qualityAnalysisResultViewModel.PropertyChanged += QualityAnalysisResultViewModel_PropertyChanged;
            // Expansion tracking feeds the "requirementExpanded" funnel event.
            SubscribeToRequirementExpansions();

            // Counters are created once, here. Later recounts only reset their Count values, so
            // calling PopulateProbTypeCounters again would add duplicate counters.
            PopulateProbTypeCounters();
        }

        /// <summary>
        /// Reacts to every property name, not one specific property.
        /// </summary>
        private void QualityAnalysisResultViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _rewriteCancelltationReason = CancellationReason.Manual;
            _rewriteCancellationTokenSource?.Cancel();
        }
        /// <summary>
        /// Applies a suggestion action raised by a rewrite control. Only UseSuggestion and
        /// DeclineRewrite change state; the copy actions are only logged. Each action is then
        /// queued as telemetry when a batcher exists, and any unexpected exception is logged and
        /// shown in an error dialog.
        /// </summary>
        private void _rewriteControl_HandleUserAction(object sender, SuggestionUserActionEventArgs e)
        {
            try
            {
                // Mark the event as handled to prevent bubbling up to parent controls
                e.Handled = true;

                // Track user actions For rewrite suggestions, including the users position they actioned on
                SuggestionUserActionType actionType = e.SuggestionUserAction;

                AnalyzedRequirement analyzedRequirement = e.AnalyzedRequirement;
                // ToList takes a copy before the switch, so DeclineRewrite's
                // ClearSuggestedRewrites does not empty the list that the telemetry below reports.
                List<SuggestedRequirement> suggestions = analyzedRequirement?.SuggestedRewrites?.ToList() ?? new List<SuggestedRequirement>();

                switch (e.SuggestionUserAction)
                {
                     case SuggestionUserActionType.UseSuggestion:
                        _logger.Info($"User action: UseSuggestion for requirement: {e.AnalyzedRequirement?.Requirement?.OfficeId}");
                        _useSuggestion(analyzedRequirement, e.SuggestedRequirement);
                        break;
                     case SuggestionUserActionType.DeclineRewrite:
                        _logger.Info($"User action: DeclineRewrite for requirement: {e.AnalyzedRequirement?.Requirement?.OfficeId}");
                        // Declining drops the suggestions and returns the requirement to
                        // NotEvaluated, so it can be rewritten again.
                        analyzedRequirement.ClearSuggestedRewrites();
                        analyzedRequirement.RewriteOutcome = RewriteOutcome.NotEvaluated;
                        break;
                     case SuggestionUserActionType.CopySingle:
                        _logger.Info($"User action: CopySingle for requirement: {e.AnalyzedRequirement?.Requirement?.OfficeId}");
                        break;
                     case SuggestionUserActionType.CopyAll:
                        _logger.Info($"User action: CopyAll for requirement: {e.AnalyzedRequirement?.Requirement?.OfficeId}");
                        break;
                     case SuggestionUserActionType.CopyPartial:
                        _logger.Info($"User action: CopyPartial for requirement: {e.AnalyzedRequirement?.Requirement?.OfficeId}");
                        break;
                     default:
                        _logger.Warn($"Unknown user action type: {actionType} for requirement: {e.AnalyzedRequirement?.Requirement?.OfficeId}");
                        break;
                }

                // Send telemetry for the user action if batcher is available
                if (_rewriteTelemetryBatcher != null && analyzedRequirement != null)
                {
                    try
                    {
                        var baseProperties = GetBaseTelemetryProperties(analyzedRequirement, suggestions, actionType);

                        // The config may reclassify the action (CopySingle with one suggestion
                        // becomes CopyAll) before choosing the event name and extra properties.
                        var config = new SuggestionTelemetryConfig(actionType, suggestions, e.SelectedSuggestionIndex, e.CopiedText);

                        foreach (var kvp in config.AdditionalProperties)
                        {
                            // Action-specific properties overwrite base properties when their keys
                            // collide.
                            baseProperties[kvp.Key] = kvp.Value;
                        }

                        _rewriteTelemetryBatcher.Enqueue(config.EventName, baseProperties);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn("Failed to queue telemetry for suggestion user action.", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Uses e?. in the message, because this catch also covers failures that happen
                // before the action was read.
                _logger.Error($"Unhandled exception in rewrite user action handler for action: {e?.SuggestionUserAction}", ex);
                QvsMessageDialog.ShowErrorDialog(
                    "An error occurred while processing your action.",
                    "Error",
                    QvsMessageDialog.Buttons.OK,
                    false,
                    this);
            }
        }
        
        /// <summary>
        /// Starts a rewrite for the requirement in the event. This is async void, so every
        /// exception must be caught inside, or it would escape to the synchronization context; the
        /// catch marks the requirement Cancelled with reason Unknown.
        /// </summary>
        private async void _rewriteControl_RewriteRequested(object sender, RewriteRequestedEventArgs e)
        {
            // Runs before any await, so the continuations after the await have a context to resume
            // on.
            GlobalSyncContext.EnsureContext();

            // At most one rewrite per host is in flight. The previous source is cancelled, so its
            // awaiting call ends, and then it is disposed before being replaced.
            if(_rewriteCancellationTokenSource != null)
            {
                try
                {
                    _rewriteCancellationTokenSource.Cancel();
                }
                finally
                {
                    _rewriteCancellationTokenSource.Dispose();
                }
            }

            // The token cancels itself after 90 seconds. CallRewriteServiceInternalAsync turns
            // that into TaskCanceledException, which the lifecycle reports as a Timeout unless the
            // reason was set to Manual.
            _rewriteCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(90));

            var analyzedReq = e?.AnalyzedRequirement;

            try
            {
                // Mark the event as handled to prevent bubbling up to parent controls
                e.Handled = true;

                _logger.Info($"Rewrite requested for requirement: {analyzedReq?.Requirement?.OfficeId}");

                // Without a rewrite service, the request is only logged, and the requirement's
                // rewrite state is left unchanged.
                if (_rewriteService != null)
                {
                    await ExecuteRewriteLifecycleAsync(analyzedReq, _rewriteCancellationTokenSource.Token);
                }
                else
                {
                    _logger.Warn("RewriteService is not available");
                }

            }
            catch (Exception ex)
            {
                _logger.Error($"Unhandled exception in rewrite request handler for requirement: {analyzedReq?.Requirement?.OfficeId}", ex);
                // Only reached for exceptions that escape ExecuteRewriteLifecycleAsync's own
                // catches.
                if (analyzedReq != null)
                {
                    analyzedReq.RewriteOutcome = RewriteOutcome.Cancelled;
                    analyzedReq.RewriteRequestFailureReason = RewriteRequestFailureReason.Unknown;
                }
            }
        }

        /// <summary>
        /// Writes the suggestion text over the requirement identified by its OfficeId, then raises
        /// SuggestedRequirementUsed. It relies on both the requirement and the suggestion being
        /// non-null.
        /// </summary>
        private void _useSuggestion(AnalyzedRequirement analyzedRequirement, SuggestedRequirement suggestion)
        {

            _textReplacer.ReplaceText(analyzedRequirement.Requirement.OfficeId, suggestion.Requirement);

            // Notify parent window that a suggestion has been used so it can
            // reset (green) the Save button state.
            SuggestedRequirementUsed?.Invoke(this, EventArgs.Empty);
        }

        // Wrapper method so the call can be mocked; mocking frameworks cannot natively mock async functions.
        private async Task<PostRewriteResponse> CallRewriteServiceInternalAsync(RewriteRequestPayload request, CancellationToken cancellationToken)
        {
            // The token is not passed to the request. WhenAny races the request against a delay
            // that only ends when the token is cancelled, so on cancellation the request keeps
            // running and its result is ignored.
            var rewriteTask = _rewriteService.PostRequirementRewriteAsync(request);

            // A cancelled delay finishes as a canceled task, so WhenAny returns it, and the check
            // below sees that it is not the rewrite task.
            var completed = await Task.WhenAny(rewriteTask, Task.Delay(Timeout.Infinite, cancellationToken));

            if (completed != rewriteTask)
                throw new TaskCanceledException();

            // Awaiting the finished task returns its value or rethrows its exception, for example
            // HttpRequestException, to the lifecycle's catch blocks.
            return await rewriteTask;
        }

        // Rewrite 2.0 methods
        private void SubscribeToRequirementExpansions()
        {
            // Both steps are needed: the loop covers requirements that already exist, and
            // CollectionChanged covers requirements added later.
            var results = _analysisResultManager.AnalysisResults.AnalyzedRequirements;
            results.CollectionChanged += AnalyzedRequirements_CollectionChanged;
            foreach (var req in results)
            {
                req.PropertyChanged += AnalyzedRequirement_ExpansionChanged;
            }
        }
        private void UnsubscribeFromRequirementExpansions()
        {
            // Guards Dispose before Setup, when no manager has been stored.
            if (_analysisResultManager == null) return;

            var results = _analysisResultManager.AnalysisResults.AnalyzedRequirements;
            results.CollectionChanged -= AnalyzedRequirements_CollectionChanged;
            foreach (var req in results)
            {
                req.PropertyChanged -= AnalyzedRequirement_ExpansionChanged;
            }
        }
        /// <summary>
        /// Keeps the per-item PropertyChanged subscriptions in step with the collection: removed
        /// items are unhooked and added items are hooked.
        /// </summary>
        private void AnalyzedRequirements_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (AnalyzedRequirement req in e.OldItems)
                {
                    req.PropertyChanged -= AnalyzedRequirement_ExpansionChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (AnalyzedRequirement req in e.NewItems)
                {
                    req.PropertyChanged += AnalyzedRequirement_ExpansionChanged;
                }
            }
        }

        /// <summary>
        /// Only a transition to expanded sends "requirementExpanded"; collapsing and other property
        /// changes are ignored.
        /// </summary>
        private void AnalyzedRequirement_ExpansionChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AnalyzedRequirement.IsExpanded) &&
                sender is AnalyzedRequirement req &&
                req.IsExpanded)
            {
                EnqueueRewriteFunnelEvent("requirementExpanded", req);
            }
        }

        /// <summary>
        /// Builds the property bag for a funnel event. requirementId falls back to an empty string,
        /// the optional callback adds event-specific keys, and session identifiers are appended
        /// last. Without a batcher it does nothing, and any failure is only logged.
        /// </summary>
        private void EnqueueRewriteFunnelEvent(string eventName, AnalyzedRequirement analyzedRequirement, Action<IDictionary<string, string>> addDetails = null)
        {
            if (_rewriteTelemetryBatcher == null) return;
            try
            {
                var properties = new Dictionary<string, string>
                {
                    { "requirementId", analyzedRequirement?.Requirement?.OfficeId ?? string.Empty },
                };

                addDetails?.Invoke(properties);
                TelemetryManager.AddCurrentSessionIdentifiers(properties);
                _rewriteTelemetryBatcher.Enqueue(eventName, properties);
            }
            catch (Exception ex)
            {
                _logger.Warn("There was a problem tracking rewrite funnel telemetry ", ex);
            }
        }

        /// <summary>
        /// Runs one rewrite request and maps every result (success, empty, server failure, null
        /// response, timeout, manual cancel, network error, other) onto RewriteOutcome and
        /// RewriteRequestFailureReason. It always clears IsRewriteInProgress and queues
        /// "rewriteRequestCompleted". A null requirement returns before any state changes.
        /// </summary>
        private async Task ExecuteRewriteLifecycleAsync(AnalyzedRequirement analyzedRequirement, CancellationToken cancellationToken)
        {
            if (analyzedRequirement == null) return;

            var sw = Stopwatch.StartNew();
            try
            {
                // The progress and outcome flags are reset before the await, so the UI shows the
                // request as running and no stale failure is left from an earlier attempt.
                analyzedRequirement.IsRewriteInProgress = true;
                analyzedRequirement.RewriteOutcome = RewriteOutcome.NotEvaluated;
                analyzedRequirement.RewriteRequestFailureReason = RewriteRequestFailureReason.None;
                analyzedRequirement.IsSelected = true;

                // The request uses the currently selected configuration and the rewrite style
                // chosen in the view model, so both must be set.
                var rewriteRequest = new RewriteRequestPayload
                {
                    Requirement = analyzedRequirement.RequirementText,
                    ConfigurationId = _configurationManager.SelectedConfiguration.ConfigurationId,
                    RewriteStyle = _qualityAnalysisResultViewModel.SelectedRewriteStyle.RewriteStyle,
                };

                _logger.Info($"Calling rewrite service for requirement: {analyzedRequirement.Requirement.OfficeId}");
                var rewriteResponse = await CallRewriteServiceInternalAsync(rewriteRequest, cancellationToken);

                // The elapsed time covers only the request. It is formatted with "F2" and the
                // invariant culture, so 3.456 seconds become "3.46" whatever the user's locale.
                sw.Stop();
                var elapsedTime = sw.Elapsed.TotalSeconds;

                // A null response counts as a failure with reason Unknown, and stale suggestions
                // are cleared.
                if (rewriteResponse == null)
                {
                    _logger.Warn($"Rewrite service returned a null response for requirement {analyzedRequirement.Requirement.OfficeId}");
                    analyzedRequirement.RewriteRequestFailureReason = RewriteRequestFailureReason.Unknown;
                    analyzedRequirement.RewriteOutcome = RewriteOutcome.RequestFailed;
                    analyzedRequirement.ClearSuggestedRewrites();
                    return;
                }

                // A response that reports IsSuccess=false is recorded as a ServerError.
                if (!rewriteResponse.IsSuccess)
                {
                    _logger.Warn($"Rewrite service indicated failure (IsSuccess=false) for requirement {analyzedRequirement.Requirement.OfficeId}");
                    analyzedRequirement.RewriteRequestFailureReason = RewriteRequestFailureReason.ServerError;
                    analyzedRequirement.RewriteOutcome = RewriteOutcome.RequestFailed;
                    analyzedRequirement.ClearSuggestedRewrites();
                    return;
                }

                // Suggestions are used only when Value is present, RewriteSuccessful is true and
                // the list is non-empty. This branch sets no RewriteOutcome itself; it stores the
                // operation id, the elapsed time and the suggestions.
                var hasSuggestions = rewriteResponse.Value?.RewriteSuccessful ?? false;
                if (hasSuggestions && rewriteResponse.Value.SuggestedRequirements.Any())
                {
                    _logger.Info($"Received {rewriteResponse.Value.SuggestedRequirements.Count} rewrite suggestions");
                    analyzedRequirement.RewriteOperationId = rewriteResponse.Value.RewriteOperationId;
                    analyzedRequirement.RewriteElapsedTime = elapsedTime.ToString("F2", CultureInfo.InvariantCulture);
                    analyzedRequirement.SetSuggestedRewrites(rewriteResponse.Value.SuggestedRequirements);
                }
                else
                {
                    // A successful call that produced no usable suggestions is marked Cancelled.
                    // The operation id is kept when Value exists, so telemetry can still refer to
                    // it.
                    _logger.Info($"Rewrite did not succeed for requirement {analyzedRequirement.Requirement.OfficeId}");
                    analyzedRequirement.RewriteOutcome = RewriteOutcome.Cancelled;
                    analyzedRequirement.RewriteOperationId = rewriteResponse.Value?.RewriteOperationId;
                    analyzedRequirement.RewriteElapsedTime = elapsedTime.ToString("F2", CultureInfo.InvariantCulture);
                    analyzedRequirement.ClearSuggestedRewrites();
                }
            }
            catch (TaskCanceledException)
            {
                // The shared _rewriteCancelltationReason separates a manual cancel (a view-model
                // change) from the 90-second timeout, which is recorded as a failure.
                sw.Stop();
                analyzedRequirement.ClearSuggestedRewrites();

                if (_rewriteCancelltationReason == BrataTo.Common.Utils.CancellationReason.Manual)
                {
                    analyzedRequirement.RewriteOutcome = RewriteOutcome.Cancelled;
                }
                else
                {
                    analyzedRequirement.RewriteRequestFailureReason = RewriteRequestFailureReason.Timeout;
                    analyzedRequirement.RewriteOutcome = RewriteOutcome.RequestFailed;
                }
            }
            catch (HttpRequestException)
            {
                // HTTP failures from the service are recorded as NetworkError.
                sw.Stop();
                analyzedRequirement.ClearSuggestedRewrites();
                analyzedRequirement.RewriteRequestFailureReason = RewriteRequestFailureReason.NetworkError;
                analyzedRequirement.RewriteOutcome = RewriteOutcome.RequestFailed;
            }
            catch (Exception ex)
            {
                // Any other exception is logged and recorded as Unknown.
                sw.Stop();
                analyzedRequirement.ClearSuggestedRewrites();
                analyzedRequirement.RewriteRequestFailureReason = RewriteRequestFailureReason.Unknown;
                analyzedRequirement.RewriteOutcome = RewriteOutcome.RequestFailed;
                _logger.Error($"Failed to generate rewrites for requirement {analyzedRequirement.Requirement.OfficeId}", ex);
            }
            finally
            {
                // Runs on every path, including early returns, so the in-progress flag is always
                // cleared.
                analyzedRequirement.IsRewriteInProgress = false;

                var failureReason = analyzedRequirement.RewriteRequestFailureReason;
                var wasCancellationRequest = _rewriteCancelltationReason == CancellationReason.Manual;

                var suggestionCount = analyzedRequirement.SuggestedRewrites?.Count ?? 0;
                // Precedence: a manual cancel gives "Cancelled"; otherwise any failure reason
                // gives "Failed"; otherwise more than zero suggestions give "Improved", else
                // "NotImproved". For example, a timeout sets the reason to Timeout and yields
                // "Failed".
                var outcome = wasCancellationRequest
                    ? "Cancelled"
                    : failureReason != RewriteRequestFailureReason.None
                        ? "Failed"
                        : suggestionCount > 0
                            ? "Improved"
                            : "NotImproved";

                // The trigger is "auto" or "manual" from RewriteAutoTriggered; the failure reason
                // and suggestion count are captured before the callback runs.
                EnqueueRewriteFunnelEvent("rewriteRequestCompleted", analyzedRequirement, props =>
                {
                    props["trigger"] = analyzedRequirement.RewriteAutoTriggered ? "auto" : "manual";
                    props["outcome"] = outcome;
                    props["failureReason"] = failureReason.ToString();
                    props["suggestionCount"] = suggestionCount.ToString();
                    props["rewriteOperationId"] = analyzedRequirement.RewriteOperationId ?? string.Empty;
                });

                // The reason is shared across requests, so it is reset here; otherwise the next
                // request could be reported as manually cancelled.
                _rewriteCancelltationReason = CancellationReason.None;
            }
        }

        /// <summary>
        /// Common properties for each suggestion-action event. Blank original text becomes "empty",
        /// null suggestion texts become "Unknown" inside a JSON array (for example ["text",
        /// "Unknown"]), scores are serialized as JSON, and the operation id falls back to
        /// "unknown". Session identifiers are added last.
        /// </summary>
        private Dictionary<string, string> GetBaseTelemetryProperties(
            AnalyzedRequirement analyzedRequirement,
            IReadOnlyList<SuggestedRequirement> suggestions,
            SuggestionUserActionType suggestionUserActionType)
        {

            var originalText = analyzedRequirement.RequirementText ?? string.Empty;
            var rewriteOperationId = analyzedRequirement.RewriteOperationId;
            var score = analyzedRequirement.Score;
            var properties = new Dictionary<string, string>
            {
                { "requirementId", analyzedRequirement.Requirement?.OfficeId ?? string.Empty },
                { "originalText", string.IsNullOrWhiteSpace(originalText) ? "empty" : originalText},
                { "originalScore", score.ToString(CultureInfo.InvariantCulture) },
                { "suggestedTexts", JsonSerializer.Serialize(suggestions.Select(s => s.Requirement ?? "Unknown").ToList()) },
                { "suggestedScores", JsonSerializer.Serialize(suggestions.Select(s => s.Score).ToList()) },
                { "elapsedTime", analyzedRequirement.RewriteElapsedTime },
                { "rewriteOperationId", rewriteOperationId ?? "unknown" },
                { "application", _officeAppType.ToString() }
            };

            TelemetryManager.AddCurrentSessionIdentifiers(properties);

            return properties;
        }

        /// <summary>
        /// Extra properties for each action. A missing or out-of-range index reports "unknown"; for
        /// example, index 2 with 2 suggestions gives "unknown" for the selected suggestion.
        /// DeclineRewrite and unknown actions add nothing.
        /// </summary>
        private static Dictionary<string, string> SuggestionActionTypeToProperties(
            SuggestionUserActionType actionType,
            List<SuggestedRequirement> suggestions,
            int? suggestionIndex = null,
            string copiedText = null)
        {
            var properties = new Dictionary<string, string>();

            switch (actionType)
            {
                case SuggestionUserActionType.UseSuggestion:
                    return new Dictionary<string, string>
                    {
                         { "selectedIndex", suggestionIndex.HasValue ? suggestionIndex.Value.ToString() : "unknown" },
                         { "selectedSuggestion", suggestionIndex.HasValue && suggestionIndex.Value >= 0 && suggestionIndex.Value < suggestions.Count ? suggestions[suggestionIndex.Value].Requirement ?? "unknown" : "unknown" }
                    };
                case SuggestionUserActionType.CopyAll:
                    return new Dictionary<string, string>
                    {
                         { "copyType", "all" }
                    };
                case SuggestionUserActionType.CopySingle:
                    return new Dictionary<string, string>
                    {
                         { "copyType", "single" },
                         { "selectedIndex", suggestionIndex.HasValue ? suggestionIndex.Value.ToString() : "unknown" },
                         { "selectedSuggestion", suggestionIndex.HasValue && suggestionIndex.Value >= 0 && suggestionIndex.Value < suggestions.Count ? suggestions[suggestionIndex.Value].Requirement ?? "unknown" : "unknown" }
                    };
                    // For partial copies, copySuccess carries the copied text itself, or "failure"
                    // when nothing was captured.
                    case SuggestionUserActionType.CopyPartial:
                    // Partial copy implies text was copied; include flag copySuccess which indicates copy succeeded (copiedText captured)
                    return new Dictionary<string, string>
                    {
                        { "copyType", "partial" },
                        { "copySuccess", !string.IsNullOrEmpty(copiedText) ? copiedText : "failure" }
                    };
                case SuggestionUserActionType.DeclineRewrite:
                    return new Dictionary<string, string>();
                default:
                     return properties;
            }
        }

        /// <summary>
        /// Maps each action to its telemetry event name; an unrecognised action gets a generic name
        /// instead of throwing.
        /// </summary>
        private static string SuggestionActionTypeToTelemetryEventName(SuggestionUserActionType actionType)
        {
            switch (actionType)
            {
                case SuggestionUserActionType.UseSuggestion:
                    return "rewriteSuggestionPlaced";
                case SuggestionUserActionType.DeclineRewrite:
                    return "rewriteSuggestionDeclined";
                case SuggestionUserActionType.CopySingle:
                    return "rewriteSuggestionCopied";
                case SuggestionUserActionType.CopyAll:
                    return "rewriteSuggestionCopiedAll";
                case SuggestionUserActionType.CopyPartial:
                    return "rewriteSuggestionCopiedPartial";
                default:
                    return "unknownSuggestionUserAction";
            }
        }

        /// <summary>
        /// Pairs the event name with the action's extra properties, both computed from the same
        /// possibly reclassified action, so the two always agree.
        /// </summary>
        private class SuggestionTelemetryConfig
        {
            public string EventName { get; set; }
            public Dictionary<string, string> AdditionalProperties { get; set; }
            public SuggestionTelemetryConfig(SuggestionUserActionType suggestionUserActionType,
                List<SuggestedRequirement> suggestions,
                int? suggestionIndex = null,
                string copiedText = null)
            {

                var actionType = suggestionUserActionType;

                // With exactly one suggestion, copying that one copies everything, so the event is
                // sent as "rewriteSuggestionCopiedAll" with copyType "all" and no index.
                if (suggestionUserActionType == SuggestionUserActionType.CopySingle && suggestions.Count == 1)
                {
                    //In this case we don't want to call this a "copy all" event
                    actionType = SuggestionUserActionType.CopyAll;
                }

                EventName = SuggestionActionTypeToTelemetryEventName(actionType);
                AdditionalProperties = SuggestionActionTypeToProperties(actionType, suggestions, suggestionIndex, copiedText);
            }

        }

        /// <summary>
        /// Adds one zero-count counter per known problem type except the excluded ones. Setup calls
        /// it once, and calling it again would add duplicate counters.
        /// </summary>
        public void PopulateProbTypeCounters()
        {
            foreach (ProblemTypeDetails det in ProblemTypeDetails.Values.ToList())
            {
                if (!EXCLUDED_FILTERS.Contains(det))
                    _qualityAnalysisResultViewModel.ProblemTypeInstanceCounters.Add(new ProblemTypeInstanceCounter(det.TypeIdentifer));
            }
        }

        /// <summary>
        /// Adds each problem to the counter of its type, and adds at most 1 per requirement to
        /// TemplateSectionPresent however many template problems it has. The counts are reset
        /// first, so a rerun does not add to the previous run's counts.
        /// </summary>
        public void UpdateProblemTypeCounters()
        {
            try
            {
                // Counts are reset in place; the counter objects stay the same, so existing
                // bindings keep working.
                foreach (ProblemTypeInstanceCounter counter in _qualityAnalysisResultViewModel.ProblemTypeInstanceCounters) counter.Count = 0;
                foreach (AnalyzedRequirement ar in _analysisResultManager.AnalysisResults.AnalyzedRequirements)
                {
                    foreach (Problem problem in ar.Problems)
                    {
                        _qualityAnalysisResultViewModel.ProblemTypeInstanceCounters.FirstOrDefault(c => c.Type == problem.Type).Count++;
                    }
                    if (ar.TemplateAnalysisResult != null && ar.TemplateAnalysisResult.Problems.Any())
                    {
                        _qualityAnalysisResultViewModel.ProblemTypeInstanceCounters.FirstOrDefault(c => c.Type == ProblemTypeIdentifier.TemplateSection).Count++;
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception, the counts stay as far as the loop got before handing the
                // exception to DebugHelper.
                DebugHelper.HandleUnknownException(ex, _logger, "UpdateProblemTypeCounters");
            }
        }

        /// <summary>
        /// Takes one off the counter of each problem's type. HandleRequirementsRemoved calls it
        /// after a document-side removal.
        /// </summary>
        public void UpdateProbTypeCountOnReqRemoval(AnalyzedRequirement analyzedRequirement)
        {
            try
            {
                foreach (Problem problem in analyzedRequirement.Problems)
                {
                    _qualityAnalysisResultViewModel.ProblemTypeInstanceCounters.FirstOrDefault(c => c.Type == problem.Type).Count--;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, "UpdateProbTypeCountOnReqRemoval");
            }
        }

        private void SetLastAnalyzedDateTime(DateTime timeOfAnalysis)
        {
            this._lastAnalyzedDateTime = timeOfAnalysis;
        }

        /// <summary>
        /// Complete results refresh each bound requirement's sort priority before display.
        /// Analyzing throws, and any other status shows the error control.
        /// </summary>
        public void ShowAnalysisResults(AnalysisResults analysisResults)
        {
            // Set before the status check, so the view is marked current even on the error path.
            _qualityAnalysisResultView.AnalysisIsCurrent = true;

            if (analysisResults.QualityProgressStatus == ProgressStatus.Complete)
            {
                foreach (AnalyzedRequirement req in analysisResults.AnalyzedRequirements)
                {
                    // The document model's copy is looked up by OfficeId, so every analyzed
                    // requirement is expected to exist in it.
                    DocumentRequirement boundReq = _qvsRequirementsModel.GetRequirement(req.Requirement.OfficeId);
                    // Used for sorting - Updated as Requirements change (i.e. Text and/or Score).
                    boundReq.UpdateSortPriority();
                }
                ShowResults(analysisResults);
            }
            else if (analysisResults.QualityProgressStatus == ProgressStatus.Analyzing)
            {
                // Results should only arrive here once analysis has finished, so Analyzing is
                // treated as a caller error.
                throw new InvalidOperationException("Should not still be analyzing.");
            }
            else
            {
                SetErrorState();
            }
        }
        /// <summary>
        /// Shows or hides the error control; the cancelled control is hidden either way.
        /// </summary>
        private void SetErrorState(bool error)
        {
            analysisErrorControl.Visible = error;
            analysisCancelledControl.Visible = false;
        }

        /// <summary>
        /// Removal from the list goes through the confirmation flow in HandleRemoveButtonClicked.
        /// </summary>
        private void _analysisList_RequirementRemoved(object sender, AnalyzedRequirementEventArgs e)
        {
            var analyzedRequirement = e.AnalyzedRequirement;
            HandleRemoveButtonClicked(analyzedRequirement);
        }

        /// <summary>
        /// _viewCount is set before the counters are recomputed, so both reflect the same results.
        /// The score, bin, warning and alert values are then copied onto the view.
        /// </summary>
        private void ShowResults(AnalysisResults analysisResults)
        {
            SetErrorState(false);
            SetLastAnalyzedDateTime(analysisResults.TimeOfAnalysis);
            _viewCount = analysisResults.AnalyzedRequirements.Count;
            UpdateProblemTypeCounters();
            _qualityAnalysisResultView.OverallScore = analysisResults.OverallScore;
            _qualityAnalysisResultView.OverallScoreBinIndex = analysisResults.OverallScoreBinIndex;
            _qualityAnalysisResultView.OverallScoreDisplay = analysisResults.OverallScoreDisplay;
            _qualityAnalysisResultView.WarningCount = analysisResults.WarningCount;
            _qualityAnalysisResultView.AlertCount = analysisResults.AlertCount;

        }

        /// <summary>
        /// Selecting a template result clears highlighting. BeginInvoke on this thread's dispatcher
        /// defers that until the current event handling has finished.
        /// </summary>
        private void _analysisList_TemplateResultSelected(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Action action = () => {
                _highlighting.ClearHighlighting();
            };

            Dispatcher.CurrentDispatcher.BeginInvoke(action);
        }

        /// <summary>
        /// The document selection changes at once, while the highlight is queued, so highlighting
        /// is applied after the selection. A null span clears highlighting instead.
        /// </summary>
        private void _alertList_EarsComponentSelected(object sender, SinglePhraseEventArgs e)
        {
            e.Handled = true;
            string id = e.RequirementId;
            Span span = e.Span;
            Action action = () => {
                if (span is null)
                {
                    _highlighting.ClearHighlighting();
                }
                else
                {
                    ExecuteEarsSectionHighlightingCommand(span, id);
                }
            };

            Dispatcher.CurrentDispatcher.BeginInvoke(action);
            _selectionProvider.SelectRequirement(id);
        }

        /// <summary>
        /// Uses the same deferred pattern as EARS selection, but highlights with the glossary
        /// color.
        /// </summary>
        private void _analysisList_GlossaryTermSelected(object sender, SinglePhraseEventArgs e)
        {
            e.Handled = true;
            string id = e.RequirementId;
            Span span = e.Span;
            Action action = () => {
                if (span is null)
                {
                    _highlighting.ClearHighlighting();
                }
                else
                {
                    ExecuteGlossaryTermHighlightingCommand(span, id);
                }
            };

            Dispatcher.CurrentDispatcher.BeginInvoke(action);
            _selectionProvider.SelectRequirement(id);
        }

        /// <summary>
        /// Highlights all of the requirement's problems and glossary terms. The selection is pushed
        /// to the document only when this event did not come from a document selection being
        /// mirrored.
        /// </summary>
        private void _alertList_RequirementSelected(object sender, AnalyzedRequirementEventArgs e)
        {
            e.Handled = true;
            AnalyzedRequirement analyzedReq = e.AnalyzedRequirement;
            Action action = () => {
                ExecuteAnalyzedRequirementHighlightingCommand(analyzedReq);
            };

            Dispatcher.CurrentDispatcher.BeginInvoke(action);
            if (!_selectionReflectionLock)
            {
                _selectionProvider.SelectRequirement(analyzedReq.Requirement.OfficeId);
            }
        }

        /// <summary>
        /// Highlights only the chosen problem's trigger words in the requirement identified by id.
        /// </summary>
        private void _alertList_ProblemSelected(object sender, ProblemSelectedEventArgs e)
        {
            e.Handled = true;
            string id = e.RequirementId;
            Problem problem = e.Problem;
            Action action = () =>
            {
                ExecuteProblemHighlightingCommand(problem, id);
            };

            Dispatcher.CurrentDispatcher.BeginInvoke(action);
            _selectionProvider.SelectRequirement(id);
        }

        /// <summary>
        /// When the confirmation setting is on, a removal only goes ahead if the dialog returns
        /// true; a null or false result leaves the requirement in place.
        /// </summary>
        private void HandleRemoveButtonClicked(AnalyzedRequirement analyzedRequirement)
        {
            if (SystemSettings.Default.ShowRemoveReqMsgDialog)
            {
                bool? confirm = ConfirmRemoveWindow.ShowModal(this);
                if (confirm.GetValueOrDefault())
                {
                    BrataTo.Core.GlobalSyncContext.EnsureContext();
                    // Only remove the requirement if the user explicitly confirms
                    RemoveRequirement(analyzedRequirement);
                }
            }
            else
            {
                // If the dialog is disabled, proceed with removal without confirmation
                RemoveRequirement(analyzedRequirement);
            }
        }

        /// <summary>
        /// Removes the requirement from the list, adjusts the counters, erases its document marks
        /// and invalidates the score display. RemoveRequirementException is shown to the user;
        /// other exceptions go to DebugHelper.
        /// </summary>
        private void RemoveRequirement(AnalyzedRequirement analyzedRequirement)
        {
            try
            {
                // Track state prior to any removal actions
                var totalRequirementsPrior = _analysisResultManager.AnalysisResults.Requirements.Count.ToString();
                var overAllScorePrior = _analysisResultManager.AnalysisResults.OverallScore.ToString();
                var warningCountPrior = _analysisResultManager.AnalysisResults.WarningCount.ToString();

                // Counters and _viewCount change only if the requirement was actually in the list.
                // The template counter drops by one at most, matching how
                // UpdateProblemTypeCounters counts it.
                if (_qualityAnalysisResultViewModel.AnalyzedRequirements.Remove(analyzedRequirement))
                {
                    _viewCount--;
                    foreach (Problem prob in analyzedRequirement.Problems)
                    {
                        ProblemTypeInstanceCounter ptItemCounter = _qualityAnalysisResultViewModel.ProblemTypeInstanceCounters.FirstOrDefault(c => c.Type == prob.Type);
                        ptItemCounter.Count--;
                    }
                    if (analyzedRequirement.TemplateAnalysisResult != null && analyzedRequirement.TemplateAnalysisResult.Problems.Any())
                    {
                        ProblemTypeInstanceCounter ptItemCounter = _qualityAnalysisResultViewModel.ProblemTypeInstanceCounters.FirstOrDefault(c => c.Type == ProblemTypeIdentifier.TemplateSection);
                        ptItemCounter.Count--;
                    }
                }
                // Marks are erased even if the list no longer contained the requirement.
                _markingEraser.EraseMarksById(new string[] { analyzedRequirement.Requirement.OfficeId });
                // The overall score no longer matches the shown list, so the view is marked out of
                // date, with score 0 and bin index -1.
                _qualityAnalysisResultView.AnalysisIsCurrent = false;
                _qualityAnalysisResultView.OverallScore = 0;
                _qualityAnalysisResultView.OverallScoreBinIndex = -1;

                TrackRemoveTelemetry(totalRequirementsPrior,overAllScorePrior, warningCountPrior, nameof(QualityAnalysisResultViewHost));

            }
            catch (RemoveRequirementException ex)
            {
                QvsMessageDialog.ShowInfoDialog(ex.Message, Resources.BrataToRemoveMarks, QvsMessageDialog.Buttons.OK, this);
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, "RemoveRequirement");
            }

        }

        /// <summary>
        /// Handles removals made in the document. Each requirement is matched by OfficeId against
        /// the analyzed results; unmatched ones are ignored, and matched ones are removed and
        /// decrement the counts. The score display is invalidated even when nothing matched.
        /// </summary>
        private void HandleRequirementsRemoved(IEnumerable<Requirement> requirements) {
            try
            {
                foreach (Requirement req in requirements)
                {
                    AnalyzedRequirement analyzedReq = _analysisResultManager.AnalysisResults.AnalyzedRequirements.Where(ar => ar.Requirement.OfficeId == req.OfficeId).FirstOrDefault();
                    if (analyzedReq != null)
                    {
                        _viewCount--;
                        _analysisResultManager.AnalysisResults.RemoveRequirement(req.OfficeId);
                        UpdateProbTypeCountOnReqRemoval(analyzedReq);
                    }
                }
                _qualityAnalysisResultView.AnalysisIsCurrent = false;
                _qualityAnalysisResultView.OverallScore = 0;
                _qualityAnalysisResultView.OverallScoreBinIndex = -1;
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, "HandleRequirementsRemoved");
            }
        }

        /// <summary>
        /// Shortcut that shows the error control.
        /// </summary>
        private void SetErrorState() {
            SetErrorState(true);
        }

        /// <summary>
        /// Groups trigger-word spans by their problem's highlight color, merging problems that
        /// share a color. For example, two problems with the same color and 2 and 1 spans give one
        /// entry of 3 spans. Glossary spans follow under the glossary color. Nothing is highlighted
        /// while the control is hidden.
        /// </summary>
        public void ExecuteAnalyzedRequirementHighlightingCommand(AnalyzedRequirement analyzedRequirement) {
            if (!this.Visible)
            {
                return;
            }
            Dictionary<Color, IReadOnlyList<Span>> highlightSpans = new();

            foreach (var problem in analyzedRequirement.Problems)
            {
                IReadOnlyList<Span> spans = (problem.TriggerWords.Select(triggerWord => triggerWord.Span)).ToList();
                if (highlightSpans.TryGetValue(problem.ProblemData.HighlightColor, out IReadOnlyList<Span> oldSpans))
                {
                    List<Span> newSpans = oldSpans.ToList();
                    newSpans.AddRange(spans);
                    highlightSpans[problem.ProblemData.HighlightColor] = newSpans.AsReadOnly();
                }
                else
                {
                    highlightSpans.Add(problem.ProblemData.HighlightColor, spans);
                }
            }

            IReadOnlyList<Span> glossarySpans = (analyzedRequirement.GlossaryTerms.Select(glossaryTerm => glossaryTerm.Span)).ToList();
            highlightSpans.Add(ColorUtils.GLOSSARY_PHRASE_HIGHLIGHT, glossarySpans);
            _highlighting.HighlightTriggerWordsAndPhraseInstances(analyzedRequirement.Requirement.OfficeId, highlightSpans);
        }
        /// <summary>
        /// The color comes from the problem type's details, not from ProblemData. A problem without
        /// trigger words sends an empty map.
        /// </summary>
        private void ExecuteProblemHighlightingCommand(Problem problem, string id)
        {
            if (!this.Visible)
            {
                return;
            }
            Dictionary<Color, IReadOnlyList<Span>> highlightSpans = new();
            if (problem.TriggerWords.Any())
            {
                highlightSpans.Add(ProblemTypeDetails.GetDetailsForProblemType(problem.Type).HighlightColor, (problem.TriggerWords.Select(triggerWord => triggerWord.Span)).ToList());
            }
            _highlighting.HighlightTriggerWordsAndPhraseInstances(id, highlightSpans);
        }

        private void ExecuteEarsSectionHighlightingCommand(Span span, string id)
        {
            // EARS components are highlighted in the TemplateSection problem color.
            Dictionary<Color, IReadOnlyList<Span>> highlightSpans = new();
            highlightSpans.Add(ProblemTypeDetails.GetDetailsForProblemType(ProblemTypeIdentifier.TemplateSection).HighlightColor, new List<Span> { span });
            _highlighting.HighlightTriggerWordsAndPhraseInstances(id, highlightSpans);
        }

        /// <summary>
        /// Highlights one glossary span in the glossary color for the requirement identified by id.
        /// </summary>
        private void ExecuteGlossaryTermHighlightingCommand(Span span, string id)
        {
            Dictionary<Color, IReadOnlyList<Span>> highlightSpans = new();
            highlightSpans.Add(ColorUtils.GLOSSARY_PHRASE_HIGHLIGHT, new List<Span> { span });
            _highlighting.HighlightTriggerWordsAndPhraseInstances(id, highlightSpans);
        }

        /// <summary>
        /// try/finally makes sure the lock is released even if updating the list selection throws,
        /// so later list selections still reach the document.
        /// </summary>
        private void RequirementsModel_RequirementsSelectionChanged(object sender, Requirement e)
        {
            _selectionReflectionLock = true;
            try
            {
                _analysisList.SelectedRequirement(e);
            }
            finally
            {
                _selectionReflectionLock = false;
            }
        }

        // When the host regains focus (e.g., after opening a new panel), force a reselection
        // of the requirement in the list so that the highlight and scroll-into-view are applied
        public void ReselectRequirement(Requirement requirement)
        {
            // Unlike RequirementsModel_RequirementsSelectionChanged, this does not set the
            // reflection lock.
            _analysisList.SelectedRequirement(requirement);
        }

        #region IQvsView implementation

        // Inherited from IDisposable.
        void IDisposable.Dispose() => Dispose();

        /// <summary>
        /// Stops expansion tracking, queues a final sentinel and disposes the batcher, then cancels
        /// and disposes any rewrite token so an awaiting lifecycle finishes.
        /// </summary>
        private void ReleaseRewriteResources()
        {
            UnsubscribeFromRequirementExpansions();

            // Flush any pending batched events on close/dispose.
            _rewriteTelemetryBatcher?.EnqueueSentinel("rewrite");
            _rewriteTelemetryBatcher?.Dispose();

            if (_rewriteCancellationTokenSource != null)
            {
                try
                {
                    _rewriteCancellationTokenSource.Cancel();
                }
                finally
                {
                    _rewriteCancellationTokenSource.Dispose();
                }
            }
        }

        #region Inherited from IQvsView.

        /// <summary>
        /// This view always reports itself as the Quality location.
        /// </summary>
        NavigationLocation IQvsView.Location => NavigationLocation.Quality;

        /// <summary>
        /// Entering the view only records navigation telemetry.
        /// </summary>
        void IQvsView.UpdateView() => TrackViewEnterTelemetry();

        void IQvsView.SetActive() {}
        void IQvsView.SetInactive() {}

        void IQvsView.HandleRequirementsUpdated(IEnumerable<DocumentRequirement> documentRequirements) { }
        void IQvsView.HandleRequirementsAdded(IEnumerable<DocumentRequirement> documentRequirements) { }
        /// <summary>
        /// Unwraps each DocumentRequirement to its Requirement before the shared removal logic
        /// runs.
        /// </summary>
        void IQvsView.HandleRequirementsRemoved(IEnumerable<DocumentRequirement> documentRequirements)
        {
            HandleRequirementsRemoved(documentRequirements.Select(r => r.Requirement).ToArray());
        }

        #endregion

        #endregion

        /// <summary>
        /// Releases rewrite resources first, then detaches the handlers that Setup attached to the
        /// selection provider and the list, before disposing the designer components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseRewriteResources();
                _selectionProvider.SelectionChanged -= RequirementsModel_RequirementsSelectionChanged;
                _analysisList.RequirementSelected -= _alertList_RequirementSelected;
                _analysisList.ProblemSelected -= _alertList_ProblemSelected;
                _analysisList.TemplateResultSelected -= _analysisList_TemplateResultSelected;
                _analysisList.EarsComponentSelected -= _alertList_EarsComponentSelected;
                _analysisList.RequirementRemoved -= _analysisList_RequirementRemoved;
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the WinForms layout: a blue-backed single-column table holds resultPanel, which
        /// stacks the ElementHost and the two status controls, all docked to fill. Layout is
        /// suspended during setup and resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.resultPanel = new System.Windows.Forms.Panel();
            this.wpfHost = new System.Windows.Forms.Integration.ElementHost();
            this.analysisCancelledControl = new AnalysisCancelledControl();
            this.analysisErrorControl = new AnalysisErrorControl();
            this.tblAnalysisResult = new System.Windows.Forms.TableLayoutPanel();
            this.resultPanel.SuspendLayout();
            this.tblAnalysisResult.SuspendLayout();
            this.SuspendLayout();
            //
            // resultPanel
            //
            this.resultPanel.Controls.Add(this.wpfHost);
            this.resultPanel.Controls.Add(this.analysisCancelledControl);
            this.resultPanel.Controls.Add(this.analysisErrorControl);
            this.resultPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.resultPanel.Location = new System.Drawing.Point(0, 0);
            this.resultPanel.Margin = new System.Windows.Forms.Padding(0);
            this.resultPanel.Name = "resultPanel";
            this.resultPanel.Size = new System.Drawing.Size(1563, 238);
            this.resultPanel.TabIndex = 7;
            //
            // wpfHost
            //
            this.wpfHost.AutoSize = true;
            this.wpfHost.BackColor = Color.White;
            this.wpfHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wpfHost.Location = new System.Drawing.Point(0, 0);
            this.wpfHost.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this.wpfHost.Name = "wpfHost";
            this.wpfHost.Size = new System.Drawing.Size(1563, 238);
            this.wpfHost.TabIndex = 0;
            this.wpfHost.Text = "elementHost1";
            this.wpfHost.Child = null;
            //
            // analysisCancelledControl
            //
            this.analysisCancelledControl.AnalysisType = "Quality";
            this.analysisCancelledControl.BackColor = Color.White;
            this.analysisCancelledControl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.analysisCancelledControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.analysisCancelledControl.Location = new System.Drawing.Point(0, 0);
            this.analysisCancelledControl.Margin = new System.Windows.Forms.Padding(21, 17, 21, 17);
            this.analysisCancelledControl.Name = "analysisCancelledControl";
            this.analysisCancelledControl.Size = new System.Drawing.Size(1563, 238);
            this.analysisCancelledControl.TabIndex = 19;
            //
            // analysisErrorControl
            //
            this.analysisErrorControl.AnalysisType = "Quality";
            this.analysisErrorControl.BackColor = Color.White;
            this.analysisErrorControl.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.analysisErrorControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.analysisErrorControl.ForeColor = Color.Black;
            this.analysisErrorControl.Location = new System.Drawing.Point(0, 0);
            this.analysisErrorControl.Margin = new System.Windows.Forms.Padding(21, 17, 21, 17);
            this.analysisErrorControl.Name = "analysisErrorControl";
            this.analysisErrorControl.Size = new System.Drawing.Size(1563, 238);
            this.analysisErrorControl.TabIndex = 18;
            //
            // tblAnalysisResult
            //
            this.tblAnalysisResult.AutoSize = true;
            this.tblAnalysisResult.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tblAnalysisResult.BackColor = Color.FromArgb(50, 97, 165);
            this.tblAnalysisResult.ColumnCount = 1;
            this.tblAnalysisResult.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblAnalysisResult.Controls.Add(this.resultPanel, 0, 0);
            this.tblAnalysisResult.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblAnalysisResult.Location = new System.Drawing.Point(0, 0);
            this.tblAnalysisResult.Margin = new System.Windows.Forms.Padding(0);
            this.tblAnalysisResult.Name = "tblAnalysisResult";
            this.tblAnalysisResult.RowCount = 1;
            this.tblAnalysisResult.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblAnalysisResult.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 48F));
            this.tblAnalysisResult.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 48F));
            this.tblAnalysisResult.Size = new System.Drawing.Size(1563, 238);
            this.tblAnalysisResult.TabIndex = 0;
            //
            // QualityAnalysisResultViewHost
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(16F, 31F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.tblAnalysisResult);
            this.Margin = new System.Windows.Forms.Padding(8, 7, 8, 7);
            this.Name = "QualityAnalysisResultViewHost";
            this.Size = new System.Drawing.Size(1563, 238);
            this.resultPanel.ResumeLayout(false);
            this.resultPanel.PerformLayout();
            this.tblAnalysisResult.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
