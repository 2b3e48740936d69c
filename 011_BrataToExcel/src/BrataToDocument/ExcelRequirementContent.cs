/*
 * Builds requirement content from an Excel named range. Id is the range's name, Text is the
 * range's displayed text, and FormattedText is the RTF text that the clipboard holds after the
 * range is copied. The clipboard is cleared afterwards, so whatever it held before construction is
 * lost.
 */
using BrataTo.Common.BrataToDocument;
using BrataTo.Core;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace BrataTo.Excel.BrataToDocument
{
    /// <summary>
    /// Parses and stores named range contents into easily usable information for snapshots
    /// </summary>
    internal class ExcelRequirementContent : IRequirementContent
    {
        public ExcelRequirementContent(Microsoft.Office.Interop.Excel.Name namedRange)
        {
            Id = namedRange.Name;
            Text = namedRange.RefersToRange.Text;
            namedRange.RefersToRange.Copy();
            FormattedText = System.Windows.Forms.Clipboard.GetText(System.Windows.Forms.TextDataFormat.Rtf);
            System.Windows.Forms.Clipboard.Clear();
        }

        public string Id { get; }
        
        public string Text { get; set; }
        
        public string FormattedText { get; set; }
        
        public List<string> ExclusionPrefixes { get; set; }
    }
}
