/*
 * Erases requirement marks by collecting requirement IDs and passing them to the binding manager's
 * EraseRequirementMarks. The three entry points differ only in which IDs they gather: every
 * binding in the document, a list from the caller, or the bindings inside the window's current
 * selection.
 */
using BrataTo.Common.RequirementMarking;
using System;
using System.Collections.Generic;
using BrataTo.Excel.NamedRanges;
using System.Linq;

namespace BrataTo.Excel.RequirementMarking
{
    using Excel = Microsoft.Office.Interop.Excel;

    internal sealed class ExcelMarkingEraser : IMarkingEraser
    {
        // Dependencies
        private readonly Excel.Window _window;
        private readonly NameBindingManager _bindingManager;


        public ExcelMarkingEraser(
            Excel.Window window,
            NameBindingManager bindingManager)
        {
            // Null dependencies fail here at construction, not later at the first erase.
            this._window = window ?? throw new ArgumentNullException(nameof(window));
            this._bindingManager = bindingManager ?? throw new ArgumentNullException(nameof(bindingManager));
        }

        public void EraseAllMarks()
        {
            // ToArray collects the IDs before erasing starts, so the erase call gets a fixed array
            // rather than a deferred query over bindings it changes.
            var allIdsInDocument = this._bindingManager.GetAllItems()
                .Select(bnd => bnd.Id).ToArray();

            this._bindingManager.EraseRequirementMarks(allIdsInDocument);
        }

        public void EraseMarksById(IReadOnlyList<string> requirementIds)
        {
            this._bindingManager.EraseRequirementMarks(requirementIds);
        }

        public void EraseSelectedMarks()
        {
            // RangeSelection returns the selected cells even when a shape or chart is selected.
            Excel.Range selection = this._window.RangeSelection;
            var reqIdsInSelection = this._bindingManager.GetBindingsInRange(selection)
                .Select(bnd => bnd.Id).ToArray();

            this._bindingManager.EraseRequirementMarks(reqIdsInSelection);
        }
    }
}
