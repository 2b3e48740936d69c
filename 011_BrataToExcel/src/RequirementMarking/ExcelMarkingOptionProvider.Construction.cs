/*
 * Constructs the marking option provider for one Excel window. It checks its arguments and
 * allocates one enabled flag per marking option. It subscribes to the workbook's selection changes
 * and to the binding manager's three events. It then evaluates the window's current RangeSelection
 * once, so its state reflects the selection present at creation without waiting for the first
 * change. Dispose, guarded by a flag, removes those handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BrataTo.Excel.NamedRanges;
using BrataTo.Excel.RequirementMarking.Options;

namespace BrataTo.Excel.RequirementMarking
{
    using Excel = Microsoft.Office.Interop.Excel;

    internal sealed partial class ExcelMarkingOptionProvider
    {
        public ExcelMarkingOptionProvider(Excel.Window window, IWin32Window owningWindow, Excel.Workbook workbook,
            IReadOnlyList<IExcelMarkingOption> markingOptions, NameBindingManager bindingManager)
        {
            _window = window ?? throw new ArgumentNullException(nameof(window));
            // The only argument not null-checked, so it may be null.
            _owningWindow = owningWindow;
            _workbook = workbook ?? throw new ArgumentNullException(nameof(workbook));
            _markingOptions = markingOptions ?? throw new ArgumentNullException(nameof(markingOptions));
            _bindingManager = bindingManager ?? throw new ArgumentNullException(nameof(bindingManager));
            // Indexed in parallel with _markingOptions, and every flag starts false.
            _markingOptionsEnabled = new bool[_markingOptions.Count];

            _workbook.SheetSelectionChange += Workbook_SheetSelectionChange;
            _bindingManager.RequirementsAdded += BindingManager_RequirementsAdded;
            _bindingManager.RequirementsRemoved += BindingManager_RequirementsRemoved;
            _bindingManager.IdColumnChanged += BindingManager_IdColumnChanged;

            RefreshSelectionOptions(_window.RangeSelection);
        }

        public void Dispose()
        {
            if (_disposedValue)
                return;
            _disposedValue = true;
            _workbook.SheetSelectionChange -= Workbook_SheetSelectionChange;
            _bindingManager.RequirementsAdded -= BindingManager_RequirementsAdded;
            _bindingManager.RequirementsRemoved -= BindingManager_RequirementsRemoved;
            _bindingManager.IdColumnChanged -= BindingManager_IdColumnChanged;
        }
    }
}
