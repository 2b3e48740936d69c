/*
 * Offers marking the whole first table the selection touches as a single text-only requirement.
 * Its full range must be free of used controls and contain visible text.
 */
using Microsoft.Office.Interop.Word;
using BrataTo.Common.RequirementMarking;
using BrataTo.Word.Properties;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BrataTo.Word.RequirementMarking.Options
{
    internal sealed class WholeTableMarkingOption : IWordMarkingOption
    {
        public string Tooltip => Resources.MarkEntireTableToolTip;

        public string Label => "Mark Entire Table As Single Requirement";

        public IReadOnlyList<RequirementRanges> LocsToMark(IWin32Window triggeringWindow, Selection selection)
        {
            if (ValidForSelection(selection))
            {
                // Tables[1] is the same table that FirstOrDefault found in ValidForSelection,
                // because Word collections are 1-based.
                var table = selection.Tables[1];
                return new[] { new RequirementRanges(table.Range) };
            }

            return null;
        }

        public bool ValidForSelection(Selection selection)
        {
            var table = selection.Tables.Cast<Table>().FirstOrDefault();
            return table != null && OptionUtilities.IsValidAsNewRequirement(table.Range);
        }
    }
}
