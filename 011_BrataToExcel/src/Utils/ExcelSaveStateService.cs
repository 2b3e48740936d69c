using Microsoft.Office.Tools.Excel;
using BrataTo.Common.Utils;
using System;

namespace BrataTo.Excel.Utils
{
    /// <summary>
    /// Class for interfacing with Excel object model to determine the save state of a requirements document
    /// </summary>
    internal partial class ExcelSaveStateService : IDocumentSaveStateService
    {
        public ExcelSaveStateService(Workbook workbook)
        {
            _workbook = workbook ?? throw new ArgumentNullException(nameof(workbook));
        }

        /// <summary>
        /// False while the workbook has changes not yet saved.
        /// </summary>
        public bool IsDocumentSaved()
        {
            return _workbook.Saved;
        }
    }
}
