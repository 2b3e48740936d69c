/*
 * Holds one accepted workbook format: the code compared with Workbook.FileFormat, the lowercase
 * extension checked when saving, and the save-dialog filter.
 */
namespace BrataTo.Excel.BrataToDocument
{
    internal class ExcelDocumentType
    {
        public int DocumentTypeCode { get; set; }
        public string FileExtensionValue { get; set; }
        public string SaveAsFilter { get; set; }

        public ExcelDocumentType(int DocumentTypeCode, string FileExtensionValue, string SaveAsFilter)
        {
            this.DocumentTypeCode = DocumentTypeCode;
            this.SaveAsFilter = SaveAsFilter;
            this.FileExtensionValue = FileExtensionValue;
        }
    }
}
