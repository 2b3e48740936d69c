/*
 * Opens the log file window modally, over the given owner when one is passed.
 */
using BrataTo.Controls;
using System.Windows.Forms;

namespace BrataTo.Common.Controls
{
    public static class LogFileDialog
    {
        public static void Show(IWin32Window owner = null)
        {
            LogFileWindow.ShowModal(owner);
        }
    }
}
