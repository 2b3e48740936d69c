/*
 * Opens the auto-find progress window as a modal dialog centred on the given owner, handing it the
 * document, the existing requirement bindings, the finder and the view service. The nullable
 * result is ShowDialog's return value.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using BrataTo.Controls;

namespace BrataTo.Word.RequirementMarking.Finder
{
    internal static class AutoFindProgressDialog
    {
        internal static bool? Show(Microsoft.Office.Tools.Word.Document document, IReadOnlyList<WordRequirementBinding> currentRequirements, AutoFinder autoFinder, DocumentViewService viewService, IWin32Window owner = null)
        {
            var win = new AutoFindProgressWindow(document, currentRequirements, autoFinder, viewService);
            win.CenterOnHost(owner);
            return win.ShowDialog();
        }
    }
}
