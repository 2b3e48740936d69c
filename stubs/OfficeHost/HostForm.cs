// Stand-in for the Word / Excel application window: opens the document (text file) or workbook (CSV) in the
// stand-in application, starts the add-in's ThisAddIn as the VSTO runtime does (Initialize, the ribbon object
// by the IRibbonExtensibility id, GetCustomUI, FinishInitialization = Startup), shows the ribbon (RibbonHost),
// the document text or the sheet's cells (a selection in them becomes the stand-in's Selection) and the add-in's
// visible custom task panes docked beside it. Closing the window shuts the add-in down and closes the document.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Tools;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;

namespace OfficeHost
{
    public sealed class HostForm : Form
    {
        private readonly Word.Application _word;
        private readonly Excel.Application _excel;
        private readonly TextBox _text;
        private readonly DataGridView _grid;
        private readonly Control _view;
        private readonly List<Control> _paneViews = new List<Control>();
        private readonly HashSet<CustomTaskPane> _watched = new HashSet<CustomTaskPane>();
        private bool _syncing;

        public HostForm(string app, string file, Type addInType)
        {
            Text = System.IO.Path.GetFileName(file) + " - " + (app == "word" ? "Word" : "Excel") + " (stand-in)";
            Size = new Size(1200, 800);
            int hwnd = Handle.ToInt32();
            Control view;
            Factory factory;
            if (app == "word")
            {
                _word = new Word.Application();
                _word.Documents.Open(file).ActiveWindow.Hwnd = hwnd;
                factory = new Microsoft.Office.Tools.Word.ApplicationFactory();
                // The document view is read-only, so unlike in Word the user cannot type into the
                // document. The text changes only through the add-in and is redrawn from the
                // document by ShowDocument.
                view = _text = new TextBox { Multiline = true, ReadOnly = true, HideSelection = false, ScrollBars = ScrollBars.Both, WordWrap = true, Font = new Font(FontFamily.GenericSansSerif, 11) };
                _text.MouseUp += (s, e) => SelectText();
                _text.KeyUp += (s, e) => SelectText();
                _word.WindowSelectionChange += sel => ShowSelection(sel);
            }
            else if (app == "excel")
            {
                _excel = new Excel.Application { Hwnd = hwnd };
                _excel.Workbooks.Open(file);
                _excel.ActiveWindow.Hwnd = hwnd;
                factory = new Microsoft.Office.Tools.Excel.ApplicationFactory();
                // The sheet grid is read-only as well, unlike Excel, so cell values change only
                // through the add-in.
                view = _grid = new DataGridView { AllowUserToAddRows = false, ReadOnly = true, RowHeadersWidth = 50 };
                _grid.SelectionChanged += (s, e) => SelectCells();
            }
            else
                throw new ArgumentException("The application must be word or excel: " + app);
            _view = view;
            view.Dock = DockStyle.Fill;
            Controls.Add(view);
            ShowDocument();

            var services = new Services(Application);
            var ctor = addInType.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .First(c => c.GetParameters().Length == 2 && c.GetParameters()[0].ParameterType.IsInstanceOfType(factory));
            AddIn = (IStartup)ctor.Invoke(new object[] { factory, services });
            AddIn.Initialize();
            var ribbon = AddIn.RequestService(typeof(IRibbonExtensibility).GUID) as IRibbonExtensibility;
            string xml = ribbon?.GetCustomUI(_word != null ? "Microsoft.Word.Document" : "Microsoft.Excel.Workbook");
            AddIn.FinishInitialization();

            TaskPanes = FindTaskPanes(AddIn);
            if (TaskPanes != null)
                TaskPanes.PanesChanged += (s, e) => LayoutPanes();
            LayoutPanes();
            if (!string.IsNullOrEmpty(xml))
            {
                Ribbon = new RibbonHost(ribbon, xml, () => ActiveWindow, this);
                Ribbon.Called += (s, e) => { ShowDocument(); LayoutPanes(); };
                Controls.Add(Ribbon.Tabs);
                view.ContextMenuStrip = Ribbon.ContextMenu;
                System.Windows.Forms.Application.ThreadException += OnThreadException;
                Ribbon.Load();
            }
        }

        /// <summary>An exception escaping the add-in on the UI thread (e.g. from an async void callback) is reported with the callbacks' errors.</summary>
        private void OnThreadException(object sender, System.Threading.ThreadExceptionEventArgs e) => Ribbon.Error("unhandled: " + e.Exception);

        public object Application => (object)_word ?? _excel;
        public IStartup AddIn { get; }
        public RibbonHost Ribbon { get; }
        public CustomTaskPaneCollection TaskPanes { get; }
        /// <summary>The task panes shown now, docked beside the document.</summary>
        public IEnumerable<Control> PaneViews => _paneViews;

        /// <summary>The active document window (Word.Window / Excel.Window), the Context of ribbon controls.</summary>
        public object ActiveWindow
        {
            get
            {
                try { return _word != null ? (object)_word.ActiveWindow : _excel.ActiveWindow; }
                catch (System.Runtime.InteropServices.COMException) { return null; }
            }
        }

        private sealed class Services : IServiceProvider
        {
            private readonly object _application;
            public Services(object application) { _application = application; }
            public object GetService(Type serviceType) => serviceType.IsInstanceOfType(_application) ? _application : null;
        }

        private static CustomTaskPaneCollection FindTaskPanes(object addIn)
        {
            for (var t = addIn.GetType(); t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.FieldType == typeof(CustomTaskPaneCollection) && f.GetValue(addIn) is CustomTaskPaneCollection c)
                        return c;
            return null;
        }

        /// <summary>Shows the document's text (one character for each: paragraph marks as line breaks, cell ends as tab and
        /// bar) or the sheet's cells.</summary>
        private void ShowDocument()
        {
            if (_text != null)
            {
                var doc = _word.Documents.Count > 0 ? _word.ActiveDocument : null;
                string text = doc == null ? "" : doc.Content.Text.Replace("\r\a\r\a", "\t|\u00a0\n").Replace("\r\a", "\t|").Replace('\r', '\n').Replace('\v', '\n');
                if (_text.Text != text)
                {
                    _syncing = true;
                    int start = _text.SelectionStart, length = _text.SelectionLength;
                    _text.Text = text;
                    _text.Select(Math.Min(start, text.Length), Math.Min(length, text.Length - Math.Min(start, text.Length)));
                    _syncing = false;
                }
                return;
            }
            if (_excel.ActiveWindow == null)
                return;
            Excel.Worksheet sheet = _excel.ActiveWindow.ActiveSheet;
            var used = sheet.UsedRange;
            int rows = Math.Max(30, used.Row + used.Rows.Count), cols = Math.Max(8, used.Column + used.Columns.Count);
            _syncing = true;
            if (_grid.ColumnCount != cols)
            {
                _grid.ColumnCount = cols;
                for (int c = 0; c < cols; c++)
                    _grid.Columns[c].HeaderText = c < 26 ? ((char)('A' + c)).ToString() : ((char)('A' + c / 26 - 1)).ToString() + (char)('A' + c % 26);
            }
            if (_grid.RowCount != rows)
                _grid.RowCount = rows;
            for (int r = 0; r < rows; r++)
            {
                _grid.Rows[r].HeaderCell.Value = (r + 1).ToString();
                for (int c = 0; c < cols; c++)
                {
                    string value = sheet.Cells[r + 1, c + 1].Text;
                    if (!Equals(_grid[c, r].Value, value)) _grid[c, r].Value = value;
                }
            }
            _grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
            _syncing = false;
        }

        private void SelectText()
        {
            if (_syncing || _word.Documents.Count == 0)
                return;
            _syncing = true;
            _word.ActiveWindow.Selection.SetRange(_text.SelectionStart, _text.SelectionStart + _text.SelectionLength);
            _syncing = false;
        }

        private void ShowSelection(Word.Selection selection)
        {
            if (_syncing || selection.End > _text.TextLength)
                return;
            _syncing = true;
            _text.Select(selection.Start, selection.End - selection.Start);
            _syncing = false;
        }

        private void SelectCells()
        {
            if (_syncing || _grid.SelectedCells.Count == 0 || _excel.ActiveWindow == null)
                return;
            var cells = _grid.SelectedCells.Cast<DataGridViewCell>().ToList();
            Excel.Worksheet sheet = _excel.ActiveWindow.ActiveSheet;
            sheet.Range[sheet.Cells[cells.Min(c => c.RowIndex) + 1, cells.Min(c => c.ColumnIndex) + 1],
                sheet.Cells[cells.Max(c => c.RowIndex) + 1, cells.Max(c => c.ColumnIndex) + 1]].Select();
        }

        /// <summary>Docks every visible pane of the active window at its side, at its width or height.</summary>
        private void LayoutPanes()
        {
            if (TaskPanes == null)
                return;
            SuspendLayout();
            foreach (var old in _paneViews)
            {
                old.Controls.Clear();
                Controls.Remove(old);
            }
            _paneViews.Clear();
            var window = ActiveWindow;
            foreach (var pane in TaskPanes)
            {
                if (_watched.Add(pane))
                {
                    pane.VisibleChanged += (s, e) => LayoutPanes();
                    pane.DockPositionChanged += (s, e) => LayoutPanes();
                }
                if (!pane.Visible || pane.IsDisposed || (pane.Window != null && pane.Window != window))
                    continue;
                // Any other position, including msoCTPDockPositionFloating, is docked on the right
                // here. Word and Excel float such a pane in its own window.
                var dock = pane.DockPosition == MsoCTPDockPosition.msoCTPDockPositionLeft ? DockStyle.Left
                    : pane.DockPosition == MsoCTPDockPosition.msoCTPDockPositionTop ? DockStyle.Top
                    : pane.DockPosition == MsoCTPDockPosition.msoCTPDockPositionBottom ? DockStyle.Bottom : DockStyle.Right;
                // The holder has no splitter, so the user cannot resize a pane as in Office. Its
                // size comes from the pane's Width and Height each time the panes are laid out.
                var holder = new Panel { Dock = dock, Width = pane.Width, Height = pane.Height, BorderStyle = BorderStyle.FixedSingle };
                pane.Control.Dock = DockStyle.Fill;
                holder.Controls.Add(pane.Control);
                holder.Controls.Add(new Label { Text = pane.Title, Dock = DockStyle.Top, Font = new Font(Font, FontStyle.Bold) });
                Controls.Add(holder);
                _paneViews.Add(holder);
            }
            // Docking runs from the last control added: the ribbon first, then the panes, the document fills the rest.
            _view.BringToFront();
            if (Ribbon != null) Ribbon.Tabs.SendToBack();
            ResumeLayout();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            System.Windows.Forms.Application.ThreadException -= OnThreadException;
            AddIn?.OnShutdown();
            // Documents and workbooks are closed without saving, and without the prompt Word and
            // Excel show for unsaved changes.
            if (_word != null)
                foreach (Word.Document d in _word.Documents) d.Close(false);
            else
                foreach (Excel.Workbook b in _excel.Workbooks) b.Close(false);
            base.OnFormClosed(e);
        }
    }
}
