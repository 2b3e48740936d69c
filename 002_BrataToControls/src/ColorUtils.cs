/*
 * Holds a shared palette of fixed RGB colours as static readonly fields for other controls to use;
 * nothing here changes at runtime.
 */
using System.Drawing;

namespace BrataTo.Controls
{
    public static class ColorUtils
    {
        /// <summary>
        /// Color.FromArgb with three arguments gives a fully opaque colour (alpha 255). These are
        /// static readonly rather than const because Color is a struct and can't be a compile-time
        /// constant.
        /// </summary>
        public static readonly Color ERROR = Color.FromArgb(251, 64, 0);
        public static readonly Color SUCCESS = Color.FromArgb(126, 211, 33);
        public static readonly Color DISABLED_BTN = Color.FromArgb(221, 221, 221);
        public static readonly Color ACTIVE_BTN_LIGHT = Color.FromArgb(255, 255, 255);
        public static readonly Color ACTIVE_BTN_DARK = Color.FromArgb(68, 137, 170);

        /// <summary>
        /// White text, the same value as ACTIVE_BTN_LIGHT.
        /// </summary>
        public static readonly Color ACTIVE_BTN_TEXT_DARK = Color.FromArgb(255, 255, 255);
        public static readonly Color ACTIVE_BTN_TEXT_LIGHT = Color.FromArgb(50, 97, 165);

        public static readonly Color ACTIVE_TEXT = Color.FromArgb(7, 26, 43);

        public static readonly Color DIALOG_BACKGROUND = Color.FromArgb(239, 239, 239);

        /// <summary>
        /// Same RGB as DIALOG_BACKGROUND, but a separate field, so changing one does not change the
        /// other.
        /// </summary>
        public static readonly Color BG_BOX = Color.FromArgb(239, 239, 239);

        public static readonly Color ERROR_PAIR = Color.FromArgb(253, 227, 227);
        public static readonly Color NO_IMPERATIVES = Color.FromArgb(177, 248, 242);
        public static readonly Color INCOMPLETE_FIRST_SENTENCE = Color.FromArgb(255, 192, 203);

        /// <summary>
        /// Shares its RGB with TERM_HIGHLIGHT, and ERROR matches QUALITY_ALERT, so each of these
        /// pairs looks identical on screen.
        /// </summary>
        public static readonly Color UNIT_HIGHLIGHT = Color.FromArgb(93, 210, 205);

        public static readonly Color TERM_HIGHLIGHT = Color.FromArgb(93, 210, 205);
        public static readonly Color GLOSSARY_PHRASE_HIGHLIGHT = Color.FromArgb(100, 189, 2);

        public static readonly Color FOUND_REQ_NODE = Color.FromArgb(239, 163, 31);
        public static readonly Color MARKED_REQ_NODE = Color.FromArgb(126, 155, 198);

        public static readonly Color DIFFERENCE_DIFF = Color.FromArgb(234, 253, 207);
        public static readonly Color SIMILAR_DIFF = Color.FromArgb(242, 231, 245);

        public static readonly Color QUALITY_ALERT= Color.FromArgb(251, 64, 0);
        public static readonly Color QUALITY_WARNING= Color.FromArgb(252, 160, 0);

        public static readonly Color EARS = Color.FromArgb(197, 184, 26);
    }
}
