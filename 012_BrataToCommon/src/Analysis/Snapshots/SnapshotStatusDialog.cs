using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BrataTo.Common.Analysis.Snapshots
{
    /// <summary>
    /// Modal status dialog shown after a snapshot upload completes. Reusable across any
    /// ISnapshotService consumer; the optional onTimelineLinkClicked callback lets the host
    /// attach its own deeplink logic (host owns AccountAuthService, deeplink builder, etc.).
    /// </summary>
    public static class SnapshotStatusDialog
    {
        /// <summary>
        /// Shows the snapshot status dialog (success or failure).
        /// </summary>
        /// <param name="success">True if the upload succeeded.</param>
        /// <param name="onTimelineLinkClicked">Callback invoked when the timeline
        /// hyperlink is clicked. The host typically opens its account-deeplink flow.</param>
        /// <param name="owner">
        /// The host window the dialog should centre over (e.g the Word UI passes its
        /// <c>IWin32Window</c>). Null centres on the screen.
        /// </param>
        /// <param name="errorMessage">
        /// Optional detail to show when <paramref name="success"/> is false.
        /// </param>
        public static void ShowSnapshotStatusDialog(
            bool success,
            Func<Task> onTimelineLinkClicked = null,
            IWin32Window owner = null,
            string errorMessage = null)
        {
            // Blocks until the user closes the window; the callback is not awaited past the
            // window's lifetime.
            SnapshotStatusWindow.ShowModal(success, onTimelineLinkClicked, owner, errorMessage);
        }
    }
}
