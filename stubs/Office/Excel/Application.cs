// Stand-in for Microsoft.Office.Interop.Excel.Application, Workbooks, Window and ProtectedViewWindow (Excel PIA):
// the Excel application object of the host stand-in, holding the open workbooks, one window each with its
// active sheet and selection, Intersect/Union of ranges and the application switches the add-in sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    public class ProtectedViewWindow { }

    public class Application
    {
        private readonly List<Workbook> _workbooks = new List<Workbook>();
        private Window _activeWindow;

        public Application()
        {
            Workbooks = new Workbooks(this, _workbooks);
        }

        public Workbooks Workbooks { get; }
        /// <summary>
        /// Fixed in this stub; Excel reports its installed version.
        /// </summary>
        public string Version => "16.0";
        /// <summary>
        /// These switches are only stored and nothing in this stub reads them, while Excel uses
        /// them to stop redrawing, input, alerts, events and automatic recalculation.
        /// </summary>
        public bool ScreenUpdating { get; set; } = true;
        public bool Interactive { get; set; } = true;
        public bool DisplayAlerts { get; set; } = true;
        public bool EnableEvents { get; set; } = true;
        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;
        public bool ShowWindowsInTaskbar { get; set; } = true;
        public bool IsSandboxed => false;
        /// <summary>The stand-in has no protected view: always null.</summary>
        public ProtectedViewWindow ActiveProtectedViewWindow => null;
        /// <summary>The main window handle; the host stand-in sets it to its form's handle.</summary>
        public int Hwnd { get; set; } = 0x20010;
        /// <summary>Keys sent with SendKeys, oldest first (the stand-in has no edit mode to end).</summary>
        public List<string> SentKeys { get; } = new List<string>();

        public Window ActiveWindow => _activeWindow;
        /// <summary>
        /// Throws a COMException when no workbook is open, whereas Excel returns null.
        /// </summary>
        public Workbook ActiveWorkbook => _activeWindow?.Parent ?? throw new COMException("No workbook is open.");
        public Range ActiveCell => _activeWindow == null ? null : new Range(_activeWindow.ActiveSheet, _activeWindow.RangeSelection.Row, _activeWindow.RangeSelection.Column,
            _activeWindow.RangeSelection.Row, _activeWindow.RangeSelection.Column);
        public dynamic ActiveSheet => _activeWindow?.ActiveSheet;

        public void SendKeys(object Keys, object Wait = null) => SentKeys.Add(Convert.ToString(Keys));

        internal Workbook Add(Workbook book)
        {
            _workbooks.Add(book);
            if (book.SheetList.Count == 0) book.AddSheet("Sheet1");
            book.Window.ActiveSheet = book.SheetList[0];
            book.Saved = true;
            _activeWindow = book.Window;
            return book;
        }

        internal void Activate(Workbook book) => _activeWindow = book.Window;

        internal void Remove(Workbook book)
        {
            _workbooks.Remove(book);
            if (_activeWindow?.Parent == book)
                _activeWindow = _workbooks.LastOrDefault()?.Window;
        }

        /// <summary>The cells common to all given ranges (of one sheet), or null.</summary>
        public Range Intersect(Range Arg1, Range Arg2, object Arg3 = null, object Arg4 = null, object Arg5 = null, object Arg6 = null,
            object Arg7 = null, object Arg8 = null, object Arg9 = null, object Arg10 = null, object Arg11 = null, object Arg12 = null,
            object Arg13 = null, object Arg14 = null, object Arg15 = null, object Arg16 = null, object Arg17 = null, object Arg18 = null,
            object Arg19 = null, object Arg20 = null, object Arg21 = null, object Arg22 = null, object Arg23 = null, object Arg24 = null,
            object Arg25 = null, object Arg26 = null, object Arg27 = null, object Arg28 = null, object Arg29 = null, object Arg30 = null)
        {
            var all = new object[] { Arg1, Arg2, Arg3, Arg4, Arg5, Arg6, Arg7, Arg8, Arg9, Arg10, Arg11, Arg12, Arg13, Arg14, Arg15, Arg16,
                Arg17, Arg18, Arg19, Arg20, Arg21, Arg22, Arg23, Arg24, Arg25, Arg26, Arg27, Arg28, Arg29, Arg30 }.OfType<Range>().ToList();
            if (all.Select(r => r.Worksheet).Distinct().Count() > 1)
                throw new COMException("Intersect of ranges on different sheets.");
            var blocks = all[0].Blocks;
            foreach (var r in all.Skip(1))
                blocks = blocks.SelectMany(a => r.Blocks.Select(b => new[] { Math.Max(a[0], b[0]), Math.Max(a[1], b[1]), Math.Min(a[2], b[2]), Math.Min(a[3], b[3]) }))
                    .Where(x => x[0] <= x[2] && x[1] <= x[3]).ToList();
            return blocks.Count == 0 ? null : new Range(all[0].Worksheet, blocks);
        }

        /// <summary>All blocks of the given ranges (of one sheet) as one range.</summary>
        public Range Union(Range Arg1, Range Arg2, object Arg3 = null, object Arg4 = null, object Arg5 = null, object Arg6 = null,
            object Arg7 = null, object Arg8 = null, object Arg9 = null, object Arg10 = null)
        {
            var all = new object[] { Arg1, Arg2, Arg3, Arg4, Arg5, Arg6, Arg7, Arg8, Arg9, Arg10 }.OfType<Range>().ToList();
            if (all.Select(r => r.Worksheet).Distinct().Count() > 1)
                throw new COMException("Union of ranges on different sheets.");
            return new Range(all[0].Worksheet, all.SelectMany(r => r.Blocks).ToList());
        }
    }

    public class Workbooks : IEnumerable
    {
        private readonly Application _application;
        private readonly List<Workbook> _items;

        internal Workbooks(Application application, List<Workbook> items)
        {
            _application = application;
            _items = items;
        }

        public int Count => _items.Count;
        /// <summary>
        /// A name that is not open makes First throw InvalidOperationException, where Excel raises
        /// a COM error, and names are matched case-sensitively here.
        /// </summary>
        public Workbook this[object Index] => Index is int i ? _items[i - 1] : _items.First(b => b.Name == (string)Index);

        /// <summary>Opens a CSV file (one sheet) or a workbook the stand-in saved; an open one is returned as is.</summary>
        public Workbook Open(string Filename)
        {
            var full = Path.GetFullPath(Filename);
            return _items.FirstOrDefault(b => string.Equals(b.FullName, full, StringComparison.OrdinalIgnoreCase))
                ?? _application.Add(Workbook.Open(_application, full));
        }

        /// <summary>
        /// Names come from the current count: with Book1 and Book2 open and Book1 closed, the next
        /// book is named Book2 again, whereas Excel keeps counting up within a session.
        /// </summary>
        public Workbook Add() => _application.Add(new Workbook(_application, "Book" + (Count + 1)));

        public IEnumerator GetEnumerator() => _items.ToArray().GetEnumerator();
    }

    public class Window
    {
        private static int _nextHwnd = 0x20020;
        private Range _selection;

        internal Window(Workbook workbook)
        {
            Parent = workbook;
            Hwnd = _nextHwnd += 0x10;
        }

        /// <summary>The workbook (typed dynamic as the interop's object).</summary>
        public dynamic Parent { get; }
        public int Hwnd { get; set; }
        public dynamic ActiveSheet { get; internal set; }
        public Application Application => ((Workbook)Parent).Application;
        public string Caption => ((Workbook)Parent).Name;

        /// <summary>
        /// Only one selection is kept: on any sheet other than the one last selected on, it reads
        /// as A1, whereas Excel remembers each sheet's selection.
        /// </summary>
        public Range RangeSelection => _selection != null && _selection.Worksheet == (Worksheet)ActiveSheet ? _selection
            : new Range((Worksheet)ActiveSheet, 1, 1, 1, 1);

        public dynamic Selection => RangeSelection;

        public void Activate() => ((Workbook)Parent).Activate();

        internal void SetSelection(Range range)
        {
            _selection = range;
            ((Workbook)Parent).OnSelectionChange(range);
        }
    }
}
