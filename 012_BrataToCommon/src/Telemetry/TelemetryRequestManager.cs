/*
 * Serves the telemetry log folder that LoggingConfig names: it opens the folder in Explorer, or
 * shows a prompt whose send and save choices package the log files through TelemetryPackager.
 * Sending packs them into a file in the temp folder and hands that file to TelemetrySender; saving
 * lets the user pick the destination path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using BrataTo.Common.Debugging;
using BrataTo.Controls;

namespace BrataTo.Common.Telemetry
{
    /// <summary>
    /// The telemetry log in the log folder: opened in Explorer, packaged into a file the user
    /// chooses, or packaged and sent.
    /// </summary>
    public sealed class TelemetryRequestManager : ITelemetryRequestManager
    {
        private readonly SystemSettingsWrapper _settings;
        private readonly TelemetrySender _sender;
        private readonly TelemetryPackager _packager;

        public TelemetryRequestManager(SystemSettingsWrapper settings, TelemetrySender sender, TelemetryPackager packager)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _sender = sender ?? throw new ArgumentNullException(nameof(sender));
            _packager = packager ?? throw new ArgumentNullException(nameof(packager));
        }

        private static string LogDirectory => LoggingConfig.LogFileDirectory;

        public void OpenTelemetryLogDir()
        {
            Process.Start("explorer.exe", LogDirectory);
        }

        /// <summary>Asks the user to send or save the telemetry, and records when it was asked.</summary>
        public void RequestTelemetry(IWin32Window owner)
        {
            var window = new TelemetryRequestPromptWindow(LogDirectory, SendTelemetry, DownloadTelemetry);
            HostWindowProvider.CenterOnHost(window, owner);
            window.ShowDialog();

            // The request date is stored after the dialog closes, whatever the user chose there.
            _settings.TelemetryRequestDate = DateTime.Now;
            _settings.Save();
        }

        private void SendTelemetry()
        {
            // The file is named by today's date in yyyy-MM-dd form, so sending twice on one day
            // replaces the earlier package, which Package deletes first.
            var package = Path.Combine(Path.GetTempPath(), $"BrataTo_Telemetry_{DateTime.Today:yyyy-MM-dd}.seldeno");
            _packager.Package(LogDirectory, package);
            _sender.Send(package);
        }

        private void DownloadTelemetry(IWin32Window owner)
        {
            // The dialog hands the chosen path to the packager, which replaces any file already
            // there.
            TelemetryLogFileDialog.Show(path => _packager.Package(LogDirectory, path), owner);
        }
    }
}
