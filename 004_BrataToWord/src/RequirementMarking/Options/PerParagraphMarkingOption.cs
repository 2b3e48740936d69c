/*
 * Offers marking each selected paragraph outside tables as its own text-only requirement. The
 * option is available only when the selection covers more than one paragraph and at least one of
 * them qualifies.
 */
using BrataTo.Common.RequirementMarking;
using BrataTo.Word.Properties;
using Microsoft.Office.Interop.Word;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BrataTo.Word.RequirementMarking.Options
{
    class PerParagraphMarkingOption : IWordMarkingOption
    {
        public string Tooltip => Resources.MarkPerParagraphToolTip;

        public string Label => "Mark Requirement Per Paragraph";

        public IReadOnlyList<RequirementRanges> LocsToMark(IWin32Window triggeringWindow, Selection selection)
        {
            // Returns null when the option does not apply; otherwise each qualifying paragraph
            // becomes one entry, in selection order.
            return ValidForSelection(selection) ?
                selection.Paragraphs.Cast<Paragraph>().Where(IsValidAsNewRequirement).Select(p => new RequirementRanges(p.Range)).ToList() : null;
        }

        public bool IsValidAsNewRequirement(Paragraph para)
        {
            var paraRng = para.Range;
            // Paragraphs inside a table or containing one are excluded, even if they are otherwise
            // free.
            return !OptionUtilities.IsTableRelated(paraRng) && OptionUtilities.IsValidAsNewRequirement(paraRng);
        }

        public bool ValidForSelection(Selection selection)
        {
            return (selection.Type == WdSelectionType.wdSelectionIP || selection.Type == WdSelectionType.wdSelectionNormal) && selection.Paragraphs.Count > 1 && selection.Paragraphs.Cast<Paragraph>().Any(IsValidAsNewRequirement);
        }
    }
}
