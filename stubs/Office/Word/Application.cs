// Stand-in for Microsoft.Office.Interop.Word.Application, Documents, Window, View, Selection, System and
// UndoRecord (Word PIA): the Word application object of the host stand-in, holding the open documents and
// their windows, the selection of each window (raising WindowSelectionChange and the content-control
// enter/exit events) and the custom undo record that groups edits into one undo entry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public delegate void ApplicationEvents4_WindowSelectionChangeEventHandler(Selection Sel);
    public delegate void ApplicationEvents4_DocumentBeforeSaveEventHandler(Document Doc, ref bool SaveAsUI, ref bool Cancel);

    public class Application
    {
        private readonly List<Document> _documents = new List<Document>();
        private Window _activeWindow;

        public Application()
        {
            Documents = new Documents(this, _documents);
        }

        public Documents Documents { get; }
        /// <summary>
        /// ScreenUpdating, DisplayAlerts and ShowWindowsInTaskbar are only stored in this stub; in
        /// Word, setting them changes screen redraw, alert prompts and taskbar buttons.
        /// </summary>
        public bool ScreenUpdating { get; set; } = true;
        public WdAlertLevel DisplayAlerts { get; set; } = WdAlertLevel.wdAlertsAll;
        public WordSystem System { get; } = new WordSystem();
        /// <summary>
        /// Fixed at false in this stub; Word reports true when it runs in a Protected View window.
        /// </summary>
        public bool IsSandboxed => false;
        /// <summary>The stand-in has no protected view: always null.</summary>
        public object ActiveProtectedViewWindow => null;
        public bool ShowWindowsInTaskbar { get; set; } = true;
        public UndoRecord UndoRecord { get; } = new UndoRecord();
        /// <summary>
        /// A fixed string in this stub; Word returns the version that is actually running.
        /// </summary>
        public string Version => "16.0";

        public Window ActiveWindow => _activeWindow ?? throw new COMException("This command is not available because no document is open.");

        public Document ActiveDocument => _activeWindow?.Document ?? throw new COMException("This command is not available because no document is open.");

        public IReadOnlyList<Window> Windows => _documents.SelectMany(d => d.WindowList).ToList();

        public event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;
        public event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;

        internal Document Open(string path)
        {
            var full = Path.GetFullPath(path);
            var open = _documents.FirstOrDefault(d => string.Equals(d.FullName, full, StringComparison.OrdinalIgnoreCase));
            if (open != null)
                return open;
            var doc = new Document(this);
            if (Document.IsStandInFile(full)) doc.LoadXml(full); else doc.LoadText(full);
            return AddDocument(doc);
        }

        internal Document AddDocument(Document doc)
        {
            doc.BeforeSave += (saveAsUi, cancel) =>
            {
                bool ui = saveAsUi, c = cancel.Cancel;
                DocumentBeforeSave?.Invoke(doc, ref ui, ref c);
                cancel.Cancel = c;
            };
            doc.Saved = true;
            _documents.Add(doc);
            var window = new Window(doc);
            doc.WindowList.Add(window);
            _activeWindow = window;
            return doc;
        }

        internal void Activate(Document doc) => _activeWindow = doc.WindowList.FirstOrDefault() ?? _activeWindow;

        internal void Activate(Window window) => _activeWindow = window;

        internal void Remove(Document doc)
        {
            _documents.Remove(doc);
            if (_activeWindow?.Document == doc)
                _activeWindow = _documents.SelectMany(d => d.WindowList).FirstOrDefault();
        }

        internal void OnSelectionChange(Selection selection) => WindowSelectionChange?.Invoke(selection);
    }

    public class Documents : IEnumerable
    {
        private readonly Application _application;
        private readonly List<Document> _items;

        internal Documents(Application application, List<Document> items)
        {
            _application = application;
            _items = items;
        }

        public int Count => _items.Count;
        /// <summary>
        /// A number is 1-based as in Word, but one out of range throws ArgumentOutOfRangeException
        /// from the list here, and an unknown name throws InvalidOperationException from First,
        /// where Word raises a COMException for a missing member.
        /// </summary>
        public Document this[object Index] => Index is int i ? _items[i - 1] : _items.First(d => d.Name == (string)Index || d.FullName == (string)Index);

        /// <summary>Opens a text file or a document the stand-in saved; an open document is returned as is.</summary>
        public Document Open(string FileName) => _application.Open(FileName);

        public Document Add() => _application.AddDocument(new Document(_application));

        public IEnumerator GetEnumerator() => _items.ToArray().GetEnumerator();
    }

    public class WordSystem
    {
        /// <summary>
        /// Only stored in this stub; in Word, setting Cursor changes the mouse pointer.
        /// </summary>
        public WdCursorType Cursor { get; set; } = WdCursorType.wdCursorNormal;
    }

    public class UndoRecord
    {
        private int _depth;

        internal int RecordId { get; private set; }
        public bool IsRecordingCustomRecord => _depth > 0;
        public string CustomRecordName { get; private set; }

        /// <summary>Edits until the matching EndCustomRecord make one undo entry.</summary>
        public void StartCustomRecord(string Name = "")
        {
            if (_depth++ == 0)
            {
                RecordId++;
                CustomRecordName = Name;
            }
        }

        public void EndCustomRecord()
        {
            if (_depth > 0 && --_depth == 0)
                CustomRecordName = null;
        }
    }

    public class View
    {
        public WdViewType Type { get; set; } = WdViewType.wdPrintView;
    }

    public class Window
    {
        private static int _nextHwnd = 0x10010;

        internal Window(Document document)
        {
            Document = document;
            Selection = new Selection(this);
            Hwnd = _nextHwnd += 0x10;
        }

        public Document Document { get; }
        public Application Application => Document.Application;
        public Selection Selection { get; }
        public View View { get; } = new View();
        public string Caption => Document.Name;

        /// <summary>The window handle; the host stand-in sets it to its document form's handle.</summary>
        public int Hwnd { get; set; }

        public bool Active => Application.ActiveWindow == this;

        /// <summary>Position of the first line shown; the host stand-in scrolls its view to it.</summary>
        public int ScrolledTo { get; private set; }

        public event EventHandler Scrolled;

        public void Activate() => Application.Activate(this);

        /// <summary>
        /// Word scrolls the window and uses start to choose which edge the object is aligned to;
        /// this stub ignores start, only records a Range's or Selection's start (0 for any other
        /// object) and raises Scrolled.
        /// </summary>
        public void ScrollIntoView(object obj, ref object start)
        {
            ScrolledTo = obj is Range r ? r.Start : obj is Selection s ? s.Start : 0;
            Scrolled?.Invoke(this, EventArgs.Empty);
        }

        public void Close()
        {
            Document.WindowList.Remove(this);
            if (Document.WindowList.Count == 0)
                Document.Close();
        }
    }

    public class Selection
    {
        private readonly Window _window;
        private readonly Range _range;
        private WdSelectionType _type = WdSelectionType.wdSelectionIP;
        private Table _columnTable;
        private int _column;

        internal Selection(Window window)
        {
            _window = window;
            _range = new Range(window.Document, 0, 0);
        }

        public Document Document => _window.Document;
        public Application Application => _window.Application;
        public int Start => _range.Start;
        public int End => _range.End;
        public string Text { get => _range.Text; set => _range.Text = value; }
        public Range Range => _range.Duplicate;
        /// <summary>
        /// Always the main text story in this stub, while Word reports the story the selection is
        /// in, such as a header or footnote.
        /// </summary>
        public WdStoryType StoryType => WdStoryType.wdMainTextStory;
        public RangeInformation Information => _range.Information;
        public Paragraphs Paragraphs => _range.Paragraphs;
        public Tables Tables => _range.Tables;
        public ContentControls ContentControls => _range.ContentControls;
        public ContentControl ParentContentControl => _range.ParentContentControl;
        public Font Font => _range.Font;

        public WdSelectionType Type
        {
            get
            {
                if (_type == WdSelectionType.wdSelectionColumn || _type == WdSelectionType.wdSelectionRow)
                    return _type;
                return _range.Start == _range.End ? WdSelectionType.wdSelectionIP : WdSelectionType.wdSelectionNormal;
            }
        }

        public Cells Cells => _type == WdSelectionType.wdSelectionColumn ? new Column(_columnTable, _column).Cells : _range.Cells;
        public Rows Rows => _type == WdSelectionType.wdSelectionColumn ? _columnTable.Rows : _range.Rows;
        public Columns Columns => _type == WdSelectionType.wdSelectionColumn
            ? new Columns(new List<Column> { new Column(_columnTable, _column) }) : _range.Columns;

        public void SetRange(int Start, int End) => Set(Start, End, WdSelectionType.wdSelectionNormal);

        public void Collapse() => Set(_range.Start, _range.Start, WdSelectionType.wdSelectionIP);

        /// <summary>Moves the selection; raises content control exit/enter and WindowSelectionChange.</summary>
        internal void Set(int start, int end, WdSelectionType type, Table columnTable = null, int column = 0)
        {
            var doc = _window.Document;
            var before = doc.ControlAt(_range.Start, _range.End);
            _range.SetRange(start, end);
            _type = type;
            _columnTable = columnTable;
            _column = column;
            var after = doc.ControlAt(_range.Start, _range.End);
            if (before != after)
            {
                if (before != null && !before.IsDeleted) doc.RaiseExit(before);
                if (after != null) doc.RaiseEnter(after);
            }
            _window.Application.OnSelectionChange(this);
        }
    }
}
