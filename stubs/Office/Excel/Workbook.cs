// Stand-in for Microsoft.Office.Interop.Excel.Workbook, Sheets, Worksheet, Names, Name, CustomProperties and
// CustomProperty (Excel PIA): an in-memory workbook of sheets of cells (value, cell and per-character font,
// fill, border), workbook names referring to cell blocks, sheet custom properties, document properties, custom
// XML parts, save state and workbook events. It opens CSV files (one sheet) and saves/reopens its own XML form.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void WorkbookEvents_SheetChangeEventHandler(object Sh, Range Target);
    public delegate void WorkbookEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);
    public delegate void WorkbookEvents_BeforeSaveEventHandler(bool SaveAsUI, ref bool Cancel);
    public delegate void WorkbookEvents_SheetBeforeDeleteEventHandler(object Sh);

    internal sealed class FontData
    {
        public bool Bold, Italic;
        public int Underline = (int)XlUnderlineStyle.xlUnderlineStyleNone;
        public double Color;
        public FontData Copy() => (FontData)MemberwiseClone();
        public bool Same(FontData o) => Bold == o.Bold && Italic == o.Italic && Underline == o.Underline && Color == o.Color;
    }

    internal sealed class CellData
    {
        public object Value;
        public FontData Font = new FontData();
        public List<FontData> CharFonts;
        public double? Interior;
        public int InteriorIndex = (int)XlColorIndex.xlColorIndexNone;
        public double BorderColor;
        public int BorderIndex = (int)XlColorIndex.xlColorIndexAutomatic;
    }

    public class Workbook
    {
        internal readonly List<Worksheet> SheetList = new List<Worksheet>();

        internal Workbook(Application application, string name)
        {
            Application = application;
            Name = name;
            Names = new Names(this);
            Sheets = new Sheets(this);
            CustomDocumentProperties = new DocumentProperties();
            ((DocumentProperties)CustomDocumentProperties).Changed += () => Saved = false;
            Window = new Window(this);
        }

        public Application Application { get; }
        public string Name { get; private set; }
        public string FullName { get; private set; }
        public bool Saved { get; set; } = true;
        public Names Names { get; }
        public Sheets Sheets { get; }
        public Sheets Worksheets => Sheets;
        public dynamic CustomDocumentProperties { get; }
        public CustomXMLParts CustomXMLParts { get; } = new CustomXMLParts();
        public XlFileFormat FileFormat { get; private set; } = XlFileFormat.xlOpenXMLWorkbook;
        internal Window Window { get; }

        public event WorkbookEvents_SheetChangeEventHandler SheetChange;
        public event WorkbookEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        public event WorkbookEvents_BeforeSaveEventHandler BeforeSave;
        public event WorkbookEvents_SheetBeforeDeleteEventHandler SheetBeforeDelete;
        internal event Action Closed;

        internal void OnChange(Range target)
        {
            Saved = false;
            SheetChange?.Invoke(target.Worksheet, target);
        }

        internal void OnSelectionChange(Range target) => SheetSelectionChange?.Invoke(target.Worksheet, target);

        internal void OnBeforeDelete(Worksheet sheet) => SheetBeforeDelete?.Invoke(sheet);

        internal Worksheet AddSheet(string name)
        {
            var sheet = new Worksheet(this, name);
            SheetList.Add(sheet);
            return sheet;
        }

        public void Activate() => Application.Activate(this);

        public void Save()
        {
            if (FullName == null)
                throw new COMException("The workbook has no file name; use SaveAs.");
            SaveAs(FullName);
        }

        public void SaveAs(object Filename = null, object FileFormat = null, object Password = null, object WriteResPassword = null,
            object ReadOnlyRecommended = null, object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange,
            object ConflictResolution = null, object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null)
        {
            bool cancel = false;
            BeforeSave?.Invoke(false, ref cancel);
            if (cancel)
                return;
            var path = Filename as string ?? FullName ?? throw new COMException("No file name.");
            // Always writes this stub's own XML, whatever FileFormat says, and only records the
            // format below. Excel writes the file in the requested format, and here the password
            // and the other save options are ignored.
            WriteXml(path);
            if (FileFormat is XlFileFormat f) this.FileFormat = f;
            else if (FileFormat is int i) this.FileFormat = (XlFileFormat)i;
            else this.FileFormat = XlFileFormat.xlOpenXMLWorkbook;
            FullName = Path.GetFullPath(path);
            Name = Path.GetFileName(path);
            Saved = true;
        }

        /// <summary>
        /// SaveChanges is ignored and nothing is written. In Excel, true saves the workbook, false
        /// discards the changes, and leaving it out prompts the user when there are unsaved
        /// changes.
        /// </summary>
        public void Close(object SaveChanges = null)
        {
            Application.Remove(this);
            Closed?.Invoke();
        }

        // ---- files ----

        internal static Workbook Open(Application app, string path)
        {
            var full = Path.GetFullPath(path);
            var book = new Workbook(app, Path.GetFileName(full)) { FullName = full };
            string head;
            using (var r = new StreamReader(full)) { var b = new char[256]; head = new string(b, 0, r.Read(b, 0, b.Length)); }
            if (head.Contains("<excelStandIn"))
                book.LoadXml(full);
            else
            {
                var sheet = book.AddSheet(Path.GetFileNameWithoutExtension(full));
                int row = 1;
                foreach (var line in File.ReadAllLines(full))
                {
                    var fields = SplitCsv(line);
                    for (int c = 0; c < fields.Count; c++)
                        if (fields[c].Length > 0)
                            sheet.Cell(row, c + 1).Value = double.TryParse(fields[c], NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (object)d : fields[c];
                    row++;
                }
                book.FileFormat = XlFileFormat.xlCSV;
            }
            return book;
        }

        private static List<string> SplitCsv(string line)
        {
            var result = new List<string>();
            var sb = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char ch = line[i];
                if (quoted)
                {
                    if (ch == '"' && i + 1 < line.Length && line[i + 1] == '"') { sb.Append('"'); i++; }
                    else if (ch == '"') quoted = false;
                    else sb.Append(ch);
                }
                else if (ch == '"') quoted = true;
                else if (ch == ',') { result.Add(sb.ToString()); sb.Clear(); }
                else sb.Append(ch);
            }
            result.Add(sb.ToString());
            return result;
        }

        private static XElement FontXml(string tag, FontData f) => new XElement(tag, new XAttribute("b", f.Bold), new XAttribute("i", f.Italic),
            new XAttribute("u", f.Underline), new XAttribute("c", f.Color.ToString(CultureInfo.InvariantCulture)));

        private static FontData ReadFont(XElement e) => new FontData { Bold = (bool)e.Attribute("b"), Italic = (bool)e.Attribute("i"), Underline = (int)e.Attribute("u"), Color = (double)e.Attribute("c") };

        private void WriteXml(string path)
        {
            var root = new XElement("excelStandIn");
            foreach (var s in SheetList)
            {
                var se = new XElement("sheet", new XAttribute("name", s.Name), new XAttribute("protect", s.ProtectContents));
                foreach (var kv in s.CellMap.OrderBy(k => k.Key.Item1).ThenBy(k => k.Key.Item2))
                {
                    var c = kv.Value;
                    var ce = new XElement("c", new XAttribute("r", kv.Key.Item1), new XAttribute("col", kv.Key.Item2),
                        new XAttribute("ii", c.InteriorIndex), new XAttribute("bc", c.BorderColor.ToString(CultureInfo.InvariantCulture)), new XAttribute("bi", c.BorderIndex),
                        FontXml("font", c.Font));
                    if (c.Value != null) ce.Add(new XAttribute(c.Value is double ? "n" : c.Value is bool ? "bool" : "s", Convert.ToString(c.Value, CultureInfo.InvariantCulture)));
                    if (c.Interior.HasValue) ce.Add(new XAttribute("fill", c.Interior.Value.ToString(CultureInfo.InvariantCulture)));
                    if (c.CharFonts != null) ce.Add(c.CharFonts.Select(f => FontXml("ch", f)));
                    se.Add(ce);
                }
                foreach (CustomProperty p in s.CustomProperties)
                    se.Add(new XElement("prop", new XAttribute("name", p.Name), new XAttribute("value", Convert.ToString((object)p.Value, CultureInfo.InvariantCulture))));
                root.Add(se);
            }
            foreach (Name n in Names)
                root.Add(new XElement("name", new XAttribute("name", n.Name), new XAttribute("refersTo", n.RefersTo), new XAttribute("comment", n.Comment ?? string.Empty)));
            foreach (DocumentProperty p in (DocumentProperties)CustomDocumentProperties)
                root.Add(new XElement("docprop", new XAttribute("name", p.Name), new XAttribute("type", (int)p.Type), new XAttribute("value", Convert.ToString((object)p.Value, CultureInfo.InvariantCulture))));
            foreach (CustomXMLPart part in CustomXMLParts)
                root.Add(new XElement("xmlpart", new XAttribute("id", part.Id), new XAttribute("xml", part.XML ?? string.Empty)));
            root.Save(path);
        }

        private void LoadXml(string path)
        {
            var root = XDocument.Load(path).Root;
            foreach (var se in root.Elements("sheet"))
            {
                var s = AddSheet((string)se.Attribute("name"));
                s.ProtectContents = (bool)se.Attribute("protect");
                foreach (var ce in se.Elements("c"))
                {
                    var c = s.Cell((int)ce.Attribute("r"), (int)ce.Attribute("col"));
                    c.Value = ce.Attribute("n") != null ? (object)(double)ce.Attribute("n") : ce.Attribute("bool") != null ? (object)(bool)ce.Attribute("bool") : (string)ce.Attribute("s");
                    c.InteriorIndex = (int)ce.Attribute("ii");
                    c.Interior = (double?)ce.Attribute("fill");
                    c.BorderColor = (double)ce.Attribute("bc");
                    c.BorderIndex = (int)ce.Attribute("bi");
                    c.Font = ReadFont(ce.Element("font"));
                    if (ce.Elements("ch").Any()) c.CharFonts = ce.Elements("ch").Select(ReadFont).ToList();
                }
                foreach (var p in se.Elements("prop"))
                    s.CustomProperties.Add((string)p.Attribute("name"), (string)p.Attribute("value"));
            }
            foreach (var n in root.Elements("name"))
                Names.Add((string)n.Attribute("name"), (string)n.Attribute("refersTo")).Comment = (string)n.Attribute("comment");
            foreach (var p in root.Elements("docprop"))
                ((DocumentProperties)CustomDocumentProperties).Add((string)p.Attribute("name"), false, (MsoDocProperties)(int)p.Attribute("type"), (string)p.Attribute("value"));
            foreach (var x in root.Elements("xmlpart"))
                CustomXMLParts.AddWithId((string)x.Attribute("id"), (string)x.Attribute("xml"));
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly Workbook _workbook;

        internal Sheets(Workbook workbook)
        {
            _workbook = workbook;
        }

        public int Count => _workbook.SheetList.Count;

        /// <summary>By 1-based index or by name.</summary>
        public dynamic this[object Index] => Index is string name
            ? _workbook.SheetList.FirstOrDefault(s => s.Name == name) ?? throw new COMException("No sheet named " + name)
            : _workbook.SheetList[Convert.ToInt32(Index) - 1];

        /// <summary>
        /// The new sheet is appended at the end and not activated. Excel's Sheets.Add inserts it
        /// before the active sheet and makes it the active sheet.
        /// </summary>
        public Worksheet Add() => _workbook.AddSheet("Sheet" + (Count + 1));

        public IEnumerator GetEnumerator() => _workbook.SheetList.ToArray().GetEnumerator();
    }

    public class Worksheet
    {
        internal readonly Dictionary<Tuple<int, int>, CellData> CellMap = new Dictionary<Tuple<int, int>, CellData>();

        internal Worksheet(Workbook workbook, string name)
        {
            Parent = workbook;
            Name = name;
            CustomProperties = new CustomProperties(workbook);
        }

        public Workbook Parent { get; }
        public Application Application => Parent.Application;
        /// <summary>
        /// Any text is accepted. Excel rejects names longer than 31 characters, names containing
        /// characters such as : / ? * [ ], and names already used by another sheet.
        /// </summary>
        public string Name { get; set; }
        public int Index => Parent.SheetList.IndexOf(this) + 1;
        /// <summary>
        /// Settable here, while in Excel this property is read-only and changes only through
        /// Protect and Unprotect.
        /// </summary>
        public bool ProtectContents { get; set; }
        public CustomProperties CustomProperties { get; }
        internal bool Deleted { get; private set; }

        public Range Cells => new Range(this, 1, 1, Excel.Range.MaxRows, Excel.Range.MaxColumns);
        public Range Columns => new Range(this, 1, 1, Excel.Range.MaxRows, Excel.Range.MaxColumns, RangeMode.Columns);
        public Range Rows => new Range(this, 1, 1, Excel.Range.MaxRows, Excel.Range.MaxColumns, RangeMode.Rows);
        public RangeAccessor Range => new RangeAccessor(this);

        /// <summary>The block from A1's corner of the filled cells to the last filled row and column.</summary>
        public Range UsedRange
        {
            // Only cells holding a value count. Excel's UsedRange also takes in cells that carry
            // formatting alone.
            get
            {
                var keys = CellMap.Where(k => k.Value.Value != null).Select(k => k.Key).ToList();
                if (keys.Count == 0) return new Range(this, 1, 1, 1, 1);
                return new Range(this, keys.Min(k => k.Item1), keys.Min(k => k.Item2), keys.Max(k => k.Item1), keys.Max(k => k.Item2));
            }
        }

        internal CellData Cell(int row, int col)
        {
            var key = Tuple.Create(row, col);
            if (!CellMap.TryGetValue(key, out var c))
                CellMap[key] = c = new CellData();
            return c;
        }

        internal CellData Peek(int row, int col) => CellMap.TryGetValue(Tuple.Create(row, col), out var c) ? c : null;

        public void Activate() => Parent.Window.ActiveSheet = this;

        /// <summary>
        /// This removes even the last remaining sheet and asks nothing. Excel refuses to delete a
        /// workbook's only visible sheet and, with DisplayAlerts on, may ask for confirmation
        /// first.
        /// </summary>
        public void Delete()
        {
            Parent.OnBeforeDelete(this);
            Parent.SheetList.Remove(this);
            Deleted = true;
            Parent.Saved = false;
            if (Parent.Window.ActiveSheet == this)
                Parent.Window.ActiveSheet = Parent.SheetList.FirstOrDefault();
        }
    }

    /// <summary>The indexed Worksheet.Range property: Range["A1"], Range["A1", "B2"].</summary>
    public sealed class RangeAccessor
    {
        private readonly Worksheet _sheet;

        internal RangeAccessor(Worksheet sheet)
        {
            _sheet = sheet;
        }

        public Range this[object Cell1, object Cell2 = null]
        {
            get
            {
                var a = Cell1 as Range ?? Excel.Range.Parse(_sheet, Convert.ToString(Cell1));
                if (Cell2 == null || Cell2 is global::System.Reflection.Missing)
                    return a;
                var b = Cell2 as Range ?? Excel.Range.Parse(_sheet, Convert.ToString(Cell2));
                return new Range(_sheet, Math.Min(a.Row, b.Row), Math.Min(a.Column, b.Column),
                    Math.Max(a.Row + a.RowCount - 1, b.Row + b.RowCount - 1), Math.Max(a.Column + a.ColumnCount - 1, b.Column + b.ColumnCount - 1));
            }
        }
    }

    public class Names : IEnumerable
    {
        private readonly Workbook _workbook;
        private readonly List<Name> _items = new List<Name>();

        internal Names(Workbook workbook)
        {
            _workbook = workbook;
        }

        public int Count => _items.Count;

        /// <summary>By name (or 1-based index); throws when absent, as Excel does.</summary>
        public Name Item(object Index = null, object IndexLocal = null, object RefersTo = null)
        {
            if (Index is int i)
                return _items[i - 1];
            var key = Convert.ToString(Index is global::System.Reflection.Missing || Index == null ? IndexLocal : Index);
            return _items.FirstOrDefault(n => string.Equals(n.Name, key, StringComparison.OrdinalIgnoreCase))
                ?? throw new COMException("No name " + key, unchecked((int)0x800A03EC));
        }

        public Name Add(object Name = null, object RefersTo = null, object Visible = null, object MacroType = null, object ShortcutKey = null,
            object Category = null, object NameLocal = null, object RefersToLocal = null, object CategoryLocal = null,
            object RefersToR1C1 = null, object RefersToR1C1Local = null)
        {
            var name = Convert.ToString(Name);
            var refersTo = RefersTo is Range r ? "=" + r.Worksheet.Name + "!" + r.Address() : Convert.ToString(RefersTo ?? RefersToLocal);
            _items.RemoveAll(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));
            var result = new WorkbookName(this, _workbook, name, refersTo);
            _items.Add(result);
            _workbook.Saved = false;
            return result;
        }

        internal void Remove(Name name)
        {
            _items.Remove(name);
            _workbook.Saved = false;
        }

        /// <summary>Walks the live collection by position, as Excel's does: deleting while enumerating skips names.</summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < _items.Count; i++)
                yield return _items[i];
        }
    }

    /// <summary>A workbook name (an interface, as in the PIA, since it has a member called Name).</summary>
    public interface Name
    {
        string Name { get; }
        string Comment { get; set; }
        bool Visible { get; set; }
        string RefersTo { get; }
        string Value { get; }
        Range RefersToRange { get; }
        void Delete();
    }

    internal sealed class WorkbookName : Name
    {
        private readonly Names _owner;
        private readonly Workbook _workbook;
        private readonly Worksheet _sheet;
        private readonly string _address;

        internal WorkbookName(Names owner, Workbook workbook, string name, string refersTo)
        {
            _owner = owner;
            _workbook = workbook;
            Name = name;
            var text = refersTo.TrimStart('=');
            int bang = text.LastIndexOf('!');
            var sheetName = bang < 0 ? null : text.Substring(0, bang).Trim('\'');
            _sheet = sheetName == null ? workbook.Window.ActiveSheet : workbook.SheetList.FirstOrDefault(s => s.Name == sheetName);
            _address = bang < 0 ? text : text.Substring(bang + 1);
        }

        public string Name { get; }
        public string Comment { get; set; }
        public bool Visible { get; set; }

        private bool Broken => _sheet == null || _sheet.Deleted || _address == "#REF!";

        public string RefersTo => "=" + (_sheet != null ? _sheet.Name : "Sheet") + "!" + (Broken ? "#REF!" : _address);

        public string Value => RefersTo;

        public Range RefersToRange => Broken ? throw new COMException("The name refers to deleted cells.") : Range.Parse(_sheet, _address);

        public void Delete() => _owner.Remove(this);
    }

    public class CustomProperties : IEnumerable
    {
        private readonly Workbook _workbook;
        private readonly List<CustomProperty> _items = new List<CustomProperty>();

        internal CustomProperties(Workbook workbook)
        {
            _workbook = workbook;
        }

        public int Count => _items.Count;

        public CustomProperty Add(string Name, object Value)
        {
            var p = new CustomProperty(this, Name) { Value = Value };
            _items.Add(p);
            return p;
        }

        internal void Remove(CustomProperty p)
        {
            _items.Remove(p);
            Changed();
        }

        internal void Changed() => _workbook.Saved = false;

        public IEnumerator GetEnumerator() => _items.ToArray().GetEnumerator();
    }

    public class CustomProperty
    {
        private readonly CustomProperties _owner;
        private object _value;

        internal CustomProperty(CustomProperties owner, string name)
        {
            _owner = owner;
            Name = name;
        }

        public string Name { get; }

        public dynamic Value
        {
            get => _value;
            set { _value = value; _owner.Changed(); }
        }

        public void Delete() => _owner.Remove(this);
    }
}
