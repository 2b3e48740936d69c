using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;

namespace BrataTo.Word.RequirementMarking.Options
{
    /// <summary>
    /// One way of marking requirements in a Word selection, offered on the ribbon.
    /// </summary>
    internal interface IWordMarkingOption
    {
        string Tooltip { get; }

        string Label { get; }

        /// <summary>The ranges to mark for the selection, or null when there is nothing to mark.</summary>
        IReadOnlyList<RequirementRanges> LocsToMark(IWin32Window triggeringWindow, Selection selection);

        bool ValidForSelection(Selection selection);
    }
}
