/*
 * Opens the export window for a document as a modal dialog centred on the given owner, then calls
 * GlobalSyncContext.EnsureContext after the dialog closes.
 */
using Microsoft.Office.Tools.Word;
using BrataTo.Controls;
using BrataTo.Core;

namespace BrataTo.Word.Exporter
{
    public static class ExportDialog
    {
        public static void Show(Document doc, System.Windows.Forms.IWin32Window owner = null)
        {
            var win = new ExportWindow(doc);
            HostWindowProvider.CenterOnHost(win, owner);
            win.ShowDialog();
            GlobalSyncContext.EnsureContext();
        }
    }
}
