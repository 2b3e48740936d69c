/*
 * Shows a progress window that, once its content has first rendered, runs three analyses from one
 * shared background worker at the same time and closes itself when all of them end. The Cancel
 * button sets a flag and asks the worker to cancel, and that flag later picks the dialog result.
 * Each analysis wrapper ends quietly on cancellation, logs timeouts without rethrowing, and logs
 * then rethrows any other exception, which reaches the rendered handler's catch.
 */
using log4net;
using BrataTo.Core;
using BrataTo.Common.Debugging;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace BrataTo.Common.Analysis
{
    /// <summary>
    /// Window for displaying analysis progress.
    /// </summary>
    internal sealed partial class AnalysisWindow : Window
    {
        private readonly AnalysisBackgroundWorker _analysisBackgroundWorker;
        /// <summary>
        /// Set only by the Cancel button and read after all analyses end, to choose the dialog
        /// result.
        /// </summary>
        private bool _cancelRequested;
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(AnalysisWindow));

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalysisWindow"/> class.
        /// </summary>
        internal AnalysisWindow(AnalysisBackgroundWorker analysisBackgroundWorker)
        {
            _analysisBackgroundWorker = analysisBackgroundWorker ?? throw new ArgumentNullException(nameof(analysisBackgroundWorker));
            InitializeComponent();
        }

        /// <summary>
        /// This is an async void handler with no caller to receive its exceptions, so every failure
        /// is caught here.
        /// </summary>
        private async void Window_ContentRendered(object sender, System.EventArgs e)
        {
            GlobalSyncContext.EnsureContext();
            try
            {
                await RunAnalysisAsync();
            }
            catch (Exception unknownException)
            {
                DebugHelper.HandleUnknownException(unknownException, _logger, nameof(Window_ContentRendered));
            }
        }

        private async Task RunAnalysisAsync()
        {
            // If any wrapper rethrows, WhenAll still waits for the other two and then throws, so
            // the dialog result and close below are skipped.
            await Task.WhenAll(
                RunQualityAnalysisAsync(),
                RunConsistencyAnalysisAsync(),
                RunSimilarityAnalysisAsync());

            // Skipped when the window is no longer shown, for example after the user closed it,
            // because setting DialogResult then would throw.
            if (IsVisible)
            {
                // True means a normal finish; false whenever Cancel was pressed, even if every
                // analysis had already completed.
                DialogResult = !_cancelRequested;
                Close();
            }
        }

        private async Task RunQualityAnalysisAsync()
        {
            // Cancellation and timeouts do not escape, so they neither fault WhenAll nor stop the
            // window from closing.
            try
            {
                await _analysisBackgroundWorker.RunQualityAnalysisAsync();
            }
            catch (OperationCanceledException) { return; }
            catch (TimeoutException ex)
            {
                _logger.Error("Timeout during Quality analysis", ex);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception during Quality analysis", ex);
                throw;
            }
        }

        private async Task RunConsistencyAnalysisAsync()
        {
            try
            {
                await _analysisBackgroundWorker.RunConsistencyAnalysisAsync();
            }
            catch (OperationCanceledException) { return; }
            catch (TimeoutException ex)
            {
                _logger.Error("Timeout during Consistency analysis", ex);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception during Consistency analysis", ex);
                throw;
            }
        }

        private async Task RunSimilarityAnalysisAsync()
        {
            try
            {
                await _analysisBackgroundWorker.RunSimilarityAnalysisAsync();
            }
            catch (OperationCanceledException) { return; }
            catch (TimeoutException ex)
            {
                _logger.Error("Timeout during Similarity analysis", ex);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception during Similarity analysis", ex);
                throw;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            GlobalSyncContext.EnsureContext();
            try
            {
                // The flag is set before cancelling so that the analyses ending early lead to a
                // false dialog result.
                _cancelRequested = true;
                _analysisBackgroundWorker.Cancel();
            }
            catch (Exception unknownException)
            {
                DebugHelper.HandleUnknownException(unknownException, _logger, nameof(CancelButton_Click));
            }
        }
    }
}
