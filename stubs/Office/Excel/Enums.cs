// Stand-in for the Excel interop enums (Microsoft.Office.Interop.Excel, Excel PIA), with Excel's values.
namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Each enum carries only some of Excel's members; other Excel values have no name here.
    /// </summary>
    public enum XlFileFormat { xlCSV = 6, xlExcel8 = 56, xlExcel12 = 50, xlOpenXMLWorkbook = 51, xlOpenXMLWorkbookMacroEnabled = 52 }

    public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2, xlExclusive = 3 }

    public enum XlColorIndex { xlColorIndexAutomatic = -4105, xlColorIndexNone = -4142 }

    public enum Constants { xlNone = -4142, xlAutomatic = -4105 }

    public enum XlUnderlineStyle { xlUnderlineStyleNone = -4142, xlUnderlineStyleSingle = 2, xlUnderlineStyleDouble = -4119 }

    public enum XlCellType { xlCellTypeConstants = 2, xlCellTypeBlanks = 4, xlCellTypeLastCell = 11, xlCellTypeVisible = 12 }

    public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135, xlCalculationSemiautomatic = 2 }

    public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }
}
