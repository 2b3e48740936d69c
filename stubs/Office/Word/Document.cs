// Stand-in for Microsoft.Office.Interop.Word.Document (Word PIA): an in-memory document. Its main story is one
// string (paragraphs end in '\r'; a table cell ends in "\r\a" and a row in one more "\r\a") with per-character
// formatting, live ranges, rich-text content controls and tables that follow edits, custom properties, an undo
// list (grouped by UndoRecord custom records) and a save state. It opens a plain text file (a line starting with
// '|' is a table row, "# " a heading, "* " a bullet, "1. " a numbered item) and saves/reopens its own XML form
// holding text, formatting, tables, content controls and properties.
using System;
using System.Collections.Generic;
using global::System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public delegate void DocumentEvents2_ContentControlAfterAddEventHandler(ContentControl NewContentControl, bool InUndoRedo);
    public delegate void DocumentEvents2_ContentControlBeforeDeleteEventHandler(ContentControl OldContentControl, bool InUndoRedo);
    public delegate void DocumentEvents2_ContentControlOnEnterEventHandler(ContentControl ContentControl);
    public delegate void DocumentEvents2_ContentControlOnExitEventHandler(ContentControl ContentControl, ref bool Cancel);

    /// <summary>Character formatting kept per character (paragraph settings on the paragraph mark).</summary>
    internal struct CharFormat
    {
        public WdColor Back, Fore, FontBack;
        public WdTextureIndex Texture;
        public int Bold;
        public float Size;
        public WdListType ListType;
        public int Outline;

        public static CharFormat Default => new CharFormat
        {
            Back = WdColor.wdColorAutomatic, Fore = WdColor.wdColorAutomatic, FontBack = WdColor.wdColorAutomatic,
            Size = 11, Outline = (int)WdOutlineLevel.wdOutlineLevelBodyText
        };
    }

    public class Document
    {
        private static int _nextCcId = 100;
        internal readonly StringBuilder Text = new StringBuilder("\r");
        internal readonly List<CharFormat> Formats = new List<CharFormat> { CharFormat.Default };
        internal readonly List<ContentControl> Controls = new List<ContentControl>();
        internal readonly List<Table> TableList = new List<Table>();
        private readonly List<WeakReference<Range>> _ranges = new List<WeakReference<Range>>();
        private readonly List<Snapshot> _undo = new List<Snapshot>();
        private int _lastRecordId = -1;
        private bool _restoring;

        internal Document(Application application)
        {
            Application = application;
            CustomDocumentProperties = new DocumentProperties();
            CustomDocumentProperties.Changed += () => Saved = false;
            Name = "Document" + (application.Documents.Count + 1);
        }

        public Application Application { get; }
        public DocumentProperties CustomDocumentProperties { get; }
        public string Name { get; private set; }
        public string FullName { get; private set; }
        public string Path => FullName == null ? string.Empty : global::System.IO.Path.GetDirectoryName(FullName);
        public bool Saved { get; set; } = true;
        /// <summary>
        /// Only stored: edits go through Replace without reading it, so no edit becomes a tracked
        /// revision the way it would in Word with tracking on.
        /// </summary>
        public bool TrackRevisions { get; set; }
        /// <summary>
        /// Settable here and never checked on edits, whereas in Word this property is read-only and
        /// changes only through Protect and Unprotect.
        /// </summary>
        public WdProtectionType ProtectionType { get; set; } = WdProtectionType.wdNoProtection;
        /// <summary>15 = Word 2013 and later; older modes are raised to it by Convert().</summary>
        public int CompatibilityMode { get; set; } = 15;
        /// <summary>
        /// Settable here and not checked by Save or SaveAs2, whereas in Word it is read-only and
        /// reflects a document opened read-only.
        /// </summary>
        public bool ReadOnly { get; set; }
        internal List<Window> WindowList { get; } = new List<Window>();
        public Window ActiveWindow => WindowList.FirstOrDefault();

        public ContentControls ContentControls => new ContentControls(this, 0, int.MaxValue);
        public Paragraphs Paragraphs => Content.Paragraphs;
        public Tables Tables => Content.Tables;
        public Range Content => new Range(this, 0, Text.Length);
        public Characters Characters => Content.Characters;

        public event DocumentEvents2_ContentControlAfterAddEventHandler ContentControlAfterAdd;
        public event DocumentEvents2_ContentControlBeforeDeleteEventHandler ContentControlBeforeDelete;
        public event DocumentEvents2_ContentControlOnEnterEventHandler ContentControlOnEnter;
        public event DocumentEvents2_ContentControlOnExitEventHandler ContentControlOnExit;
        internal event Action Closed;

        /// <summary>Raised before Save/SaveAs writes (the VSTO document turns it into BeforeSave).</summary>
        internal event Action<bool, CancelRef> BeforeSave;

        internal sealed class CancelRef { public bool Cancel; }

        public Range Range(int Start = 0, int End = -1)
        {
            if (End < 0) End = Text.Length;
            if (Start < 0 || End > Text.Length || Start > End)
                throw new COMException("The requested range is outside the document.");
            return new Range(this, Start, End);
        }

        public void Convert() => CompatibilityMode = 15;

        public void UndoClear() => _undo.Clear();

        /// <summary>Names of the undo entries, newest first.</summary>
        public IReadOnlyList<string> UndoNames => _undo.Select(s => s.Name).Reverse().ToList();

        public bool Undo(int Times = 1)
        {
            bool any = false;
            for (int i = 0; i < Times && _undo.Count > 0; i++)
            {
                var snap = _undo[_undo.Count - 1];
                _undo.RemoveAt(_undo.Count - 1);
                Restore(snap);
                any = true;
            }
            return any;
        }

        public void Activate() => Application.Activate(this);

        // ---- editing ----

        internal void Register(Range range)
        {
            if (_ranges.Count > 256)
                _ranges.RemoveAll(w => !w.TryGetTarget(out _));
            _ranges.Add(new WeakReference<Range>(range));
        }

        internal void RecordUndo(string name)
        {
            if (_restoring)
                return;
            var record = Application.UndoRecord;
            if (record.IsRecordingCustomRecord)
            {
                if (_lastRecordId == record.RecordId)
                    return;
                _lastRecordId = record.RecordId;
                name = record.CustomRecordName;
            }
            _undo.Add(new Snapshot(this, name));
        }

        /// <summary>Replaces [start, end) with text; ranges, controls and cells follow the change.</summary>
        internal void Replace(int start, int end, string text, string undoName = "Typing", Range editing = null)
        {
            text = text ?? string.Empty;
            foreach (var t in TableList)
            {
                if (end > start && start <= t.Start && end >= t.End)
                    continue;
                foreach (var row in t.RowSpans)
                    for (int i = 0; i < row.Count; i++)
                    {
                        int mEnd = row[i].End + (i == row.Count - 1 ? 4 : 2);
                        if (end > start && start < mEnd && end > row[i].End)
                            throw new COMException("This operation is not valid across table cell markers.");
                    }
            }
            RecordUndo(undoName);
            foreach (var cc in Controls.ToArray())
                if (end > start && start <= cc.Start && end >= cc.End && (start < cc.Start || end > cc.End))
                    DeleteControl(cc, false);
            TableList.RemoveAll(t => end > start && start <= t.Start && end >= t.End);
            var fmt = start > 0 ? Formats[start - 1] : Formats.Count > 0 ? Formats[0] : CharFormat.Default;
            Text.Remove(start, end - start).Insert(start, text);
            Formats.RemoveRange(start, end - start);
            Formats.InsertRange(start, Enumerable.Repeat(fmt, text.Length));
            int delta = text.Length - (end - start);
            foreach (var w in _ranges)
                if (w.TryGetTarget(out var r))
                    Shift(ref r.StartPos, ref r.EndPos, start, end, delta, r == editing ? ShiftMode.Inside : ShiftMode.Range);
            foreach (var cc in Controls)
                Shift(ref cc.Start, ref cc.End, start, end, delta, ShiftMode.Control);
            foreach (var t in TableList)
                foreach (var c in t.RowSpans.SelectMany(r => r))
                    Shift(ref c.Start, ref c.End, start, end, delta, ShiftMode.Inside);
            Saved = false;
        }

        private enum ShiftMode { Inside, Range, Control }

        /// <summary>
        /// Moves a span for an edit of [start, end) that changed the length by delta. A replacement keeps a span
        /// that starts at start/ends at end around the new text. Text inserted at a span's edge goes inside it for the
        /// range being edited and for table cells; other ranges (as in Word) and content controls keep it out at
        /// their end, and ranges also at their start.
        /// </summary>
        private static void Shift(ref int s, ref int e, int start, int end, int delta, ShiftMode mode)
        {
            if (start == end && delta > 0)
            {
                bool empty = s == e;
                if (mode == ShiftMode.Range)
                {
                    if (s >= start) s += delta;
                    if (e > start || (e == start && empty && s != e)) e += delta;
                }
                else
                {
                    if (s > start) s += delta;
                    if (e > start || (e == start && (mode == ShiftMode.Inside || empty))) e += delta;
                }
                if (e < s) e = s;
                return;
            }
            int newEnd = end + delta;
            if (s > start) s = s >= end ? s + delta : Math.Min(s, newEnd);
            if (e >= end) e += delta;
            else if (e > start) e = start;
            if (e < s) e = s;
        }

        internal void SetFormat(int start, int end, Func<CharFormat, CharFormat> change)
        {
            RecordUndo("Formatting");
            for (int i = start; i < end && i < Formats.Count; i++)
                Formats[i] = change(Formats[i]);
            Saved = false;
        }

        internal ContentControl AddControl(WdContentControlType type, int start, int end)
        {
            foreach (var cc in Controls)
                if ((start > cc.Start && start < cc.End && end > cc.End) || (end > cc.Start && end < cc.End && start < cc.Start))
                    throw new COMException("The content control cannot be inserted across another content control.");
            RecordUndo("Insert Content Control");
            var control = new ContentControl(this, (_nextCcId++).ToString(), type, start, end);
            Controls.Add(control);
            Saved = false;
            ContentControlAfterAdd?.Invoke(control, false);
            return control;
        }

        internal void DeleteControl(ContentControl control, bool deleteContents)
        {
            if (!Controls.Contains(control))
                throw new COMException("The content control has been deleted.");
            ContentControlBeforeDelete?.Invoke(control, false);
            RecordUndo("Delete Content Control");
            Controls.Remove(control);
            if (deleteContents && control.End > control.Start)
                Replace(control.Start, control.End, string.Empty, "Delete Content Control");
            Saved = false;
        }

        /// <summary>The innermost content control holding [start, end), or null. A caret at the end of a
        /// control that ends with its paragraph or cell mark is in the next paragraph, outside it.</summary>
        internal ContentControl ControlAt(int start, int end)
        {
            ContentControl best = null;
            foreach (var cc in Controls)
                if (cc.Start <= start && end <= cc.End && (best == null || cc.End - cc.Start < best.End - best.Start)
                    && !(start == cc.End && cc.End > cc.Start && (Text[cc.End - 1] == '\r' || Text[cc.End - 1] == '\a')))
                    best = cc;
            return best;
        }

        internal void RaiseEnter(ContentControl cc) => ContentControlOnEnter?.Invoke(cc);

        internal void RaiseExit(ContentControl cc)
        {
            // The handlers' Cancel value is dropped after they run, so a handler cannot keep the
            // cursor inside the control as it can in Word.
            bool cancel = false;
            ContentControlOnExit?.Invoke(cc, ref cancel);
        }

        /// <summary>Paragraph spans [start, end) of [from, to): each ends after '\r' or "\r\a".</summary>
        internal List<int[]> ParagraphSpans(int from, int to)
        {
            var result = new List<int[]>();
            int s = 0;
            for (int i = 0; i < Text.Length; i++)
            {
                if (Text[i] != '\r')
                    continue;
                int e = i + 1 < Text.Length && Text[i + 1] == '\a' ? i + 2 : i + 1;
                if (e > from && s < Math.Max(to, from + 1))
                    result.Add(new[] { s, e });
                s = e;
                i = e - 1;
            }
            return result;
        }

        internal Table TableAt(int pos) => TableList.FirstOrDefault(t => t.Start <= pos && pos < t.End);

        // ---- open / save ----

        internal void LoadText(string path)
        {
            var sb = new StringBuilder();
            var formats = new List<CharFormat>();
            var tables = new List<List<List<string>>>();
            var tableAt = new List<int>();
            int number = 0;
            List<List<string>> rows = null;
            foreach (var raw in File.ReadAllLines(path))
            {
                if (raw.StartsWith("|"))
                {
                    if (rows == null)
                    {
                        rows = new List<List<string>>();
                        tables.Add(rows);
                        tableAt.Add(sb.Length);
                    }
                    var cells = raw.Trim().Trim('|').Split('|').Select(c => c.Trim()).ToList();
                    rows.Add(cells);
                    foreach (var c in cells)
                        Append(sb, formats, c + "\r\a", CharFormat.Default);
                    Append(sb, formats, "\r\a", CharFormat.Default);
                    continue;
                }
                rows = null;
                var f = CharFormat.Default;
                var line = raw;
                int hashes = line.TakeWhile(ch => ch == '#').Count();
                if (hashes > 0 && hashes < 10 && line.Length > hashes && line[hashes] == ' ')
                {
                    f.Outline = hashes;
                    line = line.Substring(hashes + 1);
                }
                else if (line.StartsWith("* "))
                {
                    f.ListType = WdListType.wdListBullet;
                    line = line.Substring(2);
                }
                else if (line.Length > 2 && char.IsDigit(line[0]) && line.IndexOf(". ", StringComparison.Ordinal) is int dot && dot > 0 && line.Substring(0, dot).All(char.IsDigit))
                {
                    f.ListType = WdListType.wdListSimpleNumbering;
                    line = line.Substring(dot + 2);
                    number++;
                }
                Append(sb, formats, line, CharFormat.Default);
                Append(sb, formats, "\r", f);
            }
            if (sb.Length == 0 || sb[sb.Length - 1] == '\a')
                Append(sb, formats, "\r", CharFormat.Default);
            SetContent(sb.ToString(), formats);
            int pos;
            for (int t = 0; t < tables.Count; t++)
            {
                pos = tableAt[t];
                var table = new Table(this);
                foreach (var row in tables[t])
                {
                    var r = new List<TableCellSpan>();
                    foreach (var c in row)
                    {
                        r.Add(new TableCellSpan { Start = pos, End = pos + c.Length });
                        pos += c.Length + 2;
                    }
                    pos += 2;
                    table.RowSpans.Add(r);
                }
                TableList.Add(table);
            }
            SetName(path);
        }

        private static void Append(StringBuilder sb, List<CharFormat> formats, string s, CharFormat f)
        {
            sb.Append(s);
            formats.AddRange(Enumerable.Repeat(f, s.Length));
        }

        private void SetContent(string text, List<CharFormat> formats)
        {
            Text.Clear().Append(text);
            Formats.Clear();
            Formats.AddRange(formats);
            Controls.Clear();
            TableList.Clear();
        }

        private void SetName(string path)
        {
            FullName = global::System.IO.Path.GetFullPath(path);
            Name = global::System.IO.Path.GetFileName(path);
        }

        internal static bool IsStandInFile(string path)
        {
            using (var r = new StreamReader(path))
            {
                var head = new char[256];
                int n = r.Read(head, 0, head.Length);
                return new string(head, 0, n).Contains("<wordStandIn");
            }
        }

        private static string Esc(string s) => s.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\a", "\\a");

        private static string Unesc(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    i++;
                    sb.Append(s[i] == 'r' ? '\r' : s[i] == 'a' ? '\a' : s[i]);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        internal void LoadXml(string path)
        {
            var root = XDocument.Load(path).Root;
            var text = Unesc((string)root.Element("text"));
            var formats = Enumerable.Repeat(CharFormat.Default, text.Length).ToList();
            foreach (var f in root.Elements("fmt"))
            {
                var cf = new CharFormat
                {
                    Back = (WdColor)(int)f.Attribute("back"), Fore = (WdColor)(int)f.Attribute("fore"),
                    FontBack = (WdColor)(int)f.Attribute("fontBack"), Texture = (WdTextureIndex)(int)f.Attribute("texture"),
                    Bold = (int)f.Attribute("bold"), Size = (float)f.Attribute("size"),
                    ListType = (WdListType)(int)f.Attribute("list"), Outline = (int)f.Attribute("outline")
                };
                for (int i = (int)f.Attribute("start"); i < (int)f.Attribute("end"); i++)
                    formats[i] = cf;
            }
            SetContent(text, formats);
            foreach (var t in root.Elements("table"))
            {
                var table = new Table(this);
                foreach (var row in t.Elements("row"))
                    table.RowSpans.Add(row.Elements("cell").Select(c => new TableCellSpan { Start = (int)c.Attribute("start"), End = (int)c.Attribute("end") }).ToList());
                TableList.Add(table);
            }
            foreach (var c in root.Elements("cc"))
            {
                var cc = new ContentControl(this, (string)c.Attribute("id"), (WdContentControlType)(int)c.Attribute("type"), (int)c.Attribute("start"), (int)c.Attribute("end"))
                {
                    Tag = (string)c.Attribute("tag"),
                    Title = (string)c.Attribute("title"),
                    Appearance = (WdContentControlAppearance)(int)c.Attribute("appearance")
                };
                Controls.Add(cc);
                _nextCcId = Math.Max(_nextCcId, int.TryParse(cc.ID, out var id) ? id + 1 : _nextCcId);
            }
            foreach (var p in root.Elements("prop"))
            {
                var type = (MsoDocProperties)(int)p.Attribute("type");
                object value = (string)p.Attribute("value");
                CustomDocumentProperties.Add((string)p.Attribute("name"), false, type,
                    type == MsoDocProperties.msoPropertyTypeDate ? (object)DateTime.Parse((string)value, global::System.Globalization.CultureInfo.InvariantCulture)
                    : type == MsoDocProperties.msoPropertyTypeFloat ? (object)double.Parse((string)value, global::System.Globalization.CultureInfo.InvariantCulture)
                    : value);
            }
            SetName(path);
        }

        private void WriteXml(string path)
        {
            var root = new XElement("wordStandIn", new XElement("text", Esc(Text.ToString())));
            for (int i = 0; i < Formats.Count;)
            {
                int j = i;
                while (j < Formats.Count && Formats[j].Equals(Formats[i])) j++;
                var f = Formats[i];
                if (!f.Equals(CharFormat.Default))
                    root.Add(new XElement("fmt", new XAttribute("start", i), new XAttribute("end", j),
                        new XAttribute("back", (int)f.Back), new XAttribute("fore", (int)f.Fore), new XAttribute("fontBack", (int)f.FontBack),
                        new XAttribute("texture", (int)f.Texture), new XAttribute("bold", f.Bold), new XAttribute("size", f.Size),
                        new XAttribute("list", (int)f.ListType), new XAttribute("outline", f.Outline)));
                i = j;
            }
            foreach (var t in TableList)
                root.Add(new XElement("table", t.RowSpans.Select(r => new XElement("row",
                    r.Select(c => new XElement("cell", new XAttribute("start", c.Start), new XAttribute("end", c.End)))))));
            foreach (var cc in Controls)
                root.Add(new XElement("cc", new XAttribute("id", cc.ID), new XAttribute("type", (int)cc.Type),
                    new XAttribute("start", cc.Start), new XAttribute("end", cc.End), new XAttribute("tag", cc.Tag ?? string.Empty),
                    new XAttribute("title", cc.Title ?? string.Empty), new XAttribute("appearance", (int)cc.Appearance)));
            foreach (DocumentProperty p in CustomDocumentProperties)
                root.Add(new XElement("prop", new XAttribute("name", p.Name), new XAttribute("type", (int)p.Type),
                    new XAttribute("value", global::System.Convert.ToString((object)p.Value, global::System.Globalization.CultureInfo.InvariantCulture))));
            root.Save(path);
        }

        public void Save()
        {
            // Throws where Word would show its Save As dialog to ask for a name for a document
            // that was never saved.
            if (FullName == null)
                throw new COMException("The document has no file name; use SaveAs2.");
            SaveAs2(FullName);
        }

        public void SaveAs2(string FileName)
        {
            var cancel = new CancelRef();
            BeforeSave?.Invoke(false, cancel);
            if (cancel.Cancel)
                return;
            WriteXml(FileName);
            SetName(FileName);
            Saved = true;
        }

        public void SaveAs(string FileName) => SaveAs2(FileName);

        /// <summary>Closes the document and its windows (SaveChanges is ignored: nothing is asked).</summary>
        public void Close(object SaveChanges = null)
        {
            Application.Remove(this);
            Closed?.Invoke();
        }

        // ---- undo ----

        private sealed class Snapshot
        {
            public readonly string Name;
            public readonly string Text;
            public readonly CharFormat[] Formats;
            public readonly (ContentControl cc, int start, int end)[] Controls;
            public readonly (Table t, List<List<TableCellSpan>> rows)[] Tables;

            public Snapshot(Document doc, string name)
            {
                Name = name;
                Text = doc.Text.ToString();
                Formats = doc.Formats.ToArray();
                Controls = doc.Controls.Select(c => (c, c.Start, c.End)).ToArray();
                Tables = doc.TableList.Select(t => (t, t.RowSpans.Select(r => r.Select(c => new TableCellSpan { Start = c.Start, End = c.End }).ToList()).ToList())).ToArray();
            }
        }

        private void Restore(Snapshot snap)
        {
            _restoring = true;
            try
            {
                var removed = Controls.Where(c => !snap.Controls.Any(s => s.cc == c)).ToList();
                foreach (var cc in removed)
                {
                    ContentControlBeforeDelete?.Invoke(cc, true);
                    Controls.Remove(cc);
                }
                Text.Clear().Append(snap.Text);
                Formats.Clear();
                Formats.AddRange(snap.Formats);
                var added = new List<ContentControl>();
                foreach (var (cc, start, end) in snap.Controls)
                {
                    cc.Start = start;
                    cc.End = end;
                    if (!Controls.Contains(cc))
                    {
                        Controls.Add(cc);
                        added.Add(cc);
                    }
                }
                TableList.Clear();
                foreach (var (t, rows) in snap.Tables)
                {
                    t.RowSpans.Clear();
                    t.RowSpans.AddRange(rows);
                    TableList.Add(t);
                }
                foreach (var w in _ranges)
                    if (w.TryGetTarget(out var r))
                    {
                        r.StartPos = Math.Min(r.StartPos, Text.Length);
                        r.EndPos = Math.Min(r.EndPos, Text.Length);
                    }
                Saved = false;
                foreach (var cc in added)
                    ContentControlAfterAdd?.Invoke(cc, true);
            }
            finally
            {
                _restoring = false;
            }
        }
    }
}
