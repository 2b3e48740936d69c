/*
 * Extension checks on Excel ranges: whether two ranges share a cell, and whether a range is
 * merged.
 */
using System;

namespace BrataTo.Excel.RequirementMarking
{
    using Excel = Microsoft.Office.Interop.Excel;

    public static class RangeUtilities
    {
        public static bool IntersectsWith(this Excel.Range range1, Excel.Range range2)
        {
            // Nulls give false. The sheet index is compared first because Application.Intersect
            // raises an error for ranges on different sheets. Intersect returns null when there is
            // no overlap.
            return range1 != null
                && range2 != null
                && range1.Worksheet.Index == range2.Worksheet.Index
                && range1.Application.Intersect(range1, range2, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing) != null;
        }

        public static bool IsMergedCell(this Excel.Range range)
        {
            // MergeCells can also return a non-boolean value when a range holds both merged and
            // unmerged cells. That value becomes false, so a partly merged range counts as not
            // merged.
            return (range?.MergeCells as bool?) ?? false;
        }
    }
}
