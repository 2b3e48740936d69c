/*
 * Finds the content controls that belong to a Word range and tests whether any of them carries a
 * requirement tag.
 */
using BrataTo.Word.ContentControls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrataTo.Word.Extensions
{
    using Word = Microsoft.Office.Interop.Word;

    static class RangeExtensions
    {
        public static bool ContainsRequirement(this Word.Range range)
        {
            if (range == null)
                throw new ArgumentNullException(nameof(range));

            // A range that sits inside a requirement control also counts, because of the parent
            // fallback in GetContentControls.
            return range.GetContentControls()
                .Any(c => ContentControlType.IsRequirement(c.Tag));
        }


        public static IEnumerable<Word.ContentControl> GetContentControls(this Word.Range range)
        {
            if (range == null)
                throw new ArgumentNullException(nameof(range));

            // Controls inside the range take priority; the enclosing control is used only when the
            // range holds none, and an empty sequence is returned when there is neither.
            if(range.ContentControls.Count > 0)
            {
                return range.ContentControls.Cast<Word.ContentControl>();
            }
            else
            {
                var cc = range.ParentContentControl;
                if (cc != null)
                    return new[] { cc };
                else
                    return Enumerable.Empty<Word.ContentControl>();
            }

        }
    }
}
