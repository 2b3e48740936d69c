/*
 * Runs an auto-find pass synchronously on the UI thread behind a modal progress window. The
 * constructor switches the document view into marking state. Once the window has rendered,
 * Window_ContentRendered calls the finder with UpdateProgress as its callback and this window's
 * cancellation token. Each progress report pumps the dispatcher through DoEvents, which lets the
 * window repaint and a Cancel click run while the finder is still busy. The outcome becomes
 * DialogResult: true on completion, false on cancellation and null on any other error, after which
 * the view state is restored and the window closes.
 */
using log4net;
using Microsoft.Office.Interop.Word;
using BrataTo.Common;
using BrataTo.Common.Debugging;
using BrataTo.Core;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace BrataTo.Word.RequirementMarking.Finder
{
    internal sealed partial class AutoFindProgressWindow : System.Windows.Window
    {
        /// <summary>
        /// Paragraph count at or above which the longer description is shown: 5000 paragraphs
        /// selects it, 4999 does not.
        /// </summary>
        private const int LARGE_FILE_THRESHOLD = 5000;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(AutoFindProgressWindow));

        private readonly Paragraphs _wholeDocumentParagraphs;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly AutoFinder _autoFinder;
        private readonly AutoFindProgressViewModel _viewModel;
        private readonly DocumentViewService _viewService;

        internal AutoFindProgressWindow(
            Microsoft.Office.Tools.Word.Document document,
            IReadOnlyList<WordRequirementBinding> currentRequirements,
            AutoFinder autoFinder,
            DocumentViewService viewService)
        {
            _document = document ?? throw new ArgumentNullException(nameof(document));
            _currentRequirements = currentRequirements ?? throw new ArgumentNullException(nameof(currentRequirements));
            _autoFinder = autoFinder ?? throw new ArgumentNullException(nameof(autoFinder));
            _viewService = viewService ?? throw new ArgumentNullException(nameof(viewService));

            // Turn off editing features during auto-find.
            _viewService.SetToMarkingViewState();

            _wholeDocumentParagraphs = _document.Paragraphs;
            _cancellationTokenSource = new CancellationTokenSource();
            _viewModel = new AutoFindProgressViewModel();

            InitializeComponent();

            this.DataContext = _viewModel;
        }

        /// <summary>
        /// The work starts here rather than in the constructor, so the window is already visible
        /// before the blocking find begins.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                _viewModel.Descrption = (_wholeDocumentParagraphs.Count >= LARGE_FILE_THRESHOLD)
                    ? Properties.Resources.AutoFindProgressLongDescription
                    : Properties.Resources.AutoFinderProgressShortDescription;

                _autoFinder.FindRequirements(_currentRequirements, UpdateProgress, _cancellationTokenSource.Token);
                DialogResult = true;
            }
            catch (OperationCanceledException)
            {
                DialogResult = false;
            }
            catch (Exception ex)
            {
                DialogResult = null;
                ex.HandleUnknownException(_logger, nameof(Window_ContentRendered));
            }
            finally
            {
                // This is in finally so the view returns to its prior state whether the find
                // succeeded, was cancelled or threw.
                _viewService.RestoreViewState();
                Close();
            }
        }

        private void UpdateProgress(int progress, string message)
        {
            // Reports above 100 are clamped, e.g. 105 shows as 100; lower values pass through
            // unchanged.
            _viewModel.ProgressPercent = progress < 100 ? progress : 100;
            if (message != null)
            {
                _viewModel.ProgressMessage = message;
            }
            DoEvents();
        }

        /// <summary>
        /// Pushes a nested dispatcher frame that processes input and rendering queued above
        /// Background priority. The frame ends when the queued Background callback clears Continue.
        /// </summary>
        private static void DoEvents()
        {
            var disp = Dispatcher.CurrentDispatcher;
            var frame = new DispatcherFrame(false);
            disp.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate (object f)
            {
                ((DispatcherFrame)f).Continue = false;

                return null;
            }), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Runs inside the nested frame pumped by DoEvents, so the click is handled while
        /// FindRequirements is still on the stack; it only signals the token passed to the finder.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            GlobalSyncContext.EnsureContext();

            try
            {
                _cancellationTokenSource.Cancel();
            }
            catch (Exception ex)
            {
                ex.HandleUnknownException(_logger, "BtnCancel_Click");
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            _cancellationTokenSource.Dispose();
            base.OnClosed(e);
        }
    }
}
