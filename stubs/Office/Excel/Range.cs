// Stand-in for Microsoft.Office.Interop.Excel.Range, Characters, Font, Interior and Borders (Excel PIA): one or
// more rectangular blocks of a stand-in worksheet's cells, reading and writing values, cell and per-character
// fonts, fills and borders, addresses, selection and the clipboard copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Office.Interop.Excel
{
    internal enum RangeMode { Cells, Columns, Rows }

    public class Range : IEnumerable
    {
        internal const int MaxRows = 1048576, MaxColumns = 16384;
        internal readonly List<int[]> Blocks; // r1, c1, r2, c2
        private readonly RangeMode _mode;

        internal Range(Worksheet sheet, int r1, int c1, int r2, int c2, RangeMode mode = RangeMode.Cells)
            : this(sheet, new List<int[]> { new[] { r1, c1, r2, c2 } }, mode) { }

        internal Range(Worksheet sheet, List<int[]> areas, RangeMode mode = RangeMode.Cells)
        {
            Worksheet = sheet;
            Blocks = areas;
            _mode = mode;
        }

        public Worksheet Worksheet { get; }
        public Application Application => Worksheet.Application;
        public dynamic Parent => Worksheet;
        private int[] A => Blocks[0];
        public int Row => A[0];
        public int Column => A[1];
        internal int RowCount => A[2] - A[0] + 1;
        internal int ColumnCount => A[3] - A[1] + 1;

        public int Count => _mode == RangeMode.Columns ? Blocks.Sum(a => a[3] - a[1] + 1)
            : _mode == RangeMode.Rows ? Blocks.Sum(a => a[2] - a[0] + 1)
            : Blocks.Sum(a => (a[2] - a[0] + 1) * (a[3] - a[1] + 1));
        public object CountLarge => (long)Count;

        public Range Cells => new Range(Worksheet, Blocks);
        public Range Columns => new Range(Worksheet, Blocks, RangeMode.Columns);
        public Range Rows => new Range(Worksheet, Blocks, RangeMode.Rows);
        public Range EntireRow => new Range(Worksheet, Blocks.Select(a => new[] { a[0], 1, a[2], MaxColumns }).ToList(), RangeMode.Rows);
        public Range EntireColumn => new Range(Worksheet, Blocks.Select(a => new[] { 1, a[1], MaxRows, a[3] }).ToList(), RangeMode.Columns);
        public Areas Areas => new Areas(this);
        public Interior Interior => new Interior(this);
        public Borders Borders => new Borders(this);
        public Font Font => new Font(this, null, 0, 0);
        public Characters Characters => new Characters(this, 1, -1);
        /// <summary>
        /// Always false in this stub, which cannot merge cells; Excel reports true, false or null
        /// for partly merged ranges.
        /// </summary>
        public object MergeCells => false;

        /// <summary>Cells[i] (row-major), Cells[row, col], Columns["C"] / Columns[i], Rows[i]; relative to the first block.</summary>
        public Range this[object RowIndex, object ColumnIndex = null]
        {
            get
            {
                bool oneArg = ColumnIndex == null || ColumnIndex is global::System.Reflection.Missing;
                if (_mode == RangeMode.Columns && oneArg)
                {
                    int c = RowIndex is string letters ? ColumnNumber(letters) : A[1] + Convert.ToInt32(RowIndex) - 1;
                    return new Range(Worksheet, A[0], c, A[2], c, RangeMode.Columns);
                }
                if (_mode == RangeMode.Rows && oneArg)
                {
                    int r = A[0] + Convert.ToInt32(RowIndex) - 1;
                    return new Range(Worksheet, r, A[1], r, A[3], RangeMode.Rows);
                }
                if (oneArg)
                {
                    int i = Convert.ToInt32(RowIndex) - 1;
                    int r = A[0] + i / ColumnCount, c = A[1] + i % ColumnCount;
                    return new Range(Worksheet, r, c, r, c);
                }
                int row = A[0] + Convert.ToInt32(RowIndex) - 1, col = A[1] + Convert.ToInt32(ColumnIndex) - 1;
                return new Range(Worksheet, row, col, row, col);
            }
        }

        public Characters get_Characters(object Start = null, object Length = null)
            => new Characters(this, Start == null ? 1 : Convert.ToInt32(Start), Length == null ? -1 : Convert.ToInt32(Length));

        internal IEnumerable<int[]> CellKeys()
        {
            foreach (var a in Blocks)
                for (int r = a[0]; r <= Math.Min(a[2], MaxRows); r++)
                    for (int c = a[1]; c <= Math.Min(a[3], MaxColumns); c++)
                        yield return new[] { r, c };
        }

        /// <summary>Cells that exist (whole rows/columns are not walked cell by cell).</summary>
        internal IEnumerable<int[]> StoredKeys()
            => Worksheet.CellMap.Keys.Where(k => Contains(k.Item1, k.Item2)).OrderBy(k => k.Item1).ThenBy(k => k.Item2).Select(k => new[] { k.Item1, k.Item2 });

        private bool IsHuge => Blocks.Any(a => (long)(a[2] - a[0] + 1) * (a[3] - a[1] + 1) > 100000);

        /// <summary>
        /// For a block of over 100000 cells, only cells already stored are visited, so writing a
        /// value or a format to a whole column changes just the existing cells, while Excel fills
        /// every cell.
        /// </summary>
        private IEnumerable<int[]> Keys => IsHuge ? StoredKeys() : CellKeys();

        internal bool Contains(int r, int c) => Blocks.Any(a => a[0] <= r && r <= a[2] && a[1] <= c && c <= a[3]);

        public dynamic Value2
        {
            get
            {
                if (Count == 1 || _mode == RangeMode.Cells && RowCount * ColumnCount == 1)
                    return Worksheet.Peek(Row, Column)?.Value;
                var result = new object[RowCount, ColumnCount];
                for (int r = 0; r < RowCount; r++)
                    for (int c = 0; c < ColumnCount; c++)
                        result[r, c] = Worksheet.Peek(A[0] + r, A[1] + c)?.Value;
                return Array.CreateInstance(typeof(object), new[] { RowCount, ColumnCount }, new[] { 1, 1 }) is Array a ? Copy(result, a) : null;
            }
            set
            {
                if (value is object[,] array)
                {
                    int lr = array.GetLowerBound(0), lc = array.GetLowerBound(1);
                    for (int r = 0; r < array.GetLength(0); r++)
                        for (int c = 0; c < array.GetLength(1); c++)
                            Worksheet.Cell(A[0] + r, A[1] + c).Value = Normalize(array[lr + r, lc + c]);
                }
                else
                    foreach (var k in Keys.ToList())
                        Worksheet.Cell(k[0], k[1]).Value = Normalize((object)value);
                Worksheet.Parent.OnChange(this);
            }
        }

        /// <summary>
        /// Value equals Value2 here, so dates come back as OLE date numbers; Excel's Value gives
        /// DateTime for date-formatted cells and decimal for currency.
        /// </summary>
        public dynamic Value { get => Value2; set => Value2 = value; }

        private static object Copy(object[,] from, Array to)
        {
            for (int r = 0; r < from.GetLength(0); r++)
                for (int c = 0; c < from.GetLength(1); c++)
                    to.SetValue(from[r, c], r + 1, c + 1);
            return to;
        }

        private static object Normalize(object v)
        {
            if (v == null || v is string s && s.Length == 0) return null;
            if (v is string || v is bool || v is double) return v;
            if (v is DateTime d) return d.ToOADate();
            if (v is IConvertible) return Convert.ToDouble(v, CultureInfo.InvariantCulture);
            return v.ToString();
        }

        /// <summary>
        /// Numbers use the current culture's default ToString, with none of the number formats,
        /// rounding or #### for narrow columns that Excel's Text applies.
        /// </summary>
        internal static string Format(object v) => v == null ? string.Empty
            : v is bool b ? (b ? "TRUE" : "FALSE") : v is double d ? d.ToString(CultureInfo.CurrentCulture) : v.ToString();

        /// <summary>The shown text of a single cell; of a block, the common text or null.</summary>
        public dynamic Text
        {
            get
            {
                var texts = Keys.Select(k => Format(Worksheet.Peek(k[0], k[1])?.Value)).Distinct().Take(2).ToList();
                return texts.Count == 1 ? texts[0] : texts.Count == 0 ? string.Empty : null;
            }
        }

        /// <summary>
        /// ReferenceStyle, External and RelativeTo are ignored, so the address is always A1 style
        /// without a sheet or book name, and the local form equals the plain one.
        /// </summary>
        public string get_AddressLocal(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1,
            object External = null, object RelativeTo = null)
            => Address(!(RowAbsolute is bool ra) || ra, !(ColumnAbsolute is bool ca) || ca);

        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1,
            object External = null, object RelativeTo = null) => get_AddressLocal(RowAbsolute, ColumnAbsolute);

        internal string Address(bool rowAbs = true, bool colAbs = true)
        {
            string R(int r) => (rowAbs ? "$" : "") + r;
            string C(int c) => (colAbs ? "$" : "") + ColumnLetters(c);
            return string.Join(",", Blocks.Select(a =>
                a[0] == 1 && a[2] == MaxRows ? C(a[1]) + ":" + C(a[3])
                : a[1] == 1 && a[3] == MaxColumns ? R(a[0]) + ":" + R(a[2])
                : a[0] == a[2] && a[1] == a[3] ? C(a[1]) + R(a[0])
                : C(a[1]) + R(a[0]) + ":" + C(a[3]) + R(a[2])));
        }

        internal static string ColumnLetters(int c)
        {
            var sb = new StringBuilder();
            for (; c > 0; c = (c - 1) / 26)
                sb.Insert(0, (char)('A' + (c - 1) % 26));
            return sb.ToString();
        }

        internal static int ColumnNumber(string letters)
        {
            int n = 0;
            foreach (var ch in letters.ToUpperInvariant())
                n = n * 26 + (ch - 'A' + 1);
            return n;
        }

        /// <summary>Parses "A1", "$A$1:$B$3", "C:C", "2:4" and comma-separated lists.</summary>
        internal static Range Parse(Worksheet sheet, string address)
        {
            var areas = new List<int[]>();
            foreach (var part in address.Replace("$", "").Split(','))
            {
                var ends = part.Trim().Split(':');
                var a = Ref(ends[0]);
                var b = ends.Length > 1 ? Ref(ends[1]) : a;
                if (a[0] == 0) { a[0] = 1; b[0] = MaxRows; }
                if (a[1] == 0) { a[1] = 1; b[1] = MaxColumns; }
                areas.Add(new[] { Math.Min(a[0], b[0]), Math.Min(a[1], b[1]), Math.Max(a[0], b[0]), Math.Max(a[1], b[1]) });
            }
            return new Range(sheet, areas);
        }

        private static int[] Ref(string s)
        {
            int i = 0;
            while (i < s.Length && char.IsLetter(s[i])) i++;
            if (i == 0 && s.Length == 0) throw new COMException("Bad address");
            return new[] { i < s.Length ? int.Parse(s.Substring(i), CultureInfo.InvariantCulture) : 0, i > 0 ? ColumnNumber(s.Substring(0, i)) : 0 };
        }

        public Range SpecialCells(XlCellType Type, object Value = null)
        {
            // As in Excel, a single cell stands for the sheet's used range.
            if (Count == 1 && Worksheet.UsedRange.Count > 1)
                return Worksheet.UsedRange.SpecialCells(Type, Value);
            if (Type == XlCellType.xlCellTypeVisible)
                return this;
            // The Value argument is ignored, and any type other than constants, xlCellTypeLastCell
            // included, gives stored cells without a value; Excel returns the last used cell for
            // that type and counts never-written cells as blanks, which are not found here.
            var keys = StoredKeys().Where(k => (Worksheet.Peek(k[0], k[1])?.Value != null) == (Type == XlCellType.xlCellTypeConstants)).ToList();
            if (keys.Count == 0) throw new COMException("No cells were found.");
            return new Range(Worksheet, keys.Select(k => new[] { k[0], k[1], k[0], k[1] }).ToList());
        }

        /// <summary>Makes this the selection of the workbook's window (raising SheetSelectionChange).</summary>
        public void Select()
        {
            var window = Worksheet.Parent.Window;
            // The sheet is made active first, whereas Excel fails with a COM error when selecting
            // a range on a sheet that is not active.
            window.ActiveSheet = Worksheet;
            window.SetSelection(this);
        }

        /// <summary>
        /// Activate replaces the selection here; in Excel, activating a cell inside the selection
        /// only moves the active cell.
        /// </summary>
        public void Activate() => Select();

        /// <summary>Puts the cells' text (tab/line separated) and a plain RTF of it on the clipboard.</summary>
        public void Copy()
        {
            var text = string.Join("\r\n", Enumerable.Range(0, RowCount).Select(r =>
                string.Join("\t", Enumerable.Range(0, ColumnCount).Select(c => Format(Worksheet.Peek(A[0] + r, A[1] + c)?.Value)))));
            var rtf = @"{\rtf1\ansi " + text.Replace(@"\", @"\\").Replace("{", @"\{").Replace("}", @"\}").Replace("\r\n", @"\par ") + "}";
            var data = new System.Windows.Forms.DataObject();
            data.SetData(System.Windows.Forms.DataFormats.UnicodeText, text);
            data.SetData(System.Windows.Forms.DataFormats.Rtf, rtf);
            System.Windows.Forms.Clipboard.SetDataObject(data, true);
        }

        public void Clear()
        {
            foreach (var k in StoredKeys().ToList())
                Worksheet.CellMap.Remove(Tuple.Create(k[0], k[1]));
            Worksheet.Parent.OnChange(this);
        }

        public IEnumerator GetEnumerator()
        {
            if (_mode == RangeMode.Columns)
                foreach (var a in Blocks)
                    for (int c = a[1]; c <= a[3]; c++)
                        yield return new Range(Worksheet, a[0], c, a[2], c, RangeMode.Columns);
            else if (_mode == RangeMode.Rows)
                foreach (var a in Blocks)
                    for (int r = a[0]; r <= a[2]; r++)
                        yield return new Range(Worksheet, r, a[1], r, a[3], RangeMode.Rows);
            else
                foreach (var k in Keys.ToList())
                    yield return new Range(Worksheet, k[0], k[1], k[0], k[1]);
        }

        internal IEnumerable<CellData> CellsForWrite() => Keys.ToList().Select(k => Worksheet.Cell(k[0], k[1]));

        internal IEnumerable<CellData> CellsForRead() => Keys.Select(k => Worksheet.Peek(k[0], k[1]) ?? new CellData());

        internal void Touched() => Worksheet.Parent.Saved = false;
    }

    public class Areas : IEnumerable
    {
        private readonly Range _range;

        internal Areas(Range range)
        {
            _range = range;
        }

        public int Count => _range.Blocks.Count;
        public Range this[int Index] => new Range(_range.Worksheet, new List<int[]> { _range.Blocks[Index - 1] });
        public IEnumerator GetEnumerator() => _range.Blocks.Select(a => new Range(_range.Worksheet, new List<int[]> { a })).ToList().GetEnumerator();
    }

    internal static class Mixed
    {
        /// <summary>The common value of the cells, or DBNull when they differ (as Excel returns).</summary>
        public static object Of<T>(IEnumerable<T> values)
        {
            var distinct = values.Select(v => (object)v).Distinct().Take(2).ToList();
            return distinct.Count == 1 ? distinct[0] : DBNull.Value;
        }
    }

    public class Interior
    {
        private readonly Range _range;

        internal Interior(Range range)
        {
            _range = range;
        }

        /// <summary>A BGR colour as a boxed double; white (16777215) where there is no fill.</summary>
        public dynamic Color
        {
            get => Mixed.Of(_range.CellsForRead().Select(c => c.Interior ?? 16777215d));
            set
            {
                foreach (var c in _range.CellsForWrite()) { c.Interior = Convert.ToDouble((object)value); c.InteriorIndex = PaletteIndex((int)c.Interior); }
                _range.Touched();
            }
        }

        /// <summary>
        /// Only eight entries are compared, so a fill nearer another of Excel's 56 palette colours
        /// still gets an index from 1 to 8.
        /// </summary>
        private static readonly int[] Palette = { 0x000000, 0xFFFFFF, 0x0000FF, 0x00FF00, 0xFF0000, 0x00FFFF, 0xFF00FF, 0xFFFF00 };

        /// <summary>The 1-based index of the nearest of Excel's first palette colours (BGR), as ColorIndex reports a fill.</summary>
        private static int PaletteIndex(int bgr)
        {
            int Dist(int p) => Enumerable.Range(0, 3).Sum(i => { int d = ((bgr >> (8 * i)) & 0xFF) - ((p >> (8 * i)) & 0xFF); return d * d; });
            return Array.IndexOf(Palette, Palette.OrderBy(Dist).First()) + 1;
        }

        public dynamic ColorIndex
        {
            get => Mixed.Of(_range.CellsForRead().Select(c => c.InteriorIndex));
            set
            {
                int v = Convert.ToInt32((object)value);
                foreach (var c in _range.CellsForWrite())
                {
                    c.InteriorIndex = v;
                    if (v == (int)Constants.xlNone || v == (int)XlColorIndex.xlColorIndexAutomatic) c.Interior = null;
                }
                _range.Touched();
            }
        }
    }

    public class Borders
    {
        private readonly Range _range;

        internal Borders(Range range)
        {
            _range = range;
        }

        /// <summary>
        /// One border colour and index is kept per cell for all edges, with no line style or single
        /// edge, unlike Excel's Borders.
        /// </summary>
        public dynamic Color
        {
            get => Mixed.Of(_range.CellsForRead().Select(c => c.BorderColor));
            set { foreach (var c in _range.CellsForWrite()) c.BorderColor = Convert.ToDouble((object)value); _range.Touched(); }
        }

        public dynamic ColorIndex
        {
            get => Mixed.Of(_range.CellsForRead().Select(c => c.BorderIndex));
            set { foreach (var c in _range.CellsForWrite()) c.BorderIndex = Convert.ToInt32((object)value); _range.Touched(); }
        }
    }

    /// <summary>Font of whole cells, or of characters start..start+length-1 of one cell.</summary>
    public class Font
    {
        private readonly Range _range;
        private readonly CellData _cell;
        private readonly int _start, _length;

        internal Font(Range range, CellData cell, int start, int length)
        {
            _range = range;
            _cell = cell;
            _start = start;
            _length = length;
        }

        private IEnumerable<FontData> Read()
        {
            if (_cell == null)
                return _range.CellsForRead().SelectMany(c => c.CharFonts != null && c.CharFonts.Count > 0 ? c.CharFonts : new List<FontData> { c.Font });
            var fonts = Chars();
            return fonts.Skip(_start - 1).Take(_length);
        }

        private List<FontData> Chars()
        {
            int len = Range.Format(_cell.Value).Length;
            if (_cell.CharFonts == null || _cell.CharFonts.Count != len)
                _cell.CharFonts = Enumerable.Range(0, len).Select(i => _cell.Font.Copy()).ToList();
            return _cell.CharFonts;
        }

        private void Write(Action<FontData> change)
        {
            if (_cell == null)
                foreach (var c in _range.CellsForWrite())
                {
                    change(c.Font);
                    if (c.CharFonts != null) c.CharFonts.ForEach(change);
                }
            else
                foreach (var f in Chars().Skip(_start - 1).Take(_length))
                    change(f);
            _range.Touched();
        }

        public dynamic Bold { get => Mixed.Of(Read().Select(f => f.Bold)); set { bool v = value; Write(f => f.Bold = v); } }
        public dynamic Italic { get => Mixed.Of(Read().Select(f => f.Italic)); set { bool v = value; Write(f => f.Italic = v); } }
        public dynamic Underline { get => Mixed.Of(Read().Select(f => f.Underline)); set { int v = Convert.ToInt32((object)value); Write(f => f.Underline = v); } }
        public dynamic Color { get => Mixed.Of(Read().Select(f => f.Color)); set { double v = Convert.ToDouble((object)value); Write(f => f.Color = v); } }
    }

    /// <summary>Characters of the first cell of a range; [Start, Length] narrows them.</summary>
    public class Characters
    {
        private readonly Range _range;
        private readonly int _start, _length;

        internal Characters(Range range, int start, int length)
        {
            _range = range;
            _start = Math.Max(1, start);
            _length = length;
        }

        private string CellText => Range.Format(_range.Worksheet.Peek(_range.Row, _range.Column)?.Value);

        private int Length => _length < 0 ? Math.Max(0, CellText.Length - _start + 1) : Math.Max(0, Math.Min(_length, CellText.Length - _start + 1));

        public int Count => Length;

        public string Text => Length == 0 ? string.Empty : CellText.Substring(_start - 1, Length);

        public Font Font => new Font(_range, _range.Worksheet.Cell(_range.Row, _range.Column), _start, Length);

        public Characters this[object Start, object Length] => new Characters(_range, _start + Convert.ToInt32(Start) - 1, Convert.ToInt32(Length));
    }
}
