/*
 * Gives callers outside the assembly a static entry point that passes a log directory and optional
 * WinForms owner on to the modal details window.
 */
using System.Windows.Forms;

namespace BrataTo.Common.Telemetry
{
    public static class TelemetryDetailsDialog
    {
        internal static void ShowDetails(
            string logFileDirectory,
            IWin32Window owner = null)
        {
            TelemetryDetailsWindow.ShowModal(logFileDirectory, owner);
        }
    }
}
