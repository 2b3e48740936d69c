/*
 * Hosts the consistency analysis view: a header with Units and Terms tab buttons and a
 * matching-strength slider sits above a panel that stacks the unit and term result views with
 * error, cancelled and invalid placeholders, all docked to fill, so only visibility decides what
 * shows. Setup must run first to hand the highlighting service and rerun action to the child
 * controls. ShowAnalysisResults then routes a finished analysis into the two result views or the
 * error view, and InvalidateContent falls back to the invalid placeholder. The tab buttons drive
 * the private State setter, where the disabled button marks the current tab, and each switch
 * refreshes highlighting through IQvsView.UpdateView. Whenever a result view becomes visible, its
 * Tag is copied onto this control and TagChangeHandler is raised so a parent can follow the active
 * view.
 */
using log4net;
using Microsoft.Office.Tools;
using BrataTo.Analysis;
using BrataTo.Common.Analysis.TermAnalysis;
using BrataTo.Common.Analysis.UnitAnalysis;
using BrataTo.Common.Debugging;
using BrataTo.Common.Main;
using BrataTo.Common.Model;
using BrataTo.Common.RequirementMarking;
using BrataTo.Telemetry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace BrataTo.Common.Analysis
{
    public partial class ConsistencyControl : UserControl, IQvsView
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ConsistencyControl));
        /// <summary>
        /// Text color of the current, disabled tab; it has the same RGB as the header background
        /// set in the designer, so the current tab reads as header-colored text on white.
        /// </summary>
        private static readonly Color DISABLED_FORE_COLOR = Color.FromArgb(6,196,188);
        /// <summary>
        /// Back color of the tab that can still be clicked, paired with white text by the
        /// EnabledChanged handlers.
        /// </summary>
        private static readonly Color ENABLED_BACK_COLOR = Color.FromArgb(103,219,214);
        /// <summary>
        /// Assigned in Setup and dereferenced in IQvsView.UpdateView, so Setup must run before any
        /// State change or tab click.
        /// </summary>
        private IHighlightingService _highlighting;
        private StateType _state;
    
        /// <summary>
        /// Raised after this control's Tag has been replaced by the visible result view's Tag, so
        /// subscribers read the new value from this control.
        /// </summary>
        public event EventHandler TagChangeHandler;
    
        private enum StateType
        {
            Units,
            Terms
        }
    
        /// <summary>
        /// Write-only tab switch: the chosen view becomes visible and its own button is disabled
        /// while the other button is enabled, so a disabled button always marks the current tab and
        /// its EnabledChanged handler restyles it. UpdateView runs last so it sees the new
        /// visibility and highlights only the chosen view.
        /// </summary>
        private StateType State
        {
            set
            {
                _state = value;
                unitConsistencyControl.Visible = _state == StateType.Units;
                termConsistencyControl.Visible = _state == StateType.Terms;
                btnTerms.Enabled = _state == StateType.Units;
                btnUnits.Enabled = _state == StateType.Terms;
    
                ((IQvsView)this).UpdateView();
            }
        }
    
        #region Init / Setup
    
        public ConsistencyControl()
        {
            InitializeComponent();
        }
    
        /// <summary>
        /// Puts the control on the Units tab and copies the term view's threshold (75 from the
        /// designer) into the strength slider. Outside the designer the slider minimum comes from
        /// MinSimilarityScore parsed with the invariant culture and scaled to a percentage, e.g.
        /// "0.5" gives 50 and "0.75" gives 75; the int cast drops any fraction.
        /// </summary>
        private void ConsistencyControl_Load(object sender, EventArgs e)
        {
            // Default to Unit Analysis.
            unitConsistencyControl.Visible = true;
            termConsistencyControl.Visible = false;
            lblConsistencyMessage.Visible = false;
            btnUnits.Enabled = false;
            btnTerms.Enabled = true;
            ConsistencyMatchingStrengthControl.Value = termConsistencyControl.SimilarityPercentageThreshold;
    
            if (this.DesignMode)
            {
                ConsistencyMatchingStrengthControl.MinimumStrength = 50;
            }
            else
            {
                ConsistencyMatchingStrengthControl.MinimumStrength = (int)(double.Parse(
                    SystemSettings.Default.MinSimilarityScore, CultureInfo.InvariantCulture) * 100);
            }
    
            // TTP: pass tag change up to parent, possibly our term tagging task pane
            termConsistencyControl.TagChangeHandler += HandleTermConsistensyControlTagChange;
        }
    
        /// <summary>
        /// Passes the shared highlighting service, requirements model and selection provider to
        /// both result views and the rerun action to the three placeholder views; a null
        /// highlighting throws ArgumentNullException before any child is set up.
        /// </summary>
        public void Setup(
            IHighlightingService highlighting,
            Action rerunAnalysisAction,
            IRequirementsModel requirementsModel,
            IRequirementSelectionProvider selectionProvider)
        {
            _highlighting = highlighting ?? throw new ArgumentNullException("highlighting");
    
            unitConsistencyControl.Setup(highlighting, requirementsModel, selectionProvider);
            termConsistencyControl.Setup(highlighting, requirementsModel, selectionProvider);
            analysisErrorControl.Setup(rerunAnalysisAction);
            analysisCancelledControl.Setup(AnalysisType.Consistency, rerunAnalysisAction);
            analysisInvalidControl.Setup(AnalysisType.Consistency, rerunAnalysisAction);
        }
    
        /// <summary>
        /// Exposes the visibility of the analysis invalid control
        /// (Is there no requirements document).
        /// </summary>
        public bool AnalysisInvalidControlVisibility()
        {
            return analysisInvalidControl.Visible;
        }
    
        /// <summary>
        /// Resets the current consistency control state to the initial default
        /// state when document content is changed or no requirements are present.
        /// </summary>
        public void InvalidateContent()
        {
            // Clears Tag without raising TagChangeHandler, then leaves only the invalid
            // placeholder and the title label visible; a later ShowAnalysisResults resets them
            // through SetErrorState.
            Tag = string.Empty;
            analysisInvalidControl.Visible = lblConsistencyMessage.Visible = true;
            unitConsistencyControl.Visible = termConsistencyControl.Visible = btnUnits.Visible =
                btnTerms.Visible = ConsistencyMatchingStrengthControl.Visible =
                analysisCancelledControl.Visible = analysisErrorControl.Visible = false;
        }
    
        #endregion
    
        #region Events
    
        /// <summary>
        /// Only a complete analysis shows results; a status still Analyzing throws, and every other
        /// status switches to the error view.
        /// </summary>
        public void ShowAnalysisResults(AnalysisResults analysisResults)
        {
            if (analysisResults.ConsistencyProgressStatus == ProgressStatus.Complete)
            {
                ShowResults(analysisResults);
            }
            else if (analysisResults.ConsistencyProgressStatus == ProgressStatus.Analyzing)
            {
                throw new InvalidOperationException("Should not still be analyzing.");
            }
            else
            {
                SetErrorState();
            }
        }
    
        private void ShowResults(AnalysisResults analysisResults)
        {
            // Index of analyzed requirements by OfficeId for the term view; a duplicate OfficeId
            // makes Dictionary.Add throw, which leaves this method before any view is updated.
            var requirementsHash = new Dictionary<string, AnalyzedRequirement>();
            foreach (var r in analysisResults.AnalyzedRequirements) {requirementsHash.Add(r.Requirement.OfficeId, r);}
    
            // Shows both result views and the header controls, which the last two lines then
            // narrow to a single view.
            SetErrorState(false);
    
            unitConsistencyControl.ShowFoundUnits(
                analysisResults.FoundUnits,
                analysisResults.Requirements,
                analysisResults.ExclusionPrefixesUsed);
    
            termConsistencyControl.SetDomainSpecificTerms(
                analysisResults.Terms,
                requirementsHash);
            // btnUnits is disabled exactly while the Units tab is current, so its Enabled flag
            // picks which view stays visible and the tab chosen before the rerun is kept.
            unitConsistencyControl.Visible = !btnUnits.Enabled;
            termConsistencyControl.Visible = btnUnits.Enabled;
        }
    
        #endregion
    
        #region Private
    
        // Show or hide consistency content depending on the error state.
        private void SetErrorState() { SetErrorState(true); }
        /// <summary>
        /// With error true only the error view shows; with false both result views, the tab buttons
        /// and the slider show. The cancelled and invalid placeholders and the title label are
        /// hidden in both cases.
        /// </summary>
        private void SetErrorState(bool error)
        {
            analysisErrorControl.Visible = error;
            unitConsistencyControl.Visible = termConsistencyControl.Visible = btnUnits.Visible =
                btnTerms.Visible = ConsistencyMatchingStrengthControl.Visible = !error;
            analysisCancelledControl.Visible = false;
            analysisInvalidControl.Visible = false;
            lblConsistencyMessage.Visible = false;
        }
    
        // Show Units content.
        private void btnUnits_Click(object sender, EventArgs e)
        {
            try
            {
                // Hides the term definition pane through the term view before switching to Units;
                // the Terms button has no matching step.
                HideTermDefinitionTaskPane();
                State = StateType.Units;
            }
            catch (Exception unknownException)
            {
                DebugHelper.HandleUnknownException(unknownException, _logger);
            }
        }
    
        // Show Term content.
        private void btnTerms_Click(object sender, EventArgs e)
        {
            try
            {
                State = StateType.Terms;
            }
            catch (Exception unknownException)
            {
                DebugHelper.HandleUnknownException(unknownException, _logger);
            }
        }
    
        // Change the color of the tab per its enabled state.
        private void btnUnits_EnabledChanged(object sender, EventArgs e)
        {
            try
            {
                // Clickable tab gets the light back color with white text; the current tab gets a
                // white back with the header-colored text.
                btnUnits.BackColor = btnUnits.Enabled ? ENABLED_BACK_COLOR : Color.White;
                btnUnits.ForeColor = btnUnits.Enabled ? Color.White : DISABLED_FORE_COLOR;
            }
            catch (Exception unknownException)
            {
                DebugHelper.HandleUnknownException(unknownException, _logger);
            }
        }
    
        // Change the color of the tab per its enabled state.
        private void btnTerms_EnabledChanged(object sender, EventArgs e)
        {
            try
            {
                btnTerms.BackColor = btnTerms.Enabled ? ENABLED_BACK_COLOR : Color.White;
                btnTerms.ForeColor = btnTerms.Enabled ? Color.White : DISABLED_FORE_COLOR;
            }
            catch (Exception unknownException)
            {
                DebugHelper.HandleUnknownException(unknownException, _logger);
            }
        }
    
        // Paint the control's tab text to blend with the highlight.
        private void btnUnits_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                // Clears Text so the button's own painting leaves its face blank, then draws the
                // fixed title centered in the clip rectangle using the ForeColor chosen by
                // btnUnits_EnabledChanged.
                var button = (Button) sender;
                var forecolorBrush = new SolidBrush(button.ForeColor);
                var stringFormat = new StringFormat()
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center
                };
    
                // Hide the button text.
                btnUnits.Text = string.Empty;
    
                // Write the tab title.
                e.Graphics.DrawString("Units", button.Font, forecolorBrush,
                    e.ClipRectangle, stringFormat);
    
                forecolorBrush.Dispose();
                stringFormat.Dispose();
            }
            catch (Exception unknownException)
            {
                DebugHelper.HandleUnknownException(unknownException, _logger);
            }
        }
    
        // Paint the control's tab text to blend with the highlight.
        private void btnTerms_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                // Same drawing as btnUnits_Paint, with the Terms title and the colors from
                // btnTerms_EnabledChanged.
                var button = (Button)sender;
                var forecolorBrush = new SolidBrush(button.ForeColor);
                var stringFormat = new StringFormat()
                {
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center
                };
    
                // Hide the button text.
                btnTerms.Text = string.Empty;
    
                // Write the tab title.
                e.Graphics.DrawString("Terms", button.Font, forecolorBrush,
                    e.ClipRectangle, stringFormat);
    
                forecolorBrush.Dispose();
                stringFormat.Dispose();
            }
            catch (Exception unknownException)
            {
                DebugHelper.HandleUnknownException(unknownException, _logger);
            }
        }
    
        private void unitConsistencyControl_VisibleChanged(object sender, EventArgs e)
        {
            try
            {
                // Only a view becoming visible updates Tag; hiding it leaves the last Tag in
                // place.
                if (unitConsistencyControl.Visible)
                {
                    Tag = unitConsistencyControl.Tag;
                    TagChangeHandler?.Invoke(this, e);
                }
            }
            catch (Exception unknownException)
            {
                DebugHelper.HandleUnknownException(unknownException, _logger);
            }
        }
    
        private void termConsistencyControl_VisibleChanged(object sender, EventArgs e)
        {
            try
            {
                // The strength slider only affects the term view, so it is shown and hidden
                // together with that view.
                ConsistencyMatchingStrengthControl.Visible = termConsistencyControl.Visible;
                if (termConsistencyControl.Visible)
                {
                    Tag = termConsistencyControl.Tag;
                    TagChangeHandler(this, e);
                }
            }
            catch (Exception unknownException)
            {
                DebugHelper.HandleUnknownException(unknownException, _logger);
            }
        }
    
        private void matchingStrengthControl1_MatchingStrengthChanged()
        {
            try
            {
                // Forwards the slider value to the term view's threshold;
                // GetTermConsistencySimilarityPercentageThreshold reads it back from there.
                termConsistencyControl.SimilarityPercentageThreshold = ConsistencyMatchingStrengthControl.Value;
            }
            catch (Exception unknownException)
            {
                DebugHelper.HandleUnknownException(unknownException, _logger);
            }
        }
    
        private void HandleTermConsistensyControlTagChange(object sender, EventArgs e)
        {
            try
            {
                // Forwards a tag change raised inside the term view, passing on the term view's
                // sender rather than this control.
                Tag = termConsistencyControl.Tag;
                TagChangeHandler(sender, e);
            }
            catch (Exception unknownException)
            {
                DebugHelper.HandleUnknownException(unknownException, _logger);
            }
        }
    
        public int GetTermConsistencySimilarityPercentageThreshold()
        {
            return termConsistencyControl.SimilarityPercentageThreshold;
        }
    
        #endregion
    
        #region IQvsView
    
        /// <summary>
        /// Reports the unit view's location while it is visible, otherwise the term view's, even
        /// when both are hidden.
        /// </summary>
        NavigationLocation IQvsView.Location { get { return unitConsistencyControl.Visible ? ((IQvsView)unitConsistencyControl).Location : ((IQvsView)termConsistencyControl).Location; } }
    
        void IQvsView.UpdateView()
        {
            // Highlighting is cleared first, so when neither result view is visible the document
            // is left with no highlighting.
            _highlighting.ClearHighlighting();
            if (unitConsistencyControl.Visible)
            {
                ((IQvsView)unitConsistencyControl).UpdateView();
            }
            else if (termConsistencyControl.Visible)
            {
                ((IQvsView)termConsistencyControl).UpdateView();
            }
        }
    
        void IQvsView.SetActive() { }
        void IQvsView.SetInactive() { }
        
        /// <summary>
        /// Updates and additions leave the shown results as they are; only a removal invalidates
        /// them.
        /// </summary>
        void IQvsView.HandleRequirementsUpdated(IEnumerable<DocumentRequirement> documentRequirements) { }
        void IQvsView.HandleRequirementsAdded(IEnumerable<DocumentRequirement> documentRequirements)
        {

        }
    
        void IQvsView.HandleRequirementsRemoved(IEnumerable<DocumentRequirement> ids)
        {
            InvalidateContent();
        }
    
        #endregion
    
        #region TTP
    
        /// <summary>
        /// Passes the term definition pane and its control through to the term view, which handles
        /// showing and hiding it.
        /// </summary>
        internal void SetTermDefinitionTaskPane(
            CustomTaskPane termDefinitionTaskPane,
            TermDefinitionControl termDefinitionControl)
        {
            termConsistencyControl.SetTermDefinitionTaskPane(
                termDefinitionTaskPane, termDefinitionControl);
        }
        
        internal void HideTermDefinitionTaskPane()
        {
            termConsistencyControl.HideTermDefinitionTaskPaneAfterConfirmation();
        }
    
        #endregion
    
        #region Dispose
    
        /// <summary>
        /// Removes the handler subscribed in ConsistencyControl_Load before the designer components
        /// are disposed; the unsubscribe runs only when components is non-null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // TTP
                termConsistencyControl.TagChangeHandler -= HandleTermConsistensyControlTagChange;
    
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
