/*
 * Offers marking the cells of one table row as requirements, optionally paired with ids taken from
 * another row. A first column that passes FindLabelColumn is treated as labels, so the first cell
 * of each row is skipped. Only a caret or a row selection within a single row qualifies. When the
 * table has more rows, SelectColumnRowDialog asks which row holds the ids.
 */
using BrataTo.Common.RequirementMarking;
using BrataTo.Word.Properties;
using Microsoft.Office.Interop.Word;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BrataTo.Word.RequirementMarking.Options
{
    class TableRowMarkingOption : IWordMarkingOption
    {
        public string Tooltip => Resources.MarkRowToolTip;

        public string Label => "Mark Requirement Row";

        public IReadOnlyList<RequirementRanges> LocsToMark(IWin32Window triggeringWindow, Selection selection)
        {
            if (OptionUtilities.WithInTable(selection))
            {
                var table = selection.Tables[1];
                var labelColumn = OptionUtilities.FindLabelColumn(table);
                var isLabelColumn = labelColumn != null;
                if (IsOneRowSelection(selection, isLabelColumn))
                {
                    // Rows[1] is the one selected row, because IsOneRowSelection required exactly
                    // one.
                    var textRow = selection.Rows[1];
                    if (table.Rows.Count > 1)
                    {
                        var chooseDlg = new SelectColumnRowDialog(table, textRow, labelColumn);
                        var result = chooseDlg.ShowModal(triggeringWindow);
                        var idRow = chooseDlg.RowResult;

                        // True pairs the text cells with the chosen row's cells by position, false
                        // marks text only, and null, from cancelling, marks nothing.
                        if (result ?? false)
                        {
                            return ExtractCellRequirementsWithIds(idRow, textRow, isLabelColumn);
                        }
                        else if (result == false)
                        {
                            return ExtractNewRequirements(textRow, isLabelColumn);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        // A one-row table offers no other row for ids, so the dialog is skipped.
                        return ExtractNewRequirements(textRow, isLabelColumn);
                    }
                }
            }
            return null;
        }

        private IReadOnlyList<RequirementRanges> ExtractNewRequirements(Row textRow, bool skipFirst)
        {
            return OptionUtilities.ExtractCellRequirements(textRow.Cells.Cast<Cell>().ToArray(), skipFirst);
        }
        private IReadOnlyList<RequirementRanges> ExtractCellRequirementsWithIds(Row idRow, Row textRow, bool skipFirst)
        {
            return OptionUtilities.ExtractCellRequirementsWithIds(idRow.Cells.Cast<Cell>().ToArray(), textRow.Cells.Cast<Cell>().ToArray(), skipFirst);
        }

        private static bool IsOneRowSelection(Selection selection, bool skipFirst)
        {
            // At least one cell after any label cell must be free and visible, or the option is
            // not offered.
            return (selection.Type == WdSelectionType.wdSelectionIP || selection.Type == WdSelectionType.wdSelectionRow) && selection.Rows.Count == 1 && OptionUtilities.AnyCellsRequirementFree(selection.Rows[1].Cells.Cast<Cell>(), skipFirst);
        }

        public bool ValidForSelection(Selection selection)
        {
            if (OptionUtilities.WithInTable(selection))
            {
                var skipFirst = OptionUtilities.FindLabelColumn(selection.Tables[1]) != null;
                return IsOneRowSelection(selection, skipFirst);
            }
            return false;
        }
    }
}
