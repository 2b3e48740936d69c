/*
 * Binds one Excel named range to a document requirement: its cell value becomes the requirement
 * text, a cell in an ID column on the same row becomes the display ID, and its sheet, row and
 * column set the sort order. Highlighting first records the cells' own fill and border colors so
 * that ClearStyle, Erase or ResetBackground can put them back. Those colors go to and from XML as
 * ARGB integers, and ResetBackground restores cells from that data without a binding object. One
 * capture flag links these paths: ApplyDisplayStyle or Deserialize sets it, and ClearStyle and
 * Erase clear it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using BrataTo.Analysis;
using BrataTo.Common.Model;
using BrataTo.Common.RequirementMarking;
using BrataTo.Excel.RequirementMarking;

namespace BrataTo.Excel.NamedRanges
{
    internal sealed class NameBinding : DocumentRequirement
    {
        /// <summary>
        /// While set, the two color fields hold the cells' colors from before any highlight, and
        /// later styling leaves them alone.
        /// </summary>
        private bool _initialColorIsCaptured;
        private Color _initialInteriorColor;
        private Color _initialBorderColor;



        public NameBinding(Microsoft.Office.Interop.Excel.Name namedRange)
            : base(namedRange?.Name, inline: true)
        {
            NamedRange = namedRange ?? throw new ArgumentNullException(nameof(namedRange));
            _initialColorIsCaptured = false;
            UpdateSortPriority();
        }
        public Microsoft.Office.Interop.Excel.Name NamedRange { get; }
        public void UpdateText()
        {
            // Uses the string form of Value2 with each '\a' turned into '\r'. An empty cell gives
            // an empty string rather than null.
            Requirement.FullText = (NamedRange.RefersToRange.Value2?.ToString()?.Replace('\a', '\r') ?? "");
        }
        public void UpdateVisibleId(Microsoft.Office.Interop.Excel.Range idColumnRange)
        {
            if (idColumnRange == null)
            {
                Requirement.DisplayId = "";
                return;
            }


            // Crossing the ID column with the whole row of the named range picks the ID cell on
            // that row. For example, ID column B and a range at D7 give B7.
            var idRange = idColumnRange.Application.Intersect(idColumnRange, this.NamedRange.RefersToRange.EntireRow);
            // With no intersection, the old DisplayId stays. A null column clears it instead.
            if (idRange != null)
                Requirement.DisplayId = idRange.Value2?.ToString()?.Replace('\a', '\r') ?? "";
        }
        public override void UpdateSortPriority()
        {
            var referNameRange = NamedRange.RefersToRange;

            // Packs sheet, row and column into one key so sorting orders by sheet first, then row,
            // then column: the sheet in bits 36-51, the row in bits 15-35 (21 bits) and the column
            // in bits 0-14 (15 bits), wide enough for every row and column of a sheet. Example:
            // sheet 2, row 5, column 3 gives 0x20_0002_8003.
            Requirement.SortPriority =
                ((long)referNameRange.Worksheet.Index << 36) & 0x0_FFFF_F000_0000_0 |
                ((long)referNameRange.Row << 15) & 0x0_0000_FFFF_F800_0 |
                ((long)referNameRange.Column) & 0x0_0000_0000_7FFF;
        }
        public override long SortPriority => Requirement.SortPriority;

        public void ApplyDisplayStyle(
            IRequirementDisplayStyle style)
        {
            var targetRange = NamedRange.RefersToRange;
            var interiorStyle = targetRange.Interior;
            var borderStyle = targetRange.Borders;

            // Colors are captured only on the first styling, so a repeated highlight is never
            // recorded as the original color.
            if (!_initialColorIsCaptured)
            {
                // A ColorIndex above zero means the cells have an explicit fill. Any other value
                // is stored as Color.Empty, which later restores to no fill.
                _initialInteriorColor = interiorStyle.ColorIndex is int colorIndex &&
                                        colorIndex > 0
                    ? ConvertDocumentColor(interiorStyle.Color)
                    : Color.Empty;
                // Borders count as colored when they are automatic or explicitly colored.
                // Otherwise Empty is stored.
                _initialBorderColor = borderStyle.ColorIndex is int borderColorIndex &&
                                      (borderColorIndex == (int)Microsoft.Office.Interop.Excel.XlColorIndex.xlColorIndexAutomatic ||
                                       borderColorIndex > 0)
                    ? ConvertDocumentColor(borderStyle.Color)
                    : Color.Empty;

                _initialColorIsCaptured = true;
            }

            // A transparent style color keeps the cells' own fill by reusing the captured color.
            // The border always takes the style's border color.
            SetBackgroundColor(targetRange, style.Color.ToArgb() == Color.Transparent.ToArgb() ? _initialInteriorColor : style.Color, style.BorderColor);
        }

        public void ClearStyle(Microsoft.Office.Interop.Excel.Range targetRange)
        {
            // With nothing captured, nothing was changed, so nothing is restored. Clearing the
            // flag makes the next ApplyDisplayStyle capture again.
            if (_initialColorIsCaptured)
            {
                SetBackgroundColor(targetRange, _initialInteriorColor, _initialBorderColor);
                _initialColorIsCaptured = false;
            }
        }

        private static void SetBackgroundColor(
            Microsoft.Office.Interop.Excel.Range targetRange,
            Color interiorColor,
            Color borderColor)
        {
            // Color.Empty stands for no color and is written as xlNone, not as an OLE value.
            if (interiorColor == Color.Empty)
            {
                targetRange.Interior.ColorIndex = Microsoft.Office.Interop.Excel.Constants.xlNone;
            }
            else
            {
                targetRange.Interior.Color = ColorTranslator.ToOle(interiorColor);
            }

            if (borderColor == Color.Empty)
            {
                targetRange.Borders.ColorIndex = Microsoft.Office.Interop.Excel.Constants.xlNone;
            }
            else
            {
                targetRange.Borders.Color = ColorTranslator.ToOle(borderColor);
            }
        }

        /// <summary>
        /// Example: 255.0 becomes 255, which FromOle reads as red, because OLE colors keep red in
        /// the lowest byte.
        /// </summary>
        private static Color ConvertDocumentColor(object color)
        {
            // Convert the color to a signed integer and then to an OLE color.
            return ColorTranslator.FromOle((int)(double)color);
        }
        public void Deserialize(XElement xElement)
        {
            DeseralizeInitialColorData(xElement, out _initialInteriorColor, out _initialBorderColor);
            // Loaded colors count as captured, so a later highlight keeps them as the originals.
            _initialColorIsCaptured = true;
        }
        private static void DeseralizeInitialColorData(XElement nameElement, out Color initialInteriorColor, out Color initialBorderColor)
        {
            var interiorColorItem = nameElement.Element("InteriorColor").Value;
            var borderColorItem = nameElement.Element("BordersColor").Value;

            // Empty element content does not parse and reads back as Color.Empty. This matches
            // Serialize, which writes no content for Empty.
            initialInteriorColor = int.TryParse(interiorColorItem, out var initialInteriorColorAsArgb)
                ? Color.FromArgb(initialInteriorColorAsArgb)
                : Color.Empty;
            initialBorderColor = int.TryParse(borderColorItem, out var initialBorderColorAsArgb)
                ? Color.FromArgb(initialBorderColorAsArgb)
                : Color.Empty;

        }
        public XElement Serialize()
        {
            // Returns null when nothing was captured, so only ranges that were recolored are
            // saved. ARGB integers come back unchanged through Color.FromArgb.
            return _initialColorIsCaptured
                ? new XElement("NamedRangeProperty",
                    new XElement("Name", Id),
                    new XElement("InteriorColor", _initialInteriorColor == Color.Empty
                        ? null
                        : (object)_initialInteriorColor.ToArgb()),
                    new XElement("BordersColor", _initialBorderColor == Color.Empty
                        ? null
                        : (object)_initialBorderColor.ToArgb()))
                : null;
        }
        public static void ResetBackground(
            Microsoft.Office.Interop.Excel.Name name,
            XElement dataElement)
        {
            // A name with a broken reference has no cells to restore, so it is skipped.
            if (name.IsInvalidReference())
                return;
            else
            {
                DeseralizeInitialColorData(dataElement, out var initialInteriorColor, out var initialBorderColor);
                SetBackgroundColor(name.RefersToRange, initialInteriorColor, initialBorderColor);
            }
        }
        public override int CompareTo(DocumentRequirement other)
        {
            // Another requirement type always compares as greater than this binding. Two bindings
            // compare by their packed sheet, row and column key.
            if (other is not NameBinding nb)
                return int.MinValue;

            return Requirement.SortPriority.CompareTo(nb.Requirement.SortPriority);
        }

        public void Erase()
        {
            if (_initialColorIsCaptured)
            {
                // The range is read before Delete so that its cells can still be restored once the
                // name is gone.
                var targetRange = NamedRange.RefersToRange;
                NamedRange.Delete();
                ClearStyle(targetRange);
                _initialColorIsCaptured = false;
            }
            else
            {
                NamedRange.Delete();
            }
        }


    }
}
