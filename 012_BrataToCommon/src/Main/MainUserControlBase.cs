/*
 * Acts as the main task-pane screen that switches between a start-up control, a marking panel and
 * a tabbed analysis panel, and forwards IQvsView calls to whichever view is active. RerunAnalysis
 * runs the included requirements through a modal AnalysisDialog and pushes the results into the
 * quality, consistency and similarity controls before showing the analysis panel.
 * RerunAnalysisOnSingleReq instead updates only the last selected requirement through
 * AnalysisResultMgr. Requirement add, update and remove notifications go to all three analysis
 * controls while the analysis panel is visible, and otherwise to the active view only; each path
 * then refreshes the analyze and snapshot buttons. Snapshots are posted through the snapshot
 * client inside a busy scope. Telemetry goes to a local client and, when a cloud telemetry service
 * is supplied, also to a batcher keyed to this document.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using log4net;
using BrataTo.Analysis;
using BrataTo.Analysis.AnalysisArtifacts;
using BrataTo.Analysis.Quality;
using BrataTo.Common.Analysis;
using BrataTo.Common.Analysis.Snapshots;
using BrataTo.Common.Analysis.SimilarityAnalysis;
using BrataTo.Common.Analysis.TermAnalysis;
using BrataTo.Common.Analysis.QualityAnalysis;
using BrataTo.Common.Configuration.Permissions;
using BrataTo.Common.Debugging;
using BrataTo.Common.Events;
using BrataTo.Common.Controls;
using BrataTo.Common.Controls.Similarity;
using BrataTo.Common.Extensions;
using BrataTo.Common.Licensing;
using BrataTo.Common.Model;
using BrataTo.Common.BrataToDocument;
using BrataTo.Common.RequirementMarking;
using BrataTo.Common.Telemetry;
using BrataTo.Common.Telemetry.Cloud;
using BrataTo.Common.Utils;
using BrataTo.Common.Properties;
using BrataTo.Controls;
using BrataTo.Core;
using BrataTo.Licensing;
using BrataTo.Platform.Navigation;
using BrataTo.Snapshots.Models;

namespace BrataTo.Common.Main {
    public sealed partial class MainUserControlBase : UserControl, IQvsView {
        /// <summary>
        /// Static, so every instance writes to the same logger.
        /// </summary>
        private static readonly log4net.ILog _logger = LogManager.GetLogger(typeof(MainUserControlBase));
        private readonly ITelemetryClient _telemetryClient = new TelemetryClient();
        /// <summary>
        /// Created only when the constructor receives a cloud telemetry service; otherwise it stays
        /// null and each cloud tracking method returns early. The designer Dispose enqueues a
        /// sentinel on it before disposing it.
        /// </summary>
        private readonly CloudTelemetryEventBatcher? _analysisTelemetryBatcher;

        /// <summary>
        /// Only StartServer, Marking and AnalysisResults are keyed here. IsScreenVisible and
        /// SetVisibleControl read it through the indexer, so they need one of those three values.
        /// </summary>
        private Dictionary<ScreenType, Control> _screenTypesControls;
        /// <summary>
        /// The three views that receive requirement notifications together while the analysis
        /// screen is visible; the order is fixed in InitializeScreenControlMappings.
        /// </summary>
        private IQvsView[] _analysisControls;
        private readonly QVSDocument _qvsDocument;
        private readonly ConfigurationManager _configurationManager;
        private readonly IMarkingControl _markingControl;
        private readonly IHighlightingService _highlighting;
        private readonly IRequirementSelectionProvider _selectionProvider;
        private readonly IRequirementTextReplacer _requirementTextReplacer;
        private readonly IMarkingEraser _markingEraser;
        private readonly ConnectionManager _connectionManager;
        private readonly BusyScopeProvider _busyScopeProvider;
        private readonly QwlService _qwlService;
        private readonly IEditModeEventPublisher? _editModeEventPublisher;
        private readonly IDocumentSaveStateService _requirementsSaveStateService;
        private readonly ISnapshotEnabledStateService _snapshotEnabledStateService;
        /// <summary>
        /// The designer text of the analyze button, including its {0} placeholder. It is captured
        /// once in SetupAnalysisResultControls and reformatted with the included count on each
        /// UpdateAnalysisButtonStates call.
        /// </summary>
        private string _initialAnalyzeBtnText;
        /// <summary>
        /// Whether the document was saved at the last analysis start. It is set in the constructor,
        /// in btnRerunAnalysis_Click and again inside RerunAnalysis.
        /// </summary>
        private bool _wasDocSavedAtAnalysisTime;
        private DocumentProperties _documentProperties;
        private readonly SnapshotClient? _snapshotClient;
        private readonly BrataTo.Rewriter.RewriteService? _rewriteService;
        private readonly OfficeAppType _officeAppType;
        private readonly CloudTelemetryService? _cloudTelemetryService;
        private readonly CloudNavigator? _cloudNavigator;
        /// <summary>
        /// Computed once from the document properties. It is reused as the focused telemetry
        /// document, as the batcher's document key and as an argument to the quality control setup.
        /// </summary>
        private readonly string _documentId;
        /// <summary>
        /// Backing field for ActiveQvsView. Assign through the property so the
        /// SetInactive/SetActive calls happen.
        /// </summary>
        private IQvsView? _activeQvsView;

        #region Telemetry
        /// <summary>
        /// Attaches a fresh CurrentControlState snapshot, so the event carries the counts that were
        /// on screen when the report was requested.
        /// </summary>
        private void TrackCreateReportTelemetry() {
            _telemetryClient.Track(TelemetryClient.TelemetryEvent.Button_Click, "CreateReport", CurrentControlState);
        }

        private void TrackResultBackTelemetry() {
            _telemetryClient.Track(TelemetryClient.TelemetryEvent.Button_Click, "AnalyzeResultsBack");
        }

        /// <summary>
        /// CurrentControlState builds a new dictionary on each read, so adding the two
        /// attempted-size keys cannot collide. Any failure is logged as a warning and not rethrown.
        /// </summary>
        private void TrackSizeChangeTelemetry(string taskPaneWidthAttempt, string taskPaneHeightAttempt) {
            try {
                Dictionary<string, string> props = CurrentControlState;
                props.Add("AttemptedWidth", taskPaneWidthAttempt);
                props.Add("AttemptedHeight", taskPaneHeightAttempt);
                _telemetryClient.Track(TelemetryClient.TelemetryEvent.Resize, "AddIn", props);
            } catch (Exception ex) {
                _logger.Warn("There was a problem tracking telemetry ", ex);
            }
        }

        /// <summary>
        /// Builds a new dictionary on every get, so callers may add keys to it. Each value comes
        /// from a null-conditional chain: if AnalysisResults is null, every entry is stored as a
        /// null string rather than being left out. If building the dictionary throws, an empty
        /// dictionary is returned instead.
        /// </summary>
        private Dictionary<string, string> CurrentControlState {
            get {
                try {
                    Dictionary<string, string> controlState = new Dictionary<string, string> {
                        ["RequirementsTotalCount"] = AnalysisResultMgr?.AnalysisResults?.Requirements?.Count.ToString(),
                        ["OverallScore"] = AnalysisResultMgr?.AnalysisResults?.OverallScore.ToString(),
                        ["WarningCount"] = AnalysisResultMgr?.AnalysisResults?.WarningCount.ToString(),
                        ["TermCount"] = AnalysisResultMgr?.AnalysisResults?.Terms?.Count.ToString(),
                        ["UnitCount"] = AnalysisResultMgr?.AnalysisResults?.FoundUnits?.Count.ToString(),
                        ["SimilarityCount"] = AnalysisResultMgr?.AnalysisResults?.RequirementsSimilairities?.Count.ToString(),
                        ["ExclusionPrefixedUsedCount"] = AnalysisResultMgr?.AnalysisResults?.ExclusionPrefixesUsed?.Count.ToString(),
                        ["SimilarityMatchingStrength"] = AnalysisResultMgr?.AnalysisResults?.CurrentSimilarityMatchingStrength.ToString(),
                        ["TermMatchingStrength"] = AnalysisResultMgr?.AnalysisResults?.CurrentTermMatchingStrength.ToString()
                    };

                    return controlState;
                } catch (Exception e) {
                    _logger.Warn("Problem Capturing State for Quality Control", e);
                    return new Dictionary<string, string>();
                }
            }
        }

        /// <summary>
        /// Extends the current-state dictionary with the pre-analysis values passed in. The keys
        /// all end in "Before", so they never clash with the CurrentControlState keys. If
        /// CurrentControlState fell back to an empty dictionary, only these keys are sent.
        /// </summary>
        private Dictionary<string, string> GetAnalyzedState(string overallScoreBefore, string warningCountBefore, string termCountBefore, string unitCountBefore, string similarityCountBefore, string exclusionPrefixedUsedCountBefore, string termMatchingStrengthBefore, string secondsToComplete) {
            var analyzedState = CurrentControlState;
            analyzedState.Add("OverallScoreBefore", overallScoreBefore);
            analyzedState.Add("WarningCountBefore", warningCountBefore);
            analyzedState.Add("TermCountBefore", termCountBefore);
            analyzedState.Add("UnitCountBefore", unitCountBefore);
            analyzedState.Add("SimilarityCountBefore", similarityCountBefore);
            analyzedState.Add("ExclusionPrefixedUsedCountBefore", exclusionPrefixedUsedCountBefore);
            // Unlike the other "Before" values, this one is read from the similarity control at
            // call time rather than passed in by the caller.
            analyzedState.Add("SimilarityMatchingStrengthBefore", requirementSimilarityControl.GetMatchingStrengthPercentThreshold().ToString());
            analyzedState.Add("TermMatchingStrengthBefore", termMatchingStrengthBefore);
            analyzedState.Add("SecondsToComplete", secondsToComplete);
            return analyzedState;
        }

        /// <summary>
        /// CallerMemberName fills in the event name, so when this is called from RerunAnalysis the
        /// analysis event is named "RerunAnalysis".
        /// </summary>
        private void TrackRerunAnalysis(string overallScoreBefore, string warningCountBefore, string termCountBefore, string unitCountBefore, string similarityCountBefore, string exclusionPrefixedUsedCountBefore, string termMatchingStrengthBefore, string time, [CallerMemberName] string callerName = "") {
            // track current conditions and previous conditions
            try {
                // The elapsed time is passed to GetAnalyzedState as its last argument and recorded
                // as SecondsToComplete.
                var analyzedState = GetAnalyzedState(overallScoreBefore, warningCountBefore, termCountBefore, unitCountBefore, similarityCountBefore, exclusionPrefixedUsedCountBefore, termMatchingStrengthBefore, time);

                _telemetryClient.Track(TelemetryClient.TelemetryEvent.Analysis, callerName, analyzedState);
            } catch (Exception e) {
                _logger.Warn("There was a problem tracking RerunAnalysis telemetry ", e);
            }
        }

        /// <summary>
        /// Same payload as TrackRerunAnalysis, but with a fixed event name. Note the parameter
        /// order differs: the elapsed seconds come first here.
        /// </summary>
        private void TrackRerunAnalysisOnSingleReqTelemetry(string secondsToComplete, string overallScoreBefore, string warningCountBefore, string termCountBefore, string unitCountBefore, string similarityCountBefore, string exclusionPrefixedUsedCountBefore, string termMatchingStrengthBefore) {
            try {
                var analyzedState = GetAnalyzedState(overallScoreBefore, warningCountBefore, termCountBefore, unitCountBefore, similarityCountBefore, exclusionPrefixedUsedCountBefore, termMatchingStrengthBefore, secondsToComplete);
                _telemetryClient.Track(TelemetryClient.TelemetryEvent.Analysis, "AnalyzeSingleRequirement", analyzedState);
            } catch (Exception e) {
                _logger.Warn("There was a problem tracking RerunAnalysisOnSingleReq telemetry ", e);
            }
        }

        /// <summary>
        /// Sends a cloud "analysisCompleted" event. Nothing is sent without a batcher or without
        /// results, and any failure is only logged.
        /// </summary>
        private void TrackAnalysisCloudTelemetry(AnalysisResults? results, double elapsedSeconds) {
            if (_analysisTelemetryBatcher == null || results == null) {
                return;
            }

            try {
                // Numbers are formatted with the invariant culture, so 2.5 seconds becomes "2.5"
                // even on a machine whose locale uses a decimal comma.
                var properties = new Dictionary<string, string> {
                    // Reporting-friendly breakdowns of volume and quality
                    ["requirementCount"] = results.AnalyzedRequirements.Count
                        .ToString(System.Globalization.CultureInfo.InvariantCulture),
                    ["elapsedSeconds"] = elapsedSeconds
                        .ToString(System.Globalization.CultureInfo.InvariantCulture),
                    ["overallScore"] = results.OverallScore
                        .ToString(System.Globalization.CultureInfo.InvariantCulture)
                };
                // A null bin list is treated as empty, so no scoreBin keys are added.
                var bins = results.ScoreBins ?? new System.Collections.Generic.List<ScoreBin>();
                // Keys are numbered from one. With three bins the keys are scoreBin1, scoreBin2
                // and scoreBin3, each holding that bin's Count.
                for (int i = 0; i < bins.Count; i++) {
                    properties[$"scoreBin{i + 1}"] = bins[i].Count
                        .ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
                // Session identifiers are added into the same dictionary just before it is queued,
                // so they travel with this event.
                BrataTo.Telemetry.TelemetryManager.AddCurrentSessionIdentifiers(properties);

                _analysisTelemetryBatcher.Enqueue("analysisCompleted", properties);
            } catch (Exception e) {
                _logger.Warn("There was a problem tracking analysis telemetry ", e);
            }
        }

        /// <summary>
        /// Same pattern as the analysis event, but with only the requirement count and overall
        /// score. CreateSnapshot calls it after the post succeeds.
        /// </summary>
        private void TrackSnapshotCreatedTelemetry(AnalysisResults? results) {
            if (_analysisTelemetryBatcher == null || results == null) {
                return;
            }

            try {
                var properties = new Dictionary<string, string> {
                    ["requirementCount"] = results.AnalyzedRequirements.Count
                        .ToString(System.Globalization.CultureInfo.InvariantCulture),
                    ["overallScore"] = results.OverallScore
                        .ToString(System.Globalization.CultureInfo.InvariantCulture)
                };
                BrataTo.Telemetry.TelemetryManager.AddCurrentSessionIdentifiers(properties);

                _analysisTelemetryBatcher.Enqueue("snapshotCreated", properties);
            } catch (Exception e) {
                _logger.Warn("There was a problem tracking snapshot-created telemetry ", e);
            }
        }

        /// <summary>
        /// Records that a requirement in the focused document was edited.
        /// </summary>
        private void TrackRequirementEditedTelemetry(string requirementId) {
            // Without a batcher no edit is recorded. OnRequirementEdited calls this once for each
            // edited requirement.
            if (_analysisTelemetryBatcher == null) {
                return;
            }

            try {
                // A null id is recorded as an empty string, so the event is still queued.
                var properties = new Dictionary<string, string> {
                    ["requirementId"] = requirementId ?? string.Empty
                };
                BrataTo.Telemetry.TelemetryManager.AddCurrentSessionIdentifiers(properties);

                _analysisTelemetryBatcher.Enqueue("requirementEdited", properties);
            } catch (Exception e) {
                _logger.Warn("There was a problem tracking requirement-edited telemetry ", e);
            }
        }

        #endregion
        /// <summary>
        /// The constructor subscribes to this model's Edited event, and
        /// MainUserControlBase_Disposed unsubscribes from it.
        /// </summary>
        internal IRequirementsModel QvsRequirementsModel { get; }
        public AnalysisResultManager AnalysisResultMgr { get; }
        /// <summary>
        /// The active view is the one that receives UpdateView, SetActive, SetInactive and the
        /// single-view requirement notifications.
        /// </summary>
        public IQvsView? ActiveQvsView {
            get {
                return _activeQvsView;
            }
            private set {
                // Acts only when the value changes: the old view is deactivated before the new one
                // is activated. Assigning the same view again calls neither method, and null is
                // allowed on either side.
                if (_activeQvsView != value) {
                    _activeQvsView?.SetInactive();
                    _activeQvsView = value;
                    _activeQvsView?.SetActive();
                }
            }
        }
        public IRequirementSelectionProvider SelectionProvider => _selectionProvider;

        #region Constructors

        /// <summary>
        /// These must equal the Name values that the designer gives the tab pages. GetColorForTab
        /// switches on them and throws for any other name.
        /// </summary>
        private const string QUALITY_ANALYSIS_PAGE_NAME = "qualityAnalysisPage";
        private const string CONSISTENCY_PAGE_NAME = "consistencyPage";
        private const string SIMILARITY_PAGE_NAME = "similarityPage";

        /// <summary>
        /// These colours fill the tab header and draw the page border for the matching page name in
        /// the owner-drawn tab control.
        /// </summary>
        private static readonly Color QUALITY_ANALYSIS_TAB_COLOR = ColorTranslator.FromHtml("#4489AA");
        private static readonly Color CONSISTENCY_TAB_COLOR = ColorTranslator.FromHtml("#06C4BC");
        private static readonly Color SIMILARITY_TAB_COLOR = ColorTranslator.FromHtml("#B67DE7");

        /// <summary>
        /// Owned by this control and disposed in the designer Dispose.
        /// UpdateSnapshotButtonAndHelpIconState attaches it either to the snapshot button or to the
        /// help icon.
        /// </summary>
        private readonly ToolTip _snapshotBtnTooltip = new ToolTip();
        /// <summary>
        /// Every required dependency is checked and causes ArgumentNullException when missing. The
        /// requirement text replacer and the trailing optional services are stored as given.
        /// </summary>
        public MainUserControlBase(QVSDocument qvsDocument, MainRibbon mainRibbon,
                                   ConfigurationManager configurationManager,
                                   ConnectionManager connectionManager,
                                   AnalysisResultManager analysisResultManager,
                                   IRequirementsModel requirementsModel,
                                   IMarkingControl markingControl,
                                   IRequirementSelectionProvider selectionProvider,
                                   IRequirementTextReplacer requirementTextReplacer,
                                   IHighlightingService highlighting,
                                   IMarkingEraser markingEraser,
                                   QwlService qwlService,
                                   BusyScopeProvider busyScopeProvider,
                                   IDocumentSaveStateService documentSaveStateService,
                                   DocumentProperties documentProperties,
                                   ISnapshotEnabledStateService snapshotEnabledStateservice,
                                   OfficeAppType officeAppType,
                                   IEditModeEventPublisher? editModeEventPublisher = null,
                                   SnapshotClient? snapshotClient = null,
                                   BrataTo.Rewriter.RewriteService? rewriteService = null,
                                   CloudTelemetryService? cloudTelemetryService = null,
                                   CloudNavigator? cloudNavigator = null) {
            _logger.Debug($"Creating {GetType()} | Thread ID=[{Thread.CurrentThread.ManagedThreadId}] " +
                              $"Name=[{Thread.CurrentThread.Name}]");
            _qvsDocument = qvsDocument ?? throw new ArgumentNullException(nameof(qvsDocument));
            _configurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
            _connectionManager = connectionManager ?? throw new ArgumentNullException(nameof(connectionManager));
            AnalysisResultMgr = analysisResultManager ?? throw new ArgumentNullException(nameof(analysisResultManager));
            QvsRequirementsModel = requirementsModel ?? throw new ArgumentNullException(nameof(requirementsModel));
            // Subscribed before the Disposed handler is attached; MainUserControlBase_Disposed
            // unsubscribes it.
            QvsRequirementsModel.Edited += OnRequirementEdited;
            Disposed += MainUserControlBase_Disposed;
            _markingControl = markingControl ?? throw new ArgumentNullException(nameof(markingControl));
            _selectionProvider = selectionProvider ?? throw new ArgumentNullException(nameof(selectionProvider));
            _highlighting = highlighting ?? throw new ArgumentNullException(nameof(highlighting));
            _markingEraser = markingEraser ?? throw new ArgumentNullException(nameof(markingEraser));
            _requirementsSaveStateService = documentSaveStateService ?? throw new ArgumentNullException(nameof(documentSaveStateService));
            _editModeEventPublisher = editModeEventPublisher;
            _qwlService = qwlService ?? throw new ArgumentNullException(nameof(qwlService));
            _busyScopeProvider = busyScopeProvider ?? throw new ArgumentNullException(nameof(busyScopeProvider));
            // Seeds the saved-state flag so it has a value before the first analysis run.
            _wasDocSavedAtAnalysisTime = _requirementsSaveStateService.IsDocumentSaved();
            _documentProperties = documentProperties ?? throw new ArgumentNullException(nameof(documentProperties));
            _snapshotEnabledStateService = snapshotEnabledStateservice ?? throw new ArgumentNullException(nameof(snapshotEnabledStateservice));
            _requirementTextReplacer = requirementTextReplacer;
            _snapshotClient = snapshotClient;
            _rewriteService = rewriteService;
            _cloudTelemetryService = cloudTelemetryService;
            _cloudNavigator = cloudNavigator;
            // The id has to exist before the batcher is created, because the batcher receives it
            // as its last argument.
            _documentId = DocumentId.Get(_documentProperties);
            BrataTo.Telemetry.TelemetryManager.SetFocusedDocument(_documentId);

            if (_cloudTelemetryService != null) {
                // The batcher's send delegate posts each payload through the cloud service; the
                // remaining arguments are passed exactly as shown.
                _analysisTelemetryBatcher = new CloudTelemetryEventBatcher(
                    async payload => { await _cloudTelemetryService.PostTelemetryAsync(payload); },
                    20,
                    null,
                    500,
                    _documentId);
            }
            _officeAppType = officeAppType;
            // Edit-mode events are optional. Without a publisher, the buttons never take part in
            // edit-mode toggling.
            if (_editModeEventPublisher != null) {
                _editModeEventPublisher.EditModeOn += EditModeOn;
                _editModeEventPublisher.EditModeOff += EditModeOff;
            }
            // The designer fields are null until this runs, so every statement below that touches
            // a control has to come after it.
            InitializeComponent();
            // Replaces the designer's fixed label text with one built from the current year.
            lblCopyright.Text = string.Format("℗ {0} SELDENO Corp", DateTime.Now.Year);
            // Suspends layout so all setup below causes one layout pass. The finally block resumes
            // layout and shows the configuration message even if setup throws.
            this.SuspendLayout();
            try {
                // Must run before SetupAnalysisResultControls, which loops over the mapped screens
                // to hide them.
                InitializeScreenControlMappings();

                SetupAnalysisResultControls();
                AddToolTips();
                AddControlEvents();
                // The marking control has to be a WinForms Control, or this cast throws
                // InvalidCastException. It fills the designer's placeholder panel.
                Control markingControlAsControl = (Control)_markingControl;
                pnlMarkingControl.Controls.Add(markingControlAsControl);
                markingControlAsControl.Dock = DockStyle.Fill;
                // Depends on _initialAnalyzeBtnText, which SetupAnalysisResultControls has just
                // captured.
                UpdateAnalysisButtonStates();

                // RerunAnalysis is passed in as the callback, so the quality view can start a full
                // reanalysis.
                qualityAnalysisResultControl.Setup(RerunAnalysis, _connectionManager, _configurationManager,
                    QvsRequirementsModel, _selectionProvider, _requirementTextReplacer,
                    _highlighting, _markingEraser, AnalysisResultMgr, _officeAppType,
                    _rewriteService, _cloudTelemetryService, _documentId);
                qualityAnalysisResultControl.SuggestedRequirementUsed += QualityAnalysisResultControl_SuggestedRequirementUsed;
                // Starts with the offline bar and hover hidden and the offline control stopped.
                HideOffline();
                Dock = DockStyle.Fill;
            } finally {
                // Shows the selected configuration's display name whether or not the setup steps
                // above succeeded.
                ConfigMessageHost.ShowMessageAsync(_configurationManager.SelectedConfiguration.ConfigurationDisplayName, this);
                this.ResumeLayout();
            }
        }

        /// <summary>
        /// An async void handler. RerunAnalysisOnSingleReq catches and reports its own exceptions,
        /// so none escape to the UI thread from here.
        /// </summary>
        private async void QualityAnalysisResultControl_SuggestedRequirementUsed(object? sender, EventArgs e) {
            await RerunAnalysisOnSingleReq();
        }

        #endregion
        public static void CloseAllOpenForms() {
            // Copies the forms into a list first, because closing a form removes it from OpenForms
            // while the loop would still be running over that collection.
            foreach (Form? form in Application.OpenForms.Cast<Form>().ToList()) {
                form?.Close();
            }
        }

        private void EditModeOn(object? sender, EventArgs e) {
            UpdateButtonsInEditMode(true);
        }
        private void EditModeOff(object? sender, EventArgs e) {
            UpdateButtonsInEditMode(false);
        }

        /// <summary>
        /// Sets all five buttons from the flag alone. The count-based rules in
        /// UpdateAnalysisButtonStates and UpdateRerunButton take effect again only when those
        /// methods next run.
        /// </summary>
        private void UpdateButtonsInEditMode(bool editModeOn) {
            btnAnalyzeRequirements.Enabled = !editModeOn;
            btnReport.Enabled = !editModeOn;
            btnAnalyzeResultsBack.Enabled = !editModeOn;
            btnReanalyzeAll.Enabled = !editModeOn;
            btnCreateSnapshot.Enabled = !editModeOn;
        }

        /// <summary>
        /// Tab tooltips show only because the designer sets ShowToolTips on the tab control.
        /// </summary>
        private void AddToolTips() {
            consistencyPage.ToolTipText = Resources.ConsistencyTabToolTipText;
            similarityPage.ToolTipText = Resources.SimilarityTabToolTipText;
            qualityAnalysisPage.ToolTipText = Resources.QualityTabToolTipText;
        }

        /// <summary>
        /// For example, with 3 included requirements the button reads "Analyze 3 Requirements" and
        /// is enabled; with 0 it reads "Analyze 0 Requirements" and is disabled. The snapshot state
        /// is refreshed as well.
        /// </summary>
        public void UpdateAnalysisButtonStates() {
            int selectedRequirementCount = QvsRequirementsModel.IncludedCount;

            btnAnalyzeRequirements.Text = _initialAnalyzeBtnText.FormatWith(selectedRequirementCount);
            btnAnalyzeRequirements.Enabled = selectedRequirementCount > 0;
            UpdateSnapshotButtonAndHelpIconState();
        }

        internal void SetSimilarityTaskPane(CustomTaskPane similarityTaskPane, RequirementSimilarityDiffControl similarityDiffControl) {
            requirementSimilarityControl.SetSimilarityTaskPane(similarityTaskPane, similarityDiffControl);
        }
        internal void SetTermDefinitionTaskPane(CustomTaskPane termDefinitionTaskPane, TermDefinitionControl termDefinitionControl) {
            consistencyControl.SetTermDefinitionTaskPane(termDefinitionTaskPane, termDefinitionControl);
        }

        /// <summary>
        /// Wires the handlers that MainUserControlBase_Disposed later detaches. The quality
        /// control's SuggestedRequirementUsed handler is wired in the constructor instead.
        /// </summary>
        private void AddControlEvents() {
            tabAnalysis.SelectedIndexChanged += tabAnalysis_SelectedIndexChanged;
            tabAnalysis.Deselected += tabAnalysis_Deselected;
            btnReanalyzeAll.Click += btnRerunAnalysis_Click;
            btnReport.Click += btnReport_Click;
            btnCreateSnapshot.Click += btnCreateSnapshot_ClickAsync;
            btnAnalyzeResultsBack.Click += btnAnalyzeResultsBack_Click;
            consistencyControl.TagChangeHandler += HandleConsistensyControlTagChange;
            consistencyControl.unitConsistencyControl.FilterSelectedOptionChanged += UnitAnalysisFilter_Change;
            consistencyControl.termConsistencyControl.FilterSelectedOptionChanged += TermAnalysisFilter_Change;
            this._offlineControl.ShowOfflinePanel += _offlineControl_ShowOfflinePanel;
            this._offlineControl.HideOfflinePanel += _offlineControl_HideOfflinePanel;
        }

        /// <summary>
        /// When a snapshot is allowed, the button is enabled, the help icon is hidden and the
        /// message goes on the button. Otherwise the button is disabled and the same tooltip shows
        /// the message on the now visible help icon.
        /// </summary>
        private void UpdateSnapshotButtonAndHelpIconState() {
            var (isEnabled, tooltipMsg) = GetSnapshotBtnEnabledStateAndTooltip();
            if (isEnabled) {
                btnCreateSnapshot.Enabled = true;
                snapshotHelpIcon.Visible = false;
                _snapshotBtnTooltip.SetToolTip(btnCreateSnapshot, tooltipMsg);
            } else {
                btnCreateSnapshot.Enabled = false;
                snapshotHelpIcon.Visible = true;
                _snapshotBtnTooltip.SetToolTip(snapshotHelpIcon, tooltipMsg);
            }
        }
        /// <summary>
        /// Both values come from the snapshot state service on every call, so the result reflects
        /// that service's current IsAnalysisStale flag.
        /// </summary>
        private (bool isEnabled, string tooltipMessage) GetSnapshotBtnEnabledStateAndTooltip() {
            var canCreateSnapshot = _snapshotEnabledStateService.CanCreateSnapshot();
            var snapshotMessage = _snapshotEnabledStateService.GetSnapshotInfoMessage();
            return (canCreateSnapshot, snapshotMessage);
        }

        /// <summary>
        /// Runs on the Disposed event and detaches the requirement model, tab, button, consistency
        /// filter, offline and edit-mode handlers that the constructor and AddControlEvents
        /// attached.
        /// </summary>
        private void MainUserControlBase_Disposed(object sender, EventArgs e) {
            QvsRequirementsModel.Edited -= OnRequirementEdited;
            tabAnalysis.SelectedIndexChanged -= tabAnalysis_SelectedIndexChanged;
            tabAnalysis.Deselected -= tabAnalysis_Deselected;
            btnReanalyzeAll.Click -= btnRerunAnalysis_Click;
            btnReport.Click -= btnReport_Click;
            btnAnalyzeResultsBack.Click -= btnAnalyzeResultsBack_Click;
            consistencyControl.TagChangeHandler -= HandleConsistensyControlTagChange;
            consistencyControl.unitConsistencyControl.FilterSelectedOptionChanged -= UnitAnalysisFilter_Change;
            consistencyControl.termConsistencyControl.FilterSelectedOptionChanged -= TermAnalysisFilter_Change;
            this._offlineControl.ShowOfflinePanel -= _offlineControl_ShowOfflinePanel;
            this._offlineControl.HideOfflinePanel -= _offlineControl_HideOfflinePanel;
            qualityAnalysisResultControl.SuggestedRequirementUsed -= QualityAnalysisResultControl_SuggestedRequirementUsed;
            if (_editModeEventPublisher != null) {
                _editModeEventPublisher.EditModeOff -= EditModeOff;
                _editModeEventPublisher.EditModeOn -= EditModeOn;
            }
        }
        /// <summary>
        /// Leaving any tab hides both side task panes, so a pane from the previous tab does not
        /// stay open over the next one.
        /// </summary>
        private void tabAnalysis_Deselected(object? sender, TabControlEventArgs e) {
            requirementSimilarityControl.HideSimilarityTaskPane();
            consistencyControl.HideTermDefinitionTaskPane();
        }

        #region Mapping Initialization
        internal enum ScreenType {
            Marking,
            AnalysisResults,
            Message,
            StartServer
        }

        /// <summary>
        /// Maps each screen type to the designer container it shows. The array lists the analysis
        /// views in the order they receive fan-out notifications.
        /// </summary>
        private void InitializeScreenControlMappings() {
            _screenTypesControls = new Dictionary<ScreenType, System.Windows.Forms.Control> {
                {ScreenType.StartServer, startUpControl},
                {ScreenType.Marking, pnlMarking},
                {ScreenType.AnalysisResults, pnlAnalysis}
            };

            _analysisControls = new IQvsView[] {
                qualityAnalysisResultControl,
                requirementSimilarityControl,
                consistencyControl
            };
        }

        /// <summary>
        /// Both controls get RerunAnalysis as their rerun callback. The button text is cached
        /// before anything reformats it, and every mapped screen starts hidden until
        /// SetVisibleControl picks one.
        /// </summary>
        private void SetupAnalysisResultControls() {
            consistencyControl.Setup(_highlighting, RerunAnalysis, QvsRequirementsModel, SelectionProvider);
            requirementSimilarityControl.Setup(_qvsDocument, RerunAnalysis, QvsRequirementsModel, SelectionProvider);
            // Cache the original analyze text, this will occasionally need to be updated.
            _initialAnalyzeBtnText = btnAnalyzeRequirements.Text;

            //Start with all screens hidden
            foreach (var screenControl in _screenTypesControls.Values) {
                screenControl.Hide();
            }
        }

        /// <summary>
        /// Starts the offline countdown with the given expiry and callback, then shows the offline
        /// bar; the hover panel appears only on the bar's ShowOfflinePanel event.
        /// </summary>
        public void ShowOffline(DateTime expirationTime, Action connectLinkClickedAction) {
            _offlineControl.StartOffline(expirationTime, connectLinkClickedAction);
            _offlineControl.Show();
        }

        /// <summary>
        /// Hides both the hover and the bar and stops the offline control. The constructor and
        /// ShowLoadingScreen both call this.
        /// </summary>
        public void HideOffline() {
            offlineHover.Hide();
            _offlineControl.Hide();
            _offlineControl.StopOffline();
        }

        private void _offlineControl_HideOfflinePanel(object sender, EventArgs e) {
            offlineHover.Hide();
        }

        /// <summary>
        /// BringToFront makes the hover draw above the screen panel it shares with the other docked
        /// screens.
        /// </summary>
        private void _offlineControl_ShowOfflinePanel(object sender, EventArgs e) {
            offlineHover.BringToFront();
            offlineHover.Show();
        }

        /// <summary>
        /// Clears highlighting, then shows the chosen screen and hides the others unless the chosen
        /// control is disposed. Next it sets the active view and raises MarkingModeChange only when
        /// the marking state flips. For example, Marking to AnalysisResults raises false, while
        /// AnalysisResults to AnalysisResults raises nothing.
        /// </summary>
        internal void SetVisibleControl(ScreenType screenToShow) {
            GlobalSyncContext.EnsureContext();
            _logger.Debug($"Setting visible control: {screenToShow}");
            _highlighting.ClearHighlighting();
            var controlToShow = _screenTypesControls[screenToShow];
            if (!controlToShow.IsDisposed) {
                SuspendLayout();
                GlobalSyncContext.EnsureContext();
                // ToList is needed because ForEach is defined on List, not on the filtered
                // sequence.
                _screenTypesControls.Values.Where(control => control != controlToShow).ToList().ForEach(control => control.Hide());
                controlToShow.Show();
                controlToShow.BringToFront();
                ResumeLayout();
                Invalidate();
            }

            // Captured before ActiveQvsView changes, so it can be compared with the state after
            // the switch.
            bool wasMarkingScreenVisible = ActiveQvsView is IMarkingControl;
            if (screenToShow == ScreenType.Marking) {
                // Refreshes the marking view and button states before it becomes active, and
                // closes the similarity pane, which belongs only to the analysis screen.
                _markingControl.UpdateView();
                requirementSimilarityControl.HideSimilarityTaskPane();
                UpdateAnalysisButtonStates();
                ActiveQvsView = _markingControl;
            } else if (screenToShow == ScreenType.AnalysisResults) {
                ActiveQvsView = GetCurrentAnalysisControl();
            } else {
                // For StartServer no view is active, so the forwarded IQvsView calls do nothing.
                ActiveQvsView = null;
            }
            bool isMarkingScreenVisible = ActiveQvsView is IMarkingControl;

            if (wasMarkingScreenVisible != isMarkingScreenVisible) {
                MarkingModeChange?.Invoke(this, isMarkingScreenVisible);
            }
        }
        #endregion

        public void ShowMarkingScreen() {
            SetVisibleControl(ScreenType.Marking);
        }

        private bool IsScreenVisible(ScreenType screen) {
            return _screenTypesControls[screen].Visible;
        }
        /// <summary>
        /// With reloadScreen true the screen is always reselected and refreshed. With false,
        /// nothing happens if the analysis screen is already visible.
        /// </summary>
        private void ShowAnalysisScreen(bool reloadScreen) {
            if (reloadScreen || !IsScreenVisible(ScreenType.AnalysisResults)) {
                SetVisibleControl(ScreenType.AnalysisResults);
                UpdateSelectedAnalysisControl();
            }
        }

        /// <summary>
        /// Takes the first child of the selected page and matches its Name against the designer
        /// field names. Consistency shows the count label; quality and any other name hide it, and
        /// any other name falls back to the similarity view.
        /// </summary>
        private void UpdateSelectedAnalysisControl() {
            GlobalSyncContext.EnsureContext();
            Control? selectedTabControl = GetTabControl(tabAnalysis.SelectedTab);
            // Using string.Equals to avoid any rename issues with nameof(selectedTabControl.Name)
            if (string.Equals(selectedTabControl.Name, nameof(consistencyControl), StringComparison.Ordinal)) {
                ActiveQvsView = consistencyControl;
                lblAnalysisCount.Visible = true;
            } else if (string.Equals(selectedTabControl.Name, nameof(qualityAnalysisResultControl), StringComparison.Ordinal)) {
                ActiveQvsView = qualityAnalysisResultControl;
                lblAnalysisCount.Visible = false;
            } else {
                ActiveQvsView = requirementSimilarityControl;
                lblAnalysisCount.Visible = false;
            }

            // The count label text comes from the child's Tag. The rerun button follows the
            // included count, the view is redrawn, and the owner-drawn tabs are repainted.
            UpdateCountTextFromControl(selectedTabControl);
            UpdateRerunButton();
            ((IQvsView?)selectedTabControl)?.UpdateView();
            tabAnalysis.Refresh();
        }

        /// <summary>
        /// Uses the same name matching as UpdateSelectedAnalysisControl but returns null for an
        /// unknown name, so SetVisibleControl then leaves no active view.
        /// </summary>
        private IQvsView? GetCurrentAnalysisControl() {
            var name = GetTabControl(tabAnalysis.SelectedTab).Name;
            switch (name) {
                case nameof(consistencyControl):
                    return consistencyControl;
                case nameof(qualityAnalysisResultControl):
                    return qualityAnalysisResultControl;
                case nameof(requirementSimilarityControl):
                    return requirementSimilarityControl;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Uses TryGetValue, so it returns false rather than throwing if the analysis screen is not
        /// mapped.
        /// </summary>
        public bool IsAnalysisShown() {
            return _screenTypesControls.TryGetValue(ScreenType.AnalysisResults, out Control? control) && control.Visible;
        }

        /// <summary>
        /// Enabled only while at least one requirement is included in analysis.
        /// </summary>
        private void UpdateRerunButton() {
            btnReanalyzeAll.Enabled = QvsRequirementsModel.IncludedCount > 0;
        }

        public void ShowServerStartupError() {
            startUpControl.UpdateComponentsForError();
        }

        /// <summary>
        /// Returns the page's first child control, or null when the page has no children.
        /// </summary>
        private static Control? GetTabControl(TabPage? tab) {
            if (tab.Controls != null && tab.Controls.Count > 0)
                return tab.Controls[0];
            return null;
        }

        /// <summary>
        /// A null control leaves the label unchanged. A Tag that is not a string sets the label
        /// text to null.
        /// </summary>
        private void UpdateCountTextFromControl(Control? selectedTabControl) {
            if (selectedTabControl != null) {
                lblAnalysisCount.Text = selectedTabControl.Tag as string;
            }
        }

        /// <summary>
        /// The unit sub-control's Tag carries its filtered count text, which is copied into the
        /// footer label whenever its filter changes.
        /// </summary>
        private void UnitAnalysisFilter_Change(object sender, EventArgs e) {
            GlobalSyncContext.EnsureContext();
            try {
                UpdateCountTextFromControl(consistencyControl.unitConsistencyControl);
            } catch (Exception ex) {
                DebugHelper.HandleUnknownException(ex, _logger, "UnitAnalysisFilter_Change");
            }
        }

        /// <summary>
        /// Same as the unit filter handler, but reads the term sub-control's Tag.
        /// </summary>
        private void TermAnalysisFilter_Change(object sender, EventArgs e) {
            GlobalSyncContext.EnsureContext();
            try {
                UpdateCountTextFromControl(consistencyControl.termConsistencyControl);
            } catch (Exception ex) {
                DebugHelper.HandleUnknownException(ex, _logger, "TermAnalysisFilter_Change");
            }
        }

        private void QualityAnalysisFilter_Change(object sender, EventArgs e) {
            GlobalSyncContext.EnsureContext();
            try {
                UpdateCountTextFromControl(qualityAnalysisResultControl);
            } catch (Exception ex) {
                DebugHelper.HandleUnknownException(ex, _logger, "QualityAnalysisFilter_Change");
            }
        }

        /// <summary>
        /// Re-reads the Tag of whichever tab is selected, so the label follows the visible page
        /// rather than the control that raised the event.
        /// </summary>
        private void HandleConsistensyControlTagChange(object sender, EventArgs e) {
            GlobalSyncContext.EnsureContext();
            try {
                Control? selectedTabControl = GetTabControl(tabAnalysis.SelectedTab);
                UpdateCountTextFromControl(selectedTabControl);
            } catch (Exception ex) {
                DebugHelper.HandleUnknownException(ex, _logger, "HandleConsistensyControlTagChange");
            }
        }

        /// <summary>
        /// Records the saved state and then calls RerunAnalysis, which records it again at its own
        /// start.
        /// </summary>
        private void btnRerunAnalysis_Click(object sender, EventArgs e) {
            GlobalSyncContext.EnsureContext();
            try {
                _wasDocSavedAtAnalysisTime = _requirementsSaveStateService.IsDocumentSaved();
                RerunAnalysis();
            } catch (Exception ex) {
                DebugHelper.HandleUnknownException(ex, _logger, "btnRerunAnalysis_Click");
            }
        }

        /// <summary>
        /// Records telemetry before switching, so the event is sent even if the screen change
        /// throws.
        /// </summary>
        private void btnAnalyzeResultsBack_Click(object sender, EventArgs e) {
            GlobalSyncContext.EnsureContext();
            try {
                TrackResultBackTelemetry();
                ShowMarkingScreen();
            } catch (Exception ex) {
                DebugHelper.HandleUnknownException(ex, _logger, "btnAnalyzeResultsBack_Click");
            }
        }

        /// <summary>
        /// Hides the offline UI, reinitializes the start-up control's components, then switches to
        /// the marking screen.
        /// </summary>
        public void ShowLoadingScreen() {
            HideOffline();
            startUpControl.InitializeComponents();
            SetVisibleControl(ScreenType.Marking);
        }

        /// <summary>
        /// A requirement whose text is empty or only whitespace has its marks erased by id. It
        /// returns true so the caller treats it as if nothing were selected.
        /// </summary>
        private bool DeletedEmptyTextRequirement(DocumentRequirement req) {
            if (String.IsNullOrWhiteSpace(req.Requirement.FullText)) {
                _markingEraser.EraseMarksById(new[] { req.Id });
                return true;
            }

            return false;
        }
        /// <summary>
        /// Highlighting from the previous tab is cleared before the new tab's view is activated.
        /// </summary>
        private void tabAnalysis_SelectedIndexChanged(object sender, EventArgs e) {
            GlobalSyncContext.EnsureContext();
            try {
                _highlighting.ClearHighlighting();
                UpdateSelectedAnalysisControl();
                tabAnalysis.Refresh();
            } catch (Exception ex) {
                DebugHelper.HandleUnknownException(ex, _logger, "tabAnalysis_SelectedIndexChanged");
            }
        }
        /// <summary>
        /// Reanalyzes the last selected requirement. The pre-update counts are captured with "0" as
        /// the fallback, the selection is validated, AnalysisResultMgr is updated, and the
        /// consistency and similarity views are invalidated while the quality view gets the results
        /// directly. Any exception is logged and shown as a reanalysis error dialog.
        /// </summary>
        private async Task RerunAnalysisOnSingleReq() {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            try {
                // These values are read before the update because UpdateAnalyzeResultAsync changes
                // AnalysisResults.
                var overallScoreBefore = AnalysisResultMgr?.AnalysisResults?.OverallScore.ToString() ?? "0";
                var warningCountBefore = AnalysisResultMgr?.AnalysisResults?.WarningCount.ToString() ?? "0";
                var termCountBefore = AnalysisResultMgr?.AnalysisResults?.Terms.Count.ToString() ?? "0";
                var unitCountBefore = AnalysisResultMgr?.AnalysisResults?.FoundUnits?.Count.ToString() ?? "0";
                var similarityCountBefore = AnalysisResultMgr?.AnalysisResults?.RequirementsSimilairities?.Count.ToString() ?? "0";
                var exclusionPrefixedUsedCountBefore = AnalysisResultMgr?.AnalysisResults?.ExclusionPrefixesUsed?.Count.ToString() ?? "0";
                var termMatchingStrengthBefore = AnalysisResultMgr?.AnalysisResults?.CurrentTermMatchingStrength.ToString() ?? "0";

                SelectionProvider.FlushCurrentEdit(); // Commit any unflushed selection changes
                if (SelectionProvider.LastSelection == null) {
                    QvsMessageDialog.ShowErrorDialog(Resources.NoRequirementSelectedForReanalysisMessage, Resources.RequirementReanalysisCaption);
                    return;
                }

                // The lookup uses the selection's office id. A missing requirement and an empty
                // one erased by DeletedEmptyTextRequirement both show the same "no requirement
                // selected" dialog.
                DocumentRequirement? requirement = QvsRequirementsModel.GetRequirement(SelectionProvider.LastSelection.OfficeId);
                if (requirement == null || DeletedEmptyTextRequirement(requirement)) {
                    QvsMessageDialog.ShowErrorDialog(Resources.NoRequirementSelectedForReanalysisMessage, Resources.RequirementReanalysisCaption);
                    return;
                }

                // Only this requirement's office id is reanalyzed; the other results stay as they
                // were.
                await AnalysisResultMgr.UpdateAnalyzeResultAsync(requirement.Requirement.OfficeId);

                var results = AnalysisResultMgr.AnalysisResults;
                // The other two views are only invalidated here, so they rebuild from
                // AnalysisResultMgr the next time they are drawn.
                consistencyControl.InvalidateContent();
                requirementSimilarityControl.InvalidateContent();
                // Marks quality progress complete before the results are handed to the quality
                // view.
                results.QualityProgressStatus = ProgressStatus.Complete;
                qualityAnalysisResultControl.ShowAnalysisResults(results);

                // Passing true forces the screen switch and the refresh of the selected tab even
                // when analysis is already visible.
                ShowAnalysisScreen(true);
                // Elapsed time runs from method entry and includes the flush, the lookup and the
                // await.
                stopwatch.Stop();
                TrackRerunAnalysisOnSingleReqTelemetry(stopwatch.Elapsed.TotalSeconds.ToString(),
                    overallScoreBefore, warningCountBefore, termCountBefore,
                    unitCountBefore, similarityCountBefore, exclusionPrefixedUsedCountBefore, termMatchingStrengthBefore);
                TrackAnalysisCloudTelemetry(results, stopwatch.Elapsed.TotalSeconds);
            } catch (Exception ex) {
                _logger.Error(ex);
                QvsMessageDialog.ShowErrorDialog(Resources.QvsReanalyzeError, Resources.RequirementReanalysisCaption);
            }
        }

        /// <summary>
        /// Disables both analyze buttons, records the save state and captures the pre-run counts,
        /// then analyzes every requirement included in analysis. The finally block always clears
        /// IsAnalysisStale, refreshes the snapshot state and re-enables the buttons, including when
        /// no requirement is included or the dialog is cancelled.
        /// </summary>
        internal void RerunAnalysis() {
            DisableAnalyzeButtons();
            _wasDocSavedAtAnalysisTime = _requirementsSaveStateService.IsDocumentSaved();
            try {
                string overallScoreBefore = AnalysisResultMgr?.AnalysisResults?.OverallScore.ToString() ?? "0";
                string warningCountBefore = AnalysisResultMgr?.AnalysisResults?.WarningCount.ToString() ?? "0";
                string termCountBefore = AnalysisResultMgr?.AnalysisResults?.Terms.Count.ToString() ?? "0";
                string unitCountBefore = AnalysisResultMgr?.AnalysisResults?.FoundUnits?.Count.ToString() ?? "0";
                string similarityCountBefore = AnalysisResultMgr?.AnalysisResults?.RequirementsSimilairities?.Count.ToString() ?? "0";
                string exclusionPrefixedUsedCountBefore = AnalysisResultMgr?.AnalysisResults?.ExclusionPrefixesUsed?.Count.ToString() ?? "0";
                string termMatchingStrengthBefore = AnalysisResultMgr?.AnalysisResults?.CurrentTermMatchingStrength.ToString() ?? "0";

                // Force any pending edit to flush (usually done on selection change)
                SelectionProvider.FlushCurrentEdit();

                // The timer starts after the flush, so the recorded seconds cover the document
                // preparation and the modal analysis dialog.
                Stopwatch timer = new Stopwatch();
                timer.Start();

                _qvsDocument.SetDocumentStateForAnalysis();
                // Only requirements flagged IncludeInAnalysis are collected, unwrapped to their
                // Requirement objects.
                var requirements = QvsRequirementsModel.GetRequirementsOfType(r => r.IncludeInAnalysis)
                                                       .Select(r => r.Requirement)
                                                       .ToList();

                // With nothing to analyze, the method returns and the finally block still runs.
                if (requirements.Count < 1) {
                    return;
                }

                // Null means the dialog did not return true; in that case no view is updated and
                // no telemetry is sent.
                var analysisResults = GetAnalysisResults(requirements, _configurationManager.SelectedConfiguration);
                if (analysisResults != null) {
                    // Each view then receives the same results object; the report button is
                    // enabled only after a successful run.
                    requirementSimilarityControl.UpdateRequirementSimilarityLabel();
                    qualityAnalysisResultControl.ShowAnalysisResults(analysisResults);
                    consistencyControl.ShowAnalysisResults(analysisResults);
                    requirementSimilarityControl.ShowAnalysisResults(analysisResults);
                    btnReport.Enabled = true;
                    ShowAnalysisScreen(true);
                    timer.Stop();
                    TrackRerunAnalysis(
                        overallScoreBefore, warningCountBefore,
                        termCountBefore, unitCountBefore,
                        similarityCountBefore, exclusionPrefixedUsedCountBefore, termMatchingStrengthBefore, timer.Elapsed.TotalSeconds.ToString());
                    TrackAnalysisCloudTelemetry(analysisResults, timer.Elapsed.TotalSeconds);
                }
            } finally {
                _snapshotEnabledStateService.IsAnalysisStale = false;
                UpdateSnapshotButtonAndHelpIconState();
                EnableAnalyzeButtons();
            }
        }

        /// <summary>
        /// The background worker runs inside a modal AnalysisDialog. Results are read only when
        /// ShowModal returns true; false or null gives null.
        /// </summary>
        private AnalysisResults? GetAnalysisResults(List<Requirement> requirements, BrataToConfiguration configuration) {
            AnalysisDialog analysisForm = new AnalysisDialog(new AnalysisBackgroundWorker(AnalysisResultMgr, requirements, configuration));
            bool? dialogResult = analysisForm.ShowModal(this);

            // Re-establishes the synchronization context after the modal dialog returns, before
            // any control is touched.
            GlobalSyncContext.EnsureContext();

            _logger.DebugFormat("Analysis dialog result: {0}", dialogResult);
            if (dialogResult == true) {
                return analysisForm.GetAnalysisResults();
            }

            return null;
        }

        private void EnableAnalyzeButtons() {
            btnAnalyzeRequirements.Enabled = true;
            btnReanalyzeAll.Enabled = true;
        }

        private void DisableAnalyzeButtons() {
            btnAnalyzeRequirements.Enabled = false;
            btnReanalyzeAll.Enabled = false;
        }
        /// <summary>
        /// Copies the current term and similarity thresholds into the results so the report
        /// reflects the sliders as they are now. After an OK report, and only when a snapshot is
        /// allowed, it offers a snapshot. Any error, including one rethrown from CreateSnapshot,
        /// ends in HandleUnknownException.
        /// </summary>
        private async void btnReport_Click(object sender, EventArgs e) {
            GlobalSyncContext.EnsureContext();
            try {
                AnalysisResultMgr.AnalysisResults.CurrentTermMatchingStrength = consistencyControl.GetTermConsistencySimilarityPercentageThreshold();
                AnalysisResultMgr.AnalysisResults.CurrentSimilarityMatchingStrength = requirementSimilarityControl.GetMatchingStrengthPercentThreshold();
                TrackCreateReportTelemetry();
                var reportDialog = Analysis.AnalysisReport.ReportDialog.ShowReportDialog(
                    _qvsDocument,
                    AnalysisResultMgr.AnalysisResults,
                    ReportConfig.Instance,
                    QvsRequirementsModel,
                    _qwlService,
                    _connectionManager,
                    _analysisTelemetryBatcher);

                // Both conditions are required: snapshots must be allowed and the report dialog
                // must have closed with OK.
                if (_snapshotEnabledStateService.CanCreateSnapshot() && reportDialog == DialogResult.OK) {
                    bool? snapshotDialogOkSelected = SnapshotDialog.ShowSnapshotDialog(this);
                    if (snapshotDialogOkSelected == true) {
                        try {
                            await CreateSnapshot();
                        } catch (Exception ex) {
                            _logger.ErrorFormat("Encountered an error creating snapshot: {0}", ex);
                            // Rethrown after logging, so the outer catch also reports it.
                            throw;
                        }
                    }
                }
            } catch (Exception ex) {
                DebugHelper.HandleUnknownException(ex, _logger, "btnReport_Click");
            }
        }

        /// <summary>
        /// Checks CanCreateSnapshot again at click time, because the state may have changed since
        /// the button was last enabled.
        /// </summary>
        private async void btnCreateSnapshot_ClickAsync(object? sender, EventArgs e) {
            if (_snapshotEnabledStateService.CanCreateSnapshot()) {
                try {
                    await CreateSnapshot();
                } catch (Exception ex) {
                    _logger.ErrorFormat("Encountered an error creating snapshot: {0}", ex);
                    DebugHelper.HandleUnknownException(ex, _logger, "btnCreateSnapshot_ClickAsync");
                }
            }
        }

        /// <summary>
        /// Requires a snapshot client and throws InvalidOperationException without one. The busy
        /// scope covers building and posting the payload; telemetry and the success dialog come
        /// after the scope ends. Duplicate display ids show a dedicated message, and any other
        /// error shows a generic failure dialog.
        /// </summary>
        private async Task CreateSnapshot() {
            if (_snapshotClient is null) {
                throw new InvalidOperationException("Snapshot client is not initialized.");
            }
            GlobalSyncContext.EnsureContext();
            try {
                CreateSnapshotResponse snapshotResponse;
                using (var scope = _busyScopeProvider.CreateWaitScope(true)) {
                    SnapshotRequestPayload snapshotPayload = SnapshotPayloadFactory.CreateSnapshotPayload(
                        AnalysisResultMgr, _qvsDocument, _configurationManager, _documentProperties);

                    snapshotResponse = await _snapshotClient.PostSnapshotAsync(snapshotPayload);
                }
                TrackSnapshotCreatedTelemetry(AnalysisResultMgr.AnalysisResults);
                // The success dialog's link calls the cloud navigator with the timeline URL from
                // the response; without a navigator the link does nothing.
                SnapshotStatusDialog.ShowSnapshotStatusDialog(true, () => _cloudNavigator?.NavigateToPortal(snapshotResponse.TimelineUrl), this);
            } catch (DuplicateRequirementIdException ex) {
                _logger.Error("Snapshot aborted: duplicate requirement display IDs", ex);
                // The duplicate ids are formatted by the exception's own FormatDuplicateIds helper
                // and inserted into the resource message.
                SnapshotStatusDialog.ShowSnapshotStatusDialog(false, null, this,
                    string.Format(Resources.SnapshotDuplicateRequirementIdsErrorMsg, ex.FormatDuplicateIds(10)));
            } catch (Exception ex) {
                _logger.Error("Encountered an error creating snapshot", ex);
                SnapshotStatusDialog.ShowSnapshotStatusDialog(false, null, this);
            }
        }

        /// <summary>
        /// Fills the tab header with its page colour; the text and border are drawn afterwards by
        /// DrawTabContainerBorder.
        /// </summary>
        private void DrawTabLabel(object sender, DrawItemEventArgs e) {
            var selectedColor = GetColorForTab(sender, e.Index);
            var rect = GetTabRectangleBasedOnSelectionState(e);
            e.Graphics.FillRectangle(new SolidBrush(selectedColor), rect);
        }

        /// <summary>
        /// A selected tab uses its bounds as given. An unselected tab is shifted 2 pixels right and
        /// down without shrinking, so bounds (10, 5, 100, 24) become (12, 7, 100, 24).
        /// </summary>
        private static Rectangle GetTabRectangleBasedOnSelectionState(DrawItemEventArgs e) {
            if (e.State.HasFlag(DrawItemState.Selected)) {
                return e.Bounds;
            }

            return new Rectangle(e.Bounds.X + 2, e.Bounds.Y + 2, e.Bounds.Width, e.Bounds.Height);
        }

        /// <summary>
        /// Draws the tab text over the fill, then a 4-pixel border in the tab's colour around that
        /// page's bounds.
        /// </summary>
        private void DrawTabContainerBorder(object sender, DrawItemEventArgs e) {
            var g = e.Graphics;
            var selectedTab = tabAnalysis.TabPages[e.Index];
            TextRenderer.DrawText(g, selectedTab.Text, selectedTab.Font, e.Bounds, selectedTab.ForeColor);
            var selectedColor = GetColorForTab(sender, e.Index);
            var borderPen = new Pen(selectedColor, 4);
            // The rectangle is widened and heightened by 2, so a page of 702 by 440 gets a 704 by
            // 442 border.
            var rect = new Rectangle(selectedTab.Bounds.X, selectedTab.Bounds.Y, selectedTab.Bounds.Width + 2, selectedTab.Bounds.Height + 2);
            g.DrawRectangle(borderPen, rect);
        }

        /// <summary>
        /// Chooses the colour by page Name. An unknown name throws ArgumentException, which
        /// tabAnalysis_DrawItem catches and reports.
        /// </summary>
        private static Color GetColorForTab(object sender, int index) {
            var tab = (TabControl)sender;
            switch (tab.TabPages[index].Name) {
                case QUALITY_ANALYSIS_PAGE_NAME:
                    return QUALITY_ANALYSIS_TAB_COLOR;
                case CONSISTENCY_PAGE_NAME:
                    return CONSISTENCY_TAB_COLOR;
                case SIMILARITY_PAGE_NAME:
                    return SIMILARITY_TAB_COLOR;
                default:
                    throw new ArgumentException("Tab Name is not supported");
            }
        }

        /// <summary>
        /// The label fill must come first so the text and border from DrawTabContainerBorder are
        /// painted on top of it.
        /// </summary>
        private void tabAnalysis_DrawItem(object sender, DrawItemEventArgs e) {
            GlobalSyncContext.EnsureContext();
            try {
                DrawTabLabel(sender, e);
                DrawTabContainerBorder(sender, e);
            }
            catch (Exception ex) {
                DebugHelper.HandleUnknownException(ex, _logger, "tabAnalysis_DrawItem");
            }
        }

        private void btnAnalyzeRequirements_Click(object sender, EventArgs e) {
            GlobalSyncContext.EnsureContext();
            try {
                RerunAnalysis();
            }
            catch (Exception ex) {
                DebugHelper.HandleUnknownException(ex, _logger, "btnAnalyzeRequirements_Click");
            }
        }

        #region IQvsView Properties and Methods

        /// <summary>
        /// Reports the active view's location, or None when no view is active.
        /// </summary>
        BrataTo.Telemetry.NavigationLocation IQvsView.Location => ActiveQvsView?.Location ?? BrataTo.Telemetry.NavigationLocation.None;
        public void UpdateView() {
            ActiveQvsView?.UpdateView();
        }
        /// <summary>
        /// Raised by SetVisibleControl with true when the marking view becomes active and false
        /// when it stops being active.
        /// </summary>
        public event EventHandler<bool>? MarkingModeChange;
        public void SetActive() {
            ActiveQvsView?.SetActive();
        }

        public void SetInactive() {
            ActiveQvsView?.SetInactive();
        }

        /// <summary>
        /// Skips null requirements and those without an office id, and sends one telemetry event
        /// for each remaining requirement.
        /// </summary>
        private void OnRequirementEdited(object sender, DocumentRequirementEventArgs e) {
            foreach (DocumentRequirement req in e.DocumentRequirements) {
                var officeId = req?.Requirement?.OfficeId;
                if (officeId != null) TrackRequirementEditedTelemetry(officeId);
            }
        }

        /// <summary>
        /// While analysis is visible, all three analysis views update so that hidden tabs stay
        /// current; otherwise only the active view is told. The button states are refreshed either
        /// way.
        /// </summary>
        public void HandleRequirementsUpdated(IEnumerable<DocumentRequirement> documentRequirements) {
            if (IsAnalysisShown()) {
                foreach (var analysisControl in _analysisControls) {
                    analysisControl.HandleRequirementsUpdated(documentRequirements);
                }
            } else {
                ActiveQvsView?.HandleRequirementsUpdated(documentRequirements);
            }

            UpdateAnalysisButtonStates();
        }

        /// <summary>
        /// Uses the same fan-out rule as HandleRequirementsUpdated.
        /// </summary>
        public void HandleRequirementsAdded(IEnumerable<DocumentRequirement> documentRequirements) {
            if (IsAnalysisShown()) {
                foreach (var analysisControl in _analysisControls) {
                    analysisControl.HandleRequirementsAdded(documentRequirements);
                }
            } else {
                ActiveQvsView?.HandleRequirementsAdded(documentRequirements);
            }

            UpdateAnalysisButtonStates();
        }

        /// <summary>
        /// Removing requirements disables the report until the next successful RerunAnalysis
        /// enables it again.
        /// </summary>
        public void HandleRequirementsRemoved(IEnumerable<DocumentRequirement> documentRequirements) {
            btnReport.Enabled = false;
            // Set Analysis Stale before updating analysis buttons
            _snapshotEnabledStateService.IsAnalysisStale = true;
            if (IsAnalysisShown()) {
                foreach (var analysisControl in _analysisControls) {
                    analysisControl.HandleRequirementsRemoved(documentRequirements);
                }
            } else {
                ActiveQvsView?.HandleRequirementsRemoved(documentRequirements);
            }

            UpdateAnalysisButtonStates();
        }
        #endregion
    }
}
