/*
 * Tracks which marked requirement is selected in one Excel window and lets callers select or
 * rewrite a requirement by ID. The constructor subscribes to the workbook's SheetSelectionChange
 * event, and Dispose unsubscribes. On each change in this window, the first binding found in the
 * changed range becomes the selection and SelectionChanged is raised. SelectRequirement and
 * ReplaceText look bindings up by ID through the shared NameBindingManager. ReplaceText writes the
 * bound range and then commits the edit with FlushCurrentEdit.
 */
using log4net;
using Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using BrataTo.Common.RequirementMarking;
using BrataTo.Excel.Utils;
using System;
using System.Linq;
using BrataTo.Analysis;
using System.Windows.Forms;

namespace BrataTo.Excel.NamedRanges
{
    internal sealed class ExcelSelectionProvider : IRequirementSelectionProvider, IRequirementTextReplacer, IDisposable
    {

        public Requirement Selection => _selection;
        public Requirement LastSelection => _lastSelection;

        public event EventHandler<Requirement> SelectionChanged;

        private readonly Window _window;
        private readonly Workbook _workbook;
        private readonly NameBindingManager _bindingManager;
        private Requirement _selection;
        /// <summary>
        /// Usually set together with _selection, but ReplaceText updates only _selection, so the
        /// two can differ afterwards.
        /// </summary>
        private Requirement _lastSelection;
        private bool _disposedValue;

        public ExcelSelectionProvider(Window window, Workbook workbook, NameBindingManager bindingManager)
        {
            _window = window ?? throw new ArgumentNullException(nameof(window));
            _workbook = workbook ?? throw new ArgumentNullException(nameof(workbook));
            _bindingManager = bindingManager ?? throw new ArgumentNullException(nameof(bindingManager));
            _workbook.SheetSelectionChange += Workbook_SheetSelectionChange;
        }

        public void Dispose()
        {
            // Makes Dispose idempotent, so the handler is removed only on the first call.
            if (_disposedValue)
                return;
            _disposedValue = true;
            _workbook.SheetSelectionChange -= Workbook_SheetSelectionChange;
        }

        private void Workbook_SheetSelectionChange(object sheet, Range targetRange)
        {
            try
            {
                var changedSheet = (Worksheet)_window.ActiveSheet;
                var changedSelected = (Worksheet)sheet;
                // The workbook event fires for selections in any window on this workbook.
                // Comparing Hwnd limits handling to this provider's window, and nothing is done
                // while there are no subscribers.
                if (_workbook.Application.ActiveWindow.Hwnd == _window.Hwnd && SelectionChanged != null)
                {
                    // Just take the first marked range.
                    var foundBindings = _bindingManager.GetBindingsInRange(targetRange);
                    var binding = foundBindings.FirstOrDefault();
                    // Selecting an unmarked range keeps the previous Selection and raises no
                    // event.
                    if (binding == null)
                        return;

                    _lastSelection = _selection = binding.Requirement;
                    SelectionChanged(this, binding.Requirement);
                }
            }
            catch (Exception ex)
            {
                // Logged rather than thrown back into Excel's event call.
                _logger.Error("Error on selection change", ex);
            }
        }


        /// <summary>
        /// Cleans up lingering edit state to ensure the selection acts correctly.
        /// </summary>
        public void FlushCurrentEdit()
        {
            // Lock-key state is captured before and restored after the keystroke so the lock keys
            // are left as they were. DoEvents then lets the Ctrl+Enter commit be processed before
            // the caller continues.
            Utils.ExcelUtils.LockKeyState state = Utils.ExcelUtils.GetLockKeysState();
            Globals.ThisAddIn.Application.SendKeys("^{ENTER}", true);
            Utils.ExcelUtils.RestoreLockKeysState(state);
            System.Windows.Forms.Application.DoEvents();
        }

        public void SelectRequirement(string id)
        {
            NameBinding binding = _bindingManager[id];
            // An unknown ID changes neither the selection nor the active sheet.
            if (binding != null)
            {
                _selection = _lastSelection = binding.Requirement;
                var rng = binding.NamedRange.RefersToRange;
                // Excel cannot Select a range on a sheet that is not active, so the owning sheet
                // is activated first.
                if (_window.ActiveSheet.Index != rng.Worksheet.Index)
                {
                    rng.Worksheet.Activate();
                }
                rng.Select();
            }
        }

        public void ReplaceText(string id, string text)
        {
            // Null text is rejected, but an empty string is accepted and written, which clears the
            // range.
            if (string.IsNullOrEmpty(id) || text == null)
            {
                _logger.Warn($"Invalid parameters for ReplaceRequirementText: id={id}, newText={(text == null ? "null" : "provided")}");
                return;
            }

            try
            {
                NameBinding binding = _bindingManager[id];
                if (binding == null)
                {
                    _logger.Warn($"No requirement found with ID: {id}");
                    return;
                }
                // Set before any range access, so Selection moves to this requirement even if a
                // later step fails. LastSelection is not touched.
                _selection = binding.Requirement;

                var titleName = binding.NamedRange;

                if (titleName == null)
                {
                    _logger.Warn($"No named range found for requirement: {id}");
                    return;
                }

                var oldText = binding.Requirement.FullText;

                try
                {
                    Range titleRange = titleName.RefersToRange;
                    if (titleRange == null)
                    {
                        _logger.Warn($"No range found for requirement: {id}");
                        return;
                    }

                    // Assigning a scalar to Value2 puts the same text into every cell of the
                    // range.
                    titleRange.Value2 = text;
                    FlushCurrentEdit();


                    _logger.Info($"Successfully replaced text in requirement: {id}");
                }

                catch (Exception ex)
                {
                    // Catches failures in reading or writing the range. The outer handler covers
                    // the lookup. Both only log, so the caller gets no failure signal.
                    _logger.Error($"Failed to update Excel range text for requirement {id}", ex);
                }

            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to replace text in requirement {id}", ex);
            }


        }


        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ExcelSelectionProvider));


    }
}
