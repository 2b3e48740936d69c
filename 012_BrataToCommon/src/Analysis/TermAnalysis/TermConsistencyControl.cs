/*
 * Hosts a master list and a detail view of term-consistency results in one panel, and the State
 * property decides which of the two is visible. SetDomainSpecificTerms builds one
 * TermResultTermRow per term and hands the rows to the master. Selecting a row in the master
 * passes it to the detail and switches to Detail. The detail's Exited event switches back to
 * Master. Tag carries a "Viewing N terms" string, which is empty while in Detail, and
 * TagChangeHandler or FilterSelectedOptionChanged is raised after Tag changes.
 * SetTermDefinitionTaskPane must run before the detail view exits, because the exit path hides the
 * stored task pane without checking it for null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using log4net;
using Microsoft.Office.Tools;
using BrataTo.Analysis;
using BrataTo.Analysis.Terms;
using BrataTo.Common.Debugging;
using BrataTo.Common.Events;
using BrataTo.Common.Extensions;
using BrataTo.Common.Main;
using BrataTo.Common.Model;
using BrataTo.Common.RequirementMarking;
using BrataTo.Telemetry;

namespace BrataTo.Common.Analysis.TermAnalysis
{
    public partial class TermConsistencyControl : UserControl, IQvsView
    {

        private TermDefinitionControl _termDefinitionControl;
        private CustomTaskPane _termDefinitionTaskPane;
        /// <summary>
        /// Stays null until SetDomainSpecificTerms runs, which is why the threshold setter uses a
        /// null-conditional call, while the exit handler reads its Count directly.
        /// </summary>
        List<TermResultTermRow> _termResultParentRows;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(TermConsistencyControl));

        public event EventHandler TagChangeHandler;
        public event EventHandler FilterSelectedOptionChanged;


        /// <summary>
        /// Backing field only; assign through State so that the visibility of the two child
        /// controls follows it.
        /// </summary>
        private StateType state;

        private const string COUNT_TEMPLATE = "Viewing {0} terms";

        public enum StateType
        {
            Master,
            Detail
        }

        private string _selectedTerm = string.Empty;

        /// <summary>
        /// Held as a percentage and divided by 100 wherever a score is needed, so the default of 75
        /// becomes a minimum similarity score of 0.75f.
        /// </summary>
        private int similarityPercentageThreshold = 75;


        public TermConsistencyControl()
        {
            InitializeComponent();
            // Each filter change in the master rewrites Tag with the filtered count.
            termConsistencyMasterControl.TermsFiltered += HandleTermsFiltered;
        }

        public void HandleTermsFiltered(object sender, TermsFilteredEventArgs args)
        {
            UpdateVisibleCount(args.Count);
        }

        public StateType State
        {
            get => state;
            set
            {
                // Both child controls are docked to fill the same area, so this pair of
                // assignments makes exactly one of them visible.
                state = value;
                this.termConsistencyMasterControl.Visible = this.state == StateType.Master;
                this.termConsistencyDetailControl.Visible = this.state == StateType.Detail;
            }
        }

        /// <summary>
        /// The Similarity Percentage Threshold.  At the Master level, this is the threshold for the
        /// most similar text, while at the Detail level this is the threshold for all
        /// the similar text.
        /// </summary>
        public int SimilarityPercentageThreshold
        {
            get
            {
                return similarityPercentageThreshold;
            }
            set
            {
                this.similarityPercentageThreshold = value;

                // Pushes the new threshold into every row already built; for example, setting 80
                // gives each row a MinimumSimilarityScore of 0.8f. With no terms loaded yet, only
                // the stored value changes and the next SetDomainSpecificTerms uses it.
                _termResultParentRows?.ForEach(x =>
                {
                    x.MinimumSimilarityScore = this.SimilarityPercentageThreshold / 100f;
                });

                // make sure respond to change.
                if (this.state == StateType.Master)
                {
                    // Only the child that is currently visible is told to re-evaluate against the
                    // new threshold.
                    this.termConsistencyMasterControl.similarityPercentageThreshold_ValueChanged();
                }
                else
                {
                    this.termConsistencyDetailControl.similarityPercentageThreshold_ValueChanged();
                }
            }
        }

        public void Setup(
            IHighlightingService highlighting,
            IRequirementsModel qvsRequirementsModel,
            IRequirementSelectionProvider selectionProvider)
        {
            this.termConsistencyMasterControl.Setup();
            this.termConsistencyDetailControl.Setup(highlighting, qvsRequirementsModel, selectionProvider);
        }

        /// <summary>
        /// Sets up all the Domain Specific Term results on this control.
        /// </summary>
        /// <param name="terms">A list of domain specific terms found in the 
        /// currently vscribed document.</param>
        /// <param name="requirements">A list of Requirements found in the currently vscribed document.</param>
        public void SetDomainSpecificTerms(
                List<Term> terms,
                Dictionary<string, AnalyzedRequirement> requirements)
        {
            // The master is cleared first so rows from a previous document do not remain beside
            // the new ones.
            termConsistencyMasterControl.Clear();

            var minimumSimilarityScore = SimilarityPercentageThreshold / 100f;

            // Structure for quick lookup later
            var termsDictionary = terms.ToDictionary(t => t.Lemma, t => t);

            _termResultParentRows = terms
                .Select(x => new TermResultTermRow(x, termsDictionary, minimumSimilarityScore, requirements))
                .ToList();

            // Set all TermResultRows within the tvTermMasterResults grid
            termConsistencyMasterControl.SetTermResultParentRows(this._termResultParentRows);
            // A new load always returns the panel to the master list, even if a term's detail was
            // open.
            State = StateType.Master;

            // Set the tag on this control for passing to the 
            // legacy Term Source Viewer.
            Tag = string.Format(COUNT_TEMPLATE, terms.Count);
        }

        private void termConsistencyMasterControl_TermResultParentRowSelected(TermResultTermRow termResultParentRow)
        {
            try
            {
                // make sure not to lose any changes to term definitions.
                termConsistencyMasterControl.ConfirmTermDefinitionSave();

                _selectedTerm = termResultParentRow.Lemma;

                // The detail receives its row before it becomes visible, and the explicit
                // UpdateView afterwards refreshes it against that row.
                termConsistencyDetailControl.SetTermResultParentRow(termResultParentRow);

                this.State = StateType.Detail;

                ((IQvsView)termConsistencyDetailControl).UpdateView();

                // Tag is empty while in Detail; listeners are told of the change with null event
                // args.
                this.Tag = string.Empty;

                this.TagChangeHandler?.Invoke(this, null);
            }
            catch (Exception ex)
            {
                // Any failure while switching views goes to DebugHelper.HandleUnknownException
                // instead of propagating back to the master's selection event.
                DebugHelper.HandleUnknownException(ex, _logger);
            }
        }

        private void termConsistencyDetailControl_Exited()
        {
            try
            {
                // hide so changes do not cause problems in Master
                this.HideTermDefinitionTaskPaneAfterConfirmation();

                State = StateType.Master;

                // Do this to ensure the Master's last selected term definition is updated
                ((IQvsView)termConsistencyMasterControl).UpdateView();

                // Restores the count of all rows, not the last filtered count: if a filter showed
                // 5 of 12 terms, Tag reads "Viewing 12 terms" until the master raises
                // TermsFiltered again.
                this.Tag = string.Format(COUNT_TEMPLATE, _termResultParentRows.Count);

                this.TagChangeHandler?.Invoke(this, null);
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger);
            }
        }

        internal void HideTermDefinitionTaskPaneAfterConfirmation()
        {
            // Confirmation comes before hiding so that pending definition edits are offered for
            // saving while the pane is still shown.
            this.termConsistencyMasterControl.ConfirmTermDefinitionSave();
            this._termDefinitionTaskPane.Visible = false;
        }

        internal void SetTermDefinitionTaskPane(CustomTaskPane termDefinitionTaskPane, TermDefinitionControl termDefinitionControl)
        {
            // Pass the owner of the task pane down to the Master's Source Viewer so it can
            // pass the owner on to the user control for when it needs to open for viewing
            termConsistencyMasterControl.SetTermDefinitionTaskPane(termDefinitionTaskPane, termDefinitionControl);

            _termDefinitionTaskPane = termDefinitionTaskPane;
            _termDefinitionControl = termDefinitionControl;

            // Removing the handler before adding it keeps a single subscription when this method
            // is called again with the same control.
            _termDefinitionControl.OnTermDefinitionSave -= TermDefinitionSave;
            _termDefinitionControl.OnTermDefinitionSave += TermDefinitionSave;
        }

        private void HidePaneAndRemoveUnsavedDefinition(object sender, EventArgs e)
        {
            // The null checks let this run even before SetTermDefinitionTaskPane has supplied a
            // pane and control.
            if (_termDefinitionTaskPane != null && _termDefinitionTaskPane.Visible)
            {
                _termDefinitionTaskPane.Visible = false;
            }
            if (_termDefinitionControl != null)
            {
                _termDefinitionControl.IsDefinitionModified = false;
            }
        }

        private void TermDefinitionSave(object sender, TermDefinitionEventArgs e)
        {
            // Close if document itself was saved from within the definition control,
            // otherwise the pane should remain as it is from saving changes to a defintion
            if (State == StateType.Master)
            {
                _termDefinitionTaskPane.Visible = false;
            }
            else
            {
                _termDefinitionTaskPane.Visible = true;
            }
        }

        NavigationLocation IQvsView.Location
        {
            get
            {
                // The location reported is always that of whichever child control is currently
                // visible.
                return State == StateType.Master ?
                    ((IQvsView)termConsistencyMasterControl).Location :
                    ((IQvsView)termConsistencyDetailControl).Location;
            }
        }

        void IQvsView.UpdateView()
        {
            if (this.State == StateType.Master)
            {
                ((IQvsView)termConsistencyMasterControl)?.UpdateView();
            }
            else
            {
                ((IQvsView)termConsistencyDetailControl)?.UpdateView();
            }
        }

        /// <summary>
        /// Activation and the three requirement-change notifications do nothing here; this control
        /// refreshes only through UpdateView and the master and detail handlers.
        /// </summary>
        void IQvsView.SetActive()
        {
        }

        void IQvsView.SetInactive()
        {
        }

        void IQvsView.HandleRequirementsUpdated(IEnumerable<DocumentRequirement> documentRequirements)
        {

        }
        void IQvsView.HandleRequirementsAdded(IEnumerable<DocumentRequirement> documentRequirements)
        {

        }
        void IQvsView.HandleRequirementsRemoved(IEnumerable<DocumentRequirement> ids)
        {

        }

        /// <summary>
        /// Unlike the view switches, a count update raises FilterSelectedOptionChanged rather than
        /// TagChangeHandler.
        /// </summary>
        public void UpdateVisibleCount(int count)
        {
            this.Tag = string.Format(COUNT_TEMPLATE, count);
            this.FilterSelectedOptionChanged?.Invoke(this, null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private TermConsistencyMasterControl termConsistencyMasterControl;
        private TermConsistencyDetailControl termConsistencyDetailControl;

        /// <summary>
        /// Both children sit at the origin and fill the control; the master's row selection and the
        /// detail's Exited event are wired here to the two view-switching handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.termConsistencyMasterControl = new TermConsistencyMasterControl();
            this.termConsistencyDetailControl = new TermConsistencyDetailControl();
            this.SuspendLayout();
            // 
            // termConsistencyMasterControl
            // 
            this.termConsistencyMasterControl.BackColor = System.Drawing.Color.White;
            this.termConsistencyMasterControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.termConsistencyMasterControl.Location = new System.Drawing.Point(0, 0);
            this.termConsistencyMasterControl.Margin = new System.Windows.Forms.Padding(0);
            this.termConsistencyMasterControl.Name = "termConsistencyMasterControl";
            this.termConsistencyMasterControl.Size = new System.Drawing.Size(811, 520);
            this.termConsistencyMasterControl.TabIndex = 0;
            this.termConsistencyMasterControl.TermResultParentRowSelected += new TermConsistencyMasterControl.TermResultParentRowSelectedHandler(this.termConsistencyMasterControl_TermResultParentRowSelected);
            // 
            // termConsistencyDetailControl
            // 
            this.termConsistencyDetailControl.BackColor = System.Drawing.Color.White;
            this.termConsistencyDetailControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.termConsistencyDetailControl.Location = new System.Drawing.Point(0, 0);
            this.termConsistencyDetailControl.Margin = new System.Windows.Forms.Padding(0);
            this.termConsistencyDetailControl.Name = "termConsistencyDetailControl";
            this.termConsistencyDetailControl.Size = new System.Drawing.Size(811, 520);
            this.termConsistencyDetailControl.TabIndex = 1;
            this.termConsistencyDetailControl.Exited += new System.Action(this.termConsistencyDetailControl_Exited);
            // 
            // TermConsistencyControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.termConsistencyMasterControl);
            this.Controls.Add(this.termConsistencyDetailControl);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "TermConsistencyControl";
            this.Size = new System.Drawing.Size(811, 520);
            this.ResumeLayout(false);
        }
    }
}
