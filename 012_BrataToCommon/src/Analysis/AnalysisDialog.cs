using System;
using System.Windows.Forms;

namespace BrataTo.Common.Analysis
{
    /// <summary>
    /// Runs the analyses of one AnalysisBackgroundWorker in the modal progress window
    /// (AnalysisWindow) and hands back the worker's results.
    /// </summary>
    public class AnalysisDialog
    {
        private readonly AnalysisBackgroundWorker _analysisBackgroundWorker;

        public AnalysisDialog(AnalysisBackgroundWorker analysisBackgroundWorker)
        {
            _analysisBackgroundWorker = analysisBackgroundWorker ?? throw new ArgumentNullException(nameof(analysisBackgroundWorker));
        }

        /// <summary>
        /// Blocks until every analysis has finished (true) or the window was closed (false).
        /// The owner is the host window to centre on; null centres on the screen.
        /// </summary>
        public bool? ShowModal(IWin32Window owner)
        {
            var window = new AnalysisWindow(_analysisBackgroundWorker);
            BrataTo.Controls.HostWindowProvider.CenterOnHost(window, owner);
            return window.ShowDialog();
        }

        public AnalysisResults GetAnalysisResults()
        {
            return _analysisBackgroundWorker.GetAnalysisResults();
        }
    }
}
