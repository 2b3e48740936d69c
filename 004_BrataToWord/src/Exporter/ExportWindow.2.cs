/*
 * Holds the VSTO host document that the export window works on.
 */
namespace BrataTo.Word.Exporter
{
    internal sealed partial class ExportWindow
    {
        private readonly Microsoft.Office.Tools.Word.Document _doc;
    }
}
