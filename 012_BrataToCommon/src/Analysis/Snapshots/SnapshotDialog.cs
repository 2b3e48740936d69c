using System.Windows.Forms;
using BrataTo.Controls;

namespace BrataTo.Common.Analysis.Snapshots
{
    /// <summary>
    /// Prompt asking whether to create a snapshot after an analysis. Shown by the Word UI
    /// after a successful report generation; reusable by other hosts (e.g. keyboard-shortcut
    /// snapshot) so the prompt behaviour stays consistent.
    /// </summary>
    public static class SnapshotDialog
    {
        /// <summary>
        /// Shows the "create a snapshot?" question.
        /// </summary>
        /// <param name="owner">
        /// The host window the dialog should centre over. The Word UI passes its
        /// <c>IWin32Window</c> (the Word add-in window); other hosts pass theirs, or null
        /// to centre on the screen.
        /// </param>
        /// <returns>
        /// True when the user chose to create a snapshot, false when they skipped,
        /// null when the dialog was closed without choosing.
        /// </returns>
        public static bool? ShowSnapshotDialog(IWin32Window owner = null)
        {
            // Button one maps to true (create) and button two to false (skip); closing without
            // choosing yields null, which callers must treat apart from false.
            return QvsMessageDialog.ShowQuestionDialog(
                headerText: "Creating a snapshot will save this analysis to a timeline on QRAcloud for tracking progress.",
                title: "Create Snapshot | BrataTo",
                showQuestionIcon: true,
                mainText: "Report generated. Would you like to create a Snapshot as well?",
                resultButtonOneText: BrataTo.Common.Properties.Resources.CreateSnapshot,
                resultButtonTwoText: BrataTo.Common.Properties.Resources.Skip,
                owner: owner);
        }
    }
}
