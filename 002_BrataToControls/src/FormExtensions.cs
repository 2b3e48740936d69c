/*
 * Shows a form modally, centred on its parent, then calls GlobalSyncContext.EnsureContext after
 * the dialog closes and returns its result.
 */
using BrataTo.Core;
using System.Windows.Forms;

namespace BrataTo.Controls
{
    public static class FormExtensions
    {
        public static DialogResult ShowCenteredDialog(this Form form,IWin32Window win32Window=null)
        {
            form.StartPosition=FormStartPosition.CenterParent;
            DialogResult result= form.ShowDialog(win32Window);
            GlobalSyncContext.EnsureContext();
            return result;
        }
    }
}
