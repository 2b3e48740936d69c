/*
 * Offers marking the cells of one table column as requirements, optionally paired with ids from
 * another column. LocsToMark and ValidForSelection both look for a label row first and, if one is
 * found, skip the first cell of each column. A two-column selection uses its first column for ids
 * and its second for text. A one-column selection asks for an id column through
 * SelectColumnRowDialog when the table has more than one column.
 */
using BrataTo.Common.RequirementMarking;
using BrataTo.Word.Properties;
using Microsoft.Office.Interop.Word;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Windows.Forms;

namespace BrataTo.Word.RequirementMarking.Options
{
    internal class TableColumnWithIdMarkOption : IWordMarkingOption
    {
        public string Tooltip => Resources.MarkEntireTableToolTip;

        public string Label => "Mark Requirement Column";

        public IReadOnlyList<RequirementRanges> LocsToMark(IWin32Window triggeringWindow, Selection selection)
        {
            if (OptionUtilities.WithInTable(selection))
            {
                // Word collections are 1-based, so this is the first table the selection touches.
                var table = selection.Tables[1];
                var labelRow = OptionUtilities.FindLabelRow(table);
                var isLabelRow = labelRow != null;
                if (IsTwoColumnSelection(selection, isLabelRow))
                {
                    var idCol = selection.Columns[1];
                    var txtCol = selection.Columns[2];
                    // Only pairs where both the id cell and the text cell pass the checks are
                    // returned.
                    return ExtractCellRequirementsWithIds(idCol, txtCol, isLabelRow);
                }
                else if (IsOneColumnSelection(selection, isLabelRow))
                {
                    var textCol = selection.Columns[1];
                    if (table.Columns.Count > 1)
                    {
                        var chooseDlg = new SelectColumnRowDialog(table, textCol, labelRow);
                        var result = chooseDlg.ShowModal(triggeringWindow);
                        // Read before the result is checked, but used only on the true branch.
                        var idCol = chooseDlg.ColResult;

                        // A null result, from cancelling, falls through to the last branch and
                        // marks nothing.
                        if (result ?? false)
                        {
                            return ExtractCellRequirementsWithIds(idCol, textCol, isLabelRow);
                        }
                        else if (result == false)
                        {
                            return ExtractNewRequirements(textCol, isLabelRow);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        // A single-column table has no other column to hold ids, so no dialog is
                        // shown.
                        return ExtractNewRequirements(textCol, isLabelRow);
                    }
                }
            }
            return null;
        }

        private IReadOnlyList<RequirementRanges> ExtractNewRequirements(Column textColumn, bool skipFirst)
        {
            return OptionUtilities.ExtractCellRequirements(textColumn.Cells.Cast<Cell>().ToArray(), skipFirst);
        }

        private IReadOnlyList<RequirementRanges> ExtractCellRequirementsWithIds(Column idColumn, Column textColumn, bool skipFirst)
        {
            return OptionUtilities.ExtractCellRequirementsWithIds(idColumn.Cells.Cast<Cell>().ToArray(), textColumn.Cells.Cast<Cell>().ToArray(), skipFirst);
        }

        private static bool IsTwoColumnSelection(Selection selection, bool skipFirst)
        {
            // Requires a true column selection of exactly two columns, with at least one id/text
            // pair that IsValidNewRequirement accepts.
            return selection.Type == WdSelectionType.wdSelectionColumn && selection.Columns.Count == 2 && OptionUtilities.AnyCellsValidNewRequirement(selection.Columns[1].Cells.Cast<Cell>(), selection.Columns[2].Cells.Cast<Cell>(), skipFirst);
        }

        private static bool IsOneColumnSelection(Selection selection, bool skipFirst)
        {
            // A caret also counts, as long as it lies in one column with at least one free,
            // visible cell after any label cell.
            return (selection.Type == WdSelectionType.wdSelectionIP || selection.Type == WdSelectionType.wdSelectionColumn) && selection.Columns.Count == 1 && OptionUtilities.AnyCellsRequirementFree(selection.Columns[1].Cells.Cast<Cell>(), skipFirst);
        }

        public bool ValidForSelection(Selection selection)
        {
            if (OptionUtilities.WithInTable(selection))
            {
                var skipFirst = OptionUtilities.FindLabelRow(selection.Tables[1]) != null;
                // Runs the same selection checks as LocsToMark but never shows the dialog.
                return IsOneColumnSelection(selection, skipFirst) || IsTwoColumnSelection(selection, skipFirst);
            }
            return false;
        }
    }
}
