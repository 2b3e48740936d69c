/*
 * Decides whether Excel's active workbook can be used. It fails when Excel is sandboxed or showing
 * a protected view window, when there is no active workbook, or when the user declines to turn
 * ShowWindowsInTaskbar back on. A workbook whose file format is not one of three listed formats
 * also fails, unless the user agrees to save it as .xlsx through a save dialog. The document
 * checks run first, and because of the short-circuit the taskbar prompt appears only after they
 * pass. Each failing path shows its own dialog before returning false.
 */
using BrataTo.Common.BrataToDocument;
using BrataTo.Core;
using BrataTo.Excel.Properties;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using Exception = System.Exception;
using Type = System.Type;
using Path = System.IO.Path;
using File = System.IO.File;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using DialogResult = System.Windows.Forms.DialogResult;
using BrataTo.Controls;

namespace BrataTo.Excel.BrataToDocument
{
    internal class ExcelDocStateChecker : IDocStateChecker
    {

        /// <summary>
        /// Each entry pairs an Excel file-format code with a lowercase extension and a save-dialog
        /// filter. SaveFileAs takes entry 1 (.xlsx) for both the filter and the format passed to
        /// SaveAs, so reordering the list changes the conversion target.
        /// </summary>
        private static readonly IReadOnlyList<ExcelDocumentType> _compatibleFileExtensions = new List<ExcelDocumentType>
        {
            new ExcelDocumentType((int)Microsoft.Office.Interop.Excel.XlFileFormat.xlExcel12, ".xlsb", "Excel Binary Workbook|*.xlsb"),
            new ExcelDocumentType((int)Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLWorkbook,         ".xlsx",  "Excel Workbook| *.xlsx"),
            new ExcelDocumentType((int)Microsoft.Office.Interop.Excel.XlFileFormat.xlOpenXMLWorkbookMacroEnabled, ".xlsm", "Excel Macro-Enabled Workbook|*.xlsm")
        };

        bool IDocStateChecker.IsActiveDocumentValid()
        {
            Microsoft.Office.Interop.Excel.Application application = Globals.ThisAddIn.Application;
            
            // The && skips the taskbar check, and its prompt, whenever the document check has
            // already failed.
            return DocumentIsValid(application) && IsValidShowWindowsStatus(application);
        }

        private static bool DocumentIsValid(Microsoft.Office.Interop.Excel.Application application)
        {
            //Check protected mode state; might not catch all scenarios, but will catch most
            //Should use ActiveProtectedViewWindow INSTEAD if not in Excel 2007
            if (CheckProtectedMode(application))
            {
                // CheckProtectedMode has already shown the error, so the method returns here
                // without reading ActiveWorkbook.
                return false;
            }

            Microsoft.Office.Interop.Excel.Workbook workbook = null;
            bool valid = false;

            try
            {
                // A COMException from this read is swallowed and leaves workbook null, which leads
                // to the no-active-workbook warning below.
                workbook = application.ActiveWorkbook;

            }
            catch (System.Runtime.InteropServices.COMException) { }

            if (workbook != null)
            {
                // A compatible format is enough. Otherwise the result is true only if the user
                // accepts conversion and the save-as succeeds.
                valid = IsDocumentTypeCompatible(workbook) || SaveNewCompatibleDocument(workbook);
            }
            else
            {
                QvsMessageDialog.ShowWarningDialog(Resources.NoActiveWorkbook, Resources.DocumentTypeIncompatibleTitle);
            }
            return valid;
        }
        private static bool CheckProtectedMode(Microsoft.Office.Interop.Excel.Application application)
        {
            //Check protected mode state; might not catch all scenarios, but will catch most
            //Should use ActiveProtectedViewWindow INSTEAD if not in Excel 2007
            if (application.IsSandboxed || application.ActiveProtectedViewWindow != null)
            {
                // Returning true here means "protected": the caller treats the document as
                // unusable and shows nothing further.
                QvsMessageDialog.ShowErrorDialog(Common.Properties.Resources.ProtectedDocMessage,
                    Common.Properties.Resources.UnableToLaunchBrataTo);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if document can be analyzed type
        /// </summary>
        /// <param name="workbook">current active </param>
        /// <returns>true if document is of type Excel 12.0 or newer</returns>
        private static bool IsDocumentTypeCompatible(Microsoft.Office.Interop.Excel.Workbook workbook)
        {
            int docType = (int)workbook.FileFormat;
            // For example, a legacy .xls workbook reports a format code that matches none of the
            // three entries, so this returns false and the conversion prompt follows.
            return _compatibleFileExtensions.Any(s => s.DocumentTypeCode == docType);
        }
        private static bool IsValidShowWindowsStatus(Microsoft.Office.Interop.Excel.Application application)
        {
            bool showWindowsTaskbarEnabled = application.ShowWindowsInTaskbar; 

            if (!showWindowsTaskbarEnabled)
            {
                // GetValueOrDefault turns a null answer into false, so closing the dialog counts
                // as No and leaves the setting off.
                if (QvsMessageDialog.ShowErrorYesNoDialog(Resources.QVSLaunchFailedMessage, Resources.QVSLaunchFailedTitle).GetValueOrDefault())
                {
                    // The chained assignment updates both Excel and the local, so the method
                    // returns true once the user agrees.
                    application.ShowWindowsInTaskbar = showWindowsTaskbarEnabled = true;
                }
            }

            return showWindowsTaskbarEnabled;
        }


        private static bool SaveNewCompatibleDocument(Microsoft.Office.Interop.Excel.Workbook workbook)
        {
            // SaveFileAs runs only when the warning returns true. A null result counts as No.
            return QvsMessageDialog.ShowWarningDialog(Resources.DocumentTypeIncompatibleMessage,Resources.DocumentTypeIncompatibleTitle, QvsMessageDialog.Buttons.YesNo).GetValueOrDefault() && SaveFileAs(workbook);
        }
        /// <summary>
        /// Handles the dialog's FileOk event. Setting e.Cancel keeps the dialog open so the user
        /// can enter another name.
        /// </summary>
        private static void FileNamed(object sender, CancelEventArgs e)
        {
            SaveFileDialog saveAsDialog = sender as SaveFileDialog;
            
            
            // Checks that user entered non-blank name and include correct file extension.
            bool invalidSaveType = _compatibleFileExtensions.Any(x => x.FileExtensionValue.Equals(Path.GetExtension(saveAsDialog.FileName).ToLower()));
            // A name starting with '.', such as ".xlsx", has an extension but no base name.
            bool invalidFileName = Path.GetFileName(saveAsDialog.FileName)[0] == '.';
            
            // A name is accepted only when its lowercased extension is one of the three listed and
            // it does not start with '.'. For example, "Report.XLSM" passes, while "report.xls"
            // shows the naming error.
            if (!invalidSaveType || invalidFileName)
            {
                e.Cancel = true;
                QvsMessageDialog.ShowErrorDialog(Resources.SaveAsNamingErrorMessage, Resources.SaveAsNamingErrorTitle);
            }
        }
        private static bool SaveFileAs(Microsoft.Office.Interop.Excel.Workbook workbook)
        {
            GlobalSyncContext.EnsureContext();
            try
            {
                using (SaveFileDialog saveDialog = new SaveFileDialog())
                {
                    saveDialog.FileOk += new CancelEventHandler(FileNamed);
                    saveDialog.Filter = _compatibleFileExtensions[1].SaveAsFilter;
                    saveDialog.Title = Resources.XLSXFormatDialogTitle;
                    DialogResult result = saveDialog.ShowDialog();
                    GlobalSyncContext.EnsureContext();

                    if (result == DialogResult.OK)
                    {
                        // The chosen file is deleted before SaveAs, so SaveAs writes to a path
                        // where no file exists.
                        if (File.Exists(saveDialog.FileName))
                        {
                            File.Delete(saveDialog.FileName);
                        }
                        // The format passed is always the .xlsx code from entry 1, whatever
                        // extension the chosen name has.
                        workbook.SaveAs(saveDialog.FileName,
                            _compatibleFileExtensions[1].DocumentTypeCode,
                            Type.Missing,
                            Type.Missing,
                            Type.Missing,
                            Type.Missing,
                            Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlExclusive,
                            Type.Missing,
                            Type.Missing,
                            Type.Missing,
                            Type.Missing,
                            Type.Missing);
                        // True only after SaveAs returns. A cancelled dialog falls through to
                        // false without an error message.
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from the dialog, the delete or SaveAs ends here: the
                // conversion-failed error is shown and the method returns false.
                QvsMessageDialog.ShowErrorDialog(Resources.ConversionToXLSXFailedMessage,
                    Resources.DocumentTypeIncompatibleTitle);
            }
            return false;
        }
    }
}
