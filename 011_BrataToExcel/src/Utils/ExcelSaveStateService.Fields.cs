/*
 * Declares the read-only Workbook field of this partial class.
 */
using Microsoft.Office.Tools.Excel;

namespace BrataTo.Excel.Utils
{
    internal partial class ExcelSaveStateService
    {
        private readonly Workbook _workbook;
    }
}
