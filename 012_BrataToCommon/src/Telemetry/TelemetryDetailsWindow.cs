/*
 * A modal WPF window that keeps the log directory it was built with and opens that path through
 * the shell when its view-logs link is clicked. ShowModal builds the window, places it against an
 * optional WinForms owner and blocks until it closes.
 */
using System;
using System.Diagnostics;
using System.Windows;
using log4net;

namespace BrataTo.Common.Telemetry
{
    internal sealed partial class TelemetryDetailsWindow : Window
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TelemetryDetailsWindow));

        private readonly string _logFileDirectory;

        internal TelemetryDetailsWindow(string logFileDirectory)
        {
            _logFileDirectory = logFileDirectory;
            InitializeComponent();
        }

        internal static void ShowModal(string logFileDirectory, System.Windows.Forms.IWin32Window owner = null)
        {
            TelemetryDetailsWindow window = new TelemetryDetailsWindow(logFileDirectory);
            BrataTo.Controls.HostWindowProvider.CenterOnHost(window, owner);
            window.ShowDialog();
        }

        private void LinkViewLogs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The directory is handed to Process.Start, and any failure to start it is caught
                // below so it never escapes the click handler.
                Process.Start(_logFileDirectory);
            }
            catch (Exception ex)
            {
                Debugging.DebugHelper.HandleUnknownException(ex, _logger, nameof(LinkViewLogs_Click));
            }
        }
    }
}
