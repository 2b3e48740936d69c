/*
 * Decides whether the active Word document can be used, with a fixed order of checks that stops at
 * the first failure. Protected view or a sandboxed session fails with an error dialog. A missing
 * active document also fails, and hidden taskbar windows fail unless the user agrees to turn them
 * back on. On Word 2013 and later, an older document format must either already be compatible or
 * be converted with the user's consent, and each conversion is recorded in telemetry. A failure or
 * a refusal returns false, so the caller does not go on.
 */
using log4net;
using BrataTo.Common.BrataToDocument;
using BrataTo.Common.Telemetry;
using BrataTo.Common.Utils;
using BrataTo.Controls;
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using QvsProperties = BrataTo.Common.Properties;
using WordOfficeAddIn = BrataTo.Word.Properties.Resources;
using WordInterop = Microsoft.Office.Interop.Word;

namespace BrataTo.Word.BrataToDocument
{
    class WordDocStateChecker : IDocStateChecker
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(WordDocStateChecker));
        /// <summary>
        /// Telemetry client
        /// </summary>
        private readonly ITelemetryClient _telemetryClient = new TelemetryClient();

        /// <summary>
        /// The order matters: a protected or sandboxed session is rejected first, with its own
        /// error dialog, before ActiveDocument is read at all.
        /// </summary>
        bool IDocStateChecker.IsActiveDocumentValid()
        {
            WordInterop.Application application = Globals.ThisAddIn.Application;

            if (CheckProtectedMode(application))
                return false;
            
            WordInterop.Document doc = null;
            // Reading ActiveDocument can throw a COMException, for example when no document is
            // open; that case is treated the same as a null document.
            try
            {
                doc = application.ActiveDocument;
            }
            catch (COMException)
            {
                // Swallow 
            }

            // The || short-circuits, so the taskbar prompt is shown only when a document exists.
            if (doc == null || !IsValidShowWindowsStatus(application))
                return false;

            if (VersionGetter.Instance.IsVersionAtLeast(OfficeVersion.Word2013))
            {
                // The conversion prompt appears only for an incompatible document, and accepting
                // it makes the document count as valid.
                return IsDocumentTypeCompatible(doc) || ConvertDocumentFormat(application);
            }
            return true;
        }

        /// <summary>
        /// Protected view mode
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        private static bool CheckProtectedMode(WordInterop.Application application)
        {
            // A true result means the caller must stop; the error dialog has already been shown
            // here.
            if (application.IsSandboxed || application.ActiveProtectedViewWindow != null)
            {
                QvsMessageDialog.ShowErrorDialog(QvsProperties.Resources.ProtectedDocMessage, QvsProperties.Resources.UnableToLaunchBrataTo);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if the passed document object is of a compatible type
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static bool IsDocumentTypeCompatible(WordInterop.Document doc)
        {
            // A null document or a CompatibilityMode below 12 counts as incompatible.
            return doc != null && doc.CompatibilityMode >= 12;
        }

        private static bool IsValidShowWindowsStatus(WordInterop.Application application)
        {
            var valid = application.ShowWindowsInTaskbar;
            // When windows are hidden from the taskbar, the user is asked whether to show them;
            // Yes changes the application setting.
            if (!valid)
            {
                var result = QvsMessageDialog.ShowWarningYesNoDialog(
                    WordOfficeAddIn.QvsLaunchFailedMsg,
                    QvsProperties.Resources.UnableToLaunchBrataTo);

                if (result == true)
                {
                    // The assignment expression sets the Word setting and also makes valid true.
                    valid = application.ShowWindowsInTaskbar = true;
                }
            }
            return valid;
        }

        private bool ConvertDocumentFormat(WordInterop.Application application)
        {
            // A null dialog result, as when the dialog is dismissed, is treated as No.
            if (QvsMessageDialog.ShowInfoYesNoDialog(WordOfficeAddIn.CompatibilityDialogMessage, WordOfficeAddIn.BrataTo) ?? false)
            {
                application.ActiveDocument.Convert();
                // A telemetry failure is only logged, so a completed conversion still returns
                // true.
                TrackConvertDocumentFormatTelemetry();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Track Convert Document Format telemetry
        /// </summary>
        private void TrackConvertDocumentFormatTelemetry([CallerMemberName] string callerName = "")
        {
            try
            {
                // Through CallerMemberName, callerName is "ConvertDocumentFormat" when called from
                // that method.
                _telemetryClient.Track(TelemetryClient.TelemetryEvent.ConvertDocumentFormat, callerName);
            }
            catch (Exception e)
            {
                _logger.Error("Problem converting document", e);
            }
        }
    }
}
