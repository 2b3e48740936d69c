/*
 * Offers marking the selection as one text-only requirement, widened to a whole paragraph, cell or
 * row. GetExpandedRange does the widening, and LocsToMark and ValidForSelection both reuse it, so
 * they agree.
 */
using BrataTo.Common.RequirementMarking;
using BrataTo.Word.Properties;
using Microsoft.Office.Interop.Word;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BrataTo.Word.RequirementMarking.Options
{
    class SingleMarkMarkingOption : IWordMarkingOption
    {
        public string Tooltip => Resources.MarkSingleToolTip;

        public string Label => "Mark as Single Requirement";

        public IReadOnlyList<RequirementRanges> LocsToMark(IWin32Window triggeringWindow, Selection selection)
        {
            Range rng = GetExpandedRange(selection);
            return OptionUtilities.IsValidAsNewRequirement(rng) ? new[] { new RequirementRanges(rng) } : null;
        }

        public bool ValidForSelection(Selection selection)
        {
            return OptionUtilities.IsValidAsNewRequirement(GetExpandedRange(selection));
        }

        private static Range GetExpandedRange(Selection selection)
        {
            // Duplicate gives a separate range, so expanding it leaves the user's selection
            // unchanged.
            Range rng = selection.Range.Duplicate;
            if ((bool)selection.Information[WdInformation.wdWithInTable])
            {
                // A caret or ordinary selection within one cell widens to that cell.
                if ((selection.Type == WdSelectionType.wdSelectionIP || selection.Type == WdSelectionType.wdSelectionNormal) && (selection.Cells.Count == 1))
                {
                    rng.Expand(WdUnits.wdCell);
                }
                else if (selection.Rows.Count == 1 &&
                         (selection.Type == WdSelectionType.wdSelectionRow || (selection.Type == WdSelectionType.wdSelectionColumn && selection.Columns.Count == selection.Rows.First.Cells.Count)))
                {
                    // Reached for a one-row row selection, or for a column selection with as many
                    // columns as the first row has cells, which is the full row.
                    rng.Expand(WdUnits.wdRow);
                }
                else
                {
                    // Any other table selection yields null, which IsValidAsNewRequirement
                    // rejects, so the option is unavailable.
                    rng = null;
                }
            }
            else
            {
                // Outside tables, a caret mid-paragraph widens to the whole paragraph.
                rng.Expand(WdUnits.wdParagraph);
            }
            return rng;
        }
    }
}
