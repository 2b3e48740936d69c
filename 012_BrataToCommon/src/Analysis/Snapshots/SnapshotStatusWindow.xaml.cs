/*
 * Shows a modal WPF window that reports the outcome of a snapshot upload. ShowModal builds the
 * window, centres it over the host and then blocks in ShowDialog until the window closes. The
 * constructor chooses the success or error layout from the flag alone. The timeline link stays
 * visible only on success when a callback is given, and clicking it awaits the task that the
 * host's callback returns.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace BrataTo.Common.Analysis.Snapshots
{
    /// <summary>
    /// Modal success/failure confirmation for snapshot uploads.
    /// Discriminates on the <c>success</c> flag rather than scraping the
    /// message text, and exposes the timeline link as a click callback so consumers
    /// can attach their own deeplink logic.
    /// </summary>
    internal sealed partial class SnapshotStatusWindow : Window
    {
        private const string GENERIC_ERROR = "An error occurred while uploading the snapshot. Please try again, or contact your IT administrator if the issue persists.";

        private readonly Func<Task> _onTimelineLinkClicked;

        private SnapshotStatusWindow(bool success, Func<Task> onTimelineLinkClicked, string errorMessage)
        {
            InitializeComponent();
            _onTimelineLinkClicked = onTimelineLinkClicked;

            if (success)
            {
                Title = Properties.Resources.SnapshotSuccessTitle;
                // On success with no callback, the link would do nothing, so it is collapsed.
                if (_onTimelineLinkClicked == null)
                {
                    timelineBlock.Visibility = Visibility.Collapsed;
                }
                return;
            }

            Title = Properties.Resources.SnapshotErrorTitle;
            statusLabel.Foreground = System.Windows.Media.Brushes.Red;
            // A null, empty or whitespace-only message such as "  " falls back to GENERIC_ERROR.
            statusLabel.Text = string.IsNullOrWhiteSpace(errorMessage) ? GENERIC_ERROR : errorMessage;
            timelineBlock.Visibility = Visibility.Collapsed;
            btnClose.Content = "Ok";
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();

        private async void Timeline_Click(object sender, RoutedEventArgs e)
        {
            // If the callback is null, or if it returns a null task, the handler ends without
            // awaiting anything.
            var task = _onTimelineLinkClicked?.Invoke();
            if (task != null)
            {
                await task;
            }
        }

        internal static void ShowModal(
            bool success,
            Func<Task> onTimelineLinkClicked = null,
            System.Windows.Forms.IWin32Window owner = null,
            string errorMessage = null)
        {
            var window = new SnapshotStatusWindow(success, onTimelineLinkClicked, errorMessage);
            // Centring must happen before ShowDialog, because ShowDialog blocks until the window
            // is closed, for example by BtnClose_Click.
            BrataTo.Controls.HostWindowProvider.CenterOnHost(window, owner);
            window.ShowDialog();
        }
    }
}
