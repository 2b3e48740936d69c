/*
 * Shows term-consistency results as a four-column term list and lets the user filter it by search
 * text. The columns are term, requirement count, similar-term count and highest similarity. A
 * caller passes TermResultTermRow objects to SetTermResultParentRows, which refreshes the
 * search-box suggestions and then rebuilds every tree node in Reload. Each node keeps its row in
 * DataKey, so a click or Enter can raise TermResultParentRowSelected with it. Typing in the search
 * box only toggles node visibility and reports the visible count through TermsFiltered. A
 * separately supplied term definition control is consulted when asking whether to save an edited
 * definition.
 */
using DevComponents.AdvTree;
using log4net;
using Microsoft.Office.Tools;
using BrataTo.Analysis.Terms;
using BrataTo.Common.CommonComponents;
using BrataTo.Common.Controls;
using BrataTo.Common.Debugging;
using BrataTo.Common.Events;
using BrataTo.Common.Model;
using BrataTo.Common.Telemetry;
using BrataTo.Common.Utils;
using BrataTo.Controls;
using BrataTo.Telemetry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace BrataTo.Common.Analysis.TermAnalysis
{
    public partial class TermConsistencyMasterControl : UserControl, IQvsView
    {
        private readonly ITelemetryClient _telemetryClient = new TelemetryClient();
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TermConsistencyMasterControl));

        /// <summary>
        /// Set only through SetTermDefinitionTaskPane; ConfirmTermDefinitionSave dereferences it,
        /// so that call must come first.
        /// </summary>
        private TermDefinitionControl _termDefinitionControl;
        private CustomTaskPane _termDefinitionTaskPane;

        private enum TermsConsistencyColumn
        {
            Term,
            RequirementCount,
            SimilarTermCount,
            MaxSimilarityScore,
            GlossaryButton
        }

        public delegate void TermResultParentRowSelectedHandler(TermResultTermRow termResultParentRow);
        public event TermResultParentRowSelectedHandler TermResultParentRowSelected;
        public event EventHandler<TermsFilteredEventArgs> TermsFiltered;
        /// <summary>
        /// Starts as an empty list rather than null, so Reload and Clear work before
        /// SetTermResultParentRows is called.
        /// </summary>
        List<TermResultTermRow> _termResultParentRows = Enumerable.Empty<TermResultTermRow>().ToList();

        public TermConsistencyMasterControl()
        {
            InitializeComponent();

            // Each text change re-filters the existing nodes without rebuilding them.
            qvsSearchBox.SearchTextChanged += qvsSearchBox_SearchTextChanged;
        }

        /// <summary>
        /// Resets the search text so that the next rebuild shows every term.
        /// </summary>
        public void Setup()
        {
            qvsSearchBox.Clear();
        }

        internal void SetTermDefinitionTaskPane(CustomTaskPane termDefinitionTaskPane, TermDefinitionControl termDefinitionControl)
        {
            _termDefinitionTaskPane = termDefinitionTaskPane;
            _termDefinitionControl = termDefinitionControl;
        }

        /// <summary>
        /// Only rebuilds the nodes. If a row's MinimumSimilarityScore has been changed, its setter
        /// has already dropped the cached similar terms, so Reload's reads recompute the counts and
        /// maxima.
        /// </summary>
        public void similarityPercentageThreshold_ValueChanged()
        {
            Reload();
        }

        /// <summary>
        /// A Node starts with its own first cell for the term text. Adding three more gives the
        /// four cells that Reload fills by index 0 to 3, one per column, and the extra cells share
        /// a style distinct from the row style.
        /// </summary>
        private Node GetTermNode()
        {
            var termNode = new Node { FullRowBackground = true };
            var requirementCountCell = new Cell();
            termNode.Cells.Add(requirementCountCell);
            var similarTermCountCell = new Cell();
            termNode.Cells.Add(similarTermCountCell);
            var similarityScoreCell = new Cell();
            termNode.Cells.Add(similarityScoreCell);
            termNode.Style = termsAdvTree.parentRowStyle;
            termNode.StyleMouseOver = termsAdvTree.rowSelectionStyle;
            requirementCountCell.StyleNormal = termsAdvTree.parentAdditionalCellStyle;
            similarTermCountCell.StyleNormal = termsAdvTree.parentAdditionalCellStyle;
            similarityScoreCell.StyleNormal = termsAdvTree.parentAdditionalCellStyle;
            return termNode;
        }

        /// <summary>
        /// Throws away every node and builds one per row in list order. The ascending mark only
        /// sets the term header's sort direction, since no nodes are sorted here. BeginUpdate and
        /// EndUpdate sit in try/finally so the tree resumes painting even if a row throws.
        /// </summary>
        private void Reload()
        {
            termColumnHeader.SortDirection = eSortDirection.Ascending;
            termsAdvTree.BeginUpdate();
            try
            {
                termsAdvTree.ClearAndDisposeAllNodes();
                // Uses the same case-insensitive substring filter as ApplySearchFilter, so a
                // rebuild keeps the current search; unlike that method, no TermsFiltered event is
                // raised here.
                var filter = qvsSearchBox.SearchText.ToLower();
                
                foreach (var termResultParentRow in _termResultParentRows)
                {
                    // Uses RequirementRows.Count, which can be lower than the term's requirement
                    // entries when some requirement ids were missing and skipped.
                    var requirementsCount = termResultParentRow.RequirementRows;
                    var text = termResultParentRow.Lemma;
                    var termNode = GetTermNode();
                    termNode.Cells[0].Text = text;
                    termNode.Cells[1].Text = requirementsCount.Count.ToString(CultureInfo.InvariantCulture);
                    termNode.Cells[2].Text = termResultParentRow.SimilarTermRows.Count.ToString(CultureInfo.InvariantCulture);
                    // P2 with the invariant culture turns 0.8567 into "85.67 %".
                    termNode.Cells[3].Text = termResultParentRow.MaximumSimilarityScore.ToString("P2", CultureInfo.InvariantCulture);
                    // The row object rides on the node so the click and Enter handlers can hand it
                    // back to listeners.
                    termNode.DataKey = termResultParentRow;
                    // An empty search shows everything; with the search "tor", a term "Vector"
                    // stays visible because its lowered text contains it.
                    termNode.Visible = !string.IsNullOrEmpty(filter) ? termNode.Text.ToLower().Contains(filter) : true;
                    termsAdvTree.Nodes.Add(termNode);
                }
            }
            finally
            {
                termsAdvTree.EndUpdate();
            }
        }

        /// <summary>
        /// Asks only when the definition control reports unsaved edits. Yes runs the control's own
        /// save handler, and No clears the modified flag so the same edits are not asked about
        /// again. Exceptions, including a missing definition control, are logged instead of thrown.
        /// </summary>
        internal void ConfirmTermDefinitionSave()
        {
            try
            {
                if (_termDefinitionControl.IsDefinitionModified)
                {
                    if (QvsMessageDialog.ShowWarningYesNoDialog(
                            FormResources.GlossaryTermDefinitionSaveMsg,
                            FormResources.BrataTo, false, this) == true)
                    {
                        TriggerSaveDefinitionButton();
                    }
                    else
                    {
                        _termDefinitionControl.IsDefinitionModified = false;
                    }
                }
            }
            catch(Exception ex)
            {
                ex.HandleUnknownException(_logger, nameof(ConfirmTermDefinitionSave));
            }
        }

        /// <summary>
        /// Reuses the definition control's save click handler, passing a null sender and empty
        /// event args.
        /// </summary>
        private void TriggerSaveDefinitionButton()
        {
            _termDefinitionControl.btnSave_Click(null, EventArgs.Empty);
        }

        /// <summary>
        /// Event-handler-shaped overload of the same call, for wiring to an event.
        /// </summary>
        private void TriggerSaveDefinitionButton(object sender, EventArgs e)
        {
            TriggerSaveDefinitionButton();
        }            
           

        /// <summary>
        /// Keeps the caller's list instance rather than a copy, so Clear later empties that same
        /// list. Suggestions are refreshed before the rebuild.
        /// </summary>
        public void SetTermResultParentRows(List<TermResultTermRow> termResultParentRows)
        {
            _termResultParentRows = termResultParentRows;
            SetTermSuggestions();
            Reload();
        }

        /// <summary>
        /// Replaces the autocomplete list with every row's lemma in list order; duplicate lemmas
        /// are added as given.
        /// </summary>
        private void SetTermSuggestions()
        {
            var autoCompleteStringCollection = new AutoCompleteStringCollection();
            foreach (var row in _termResultParentRows)
            {
                autoCompleteStringCollection.Add(row.Lemma);
            }

            qvsSearchBox.AutoCompleteStringCollection = autoCompleteStringCollection;
        }
        
        /// <summary>
        /// Checks that a node was hit; DataKey holds a TermResultTermRow, since Reload is the only
        /// code shown that adds nodes.
        /// </summary>
        private void termsAdvTree_NodeClick(object sender, TreeNodeMouseEventArgs e)
        {
            try
            {
                if(e.Node != null)
                {
                    TermResultParentRowSelected?.Invoke((TermResultTermRow)e.Node.DataKey);
                }                
            }
            catch (Exception ex) 
            { 
                ex.HandleUnknownException(_logger, nameof(termsAdvTree_NodeClick));
            }
        }

        /// <summary>
        /// A carriage return selects the term the same way a click does, using SelectedIndex into
        /// the top-level nodes; any exception is logged.
        /// </summary>
        private void termsAdvTree_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                if (e.KeyChar == '\r')
                {
                    var selectedNode = termsAdvTree.Nodes[termsAdvTree.SelectedIndex];
                    if(selectedNode != null)
                    {
                        TermResultParentRowSelected?.Invoke((TermResultTermRow)selectedNode.DataKey);
                    }                    
                }
            }
            catch(Exception ex)
            {
                ex.HandleUnknownException(_logger, nameof(termsAdvTree_KeyPress));
            }
        }

        /// <summary>
        /// Moves focus to the tree whenever the control is entered, so keyboard input lands on the
        /// term list.
        /// </summary>
        private void TermConsistencyMasterControl_Enter(object sender, EventArgs e)
        {
            try
            {
                termsAdvTree.Focus();
            }
            catch(Exception ex)
            {
                ex.HandleUnknownException(_logger, nameof(TermConsistencyMasterControl_Enter));
            }                       
        }

        /// <summary>
        /// Empties the stored list in place and disposes all nodes; no TermsFiltered event is
        /// raised.
        /// </summary>
        public void Clear()
        {
            _termResultParentRows.Clear();
            termsAdvTree.ClearAndDisposeAllNodes();
        }

        private void qvsSearchBox_SearchTextChanged(object sender, EventArgs eventArgs)
        {
            try 
            { 
                ApplySearchFilter(); 
            }
            catch (Exception ex) 
            { 
                ex.HandleUnknownException(_logger, nameof(qvsSearchBox_SearchTextChanged));
            }
        }

        /// <summary>
        /// Only toggles the visibility of existing nodes, then reports how many remain visible; for
        /// example, three nodes with one match report a count of 1.
        /// </summary>
        private void ApplySearchFilter()
        {
            var filter = qvsSearchBox.SearchText.ToLower();
            int totalCount = 0;
            foreach (Node node in termsAdvTree.Nodes)
            {
                node.Visible = !string.IsNullOrEmpty(filter) ? node.Text.ToLower().Contains(filter) : true;
                if (node.Visible){ totalCount++; }             
            }
            TermsFiltered?.Invoke(this, new TermsFilteredEventArgs(totalCount));
        }

        /// <summary>
        /// Telemetry failures are logged as warnings so entering the search box is not interrupted
        /// by tracking.
        /// </summary>
        private void OnTermSearchEnter(object sender, EventArgs e)
        {
            try 
            { 
                TrackTermSearchTelemetry(); 
            }
            catch (Exception ex) 
            { 
                _logger.Warn($"There was a problem tracking telemetry ", ex);
            }
        }
        private void IncludeGlossaryChanged(object sender, EventArgs e)
        {
            Reload();
        }

        NavigationLocation IQvsView.Location => NavigationLocation.TermConsistency;

        /// <summary>
        /// Clears the selection each time the view is shown, then records a navigation event.
        /// </summary>
        void IQvsView.UpdateView()
        {
            termsAdvTree.SelectedNode = null;
            TrackViewEnterTelemetry();
        }

        void IQvsView.SetActive() { }

        void IQvsView.SetInactive() { }

        void IQvsView.HandleRequirementsUpdated(IEnumerable<DocumentRequirement> documentRequirements) { }
        void IQvsView.HandleRequirementsAdded(IEnumerable<DocumentRequirement> documentRequirements) { }

        void IQvsView.HandleRequirementsRemoved(IEnumerable<DocumentRequirement> ids) { }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a header strip over the term tree in a two-row table whose top row is fixed at 40
        /// pixels. The strip holds the title label, a 3-pixel accent panel and a search box filling
        /// the rest. Also hooks up the search-box Enter, tree click, tree key press and control
        /// Enter handlers.
        /// </summary>
        private void InitializeComponent()
        {
            headerLabel = new Label();
            controlTableLayoutPanel = new TableLayoutPanel();
            titleContainerPanel = new Panel();
            qvsSearchBox = new QVSSearchBox();
            requirementSimilarityTableLayout = new TableLayoutPanel();
            termsAdvTree = new QVTree();
            termColumnHeader = new DevComponents.AdvTree.ColumnHeader();
            NumberOfRequirementsColumnHeader = new DevComponents.AdvTree.ColumnHeader();
            numberOfSimilarTermsColumnHeader = new DevComponents.AdvTree.ColumnHeader();
            highestMatchedPercentColumnHeader = new DevComponents.AdvTree.ColumnHeader();
            controlTableLayoutPanel.SuspendLayout();
            requirementSimilarityTableLayout.SuspendLayout();
            ((ISupportInitialize)termsAdvTree).BeginInit();
            SuspendLayout();
            // headerLabel
            headerLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            headerLabel.AutoSize = true;
            headerLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            headerLabel.ForeColor = System.Drawing.Color.FromArgb(6, 196, 188);
            headerLabel.Location = new System.Drawing.Point(3, 0);
            headerLabel.Name = "headerLabel";
            headerLabel.Size = new System.Drawing.Size(143, 37);
            headerLabel.TabIndex = 0;
            headerLabel.Text = "Term Consistency";
            headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // controlTableLayoutPanel
            controlTableLayoutPanel.BackColor = System.Drawing.Color.FromArgb(204, 232, 231);
            controlTableLayoutPanel.ColumnCount = 3;
            controlTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            controlTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 3F));
            controlTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            controlTableLayoutPanel.Controls.Add(headerLabel, 0, 0);
            controlTableLayoutPanel.Controls.Add(titleContainerPanel, 1, 0);
            controlTableLayoutPanel.Controls.Add(qvsSearchBox, 2, 0);
            controlTableLayoutPanel.Dock = DockStyle.Fill;
            controlTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            controlTableLayoutPanel.Margin = new Padding(0, 0, 0, 3);
            controlTableLayoutPanel.Name = "controlTableLayoutPanel";
            controlTableLayoutPanel.RowCount = 1;
            controlTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            controlTableLayoutPanel.Size = new System.Drawing.Size(811, 37);
            controlTableLayoutPanel.TabIndex = 0;
            // titleContainerPanel
            titleContainerPanel.BackColor = System.Drawing.Color.FromArgb(6, 196, 188);
            titleContainerPanel.Dock = DockStyle.Fill;
            titleContainerPanel.Location = new System.Drawing.Point(149, 0);
            titleContainerPanel.Margin = new Padding(0);
            titleContainerPanel.Name = "titleContainerPanel";
            titleContainerPanel.Size = new System.Drawing.Size(3, 37);
            titleContainerPanel.TabIndex = 1;
            // qvsSearchBox
            qvsSearchBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            qvsSearchBox.Location = new System.Drawing.Point(155, 4);
            qvsSearchBox.Name = "qvsSearchBox";
            qvsSearchBox.Size = new System.Drawing.Size(653, 29);
            qvsSearchBox.TabIndex = 2;
            qvsSearchBox.Enter += OnTermSearchEnter;
            // requirementSimilarityTableLayout
            requirementSimilarityTableLayout.AutoSize = true;
            requirementSimilarityTableLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            requirementSimilarityTableLayout.BackColor = System.Drawing.Color.FromArgb(6, 196, 188);
            requirementSimilarityTableLayout.ColumnCount = 1;
            requirementSimilarityTableLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            requirementSimilarityTableLayout.Controls.Add(controlTableLayoutPanel, 0, 0);
            requirementSimilarityTableLayout.Controls.Add(termsAdvTree, 0, 1);
            requirementSimilarityTableLayout.Dock = DockStyle.Fill;
            requirementSimilarityTableLayout.Location = new System.Drawing.Point(0, 0);
            requirementSimilarityTableLayout.Margin = new Padding(0);
            requirementSimilarityTableLayout.Name = "requirementSimilarityTableLayout";
            requirementSimilarityTableLayout.RowCount = 2;
            requirementSimilarityTableLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            requirementSimilarityTableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            requirementSimilarityTableLayout.Size = new System.Drawing.Size(811, 520);
            requirementSimilarityTableLayout.TabIndex = 1;
            // termsAdvTree
            termsAdvTree.AccessibleRole = System.Windows.Forms.AccessibleRole.Outline;
            termsAdvTree.AllowDrop = false;
            termsAdvTree.AllowExternalDrop = false;
            termsAdvTree.AllowUserToResizeColumns = false;
            termsAdvTree.AlternateRowColor = System.Drawing.Color.FromArgb(226, 226, 226);
            termsAdvTree.BackColor = System.Drawing.Color.FromArgb(239, 239, 239);
            termsAdvTree.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
            termsAdvTree.Columns.Add(termColumnHeader);
            termsAdvTree.Columns.Add(NumberOfRequirementsColumnHeader);
            termsAdvTree.Columns.Add(numberOfSimilarTermsColumnHeader);
            termsAdvTree.Columns.Add(highestMatchedPercentColumnHeader);
            termsAdvTree.Dock = DockStyle.Fill;
            termsAdvTree.DragDropEnabled = false;
            termsAdvTree.DragDropNodeCopyEnabled = false;
            termsAdvTree.ExpandButtonType = eExpandButtonType.Triangle;
            termsAdvTree.ExpandWidth = 14;
            termsAdvTree.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            termsAdvTree.GridLinesColor = System.Drawing.Color.White;
            termsAdvTree.HScrollBarVisible = false;
            termsAdvTree.Indent = 0;
            termsAdvTree.LicenseKey = "ADVTREE-LICENSE-KEY-PLACEHOLDER";
            termsAdvTree.Location = new System.Drawing.Point(0, 40);
            termsAdvTree.Margin = new Padding(0);
            termsAdvTree.Name = "termsAdvTree";
            termsAdvTree.NodeSpacing = 0;
            termsAdvTree.PaintDragDropInsertMarker = false;
            termsAdvTree.PathSeparator = ";";
            termsAdvTree.ScrollBarAppearance = DevComponents.DotNetBar.eScrollBarAppearance.ApplicationScroll;
            termsAdvTree.SelectionBox = false;
            termsAdvTree.SelectionBoxStyle = eSelectionStyle.HighlightCells;
            termsAdvTree.Size = new System.Drawing.Size(811, 480);
            termsAdvTree.TabIndex = 17;
            termsAdvTree.TouchEnabled = false;
            termsAdvTree.NodeClick += termsAdvTree_NodeClick;
            termsAdvTree.KeyPress += termsAdvTree_KeyPress;
            // termColumnHeader
            termColumnHeader.Editable = false;
            termColumnHeader.MinimumWidth = 120;
            termColumnHeader.Name = "termColumnHeader";
            termColumnHeader.StretchToFill = true;
            termColumnHeader.StyleNormal = "mainHeaderStyle";
            termColumnHeader.Text = "Term";
            termColumnHeader.Width.Absolute = 200;
            // NumberOfRequirementsColumnHeader
            NumberOfRequirementsColumnHeader.Editable = false;
            NumberOfRequirementsColumnHeader.MinimumWidth = 90;
            NumberOfRequirementsColumnHeader.Name = "NumberOfRequirementsColumnHeader";
            NumberOfRequirementsColumnHeader.StyleNormal = "mainHeaderStyle";
            NumberOfRequirementsColumnHeader.Text = "# of Req.";
            NumberOfRequirementsColumnHeader.Width.Absolute = 90;
            // numberOfSimilarTermsColumnHeader
            numberOfSimilarTermsColumnHeader.Editable = false;
            numberOfSimilarTermsColumnHeader.MinimumWidth = 90;
            numberOfSimilarTermsColumnHeader.Name = "numberOfSimilarTermsColumnHeader";
            numberOfSimilarTermsColumnHeader.StyleNormal = "mainHeaderStyle";
            numberOfSimilarTermsColumnHeader.Text = "# of Similar";
            numberOfSimilarTermsColumnHeader.Width.Absolute = 90;
            // highestMatchedPercentColumnHeader
            highestMatchedPercentColumnHeader.Editable = false;
            highestMatchedPercentColumnHeader.MinimumWidth = 120;
            highestMatchedPercentColumnHeader.Name = "highestMatchedPercentColumnHeader";
            highestMatchedPercentColumnHeader.StyleNormal = "mainHeaderStyle";
            highestMatchedPercentColumnHeader.Text = "Highest Matched %";
            highestMatchedPercentColumnHeader.Width.Absolute = 120;
            // TermConsistencyMasterControl
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            Controls.Add(requirementSimilarityTableLayout);
            Margin = new Padding(0);
            Name = "TermConsistencyMasterControl";
            Size = new System.Drawing.Size(811, 520);
            Enter += TermConsistencyMasterControl_Enter;
            controlTableLayoutPanel.ResumeLayout(false);
            controlTableLayoutPanel.PerformLayout();
            requirementSimilarityTableLayout.ResumeLayout(false);
            ((ISupportInitialize)termsAdvTree).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }




        #region Telemetry



        /// <summary>
        /// Built anew on each read, so it snapshots the counts, filter state, threshold and all
        /// four column sort directions at tracking time. The threshold comes from the first row:
        /// 0.5 becomes 50 after scaling by 100 and truncating to int.
        /// </summary>
        private Dictionary<string, string> CurrentControlState => new()
        {
            ["TermsTotalCount"] = _termResultParentRows.Count.ToString(),
            ["HasTermFilterApplied"] = (!string.IsNullOrEmpty(qvsSearchBox.SearchText)).ToString(),
            ["TermsShownCount"] = termsAdvTree?.Nodes?
            .Cast<Node>()
            .ToList()
            .Where(x => x.Visible)
            .Count()
            .ToString(),
            ["MinSimilarityThreshold"] = ((int)(_termResultParentRows[0]?.MinimumSimilarityScore * 100)).ToString(),
            ["HighestMatchedPercentColumSortDirection"] = highestMatchedPercentColumnHeader.SortDirection.ToString(),
            ["NumberOfRequirementsColumnSortDirection"] = NumberOfRequirementsColumnHeader.SortDirection.ToString(),
            ["NumberOfSimilarTermsColumnSortDirection"] = numberOfSimilarTermsColumnHeader.SortDirection.ToString(),
            ["TermColumnSortDirection"] = termColumnHeader.SortDirection.ToString()
        };

        /// <summary>
        /// Runs when the search box gains focus.
        /// </summary>
        private void TrackTermSearchTelemetry()
        {
            _telemetryClient.Track(TelemetryClient.TelemetryEvent.Search, "TermFilter", CurrentControlState);
        }

        /// <summary>
        /// Failures are only logged so that showing the view goes on.
        /// </summary>
        private void TrackViewEnterTelemetry()
        {
            try
            {
                _telemetryClient.TrackNavigation(((IQvsView)this).Location, null);
            }
            catch (Exception ex)
            {
                _logger.Warn("There was a problem tracking Term view entry telemetry ", ex);
            }
        }

        #endregion



        #region Hidden
        private IContainer components;
        private QVTree termsAdvTree;
        private DevComponents.AdvTree.ColumnHeader termColumnHeader;
        private DevComponents.AdvTree.ColumnHeader numberOfSimilarTermsColumnHeader;
        private DevComponents.AdvTree.ColumnHeader highestMatchedPercentColumnHeader;
        private TableLayoutPanel requirementSimilarityTableLayout;
        private DevComponents.AdvTree.ColumnHeader NumberOfRequirementsColumnHeader;
        private Label headerLabel;
        private TableLayoutPanel controlTableLayoutPanel;
        private Panel titleContainerPanel;
        private QVSSearchBox qvsSearchBox;
        #endregion
    }
}
