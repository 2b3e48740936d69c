using BrataTo.Common.Telemetry;
using BrataTo.Controls;
using System.Windows.Forms;

namespace BrataTo.Common.Controls.Help
{
    public static class QVSHelpDialog
    {
        // The help window is a WPF window, centered on the given owner or the host application.
        public static void Show(ITelemetryRequestManager telemetryManager, IWin32Window owner = null)
        {
            // The window is centered on the host before it is shown modally, with the telemetry
            // manager passed straight through.
            var window = new QVSHelpWindow(telemetryManager);
            HostWindowProvider.CenterOnHost(window, owner);
            window.ShowDialog();
        }
    }
}
