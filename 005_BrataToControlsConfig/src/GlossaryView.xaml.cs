/*
 * Code-behind for a glossary grid. Its routed command handlers open modal dialogs to add, edit or
 * remove terms, and they drive CSV import and template download through GlossaryCsvReaderWriter.
 * Import runs in this order: confirm dialog, file picker, a background CSV read, optional
 * duplicate resolution, then OverWriteGlossary on the view model. Every handler works on the
 * GlossaryEntityModel held in DataContext and hands it to the dialogs it opens. The view
 * subscribes to that model's events when the DataContext changes, and import failures are sorted
 * by exception type into GlossaryErrorBase messages and logged.
 */
using CsvHelper;
using log4net;
using Microsoft.Win32;
using BrataTo.Controls.Config.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrataTo.Controls.Config
{
    /// <summary>
    /// Interaction logic for GlossaryView.xaml
    /// </summary>
    public partial class GlossaryView : UserControl
    {
        /// <summary>
        /// Shared logger; only the template command handler and the import paths write to it.
        /// </summary>
        private ILog _logger = LogManager.GetLogger(typeof(GlossaryView));

        /// <summary>
        /// Static routed commands; every one except DownloadTemplateCommand has a matching
        /// CanExecute handler below, and DownloadTemplateCommand has only an Execute handler.
        /// </summary>
        public static readonly RoutedCommand OpenTermEditorAddCommand = new RoutedCommand();
        public static readonly RoutedCommand OpenTermEditorEditCommand = new RoutedCommand();
        public static readonly RoutedCommand RemoveGlossaryPhraseCommand = new RoutedCommand();
        public static readonly RoutedCommand OpenImportConfirmDialogCommand = new RoutedCommand();
        public static readonly RoutedCommand ImportCommand = new RoutedCommand();
        public static readonly RoutedCommand DownloadTemplateCommand = new RoutedCommand();

        public GlossaryView()
        {
            InitializeComponent();
        }

        private void OpenTermEditorAddCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext is GlossaryEntityModel model)
            {
                GlossaryTermEditDialog dialog = new GlossaryTermEditDialog();
                dialog.Owner = Window.GetWindow(this);
                dialog.DataContext = DataContext;
                // The grid is touched only when the dialog returns true; cancelling leaves scroll
                // position and focus alone.
                if (dialog.ShowDialog() == true)
                {
                    // UpdateLayout lets the grid take in the change before ScrollIntoView, and
                    // scrolling first gives ContainerFromItem a row to return even when rows are
                    // virtualized.
                    GlossaryDataGrid.UpdateLayout();
                    GlossaryDataGrid.ScrollIntoView(model.SelectedGlossaryTerm);

                    DataGridRow o = (DataGridRow)GlossaryDataGrid.ItemContainerGenerator.ContainerFromItem(model.SelectedGlossaryTerm);
                    // The direct cast and call expect a row container for the term the view model
                    // reports as selected.
                    o.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }

        private void RemoveGlossaryPhraseCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Removal is enabled only while a row is selected, and the Executed handler checks the
            // selection again.
            e.CanExecute = GlossaryDataGrid.SelectedItem != null;
        }

        private void RemoveGlossaryPhraseCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext is GlossaryEntityModel model && GlossaryDataGrid.SelectedItem != null)
            {
                // The cast assumes every grid item is a GlossaryResourceModel.
                var selectedPhrase = (GlossaryResourceModel)GlossaryDataGrid.SelectedItem;
                model.RemoveGlossaryPhrase(selectedPhrase);
            }
        }

        private void OpenTermEditorAddCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenTermEditorEditCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext is GlossaryEntityModel model && GlossaryDataGrid.SelectedItem != null)
            {
                // The selected term is given to the dialog's constructor while the whole view
                // model stays its DataContext; the dialog result is not used here.
                GlossaryTermEditDialog dialog = new GlossaryTermEditDialog((GlossaryResourceModel)GlossaryDataGrid.SelectedItem);
                dialog.Owner = Window.GetWindow(this);
                dialog.DataContext = DataContext;
                dialog.ShowDialog();
            }
        }

        private void OpenTermEditorEditCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = GlossaryDataGrid.SelectedItem != null;
        }

        private void OpenImportConfirmDialogCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenImportConfirmDialogCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext is GlossaryEntityModel model)
            {
                GlossaryImportConfirmDialog glossaryImportConfirmDialog = new GlossaryImportConfirmDialog(model);

                // The static call shows the confirmation and returns the user's choice; each
                // branch below ends the handler.
                var result = GlossaryImportConfirmDialog.ShowGlossaryImportConfirm(model, Window.GetWindow(this));

                if (result == ImportConfirmResult.Cancel)
                {
                    glossaryImportConfirmDialog.Close();
                    return;
                }
                else if (result == ImportConfirmResult.ProceedWithoutExport)
                {
                    glossaryImportConfirmDialog.Close();
                    // Runs the import flow directly; null sender and args are fine because
                    // ImportCommand_Executed never reads them.
                    ImportCommand_Executed(null, null);
                    return;
                }
                else if (result == ImportConfirmResult.Export)
                {
                    glossaryImportConfirmDialog.Close();
                    // Export runs the view model's ExportCommand and does not start the import
                    // afterwards.
                    model.ExportCommand.Execute(model);
                    return;
                }
            }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Event hooks are attached only when the new DataContext is a GlossaryEntityModel;
            // other values attach nothing.
            if (DataContext is GlossaryEntityModel model)
            {
                model.DuplicatesFound += OpenDuplicateResolverView;
                model.GlossaryTemplateRequested += DownloadTemplate;
            }
        }

        private void OpenDuplicateResolverView(object sender, EventArgs e)
        {
            if (DataContext is GlossaryEntityModel model)
            {
                // The resolver edits the same view model modally, centred on the owner window; its
                // dialog result is ignored here.
                var dr = new GlossaryDuplicateResolverView
                {
                    DataContext = model,
                    Owner = Window.GetWindow(this),
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                dr.ShowDialog();
            }

        }

        /// <summary>
        /// Used by the import path, where the true/false result decides whether the resolved terms
        /// are written.
        /// </summary>
        private bool OpenDuplicateResolverDialog()
        {
            var dr = new GlossaryDuplicateResolverView
            {
                DataContext = DataContext,
                Owner = Window.GetWindow(this),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            return dr.ShowDialog() == true;
        }

        /// <summary>
        /// Handles the view model's GlossaryTemplateRequested event; any exception from the dialog
        /// or the write is swallowed with nothing logged.
        /// </summary>
        private void DownloadTemplate(object sender, EventArgs e)
        {
            string fileName = "glossary_template.csv";
            try
            {
                var dialog = new SaveFileDialog
                {
                    FileName = fileName,
                    DefaultExt = ".csv",
                    Filter = "CSV Files (*.csv)|*.csv"
                };
                // The template is written only if the user confirms a path; cancelling writes
                // nothing.
                if (dialog.ShowDialog() == true)
                {
                    GlossaryCsvReaderWriter.WriteGlossaryTemplate(dialog.FileName);
                }
            }
            catch { }
        }

        /// <summary>
        /// Same save flow as DownloadTemplate, except failures are logged instead of discarded.
        /// </summary>
        public void DownloadTemplateCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            string fileName = "glossary_template.csv";
            try
            {
                var dialog = new SaveFileDialog
                {
                    FileName = fileName,
                    DefaultExt = ".csv",
                    Filter = "CSV Files (*.csv)|*.csv"
                };
                if (dialog.ShowDialog() == true)
                {
                    GlossaryCsvReaderWriter.WriteGlossaryTemplate(dialog.FileName);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to download glossary template", ex);
            }
        }

        private void ImportCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// async void because it is an event handler; the outer catch logs anything the inner
        /// handling lets escape, such as a failing file dialog.
        /// </summary>
        private async void ImportCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (DataContext is GlossaryEntityModel viewModel)
                {
                    var dialog = new OpenFileDialog();
                    dialog.Filter = "CSV Files (*.csv)|*.csv";
                    // Cancelling the picker ends the handler without showing the upload window.
                    if (dialog.ShowDialog() == true)
                    {
                        // The upload window is open for the CSV read, and every exit path below
                        // closes it.
                        UploadWindow uploadWindow = UploadWindow.ShowUploadWindow(Window.GetWindow(this));
                        string filePath = dialog.FileName;

                        try
                        {
                            IEnumerable<GlossaryResourceModel> glossaryTerms = null;
                            // Parsing runs on a thread-pool task so the UI thread stays free; the
                            // lambda assigns the result to the captured local, which is read after
                            // the await.
                            await System.Threading.Tasks.Task.Run(() => glossaryTerms = GlossaryCsvReaderWriter.ReadGlossaryCsv(filePath));
                            // True means duplicates were found; the resolver then decides what
                            // gets written.
                            if (viewModel.PopulateDuplicates(glossaryTerms))
                            {
                                // The upload window is closed before the modal resolver opens so
                                // the two do not overlap.
                                uploadWindow.Close();
                                if (OpenDuplicateResolverDialog())
                                {
                                    // Only terms left with IsRetained after resolution are passed
                                    // on; if the resolver is cancelled, the glossary is left
                                    // unchanged.
                                    glossaryTerms = glossaryTerms.ToList().Where(term => term.IsRetained);
                                    viewModel.OverWriteGlossary(glossaryTerms);
                                }
                            }
                            else
                            {
                                // With no duplicates, every parsed term is passed to
                                // OverWriteGlossary.
                                viewModel.OverWriteGlossary(glossaryTerms);
                            }
                        }
                        catch (Exception ex)
                        {
                            HandleImportError(ex, uploadWindow);
                        }
                        finally
                        {
                            // The IsLoaded check skips a window that the duplicate branch or
                            // HandleImportError has already closed.
                            if (uploadWindow != null && uploadWindow.IsLoaded)
                            {
                                uploadWindow.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to import glossary", ex);
            }
        }

        private void HandleImportError(Exception ex, UploadWindow uploadWindow)
        {
            if (uploadWindow != null && uploadWindow.IsLoaded)
            {
                uploadWindow.Close();
            }

            // Order matters: in CsvHelper, HeaderValidationException derives from
            // CsvHelperException, so the header case must be tested before the general parse case.
            if (ex is System.IO.FileFormatException)
            {
                GlossaryErrorBase.ShowError(GlossaryErrorBase.GlossaryErrorType.FileType, this, Window.GetWindow(this));
            }
            else if (ex is HeaderValidationException headerException)
            {
                List<string> validationErrors = GetInvalidHeaders(headerException);
                GlossaryErrorBase.ShowHeaderError(GlossaryErrorBase.GlossaryErrorType.Header, this, Window.GetWindow(this), validationErrors);
            }
            else if (ex is CsvHelperException)
            {
                GlossaryErrorBase.ShowError(GlossaryErrorBase.GlossaryErrorType.Parse, this, Window.GetWindow(this));
            }
            else
            {
                GlossaryErrorBase.ShowError(GlossaryErrorBase.GlossaryErrorType.General, this, Window.GetWindow(this));
            }

            _logger.Error("Failed to import glossary", ex);
        }

        internal static List<string> GetInvalidHeaders(HeaderValidationException headerException)
        {
            // The first name of each invalid header is kept and repeats are dropped; for example,
            // headers named Term, Term and Definition give a two-item list of Term and Definition.
            return new HashSet<string>(headerException.InvalidHeaders.Select(header => header.Names[0])).ToList();
        }
    }
}
