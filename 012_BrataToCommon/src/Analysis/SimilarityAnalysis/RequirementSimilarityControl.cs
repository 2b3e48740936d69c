/*
 * Shows similarity analysis results as a two-level tree and filters it by the matching strength
 * chosen in the header. ShowAnalysisResults picks one content view by the similarity progress
 * status. On completion ShowResults builds the full parent rows once, and Reload rebuilds the
 * visible tree from them each time the strength changes. Clicking a row selects the requirement
 * through the selection provider, and a child row also fills the diff control and opens the task
 * pane given by SetSimilarityTaskPane. Setup and SetSimilarityTaskPane must run before rows are
 * clicked, or selection and the diff are skipped.
 */
using DevComponents.AdvTree;
using log4net;
using Microsoft.Office.Tools;
using BrataTo.Analysis;
using BrataTo.Analysis.Similarity;
using BrataTo.Common.BrataToDocument;
using BrataTo.Common.CommonComponents;
using BrataTo.Common.Controls.Similarity;
using BrataTo.Common.Debugging;
using BrataTo.Common.Model;
using BrataTo.Common.RequirementMarking;
using BrataTo.Common.Telemetry;
using BrataTo.Telemetry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace BrataTo.Common.Analysis.SimilarityAnalysis
{
    /// <summary>
    /// The similarity tab: one row per requirement that has similar requirements at or above the
    /// matching strength, with those requirements as child rows. Choosing a child row shows the
    /// pair side by side in the similarity task pane.
    /// </summary>
    public partial class RequirementSimilarityControl : UserControl, IQvsView
    {
        /// <summary>
        /// Created with the control and used only to record entering the view in UpdateView.
        /// </summary>
        private readonly ITelemetryClient _telemetryClient = new TelemetryClient();
        private static readonly ILog _logger = LogManager.GetLogger(typeof(RequirementSimilarityControl));

        /// <summary>
        /// A percent, not a score: Reload divides it by 100, so 75 keeps pairs scoring 0.75 or
        /// more.
        /// </summary>
        private const int DEFAULT_MATCHING_STRENGTH = 75;

        /// <summary>
        /// Source of the requirement text for the diff; ShowDiff does nothing while it is null.
        /// </summary>
        private QVSDocument _qvsDocument;
        private IRequirementsModel _requirementsModel;
        private IRequirementSelectionProvider _selectionProvider;
        /// <summary>
        /// Both stay null until SetSimilarityTaskPane is called; HideSimilarityTaskPane and
        /// ShowDiff check for that.
        /// </summary>
        private CustomTaskPane _similarityTaskPane;
        private RequirementSimilarityDiffControl _similarityDiffControl;

        /// <summary>
        /// Every requirement with at least one similar requirement, before any strength filter. It
        /// starts empty, so a Reload before any results gives an empty tree.
        /// </summary>
        private List<RequirementSimilarityParentRow> _parentRows = new List<RequirementSimilarityParentRow>();
        /// <summary>
        /// The prefixes the last completed analysis used, which ShowDiff hands to both requirement
        /// contents; null until results are shown.
        /// </summary>
        private List<string> _exclusionPrefixes;

        public RequirementSimilarityControl()
        {
            InitializeComponent();
            // The default is set before subscribing, so this assignment cannot reach this
            // control's handler and trigger a Reload.
            similarityMatchingStrengthControl.Value = DEFAULT_MATCHING_STRENGTH;
            similarityMatchingStrengthControl.MatchingStrengthChanged += similarityMatchingStrengthControl_MatchingStrengthChanged;
        }

        public void Setup(QVSDocument qvsDocument, Action rerunAnalysisAction, IRequirementsModel requirementsModel, IRequirementSelectionProvider selectionProvider)
        {
            _qvsDocument = qvsDocument;
            _requirementsModel = requirementsModel;
            _selectionProvider = selectionProvider;
            // Each state view gets the same rerun action, so its button can start the analysis
            // again.
            analysisErrorControl.Setup(rerunAnalysisAction);
            analysisCancelledControl.Setup(AnalysisType.Similarity, rerunAnalysisAction);
            analysisInvalidControl.Setup(AnalysisType.Similarity, rerunAnalysisAction);
        }

        internal void SetSimilarityTaskPane(CustomTaskPane similarityTaskPane, RequirementSimilarityDiffControl similarityDiffControl)
        {
            _similarityTaskPane = similarityTaskPane;
            _similarityDiffControl = similarityDiffControl;
        }

        public void HideSimilarityTaskPane()
        {
            // Does nothing before a pane has been given or while it is already hidden.
            if (_similarityTaskPane != null && _similarityTaskPane.Visible)
            {
                _similarityTaskPane.Visible = false;
            }
        }

        public int GetMatchingStrengthPercentThreshold()
        {
            return similarityMatchingStrengthControl.Value;
        }

        /// <summary>
        /// Reads the lowest allowed matching strength from the settings again ("0.6" gives 60) and
        /// names it in the label, before new results are shown.
        /// </summary>
        public void UpdateRequirementSimilarityLabel()
        {
            // The setting is a fraction, and a missing setting falls back to "0.5", giving 50. It
            // is parsed with the invariant culture, so "0.6" reads the same on machines whose
            // culture uses a decimal comma.
            int minimum = (int)(double.Parse(SystemSettings.Default.MinSimilarityScore ?? "0.5", CultureInfo.InvariantCulture) * 100);
            similarityMatchingStrengthControl.MinimumStrength = minimum;
            similarityMatchingStrengthControl.SetMatchingStrengthLabel($"Matching Strength (min. {minimum}%)");
        }

        /// <summary>
        /// Results no longer match the document (requirements were removed or reanalysed one by
        /// one): only the invalid view stays.
        /// </summary>
        public void InvalidateContent()
        {
            // The pane is hidden first, so a stale pair is not left open beside the invalid view.
            HideSimilarityTaskPane();
            ShowOnly(analysisInvalidControl);
        }

        public void ShowAnalysisResults(AnalysisResults analysisResults)
        {
            // Only the similarity status is read here; the state of other analyses in the same
            // results plays no part.
            switch (analysisResults.SimilarityProgressStatus)
            {
                case ProgressStatus.Complete:
                    ShowResults(analysisResults);
                    break;
                case ProgressStatus.Analyzing:
                    // Callers must wait until the analysis has finished; a running analysis here
                    // is treated as a caller error.
                    throw new InvalidOperationException("Should not still be analyzing.");
                case ProgressStatus.Canceled:
                    ShowOnly(analysisCancelledControl);
                    break;
                case ProgressStatus.Unsuccessful:
                    // No requirement qualified, so a message replaces the tree instead of the
                    // error view.
                    lblSimilarityMessage.Text = "No requirement is long enough for similarity analysis.";
                    ShowOnly(lblSimilarityMessage);
                    break;
                default:
                    // Any other status shows the error view with its rerun action.
                    ShowOnly(analysisErrorControl);
                    break;
            }
        }

        private void ShowResults(AnalysisResults analysisResults)
        {
            _exclusionPrefixes = analysisResults.ExclusionPrefixesUsed;
            // Drops entries with no similar requirements and entries whose key is missing from
            // Requirements, so each parent row can find its own requirement. The strength filter
            // is left to Reload.
            _parentRows = analysisResults.RequirementsSimilairities
                .Where(kvp => kvp.Value.Count > 0 && analysisResults.Requirements.ContainsKey(kvp.Key))
                .Select(kvp => new RequirementSimilarityParentRow(kvp.Key, kvp.Value, analysisResults.Requirements))
                .ToList();
            // The tree is filled before it is made visible.
            Reload();
            ShowOnly(similarityAdvTree);
        }

        /// <summary>
        /// Rows are rebuilt for the current strength: a requirement is listed only with a similar
        /// requirement at or above it, most similar first.
        /// </summary>
        private void Reload()
        {
            // Example: a strength of 80 gives 0.8, so a pair scoring 0.79 is hidden and a pair
            // scoring 0.8 is kept.
            double minimumScore = GetMatchingStrengthPercentThreshold() / 100d;
            int shown = 0;
            similarityAdvTree.BeginUpdate();
            try
            {
                // Old nodes are disposed, not just removed, because every reload builds new ones.
                similarityAdvTree.ClearAndDisposeAllNodes();
                foreach (RequirementSimilarityParentRow parentRow in _parentRows)
                {
                    var childRows = parentRow.RequirementSimilarityChildRows
                        .Where(c => c.SimilarityScore >= minimumScore)
                        .OrderByDescending(c => c.SimilarityScore)
                        .ToList();
                    // A parent whose pairs all fall below the strength is left out entirely.
                    if (childRows.Count == 0)
                    {
                        continue;
                    }
                    var parentNode = new Node(parentRow.Summary) { DataKey = parentRow, FullRowBackground = true, Style = similarityAdvTree.parentRowStyle };
                    // The second column counts only the pairs left after filtering, so it shrinks
                    // as the strength rises.
                    parentNode.Cells.Add(new Cell(childRows.Count.ToString(CultureInfo.InvariantCulture)) { StyleNormal = similarityAdvTree.parentAdditionalCellStyle });
                    // The third column is the best score, which is childRows[0] after the
                    // descending sort. P0 rounds to whole percent, so 0.756 shows as 76.
                    parentNode.Cells.Add(new Cell(childRows[0].SimilarityScore.ToString("P0", CultureInfo.InvariantCulture)) { StyleNormal = similarityAdvTree.parentAdditionalCellStyle });
                    foreach (RequirementSimilarityChildRow childRow in childRows)
                    {
                        var childNode = new Node(childRow.Summary) { DataKey = childRow, Style = similarityAdvTree.childRowStyle };
                        // An empty cell keeps the child's score under the Matched % column.
                        childNode.Cells.Add(new Cell(string.Empty));
                        childNode.Cells.Add(new Cell(childRow.SimilarityScore.ToString("P0", CultureInfo.InvariantCulture)) { StyleNormal = similarityAdvTree.childAdditionalCellStyle });
                        parentNode.Nodes.Add(childNode);
                    }
                    similarityAdvTree.Nodes.Add(parentNode);
                    shown++;
                }
            }
            finally
            {
                // EndUpdate sits in finally, so the tree is not left locked if building a row
                // throws.
                similarityAdvTree.EndUpdate();
            }
            // Tag holds the number of requirements listed, not the number of pairs.
            Tag = string.Format(CultureInfo.CurrentCulture, "Viewing {0} requirements", shown);
        }

        private void ShowOnly(Control control)
        {
            // The strength control is shown and hidden together with the tree, since it only
            // filters the tree.
            similarityAdvTree.Visible = control == similarityAdvTree;
            similarityMatchingStrengthControl.Visible = control == similarityAdvTree;
            analysisInvalidControl.Visible = control == analysisInvalidControl;
            analysisErrorControl.Visible = control == analysisErrorControl;
            analysisCancelledControl.Visible = control == analysisCancelledControl;
            lblSimilarityMessage.Visible = control == lblSimilarityMessage;
        }

        private void similarityMatchingStrengthControl_MatchingStrengthChanged()
        {
            try
            {
                // Reload disposes every row, so an open pair would no longer have a row behind it.
                HideSimilarityTaskPane();
                Reload();
            }
            catch (Exception ex)
            {
                // Errors from this event handler are reported here instead of reaching WinForms.
                DebugHelper.HandleUnknownException(ex, _logger, nameof(similarityMatchingStrengthControl_MatchingStrengthChanged));
            }
        }

        /// <summary>
        /// A requirement row selects the requirement in the document; a similar-requirement row
        /// also opens the pair in the task pane.
        /// </summary>
        private void similarityAdvTree_NodeClick(object sender, TreeNodeMouseEventArgs e)
        {
            try
            {
                // DataKey holds the row object set in Reload, and its type tells child rows from
                // parent rows.
                if (e.Node?.DataKey is RequirementSimilarityChildRow childRow)
                {
                    // The requirement is selected before the diff is filled; a parent row only
                    // selects.
                    _selectionProvider?.SelectRequirement(childRow.RequirementId);
                    ShowDiff(childRow);
                }
                else if (e.Node?.DataKey is RequirementSimilarityParentRow parentRow)
                {
                    _selectionProvider?.SelectRequirement(parentRow.RequirementId);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(similarityAdvTree_NodeClick));
            }
        }

        private void ShowDiff(RequirementSimilarityChildRow childRow)
        {
            // If Setup or SetSimilarityTaskPane has not run, the click only selects the
            // requirement.
            if (_similarityDiffControl == null || _qvsDocument == null)
            {
                return;
            }
            IRequirementContent parentContent = _qvsDocument.GetRequirementContent(childRow.Parent.RequirementId);
            IRequirementContent childContent = _qvsDocument.GetRequirementContent(childRow.RequirementId);
            // Set on both contents before SetText, so the diff uses the prefixes of the analysis
            // that produced the score.
            parentContent.ExclusionPrefixes = _exclusionPrefixes;
            childContent.ExclusionPrefixes = _exclusionPrefixes;
            _similarityDiffControl.SetText(parentContent, childContent, childRow.SimilarityScore.ToString("P0", CultureInfo.InvariantCulture));
            if (_similarityTaskPane != null)
            {
                // The pane opens only after its text has been set.
                _similarityTaskPane.Visible = true;
            }
        }

        NavigationLocation IQvsView.Location => NavigationLocation.Similarity;

        void IQvsView.UpdateView()
        {
            try
            {
                // Entering the view only records telemetry; the tree is not rebuilt.
                _telemetryClient.TrackNavigation(NavigationLocation.Similarity, null);
            }
            catch (Exception ex)
            {
                // A failure is logged as a warning and does not stop the view from opening.
                _logger.Warn("There was a problem tracking Similarity view entry telemetry ", ex);
            }
        }

        void IQvsView.SetActive() { }

        void IQvsView.SetInactive() { }

        void IQvsView.HandleRequirementsUpdated(IEnumerable<DocumentRequirement> documentRequirements) { }

        void IQvsView.HandleRequirementsAdded(IEnumerable<DocumentRequirement> documentRequirements) { }

        /// <summary>
        /// Any removal makes the pairs stale, as in the consistency tab.
        /// </summary>
        void IQvsView.HandleRequirementsRemoved(IEnumerable<DocumentRequirement> documentRequirements)
        {
            InvalidateContent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The check guards against a null components field, since the layout code never
                // creates it.
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a header row with the title and the strength control sits above a panel
        /// holding the tree and the four alternative views. Every view but the tree starts hidden,
        /// and ShowOnly switches between them later. The NodeClick handler is hooked here.
        /// </summary>
        private void InitializeComponent()
        {
            headerTableLayoutPanel = new TableLayoutPanel();
            headerLabel = new Label();
            similarityMatchingStrengthControl = new MatchingStrengthControl();
            pnlContent = new Panel();
            similarityAdvTree = new QVTree();
            requirementColumnHeader = new DevComponents.AdvTree.ColumnHeader();
            numberOfSimilarColumnHeader = new DevComponents.AdvTree.ColumnHeader();
            matchedPercentColumnHeader = new DevComponents.AdvTree.ColumnHeader();
            analysisInvalidControl = new AnalysisInvalidControl();
            analysisErrorControl = new AnalysisErrorControl();
            analysisCancelledControl = new AnalysisCancelledControl();
            lblSimilarityMessage = new Label();
            headerTableLayoutPanel.SuspendLayout();
            pnlContent.SuspendLayout();
            ((ISupportInitialize)similarityAdvTree).BeginInit();
            SuspendLayout();
            // headerTableLayoutPanel
            headerTableLayoutPanel.BackColor = Color.FromArgb(204, 232, 231);
            headerTableLayoutPanel.ColumnCount = 2;
            headerTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            headerTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            headerTableLayoutPanel.Controls.Add(headerLabel, 0, 0);
            headerTableLayoutPanel.Controls.Add(similarityMatchingStrengthControl, 1, 0);
            headerTableLayoutPanel.Dock = DockStyle.Top;
            headerTableLayoutPanel.Name = "headerTableLayoutPanel";
            headerTableLayoutPanel.RowCount = 1;
            headerTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            headerTableLayoutPanel.Size = new Size(811, 40);
            // headerLabel
            headerLabel.Anchor = AnchorStyles.Left;
            headerLabel.AutoSize = true;
            headerLabel.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            headerLabel.ForeColor = Color.FromArgb(6, 196, 188);
            headerLabel.Name = "headerLabel";
            headerLabel.Text = "Requirement Similarity";
            // similarityMatchingStrengthControl
            similarityMatchingStrengthControl.Dock = DockStyle.Fill;
            similarityMatchingStrengthControl.Name = "similarityMatchingStrengthControl";
            similarityMatchingStrengthControl.Type = "RequirementSimilarity";
            // pnlContent
            pnlContent.Controls.Add(similarityAdvTree);
            pnlContent.Controls.Add(analysisInvalidControl);
            pnlContent.Controls.Add(analysisErrorControl);
            pnlContent.Controls.Add(analysisCancelledControl);
            pnlContent.Controls.Add(lblSimilarityMessage);
            pnlContent.Dock = DockStyle.Fill;
            pnlContent.Name = "pnlContent";
            // similarityAdvTree
            similarityAdvTree.AllowDrop = false;
            similarityAdvTree.BackColor = Color.FromArgb(239, 239, 239);
            similarityAdvTree.Columns.Add(requirementColumnHeader);
            similarityAdvTree.Columns.Add(numberOfSimilarColumnHeader);
            similarityAdvTree.Columns.Add(matchedPercentColumnHeader);
            similarityAdvTree.Dock = DockStyle.Fill;
            similarityAdvTree.DragDropEnabled = false;
            similarityAdvTree.ExpandButtonType = eExpandButtonType.Triangle;
            similarityAdvTree.Font = new Font("Microsoft Sans Serif", 9.75F);
            similarityAdvTree.Name = "similarityAdvTree";
            similarityAdvTree.SelectionBoxStyle = eSelectionStyle.HighlightCells;
            similarityAdvTree.NodeClick += similarityAdvTree_NodeClick;
            // requirementColumnHeader
            requirementColumnHeader.Editable = false;
            requirementColumnHeader.Name = "requirementColumnHeader";
            requirementColumnHeader.StretchToFill = true;
            requirementColumnHeader.StyleNormal = "mainHeaderStyle";
            requirementColumnHeader.Text = "Requirement";
            requirementColumnHeader.Width.Absolute = 400;
            // numberOfSimilarColumnHeader
            numberOfSimilarColumnHeader.Editable = false;
            numberOfSimilarColumnHeader.Name = "numberOfSimilarColumnHeader";
            numberOfSimilarColumnHeader.StyleNormal = "mainHeaderStyle";
            numberOfSimilarColumnHeader.Text = "# of Similar";
            numberOfSimilarColumnHeader.Width.Absolute = 90;
            // matchedPercentColumnHeader
            matchedPercentColumnHeader.Editable = false;
            matchedPercentColumnHeader.Name = "matchedPercentColumnHeader";
            matchedPercentColumnHeader.StyleNormal = "mainHeaderStyle";
            matchedPercentColumnHeader.Text = "Matched %";
            matchedPercentColumnHeader.Width.Absolute = 120;
            // analysisInvalidControl
            analysisInvalidControl.Dock = DockStyle.Fill;
            analysisInvalidControl.Name = "analysisInvalidControl";
            analysisInvalidControl.Visible = false;
            // analysisErrorControl
            analysisErrorControl.AnalysisType = "Similarity";
            analysisErrorControl.Dock = DockStyle.Fill;
            analysisErrorControl.Name = "analysisErrorControl";
            analysisErrorControl.Visible = false;
            // analysisCancelledControl
            analysisCancelledControl.AnalysisType = "Similarity";
            analysisCancelledControl.Dock = DockStyle.Fill;
            analysisCancelledControl.Name = "analysisCancelledControl";
            analysisCancelledControl.Visible = false;
            // lblSimilarityMessage
            lblSimilarityMessage.Dock = DockStyle.Fill;
            lblSimilarityMessage.Font = new Font("Segoe UI", 9.75F);
            lblSimilarityMessage.Name = "lblSimilarityMessage";
            lblSimilarityMessage.TextAlign = ContentAlignment.MiddleCenter;
            lblSimilarityMessage.Visible = false;
            // RequirementSimilarityControl
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            Controls.Add(pnlContent);
            Controls.Add(headerTableLayoutPanel);
            Margin = new Padding(0);
            Name = "RequirementSimilarityControl";
            Size = new Size(811, 560);
            headerTableLayoutPanel.ResumeLayout(false);
            headerTableLayoutPanel.PerformLayout();
            pnlContent.ResumeLayout(false);
            ((ISupportInitialize)similarityAdvTree).EndInit();
            ResumeLayout(false);
        }

        private IContainer components;
        private TableLayoutPanel headerTableLayoutPanel;
        private Label headerLabel;
        private MatchingStrengthControl similarityMatchingStrengthControl;
        private Panel pnlContent;
        private QVTree similarityAdvTree;
        private DevComponents.AdvTree.ColumnHeader requirementColumnHeader;
        private DevComponents.AdvTree.ColumnHeader numberOfSimilarColumnHeader;
        private DevComponents.AdvTree.ColumnHeader matchedPercentColumnHeader;
        private AnalysisInvalidControl analysisInvalidControl;
        private AnalysisErrorControl analysisErrorControl;
        private AnalysisCancelledControl analysisCancelledControl;
        private Label lblSimilarityMessage;
    }
}
