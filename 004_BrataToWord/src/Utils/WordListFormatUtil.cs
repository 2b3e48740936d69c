/*
 * Folds a paragraph's Word list number into extracted text and reports how many characters that
 * prefix adds. Only numbered list types count, so bullets and unnumbered paragraphs pass through
 * unchanged. Both helpers release the ListFormat COM object when done.
 */
using System;
using BrataTo.Common.Utils;


namespace BrataTo.Word.Utils
{
    using Word = Microsoft.Office.Interop.Word;

    internal static class WordListFormatUtil
    {
        internal static bool IsNumberedList(Word.WdListType listType)
        {
            return listType == Word.WdListType.wdListListNumOnly
                || listType == Word.WdListType.wdListOutlineNumbering // includes legal 1.1.1 numbering styles
                || listType == Word.WdListType.wdListSimpleNumbering
                || listType == Word.WdListType.wdListMixedNumbering;
        }

        /// <summary>
        /// A numbered paragraph gets its list string and a tab in front: list string 1.2 and text
        /// Req give 1.2, a tab, then Req. A null range returns the text as is.
        /// </summary>
        internal static string PrependListMarker(Word.Range range, string text)
        {
            if (range == null)
                return text;

            Word.ListFormat listFormat = null;
            try
            {
                listFormat = range.ListFormat;
                if (listFormat != null && IsNumberedList(listFormat.ListType))
                    text = listFormat.ListString + MarkerSeparator + text;

                return text;
            }
            finally
            {
                ComUtils.ReleaseComObjects(listFormat);
            }
        }

        /// <summary>
        /// Matches PrependListMarker's prefix length: list string 1.2 gives 3 + 1 = 4, and
        /// non-numbered or null ranges give 0.
        /// </summary>
        internal static int GetListMarkerOffset(Word.Range range)
        {
            if (range == null)
                return 0;

            Word.ListFormat listFormat = null;
            try
            {
                listFormat = range.ListFormat;
                if (listFormat == null || !IsNumberedList(listFormat.ListType))
                    return 0;

                return listFormat.ListString.Length + MarkerSeparator.Length;
            }
            finally
            {
                ComUtils.ReleaseComObjects(listFormat);
            }
        }


        private const string MarkerSeparator = "\t";
    }
}
