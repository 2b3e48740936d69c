using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BrataTo.Common.RequirementMarking;
using BrataTo.Excel.RequirementMarking.Options;
using BrataTo.Excel.NamedRanges;
using BrataTo.Common.Model;
using BrataTo.Analysis;

namespace BrataTo.Excel.RequirementMarking
{
    using Excel = Microsoft.Office.Interop.Excel;

    internal sealed partial class ExcelMarkingOptionProvider : IMarkingOptionProvider, IDisposable
    {
        // Dependencies
        private readonly Excel.Window _window;
        private readonly IWin32Window _owningWindow;
        private readonly Excel.Workbook _workbook;
        private readonly IReadOnlyList<IExcelMarkingOption> _markingOptions;
        private readonly bool[] _markingOptionsEnabled;
        private readonly NameBindingManager _bindingManager;

        public event EventHandler OptionsChanged;

        /// <summary>
        /// Callback from BindingManager that requirements were added.
        /// </summary>
        private void BindingManager_RequirementsAdded(object sender, IReadOnlyList<DocumentRequirement> e)
        {
            // Marks added or removed change what each option allows, so the cached flags are
            // rebuilt from the current selection.
            RefreshSelectionOptions(this._window.RangeSelection);
        }

        /// <summary>
        /// Callback from BindingManager that requirements were removed.
        /// </summary>
        private void BindingManager_RequirementsRemoved(object sender, IReadOnlyList<Requirement> e)
        {
            RefreshSelectionOptions(this._window.RangeSelection);
        }

        /// <summary>
        /// Callback from BindingManager that the ID column has changed.
        /// </summary>
        private void BindingManager_IdColumnChanged(object sender, EventArgs e)
        {
            RefreshSelectionOptions(this._window.RangeSelection);
        }

        /// <summary>
        /// Callback from Excel to notify of a selection change in the workbook.
        /// </summary>
        private void Workbook_SheetSelectionChange(object sheet, Excel.Range targetRange)
        {
            RefreshSelectionOptions(targetRange);
        }

        /// <summary>
        /// Refresh the available options for the selection.
        /// </summary>
        private void RefreshSelectionOptions(Excel.Range targetRange)
        {
            Excel.Worksheet targetSheet = targetRange.Worksheet;
            // Selection changes on a sheet other than the active one are ignored, leaving the
            // options as they were and raising no event.
            if (((Excel.Worksheet)this._window.ActiveSheet).Index != targetSheet.Index) return;
            
            // A selection touching the ID column disables every option, without asking the options
            // themselves.
            if (IsGenerallyValid(targetRange))
            {
                for (int i = 0; i < this.OptionCount; i++)
                {
                    // Each option's enabled flag is cached here, so it reflects the selection at
                    // the last refresh, not the current one.
                    this._markingOptionsEnabled[i] = this._markingOptions[i].ValidForSelection(targetRange);
                }
            }
            else
            {
                for (int i = 0; i < this.OptionCount; i++)
                    this._markingOptionsEnabled[i] = false;
            }

            // Raised after every refresh on the active sheet, even when no flag changed.
            OptionsChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Number of available marking options.
        /// </summary>
        public int OptionCount => this._markingOptions.Count;

        /// <summary>
        /// Trigger an action to mark a range of requirements.
        /// </summary>
        public void MarkWithOption(int index)
        {
            // Uses the cached flag; an option disabled at the last refresh does nothing even if
            // the selection has since changed.
            if (!_markingOptionsEnabled[index])
                return;
            
            // Only visible cells are passed on, so rows or columns hidden by filters are never
            // marked.
            // A single selected cell is used as is, since SpecialCells would widen it to the
            // whole used range.
            var selection = this._window.RangeSelection;
            var visibleRange = Convert.ToInt64(selection.CountLarge) == 1
                ? selection
                : selection.SpecialCells(Excel.XlCellType.xlCellTypeVisible);

            IReadOnlyList<Excel.Range> markedLocs = this._markingOptions[index].LocsToMark(_owningWindow, visibleRange);

            // A null or empty result, e.g. when the option's dialog is cancelled, leaves the
            // bindings untouched.
            if (markedLocs != null && markedLocs.Count > 0)
            {
                this._bindingManager.MarkRequirements(markedLocs);
            }
        }

        public bool GetEnabled(int index)
        {
            // Only the upper bound is checked; a negative index still throws.
            if (index >= this.OptionCount) return false;
            return _markingOptionsEnabled[index];
        }

        public string GetLabel(int index)
        {
            if (index >= this.OptionCount) return null;
            return _markingOptions[index].Label;
        }

        public string GetTooltip(int index)
        {
            if (index >= this.OptionCount) return null;
            return _markingOptions[index].Tooltip;
        }

        /// <summary>
        /// Check that the selection does not overlap the ID column.
        /// </summary>
        private bool IsGenerallyValid(Excel.Range selection)
        {
            Excel.Worksheet targetWorksheet = selection.Worksheet;
            // Null means this worksheet has no ID column, which makes any selection valid.
            Excel.Range idColumn = this._bindingManager.GetIdColumnRange(targetWorksheet);

            // If the ID column is on this worksheet and the selection intersects with it,
            // the selection can't be marked.
            return idColumn == null || !idColumn.IntersectsWith(selection);
        }

        #region IDisposable

        private bool _disposedValue;

        #endregion IDisposable
    }
}
