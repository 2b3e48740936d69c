/*
 * A WPF prompt window that holds three things from its caller: a logging path for the details
 * link, a send action, and a download action that takes an owner window. Every handler calls
 * GlobalSyncContext.EnsureContext before it acts. Only the send button closes the window. The
 * details link and the download label open further dialogs owned by this prompt and leave it open.
 */
using System;
using System.Windows;
using System.Windows.Input;
using log4net;

namespace BrataTo.Common.Telemetry
{
    /// <summary>
    /// WPF dialog that asks the user to send telemetry data or download it to a file.
    /// </summary>
    internal sealed partial class TelemetryRequestPromptWindow : Window
    {
        private readonly string _loggingPath;
        private readonly Action _sendTelemetry;
        private readonly Action<System.Windows.Forms.IWin32Window> _downloadTelemetry;

        internal TelemetryRequestPromptWindow(string loggingPath, Action sendTelemetry, Action<System.Windows.Forms.IWin32Window> downloadTelemetry)
        {
            this._loggingPath = loggingPath;
            this._sendTelemetry = sendTelemetry;
            this._downloadTelemetry = downloadTelemetry;
            InitializeComponent();
        }

        private void LinkDetails_Click(object sender, RoutedEventArgs e)
        {
            BrataTo.Core.GlobalSyncContext.EnsureContext();
            // The owner is this WPF window converted through HostWindowProvider.AsOwner, so the
            // details window is tied to this prompt.
            TelemetryDetailsDialog.ShowDetails(_loggingPath, BrataTo.Controls.HostWindowProvider.AsOwner(this));
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            BrataTo.Core.GlobalSyncContext.EnsureContext();
            try
            {
                this.Cursor = Cursors.Wait;
                // The finally closes the window whether _sendTelemetry returns or throws, and any
                // exception still propagates out of the click handler after the window has closed.
                this._sendTelemetry();
            }
            finally
            {
                this.Cursor = null;
                this.Close();
            }
        }

        private void DownloadLabel_Click(object sender, RoutedEventArgs e)
        {
            BrataTo.Core.GlobalSyncContext.EnsureContext();
            // Whatever the download action shows can be owned by this prompt, and the prompt stays
            // open afterwards.
            this._downloadTelemetry(BrataTo.Controls.HostWindowProvider.AsOwner(this));
        }
    }
}
