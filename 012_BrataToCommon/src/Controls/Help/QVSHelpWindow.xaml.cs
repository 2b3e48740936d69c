/*
 * Backs a help window that shows the product and QWL versions and offers actions for closing,
 * downloading logs, opening the help center, and viewing or sending telemetry. The OK, log,
 * help-center and telemetry handlers call GlobalSyncContext.EnsureContext first and run their
 * action inside a try block. All of them except OK also record a Button_Click telemetry event
 * named for the action. Failures when closing, downloading logs or opening the help center go to
 * DebugHelper.HandleUnknownException, while the two telemetry actions track the exception and log
 * a warning instead.
 */
using log4net;
using BrataTo.Common.Analysis;
using BrataTo.Common.Debugging;
using BrataTo.Common.Properties;
using BrataTo.Common.Telemetry;
using BrataTo.Common.Utils;
using BrataTo.Controls;
using BrataTo.Core;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace BrataTo.Common.Controls.Help
{
    /// <summary>
    /// Interaction logic for QVSHelpWindow.xaml
    /// </summary>
    internal sealed partial class QVSHelpWindow : Window
    {
        /// <summary>
        /// Created by the window itself rather than injected, unlike the request manager below.
        /// </summary>
        private readonly ITelemetryClient _telemetryClient = new TelemetryClient();
        /// <summary>
        /// May be null; both handlers that use it call it through ?. so the view and send actions
        /// do nothing beyond tracking the click when none was supplied.
        /// </summary>
        private readonly ITelemetryRequestManager _telemetryRequestManager;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(QVSHelpWindow));

        internal QVSHelpWindow(ITelemetryRequestManager telemetryManager)
        {
            _telemetryRequestManager = telemetryManager;
            InitializeComponent();

            // Joins two version sources into one label, e.g. display version "5.2" and QWL version
            // "1.8" give "5.2 (QWL 1.8)".
            labelCurrentVersoin.Text = VersionGetter.Instance.QvsDisplayVersion +
                " (QWL " + QwlService.QwlVersion() + ")";

        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                this.Close();
            }
            catch (System.Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger);
            }
        }

        private void BtnDownloadLogs_Click(object sender, RoutedEventArgs e)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                _telemetryClient.Track(TelemetryClient.TelemetryEvent.Button_Click, "DownloadLogs");
                LogFileDialog.Show(this.AsOwner());
                // EnsureContext is called again once LogFileDialog.Show returns, before the
                // handler exits.
                GlobalSyncContext.EnsureContext();
            }
            catch (System.Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger);
            }
        }

        private void LnkHelpCenter_Click(object sender, RoutedEventArgs e)
        {
            GlobalSyncContext.EnsureContext();
            try
            {
                _telemetryClient.Track(TelemetryClient.TelemetryEvent.Button_Click, "HelpCenter");
                // UseShellExecute = true lets the operating system open the URL with its default
                // handler; without it, Process.Start on .NET Core treats the URL as an executable
                // path and fails.
                Process.Start(new ProcessStartInfo(BrataTo.Common.Properties.Resources.HelpCenterURL) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger);
            }

        }

        private void LnkStep2_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the hyperlink's own target URI through the shell, and marking the event
            // handled stops WPF from also trying to navigate to it.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void BtnViewTelemetry_Click(object sender, RoutedEventArgs e)
        {
            GlobalSyncContext.EnsureContext();
            try
            {
                _telemetryClient.Track(TelemetryClient.TelemetryEvent.Button_Click, "ViewTelemetry");
                _telemetryRequestManager?.OpenTelemetryLogDir();
            }
            catch (Exception ex)
            {
                // Telemetry failures are tracked and logged as warnings rather than passed to
                // DebugHelper like the other handlers' errors.
                _telemetryClient.Track(ex);
                _logger.Warn("Unable to open the Telemetry Log Dir", ex);
            }
        }

        private void BtnSendTelemetry_Click(object sender, RoutedEventArgs e)
        {
            GlobalSyncContext.EnsureContext();
            try
            {
                _telemetryClient.Track(TelemetryClient.TelemetryEvent.Button_Click, "SendTelemetry");
                _telemetryRequestManager?.RequestTelemetry(this.AsOwner());
            }
            catch (Exception ex)
            {
                _telemetryClient.Track(ex);
                _logger.Warn("Unable to request Telemetry", ex);
            }
        }
    }
}
