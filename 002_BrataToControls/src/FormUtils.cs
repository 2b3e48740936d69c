/*
 * Supplies shared dialog widths, Segoe UI fonts, and a helper that makes the e-mail address in a
 * LinkLabel's text clickable.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using System.Text.RegularExpressions;

namespace BrataTo.Controls
{
    public static class FormUtils
    {
        public static readonly int DIALOG_WIDTH = 420;
        public static readonly int WIDE_DIALOG_WIDTH = 760;

        private static readonly FontFamily FONT_FAMILY = new FontFamily("Segoe UI");
        public static readonly Font FONT = new Font(FONT_FAMILY, 9, FontStyle.Regular, GraphicsUnit.Point);
        public static readonly Font FONT_HEADER = new Font(FONT_FAMILY, 11, FontStyle.Regular, GraphicsUnit.Point);
        public static readonly Font FONT_BOLD = new Font(FONT_FAMILY, 9, FontStyle.Bold, GraphicsUnit.Point);

        /// <summary>
        /// Finds the first match of FormResources.SeldenoCorpEmailRegex in the label text and sets
        /// LinkArea to that match. With no match, the area is (0, 0) and m.Value is empty, so the
        /// method returns FormResources.Mailto alone.
        /// </summary>
        public static string SetEmailLink(LinkLabel lnk)
        {
            int start = 0;
            int length = 0;

            Match m = Regex.Match(lnk.Text, FormResources.SeldenoCorpEmailRegex);
            if (m.Success)
            {
                start = m.Index;
                length = m.Length;
            }

            lnk.LinkArea = new LinkArea(start, length);
            return FormResources.Mailto + m.Value;
        }
    }
}
