using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;

namespace BrataTo.Excel.RequirementMarking.Options
{
    /// <summary>
    /// One way of marking requirements from the Excel selection, offered on the ribbon.
    /// </summary>
    internal interface IExcelMarkingOption
    {
        string Label { get; }

        string Tooltip { get; }

        /// <summary>The ranges to mark for the selection (null or empty: nothing).</summary>
        IReadOnlyList<Range> LocsToMark(IWin32Window triggeringWindow, Range selection);

        bool ValidForSelection(Range selection);
    }
}
