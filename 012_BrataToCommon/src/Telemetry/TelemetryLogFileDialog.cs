/*
 * Lets the user choose a destination file, then runs a caller-supplied packaging callback that
 * writes telemetry logs to it. The public Show forwards to TelemetryLogFileWindow.ShowModal, which
 * places the modal window against an optional WinForms owner and blocks until it closes. The
 * filename box starts at a dated Desktop path, and the chooser only replaces that text. Save
 * confirms any overwrite, deletes the old file, runs the callback under a wait cursor, and then
 * either reports success and reveals the file in Explorer or reports failure.
 */
using BrataTo.Common.Debugging;
using BrataTo.Common.Properties;
using BrataTo.Controls;
using BrataTo.Core;
using log4net;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace BrataTo.Common.Telemetry
{
    public static class TelemetryLogFileDialog
    {
        public static void Show(Action<string> packageTelemetry, System.Windows.Forms.IWin32Window owner = null)
        {
            TelemetryLogFileWindow.ShowModal(packageTelemetry, owner);
        }
    }

    /// <summary>
    /// WPF modal that prompts for a destination .seldeno file and collects telemetry log files.
    /// </summary>
    internal sealed partial class TelemetryLogFileWindow : Window
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TelemetryLogFileWindow));

        /// <summary>
        /// Read once when the type is initialised and passed as the SaveFileDialog Filter, so the
        /// resource must use the standard "description|pattern" filter format.
        /// </summary>
        private static readonly string FILE_FILTER = BrataTo.Common.Properties.Resources.SELDENOFilesAllFiles;

        /// <summary>
        /// Receives the full target path and is invoked only from BtnSave_Click, after any existing
        /// file at that path has been deleted.
        /// </summary>
        private readonly Action<string> _packageTelemetry;

        /// <summary>
        /// Desktop path plus today's date, e.g. a prefix followed by 2024-05-01.seldeno;
        /// recomputed on each call so the date stays current.
        /// </summary>
        private static string DefaultPath()
        {
            return System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                $"{BrataTo.Common.Properties.Resources.BrataTo_TelemetryFiles}{DateTime.Today:yyyy-MM-dd}.seldeno");
        }

        private TelemetryLogFileWindow(Action<string> packageTelemetry)
        {
            // InitializeComponent runs first so txtFilename exists. Setting Text afterwards raises
            // TextChanged, which enables Save because the default path is never empty.
            InitializeComponent();
            _packageTelemetry = packageTelemetry;
            this.txtFilename.Text = DefaultPath();
        }

        private void TxtFilename_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Guards against TextChanged arriving before btnSave has been assigned, for example
            // while InitializeComponent is still building the element tree.
            if (this.btnSave != null)
            {
                // Only an empty box disables Save. Whitespace or an unusable path still enables
                // it, and BtnSave_Click's catch blocks deal with whatever then fails.
                this.btnSave.IsEnabled = this.txtFilename.Text.Length > 0;
            }
        }

        private void BtnFileChooser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // OverwritePrompt is off because BtnSave_Click asks about overwriting itself. The
                // suggested name is only the file part of DefaultPath, dated when the button is
                // clicked.
                SaveFileDialog fileChooser = new SaveFileDialog()
                {
                    FileName = System.IO.Path.GetFileName(DefaultPath()),
                    Filter = FILE_FILTER,
                    Title = FormResources.LogFileDialog_SaveDialogTitle,
                    OverwritePrompt = false
                };

                // ShowDialog returns a nullable bool, and both null and false (cancel) leave the
                // textbox unchanged.
                if (fileChooser.ShowDialog().GetValueOrDefault())
                {
                    BrataTo.Core.GlobalSyncContext.EnsureContext();
                    this.txtFilename.Text = fileChooser.FileName;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(BtnFileChooser_Click));
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string filename = this.txtFilename.Text;

                // An existing file leads to a Yes/No warning, and a null result is treated as No.
                if (File.Exists(filename))
                {
                    if (!QvsMessageDialog.ShowWarningYesNoDialog(
                        string.Format(FormResources.LogFileDialog_FileExists, filename),
                        FormResources.LogFileDialog_Title,
                        false,
                        HostWindowProvider.AsOwner(this)).GetValueOrDefault())
                    {
                        return; // Don't overwrite existing file
                    }
                    // The old file is removed before packaging, so the callback always starts with
                    // no file at that path.
                    File.Delete(filename);
                }

                // The wait cursor is set for the whole application while the callback runs
                // synchronously on the UI thread. The finally below always clears it, even if a
                // dialog in this block throws.
                Mouse.OverrideCursor = Cursors.Wait;

                try
                {
                    // Any exception from the callback, the success dialog or starting Explorer
                    // ends in the catch below, which logs it and shows the save-failure dialog.
                    _packageTelemetry(filename);
                    QvsMessageDialog.ShowSuccessDialog(
                        FormResources.TelemetryLogFileDialog_Saved,
                        FormResources.TelemtryLogFileDialog_Title,
                        QvsMessageDialog.Buttons.OK,
                        HostWindowProvider.AsOwner(this));
                    // explorer.exe with /select,"path" opens the containing folder with the file
                    // highlighted, and the quotes keep paths with spaces intact.
                    Process.Start("explorer.exe", "/select,\"" + filename + "\"");
                }
                catch (Exception ex)
                {
                    _logger.Error("An error occurred while exporting telemetry log files", ex);
                    QvsMessageDialog.ShowErrorDialog(
                        FormResources.TelemetryLogFileDialog_SaveFail,
                        FormResources.TelemtryLogFileDialog_Title,
                        QvsMessageDialog.Buttons.OK,
                        false,
                        HostWindowProvider.AsOwner(this));
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }
            catch (Exception ex)
            {
                // Handles failures outside the inner try, such as File.Exists, the overwrite
                // prompt or File.Delete.
                DebugHelper.HandleUnknownException(ex, _logger, nameof(BtnSave_Click));
            }
        }

        /// <summary>
        /// The callback is stored on the window and runs only if Save is clicked before the dialog
        /// closes.
        /// </summary>
        internal static void ShowModal(Action<string> packageTelemetry, System.Windows.Forms.IWin32Window owner = null)
        {
            TelemetryLogFileWindow window = new TelemetryLogFileWindow(packageTelemetry);
            HostWindowProvider.CenterOnHost(window, owner);
            window.ShowDialog();
        }
    }
}
