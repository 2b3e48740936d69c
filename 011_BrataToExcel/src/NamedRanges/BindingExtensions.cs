/*
 * Defines the fixed outcomes of adding a mark to a selection and the display styles for marked
 * requirements. AddNamedRangeResult offers one shared instance per outcome, each carrying only a
 * user-facing message. Because its constructor is private, callers can compare results by
 * reference. NamedRangeType builds its two styles once in the static constructor. They share
 * title, tag and border and differ only in fill color.
 */
using Microsoft.Office.Interop.Excel;
using BrataTo.Analysis;
using BrataTo.Common.RequirementMarking;
using BrataTo.Excel.RequirementMarking;
using BrataTo.Excel.Travel;
using System.Collections.Generic;

namespace BrataTo.Excel.NamedRanges
{
    public class AddNamedRangeResult : INamedRangeResult
    {
        /// <summary>
        /// Private, so the static properties below are the only instances that can exist.
        /// </summary>
        private AddNamedRangeResult(string errorMessage)
        {
            this.Message = errorMessage;
        }

        public static AddNamedRangeResult Marked { get; } = new AddNamedRangeResult("BrataTo Mark added successfully.");
        public static AddNamedRangeResult NoText { get; } = new AddNamedRangeResult("Selection does not contain text.");
        public static AddNamedRangeResult NamedRangeAlreadyPresent { get; } = new AddNamedRangeResult("A BrataTo Mark is already present in the selection.");
        public static AddNamedRangeResult IncorrectDocumentType { get; } = new AddNamedRangeResult("The format of this Excel Document does not support BrataTo Marks. Please save this document in the latest Excel format (.xlsx) and try again.");
        public static AddNamedRangeResult GenericFailure { get; } = new AddNamedRangeResult("Unable to add a BrataTo Mark in this location. Please adjust the selection and try again.");
        public static AddNamedRangeResult IDColumnConflict { get; } = new AddNamedRangeResult("Requirements cannot be present in the ID Column.");

        public static AddNamedRangeResult ProtectedSheet { get; } = new AddNamedRangeResult("Unable to edit cells in protected sheets.");

        public string Message { get; }
    }

    public class NamedRangeType : IRequirementDisplayStyle
    {
        public static IEnumerable<NamedRangeType> AllTypes { get; }

        public static NamedRangeType Requirement { get; }

        public static NamedRangeType RequirementNoBackground { get; }



        public string Title { get; }
        public string Tag { get; }
        public System.Drawing.Color Color { get; }
        public System.Drawing.Color BorderColor { get; }
        public System.Drawing.Color SystemColor { get; }
        public int BorderColorRgb { get; }
        public int ColorRgb { get; }

        /// <summary>
        /// Color.FromArgb(int) reads alpha from the high byte, so an RGB-only value such as
        /// 0x00123456 gives a fully transparent Color. SystemColor keeps the same RGB but forces
        /// alpha to 255. For RequirementNoBackground, Color.Transparent's ARGB is passed in, so its
        /// SystemColor comes out as opaque white.
        /// </summary>
        private NamedRangeType(string title, string tag, int colorRGB, int borderRGB)
        {
            Title = title;
            Tag = tag;
            Color = System.Drawing.Color.FromArgb(colorRGB);
            ColorRgb = colorRGB;
            BorderColor = System.Drawing.Color.FromArgb(borderRGB);
            BorderColorRgb = borderRGB;

            var c = System.Drawing.Color.FromArgb(colorRGB);

            // System color adds an alpha channel, in this case fully opaque
            this.SystemColor = System.Drawing.Color.FromArgb(255, c);
        }

        private static System.Drawing.Color RgbToWordColor(int rgb) => System.Drawing.Color.FromArgb(rgb);



        /// <summary>
        /// AllTypes is built after both instances are assigned so that the list holds no null
        /// entries. The two styles use the same tag, so the tag alone does not tell them apart.
        /// </summary>
        static NamedRangeType()
        {
            Requirement = new NamedRangeType(
                "BrataTo Marked Requirement",
                "SELDENO_QVS_01",
                unchecked((int)0xD5DFEC),
                unchecked((int)0x468102)
            );
            RequirementNoBackground = new NamedRangeType(
                "BrataTo Marked Requirement",
                "SELDENO_QVS_01",
                System.Drawing.Color.Transparent.ToArgb(),
                unchecked((int)0x468102)
            );
            AllTypes = new List<NamedRangeType>
            {
                Requirement,
                RequirementNoBackground
            };
        }




    }

}
