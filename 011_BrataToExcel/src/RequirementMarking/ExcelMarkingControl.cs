/*
 * WinForms marking panel for one Excel window: an ID-column combo box above a requirements tree,
 * with a tutorial shown in place of the tree when there are no bindings. The NameBindingManager
 * holds the data. Its RequirementsAdded, RequirementsRemoved and IdColumnChanged events trigger
 * refreshes, and those handlers are removed when the control is disposed. UpdateView rebuilds the
 * combo from the active sheet and the tree from all bindings. Choosing a combo entry writes that
 * column back to the manager, and clicking a node passes the node's name to the selection
 * provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevComponents.AdvTree;
using BrataTo.Common;
using BrataTo.Common.Main;
using BrataTo.Common.Model;
using BrataTo.Common.RequirementMarking;
using BrataTo.Excel.NamedRanges;
using BrataTo.Telemetry;

namespace BrataTo.Excel.RequirementMarking
{
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// The marking screen: the ID column of the active sheet, the marked requirements (sheet, ID,
    /// text) and, while nothing is marked, the marking tutorial.
    /// </summary>
    internal sealed class ExcelMarkingControl : UserControl, IMarkingControl
    {
        private readonly Excel.Window _window;
        private readonly NameBindingManager _bindingManager;
        private readonly IRequirementSelectionProvider _selectionProvider;
        private readonly ComboBox cmbIdColumn = new ComboBox { Name = "cmbIdColumn", DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
        private readonly AdvTree treeRequirements = new AdvTree { Name = "treeRequirements", Dock = DockStyle.Fill };
        private readonly MarkingTutorial markingTutorial = new MarkingTutorial { Name = "markingTutorial", Dock = DockStyle.Fill };
        /// <summary>
        /// Sheets seen once already. Only the first visit to a sheet tries to deduce its ID column,
        /// so a column the user later clears is not deduced again.
        /// </summary>
        private readonly HashSet<Excel.Worksheet> _offeredSheets = new HashSet<Excel.Worksheet>();
        /// <summary>
        /// Set while the combo is refilled, so that SelectedIndexChanged events raised by clearing
        /// and reselecting do not write back to the manager.
        /// </summary>
        private bool _updatingIdColumns;

        public ExcelMarkingControl(Excel.Window window, NameBindingManager bindingManager, IRequirementSelectionProvider selectionProvider)
        {
            _window = window ?? throw new ArgumentNullException(nameof(window));
            _bindingManager = bindingManager ?? throw new ArgumentNullException(nameof(bindingManager));
            _selectionProvider = selectionProvider ?? throw new ArgumentNullException(nameof(selectionProvider));

            var idPanel = new TableLayoutPanel { Dock = DockStyle.Top, Height = 30, ColumnCount = 2 };
            idPanel.Controls.Add(new Label { Text = "ID column:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            idPanel.Controls.Add(cmbIdColumn, 1, 0);
            // WinForms docks the last-added control first, so idPanel takes its top strip and the
            // Fill tree and tutorial share the rest.
            Controls.Add(treeRequirements);
            Controls.Add(markingTutorial);
            Controls.Add(idPanel);

            cmbIdColumn.SelectedIndexChanged += CmbIdColumn_SelectedIndexChanged;
            treeRequirements.NodeClick += TreeRequirements_NodeClick;
            _bindingManager.RequirementsAdded += BindingManager_RequirementsAdded;
            _bindingManager.RequirementsRemoved += BindingManager_RequirementsRemoved;
            _bindingManager.IdColumnChanged += BindingManager_IdColumnChanged;
            // Unhooks the manager's events so they no longer reach, or keep a reference to, a
            // disposed control.
            Disposed += (s, e) =>
            {
                _bindingManager.RequirementsAdded -= BindingManager_RequirementsAdded;
                _bindingManager.RequirementsRemoved -= BindingManager_RequirementsRemoved;
                _bindingManager.IdColumnChanged -= BindingManager_IdColumnChanged;
            };

            UpdateView();
        }

        public NavigationLocation Location => NavigationLocation.Marking;

        /// <summary>
        /// Every sheet holding marks has an ID column; with no marks, the active sheet has one.
        /// </summary>
        public bool HasIdColumn
        {
            get
            {
                // Takes the worksheet of every binding, duplicates included. Example: marks on
                // Sheet1 and Sheet2 where only Sheet1 has an ID column gives false.
                var sheets = _bindingManager.GetAllItems().Select(b => b.NamedRange.RefersToRange.Worksheet).ToList();
                if (sheets.Count == 0)
                    sheets.Add((Excel.Worksheet)_window.ActiveSheet);
                return sheets.All(s => !string.IsNullOrEmpty(_bindingManager.GetIdColumnName(s)));
            }
        }

        /// <summary>The marked requirements as listed, in sheet, row and column order.</summary>
        public IReadOnlyList<Node> RequirementNodes => treeRequirements.Nodes.Cast<Node>().ToList();

        public void UpdateView()
        {
            UpdateIdColumns();
            UpdateRequirementList();
        }

        public void SetActive() => UpdateView();

        public void SetInactive() { }

        public void HandleRequirementsUpdated(IEnumerable<DocumentRequirement> documentRequirements) => UpdateRequirementList();

        public void HandleRequirementsAdded(IEnumerable<DocumentRequirement> documentRequirements) => UpdateRequirementList();

        public void HandleRequirementsRemoved(IEnumerable<DocumentRequirement> documentRequirements) => UpdateRequirementList();

        private void BindingManager_RequirementsAdded(object sender, IReadOnlyList<DocumentRequirement> e) => UpdateView();

        private void BindingManager_RequirementsRemoved(object sender, IReadOnlyList<BrataTo.Analysis.Requirement> e) => UpdateView();

        /// <summary>
        /// An ID-column change refreshes only the combo; the requirement list is not rebuilt.
        /// </summary>
        private void BindingManager_IdColumnChanged(object sender, EventArgs e) => UpdateIdColumns();

        /// <summary>
        /// Offers the active sheet's possible ID columns; a sheet without one, when first offered,
        /// takes the column whose header reads as an ID.
        /// </summary>
        private void UpdateIdColumns()
        {
            var sheet = (Excel.Worksheet)_window.ActiveSheet;
            var current = _bindingManager.GetIdColumnName(sheet);
            var possible = _bindingManager.GetPossibleIdColumns(sheet);
            // Add runs first and records the sheet even when it already has a column, so each
            // sheet gets at most one deduction attempt.
            if (_offeredSheets.Add(sheet) && string.IsNullOrEmpty(current))
            {
                var deduced = NameBindingManager.DeduceIDColumnFromFirstRowText(sheet);
                // A deduced column that is not among the possible ones, or on a sheet whose
                // contents are protected, is ignored, and the combo is filled as usual.
                if (deduced != null && possible.Contains(deduced) && !sheet.ProtectContents)
                {
                    _bindingManager.SetWorksheetIDColumn(sheet, deduced);
                    // Returns without filling the combo; it is filled only when this method runs
                    // again, for example from the IdColumnChanged handler, now that the sheet is
                    // in _offeredSheets.
                    return;
                }
            }

            _updatingIdColumns = true;
            cmbIdColumn.Items.Clear();
            // The blank first entry stands for no ID column; choosing it passes an empty string to
            // SetWorksheetIDColumn.
            cmbIdColumn.Items.Add(string.Empty);
            cmbIdColumn.Items.AddRange(possible.Cast<object>().ToArray());
            // A stored column missing from the possible ones is still listed so it can be shown as
            // selected. Example: current "D" and possible "A", "B" give the items "", "A", "B",
            // "D".
            if (!string.IsNullOrEmpty(current) && !possible.Contains(current))
                cmbIdColumn.Items.Add(current);
            cmbIdColumn.SelectedItem = current ?? string.Empty;
            _updatingIdColumns = false;
        }

        private void CmbIdColumn_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_updatingIdColumns)
                return;
            try
            {
                _bindingManager.SetWorksheetIDColumn((Excel.Worksheet)_window.ActiveSheet, (string)cmbIdColumn.SelectedItem);
            }
            catch (ProtectedItemException ex)
            {
                // The combo is then rebuilt from the manager, so it falls back to the column
                // actually stored.
                MainRibbon.ShowProtectedDialog(ex, this);
                UpdateIdColumns();
            }
        }

        private void UpdateRequirementList()
        {
            // Sorting by SortPriority is stable, so bindings with equal priority keep the
            // manager's order in the tree.
            var bindings = _bindingManager.GetAllItems().OrderBy(b => b.SortPriority).ToList();
            treeRequirements.BeginUpdate();
            treeRequirements.ClearAndDisposeAllNodes();
            foreach (var binding in bindings)
                treeRequirements.Nodes.Add(MarkedRequirementNode.CreateNode(binding));
            treeRequirements.EndUpdate();
            markingTutorial.Visible = bindings.Count == 0;
            treeRequirements.Visible = bindings.Count > 0;
        }

        private void TreeRequirements_NodeClick(object sender, TreeNodeMouseEventArgs e)
        {
            // Nodes without a Name are ignored; the Name is the key the selection provider
            // receives.
            if (e.Node?.Name != null)
                _selectionProvider.SelectRequirement(e.Node.Name);
        }
    }
}
