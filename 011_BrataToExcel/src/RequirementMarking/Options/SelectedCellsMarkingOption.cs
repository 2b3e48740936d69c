using Microsoft.Office.Interop.Excel;
using BrataTo.Common.RequirementMarking;
using BrataTo.Excel.NamedRanges;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace BrataTo.Excel.RequirementMarking.Options
{
    /// <summary>
    /// A request to mark all selected cells.
    /// </summary>
    internal sealed class SelectedCellsMarkingOption : IExcelMarkingOption
    {

        /// <summary>
        /// Needed to determine if any cells we are about to mark are already marked.
        /// </summary>
        public readonly NameBindingManager _bindingManager;

        /// <summary>
        /// Create an instance of this option.
        /// </summary>
        /// <param name="bindingManager">Needed to determine which cells are already marked.</param>
        public SelectedCellsMarkingOption(NameBindingManager bindingManager)
        {
            _bindingManager = bindingManager ?? throw new ArgumentNullException(nameof(bindingManager));
        }

        /// <inheritdoc cref="IMarkingOption{TLoc,TSel}.Label"/>
        public string Label => "Mark Selected Cells";

        /// <inheritdoc cref="IMarkingOption{TLoc,TSel}.Tooltip"/>
        public string Tooltip => "Each cell selected will become a requirement if not already marked.";

        /// <inheritdoc cref="IMarkingOption{TLoc,TSel}.LocsToMark(IWin32Window, TSel)"/>.
        public IReadOnlyList<Range> LocsToMark(IWin32Window triggeringWindow, Range selection) =>
            BuildQuery(selection).ToArray();

        /// <inheritdoc cref="IMarkingOption{TLoc,TSel}.ValidForSelection(TSel)"/>.
        public bool ValidForSelection(Range selection) => BuildQuery(selection).Any();

        /// <summary>
        /// Build out the query to select each cell individually.
        /// </summary>
        /// <param name="selection">The selected cells.</param>
        /// <returns>An enumerable that will yield each selected cell as its own range.</returns>
        private IEnumerable<Range> BuildQuery(Range selection)
        {
            Application application = Globals.ThisAddIn.Application;
            Worksheet ws = selection.Worksheet;

            // Clips the selection to the used range, so selecting whole columns or rows doesn't
            // enumerate every blank cell on the sheet. Intersect returns null when nothing
            // overlaps.
            Range usedSelection = application.Intersect(selection, ws.UsedRange);
            if (usedSelection is not null)
            {
                // Cells are enumerated lazily, so every filter below runs against the live sheet
                // each time the query is enumerated.
                IEnumerable<Range> candidateReqs = usedSelection.Cells.Cast<Range>();

                IReadOnlyList<NameBinding> existingReqs = _bindingManager.GetAllItemsOnSheet(ws);
                if (existingReqs.Count > 0)
                {
                    // Union is only reached when at least one binding exists, because Aggregate
                    // without a seed throws on an empty sequence.
                    Range reqRange = existingReqs
                        .Select(nb => nb.NamedRange.RefersToRange)
                        .Aggregate((a, b) => application.Union(a, b));

                    /* reqRange's address is more than likely a comma-and-ampersand separated
                     * alphabetical address string - if we check for intersection between that area
                     * and each cell in cl, every cell will intersect eventually; we only
                     * need to find the single cell that intersects and exclude it. */
                    candidateReqs = candidateReqs.Where(cl => application.Intersect(reqRange, cl) is null);

                }

                // Value2 is converted to text so numbers count as content; empty cells and
                // whitespace-only text are dropped.
                return candidateReqs.Where(cl => !string.IsNullOrWhiteSpace(Convert.ToString(cl.Value2)));
            }
            // A selection entirely outside the used range yields no cells, so the option reports
            // itself as not valid.
            return Enumerable.Empty<Range>();
        }
    }
}
