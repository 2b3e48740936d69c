// Stand-in for the VSTO Excel runtime (Microsoft.Office.Tools.Excel): ApplicationFactory and the Workbook host
// item over an interop workbook (Shutdown/Disposed when it closes, BeforeSave before it is written).
using System;
using System.Runtime.CompilerServices;
using ExcelApi = Microsoft.Office.Interop.Excel;

namespace Microsoft.Office.Tools.Excel
{
    public class ApplicationFactory : Factory
    {
        private readonly ConditionalWeakTable<ExcelApi.Workbook, Workbook> _workbooks = new ConditionalWeakTable<ExcelApi.Workbook, Workbook>();

        /// <summary>The one host item of an interop workbook.</summary>
        public Workbook GetVstoObject(ExcelApi.Workbook workbook)
            => _workbooks.GetValue(workbook ?? throw new ArgumentNullException(nameof(workbook)), w => new Workbook(w));

        public bool HasVstoObject(ExcelApi.Workbook workbook) => _workbooks.TryGetValue(workbook, out _);
    }

    public class Workbook
    {
        internal Workbook(ExcelApi.Workbook workbook)
        {
            InnerObject = workbook;
            workbook.BeforeSave += (bool saveAsUi, ref bool cancel) =>
            {
                bool c = cancel;
                BeforeSave?.Invoke(saveAsUi, ref c);
                cancel = c;
            };
            workbook.Closed += () =>
            {
                Shutdown?.Invoke(this, EventArgs.Empty);
                Disposed?.Invoke(this, EventArgs.Empty);
            };
        }

        public ExcelApi.Workbook InnerObject { get; }
        public ExcelApi.Application Application => InnerObject.Application;
        public string Name => InnerObject.Name;
        public bool Saved { get => InnerObject.Saved; set => InnerObject.Saved = value; }
        public ExcelApi.Names Names => InnerObject.Names;

        public event ExcelApi.WorkbookEvents_BeforeSaveEventHandler BeforeSave;
        public event EventHandler Shutdown;
        public event EventHandler Disposed;
    }
}
