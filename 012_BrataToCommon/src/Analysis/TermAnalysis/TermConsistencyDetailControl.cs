/*
 * Shows the detail of one term in a tree: the selected term with the requirements that use it,
 * then each similar term held in its row with that term's requirements, highest score first. The
 * parent passes the row through SetTermResultParentRow and calls the threshold handler after
 * changing the threshold; both rebuild the tree through Reload. Clicking a requirement selects it
 * through the selection provider and highlights the term's phrase instances in it. Back clears the
 * highlighting and raises Exited. Setup must run before a requirement is clicked.
 */
using DevComponents.AdvTree;
using log4net;
using BrataTo.Analysis;
using BrataTo.Common.CommonComponents;
using BrataTo.Common.Debugging;
using BrataTo.Common.Main;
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

namespace BrataTo.Common.Analysis.TermAnalysis
{
    /// <summary>
    /// Detail of one term: the requirements that use it, then each similar term at or above the
    /// threshold with the requirements that use that one. Selecting a requirement selects it in
    /// the document and highlights the term's phrase instances in it.
    /// </summary>
    public partial class TermConsistencyDetailControl : UserControl, IQvsView
    {
        /// <summary>
        /// Used only to record entering the view in UpdateView.
        /// </summary>
        private readonly ITelemetryClient _telemetryClient = new TelemetryClient();
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TermConsistencyDetailControl));

        private IHighlightingService _highlighting;
        private IRequirementsModel _qvsRequirementsModel;
        private IRequirementSelectionProvider _selectionProvider;
        /// <summary>
        /// The term being shown; Reload leaves the tree empty while it is null.
        /// </summary>
        private TermResultTermRow _termResultParentRow;

        /// <summary>
        /// Raised by the back button; the parent then shows the term list again.
        /// </summary>
        public event Action Exited;

        public TermConsistencyDetailControl()
        {
            InitializeComponent();
        }

        public void Setup(IHighlightingService highlighting, IRequirementsModel qvsRequirementsModel, IRequirementSelectionProvider selectionProvider)
        {
            _highlighting = highlighting;
            _qvsRequirementsModel = qvsRequirementsModel;
            _selectionProvider = selectionProvider;
        }

        public void SetTermResultParentRow(TermResultTermRow termResultParentRow)
        {
            // Stored before Reload, which reads it; the header label shows the lemma.
            _termResultParentRow = termResultParentRow;
            termLabel.Text = termResultParentRow.Lemma;
            Reload();
        }

        /// <summary>
        /// The parent has already written the new minimum into the row; the similar terms are
        /// listed again against it.
        /// </summary>
        public void similarityPercentageThreshold_ValueChanged()
        {
            // Reload applies no threshold itself and shows whatever SimilarTermRows holds now.
            Reload();
        }

        private void Reload()
        {
            detailsAdvTree.BeginUpdate();
            try
            {
                // Cleared first, so a null row leaves an empty tree instead of old rows.
                detailsAdvTree.ClearAndDisposeAllNodes();
                if (_termResultParentRow == null)
                {
                    return;
                }
                // The selected term goes first with a null score, which leaves its percent cell
                // empty.
                detailsAdvTree.Nodes.Add(GetTermNode(_termResultParentRow.Lemma, _termResultParentRow.RequirementRows, null));
                // Sorted descending, so 0.91 comes before 0.84; LINQ ordering is stable, so equal
                // scores keep their order in the row.
                foreach (TermResultSimilarTermRow similarTermRow in _termResultParentRow.SimilarTermRows.OrderByDescending(r => r.SimilarityScore))
                {
                    detailsAdvTree.Nodes.Add(GetTermNode(similarTermRow.Lemma, similarTermRow.RequirementRows, similarTermRow.SimilarityScore));
                }
            }
            finally
            {
                detailsAdvTree.EndUpdate();
            }
        }

        /// <summary>
        /// A term row (cells: term, requirement count, matched percent) with one child per
        /// requirement; the selected term itself has no percent.
        /// </summary>
        private Node GetTermNode(string lemma, List<TermResultRequirementRow> requirementRows, double? similarityScore)
        {
            // Expanded so requirement rows show without a click. The text goes into the node's
            // first cell, and the two added cells fill the count and percent columns.
            var termNode = new Node { FullRowBackground = true, Expanded = true, Style = detailsAdvTree.parentRowStyle };
            termNode.Cells[0].Text = lemma;
            termNode.Cells.Add(new Cell(requirementRows.Count.ToString(CultureInfo.InvariantCulture)) { StyleNormal = detailsAdvTree.parentAdditionalCellStyle });
            // P2 keeps two decimals, so 0.8734 shows as 87.34 with a percent sign.
            termNode.Cells.Add(new Cell(similarityScore?.ToString("P2", CultureInfo.InvariantCulture) ?? string.Empty) { StyleNormal = detailsAdvTree.parentAdditionalCellStyle });
            foreach (TermResultRequirementRow requirementRow in requirementRows)
            {
                // Only requirement rows carry a DataKey, so clicks on term rows do nothing.
                var requirementNode = new Node(requirementRow.Summary) { DataKey = requirementRow, Style = detailsAdvTree.childRowStyle };
                termNode.Nodes.Add(requirementNode);
            }
            return termNode;
        }

        private void detailsAdvTree_NodeClick(object sender, TreeNodeMouseEventArgs e)
        {
            try
            {
                if (e.Node?.DataKey is TermResultRequirementRow requirementRow)
                {
                    _selectionProvider.SelectRequirement(requirementRow.RequirementId);
                    // All phrase instances of the term in this requirement share one colour, keyed
                    // in the map the highlighting service takes.
                    var spans = new Dictionary<Color, IReadOnlyList<Span>>
                    {
                        { TermResultRequirementRow.Color, requirementRow.PhraseInstances.Select(p => p.Span).ToList() }
                    };
                    _highlighting.HighlightTriggerWordsAndPhraseInstances(requirementRow.RequirementId, spans);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(detailsAdvTree_NodeClick));
            }
        }

        private void backButton_Click(object sender, EventArgs e)
        {
            // Highlighting is cleared before Exited is raised, so the list view does not open with
            // this term still marked.
            _highlighting?.ClearHighlighting();
            Exited?.Invoke();
        }

        NavigationLocation IQvsView.Location => NavigationLocation.TermConsistencyDetails;

        void IQvsView.UpdateView()
        {
            // The selection is cleared each time the view is entered, so no row stays selected
            // from an earlier visit.
            detailsAdvTree.SelectedNode = null;
            try
            {
                _telemetryClient.TrackNavigation(((IQvsView)this).Location, null);
            }
            catch (Exception ex)
            {
                // A failure is logged as a warning and does not stop the view from opening.
                _logger.Warn("There was a problem tracking Term detail view entry telemetry ", ex);
            }
        }

        void IQvsView.SetActive() { }

        void IQvsView.SetInactive() { }

        void IQvsView.HandleRequirementsUpdated(IEnumerable<DocumentRequirement> documentRequirements) { }

        void IQvsView.HandleRequirementsAdded(IEnumerable<DocumentRequirement> documentRequirements) { }

        void IQvsView.HandleRequirementsRemoved(IEnumerable<DocumentRequirement> documentRequirements) { }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a header with the back button and the term label sits above the tree.
        /// The Back click and NodeClick handlers are hooked here.
        /// </summary>
        private void InitializeComponent()
        {
            headerTableLayoutPanel = new TableLayoutPanel();
            backButton = new Button();
            termLabel = new Label();
            detailsAdvTree = new QVTree();
            termColumnHeader = new DevComponents.AdvTree.ColumnHeader();
            numberOfRequirementsColumnHeader = new DevComponents.AdvTree.ColumnHeader();
            matchedPercentColumnHeader = new DevComponents.AdvTree.ColumnHeader();
            headerTableLayoutPanel.SuspendLayout();
            ((ISupportInitialize)detailsAdvTree).BeginInit();
            SuspendLayout();
            // headerTableLayoutPanel
            headerTableLayoutPanel.BackColor = Color.FromArgb(204, 232, 231);
            headerTableLayoutPanel.ColumnCount = 2;
            headerTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            headerTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            headerTableLayoutPanel.Controls.Add(backButton, 0, 0);
            headerTableLayoutPanel.Controls.Add(termLabel, 1, 0);
            headerTableLayoutPanel.Dock = DockStyle.Top;
            headerTableLayoutPanel.Name = "headerTableLayoutPanel";
            headerTableLayoutPanel.RowCount = 1;
            headerTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            headerTableLayoutPanel.Size = new Size(811, 37);
            // backButton
            backButton.Anchor = AnchorStyles.Left;
            backButton.AutoSize = true;
            backButton.Name = "backButton";
            backButton.Text = "< Back";
            backButton.Click += backButton_Click;
            // termLabel
            termLabel.Anchor = AnchorStyles.Left;
            termLabel.AutoSize = true;
            termLabel.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            termLabel.ForeColor = Color.FromArgb(6, 196, 188);
            termLabel.Name = "termLabel";
            // detailsAdvTree
            detailsAdvTree.AllowDrop = false;
            detailsAdvTree.BackColor = Color.FromArgb(239, 239, 239);
            detailsAdvTree.Columns.Add(termColumnHeader);
            detailsAdvTree.Columns.Add(numberOfRequirementsColumnHeader);
            detailsAdvTree.Columns.Add(matchedPercentColumnHeader);
            detailsAdvTree.Dock = DockStyle.Fill;
            detailsAdvTree.DragDropEnabled = false;
            detailsAdvTree.ExpandButtonType = eExpandButtonType.Triangle;
            detailsAdvTree.Font = new Font("Microsoft Sans Serif", 9.75F);
            detailsAdvTree.Name = "detailsAdvTree";
            detailsAdvTree.SelectionBoxStyle = eSelectionStyle.HighlightCells;
            detailsAdvTree.NodeClick += detailsAdvTree_NodeClick;
            // termColumnHeader
            termColumnHeader.Editable = false;
            termColumnHeader.Name = "termColumnHeader";
            termColumnHeader.StretchToFill = true;
            termColumnHeader.StyleNormal = "mainHeaderStyle";
            termColumnHeader.Text = "Term / Requirement";
            termColumnHeader.Width.Absolute = 400;
            // numberOfRequirementsColumnHeader
            numberOfRequirementsColumnHeader.Editable = false;
            numberOfRequirementsColumnHeader.Name = "numberOfRequirementsColumnHeader";
            numberOfRequirementsColumnHeader.StyleNormal = "mainHeaderStyle";
            numberOfRequirementsColumnHeader.Text = "# of Req.";
            numberOfRequirementsColumnHeader.Width.Absolute = 90;
            // matchedPercentColumnHeader
            matchedPercentColumnHeader.Editable = false;
            matchedPercentColumnHeader.Name = "matchedPercentColumnHeader";
            matchedPercentColumnHeader.StyleNormal = "mainHeaderStyle";
            matchedPercentColumnHeader.Text = "Matched %";
            matchedPercentColumnHeader.Width.Absolute = 120;
            // TermConsistencyDetailControl
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            Controls.Add(detailsAdvTree);
            Controls.Add(headerTableLayoutPanel);
            Margin = new Padding(0);
            Name = "TermConsistencyDetailControl";
            Size = new Size(811, 520);
            headerTableLayoutPanel.ResumeLayout(false);
            headerTableLayoutPanel.PerformLayout();
            ((ISupportInitialize)detailsAdvTree).EndInit();
            ResumeLayout(false);
        }

        private IContainer components;
        private TableLayoutPanel headerTableLayoutPanel;
        private Button backButton;
        private Label termLabel;
        private QVTree detailsAdvTree;
        private DevComponents.AdvTree.ColumnHeader termColumnHeader;
        private DevComponents.AdvTree.ColumnHeader numberOfRequirementsColumnHeader;
        private DevComponents.AdvTree.ColumnHeader matchedPercentColumnHeader;
    }
}
