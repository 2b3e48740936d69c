/*
 * Shared helpers for the marking options. They decide whether a Word range may become a new
 * requirement, guess whether a table's first row or column holds labels by counting words, and
 * turn cells into RequirementRanges. Callers derive a skipFirst flag from FindLabelRow or
 * FindLabelColumn and pass it on, so a label cell is left out of the results.
 */
using BrataTo.Word.ContentControls;
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace BrataTo.Word.RequirementMarking.Options
{
    static class OptionUtilities
    {
        /// <summary>
        /// Skips the label cell when asked and keeps only cells that pass IsValidAsNewRequirement.
        /// Each kept cell becomes a text-only requirement with no id range.
        /// </summary>
        public static IReadOnlyList<RequirementRanges> ExtractCellRequirements(IReadOnlyCollection<Cell> textCells, bool skipFirst)
        {
            return textCells.Skip(skipFirst?1:0).Where(c => IsValidAsNewRequirement(c.Range))
                .Select(c => new RequirementRanges(c.Range)).ToArray();
        }

        /// <summary>
        /// Pairs id and text cells by position, and Zip stops at the shorter list. A pair survives
        /// only if both its id range and its text range are valid.
        /// </summary>
        public static IReadOnlyList<RequirementRanges> ExtractCellRequirementsWithIds(IReadOnlyCollection<Cell> idCells, IReadOnlyCollection<Cell> textCells, bool skipFirst)
        {
            return idCells
                .Zip(textCells, (idCell, textCell) => (idCell, textCell))
                .Skip(skipFirst ? 1 : 0)
                .Select(c => new RequirementRanges(c.idCell.Range, c.textCell.Range))
                .Where(IsValidNewRequirement).ToArray();
        }

        /// <summary>
        /// Each match is one run of non-whitespace at the start or after whitespace, so the match
        /// count is a word count; "Req ID" gives two.
        /// </summary>
        readonly static Regex WORD_COUNT_REGEX = new Regex(@"(\s+|^)[^\s]+");

        public static bool AnyCellsRequirementFree(IEnumerable<Cell> textCells, bool skipFirst)
        {
            return textCells.Skip(skipFirst ? 1 : 0).Select(cell => cell.Range).Any(IsValidAsNewRequirement);
        }

        public static bool AnyCellsValidNewRequirement(IEnumerable<Cell> idCells, IEnumerable<Cell> textCells, bool skipFirst)
        {
            return idCells.Zip(textCells, (idCell, textCell) => (idCell, textCell)).Skip(skipFirst ? 1 : 0)
                .Select(c => new RequirementRanges(c.idCell.Range, c.textCell.Range)).Any(IsValidNewRequirement);
        }

        /// <summary>
        /// Word rows are 1-based, so Rows[1] is the first row. It counts as a label row when it has
        /// a nonzero HeadingFormat or every cell has at most three words. A one-row table returns
        /// null.
        /// </summary>
        public static Row FindLabelRow(Table table)
        {
            if (table.Rows.Count > 1)
            {
                var result = table.Rows[1];
                if (result.HeadingFormat != 0 ||
                    result.Cells.Cast<Cell>().All(cell => WORD_COUNT_REGEX.Matches(cell.Range.Text).Count < 4))
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Same word-count test as FindLabelRow, applied to the first column and without a heading
        /// check; a one-column table returns null.
        /// </summary>
        public static Column FindLabelColumn(Table table)
        {
            if (table.Columns.Count > 1)
            {
                var result = table.Columns.Cast<Column>().First();
                if (result.Cells.Cast<Cell>().All(cell => WORD_COUNT_REGEX.Matches(cell.Range.Text).Count < 4))
                {
                    return result;
                }
            }

            return null;
        }

        public static bool WithInTable(Selection selection) => (bool)selection.Information[WdInformation.wdWithInTable];

        public static bool IsTableRelated(Range range) => range.Tables.Count > 0 || (bool)range.Information[WdInformation.wdWithInTable];



        /// <summary>
        /// Null is rejected here before IsRangeFree is called, because IsRangeFree throws on null.
        /// </summary>
        public static bool IsValidAsNewRequirement(Range range) => range != null && IsRangeFree(range) && HasVisibleCharacters(range.Text);

        /// <summary>
        /// IsValidAsNewRequirement rejects null, so a RequirementRanges built without an id never
        /// passes this check.
        /// </summary>
        public static bool IsValidNewRequirement(this RequirementRanges self) => IsValidAsNewRequirement(self.TextRange) && IsValidAsNewRequirement(self.IdRange);

        /// <summary>
        /// Returns true at the first character outside the listed control and space characters.
        /// Null, empty text, or text made only of those characters gives false.
        /// </summary>
        private static bool HasVisibleCharacters(string input)
        {
            if (input == null)
            {
                return false;
            }
            // https://www.ascii-code.com/
            foreach (var chr in input)
            {
                switch (chr)
                {
                    case '\a':
                    case '\b':
                    case '\t':
                    case '\n':
                    case '\v':
                    case '\r':
                    case ' ':
                        break;
                    default:
                        return true;
                }
            }
            return false;
        }

        private static bool IsRangeFree(Range range)
        {
            if (range is null)
            {
                throw new ArgumentNullException(nameof(range));
            }
            // A range is not free if it sits inside a used control or contains one anywhere.
            if (range.ParentContentControl != null && ContentControlType.IsUsedControl(range.ParentContentControl))
            {
                return false;
            }
            foreach (ContentControl element in range.ContentControls)
            {
                if (ContentControlType.IsUsedControl(element))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
