/*
 * Exports the application's log folder as a zip archive chosen by the user. The window opens
 * modally through ShowModal and prefills a default path on the desktop; the save button stays
 * enabled only while the path box is non-empty. On save, the log directory tree is copied into a
 * temporary folder, zipped to the chosen path, and the temporary folder is deleted, then Explorer
 * opens with the archive selected. Export failures are logged and shown in an error dialog, and
 * the wait cursor is cleared either way.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

using WinForm = System.Windows.Forms;
using System.Windows;
using BrataTo.Controls;
using BrataTo.Common.Debugging;
using BrataTo.Common.Properties;
using BrataTo.Core;
using System.Windows.Input;

namespace BrataTo.Common.Controls
{
    /// <summary>
    /// Interaction logic for LogFileWindow.xaml
    /// </summary>
    internal sealed partial class LogFileWindow : Window
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(LogFileWindow));
        /// <summary>
        /// Built on each call, so the file name carries the date of the day it runs, in yyyy-MM-dd
        /// form after the resource prefix.
        /// </summary>
        private static string DefaultPath() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"{BrataTo.Common.Properties.Resources.BrataTo_LogFiles}{DateTime.Today:yyyy-MM-dd}.zip");
        private static readonly string FILE_FILTER = BrataTo.Common.Properties.Resources.ZipFilesAllFiles;


        private readonly string _logFileDirectory = LoggingConfig.LogFileDirectory;
        /// <summary>
        /// Shared by the copy, zip and remove steps, so all three work on the same folder.
        /// </summary>
        private readonly string _tempDirectory = Path.Combine(Path.GetTempPath(), "logTemp\\");
 
        
        private LogFileWindow()
        {
            InitializeComponent();
            // Prefilling a non-empty path means the save button starts enabled.
            txtFilename.Text = DefaultPath();
        }

        private void TxtFilename_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Guards against the handler running before btnSave has been created.
            if (btnSave != null)
            {
                btnSave.IsEnabled = txtFilename.Text.Length > 0;
            }
        }

        private void BtnFileChooser_Click(object sender, RoutedEventArgs e)
        {
            GlobalSyncContext.EnsureContext();
            try
            {
                var dialog = new SaveFileDialog
                {
                    FileName = Path.GetFileName(DefaultPath()),
                    Filter = FILE_FILTER,
                    Title = FormResources.LogFileDialog_SaveDialogTitle,
                    OverwritePrompt = false
                };
                if (dialog.ShowDialog() == true)
                {
                    GlobalSyncContext.EnsureContext();
                    txtFilename.Text = dialog.FileName;
                }

            }
            catch (Exception ex)
            {
                ex.HandleUnknownException(_logger, nameof(BtnFileChooser_Click));
            }
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            GlobalSyncContext.EnsureContext();
            
            Directory.CreateDirectory(_tempDirectory);

            try
            {
                string fileDirectory = txtFilename.Text;
                // Despite its name, this holds the full path of the target zip file.
                if (File.Exists(fileDirectory))
                {
                    // A null result, such as a dismissed dialog, counts as No.
                    if (!QvsMessageDialog.ShowWarningYesNoDialog(string.Format(FormResources.LogFileDialog_FileExists, fileDirectory), FormResources.LogFileDialog_Title, false, owner: HostWindowProvider.AsOwner(this)).GetValueOrDefault())
                    {
                       // no selected to replacing existing file, nothing to next step
                        return;
                    }
                    else
                    {
                        // ZipFile.CreateFromDirectory fails if the destination file already
                        // exists, so it is removed first.
                        File.Delete(fileDirectory);
                    }
                }

                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    // If copying or zipping throws, RemoveTempDirectory is skipped and the error
                    // is logged and shown below.
                    CopyLogFilesToTempDirectory(); 
                    ZipFile.CreateFromDirectory(_tempDirectory, fileDirectory);
                    RemoveTempDirectory();

                    QvsMessageDialog.ShowSuccessDialog(FormResources.LogFileDialog_Saved, FormResources.LogFileDialog_Title, owner: HostWindowProvider.AsOwner(this));
                    // Quoting the path keeps paths with spaces intact in the /select argument.
                    System.Diagnostics.Process.Start("explorer.exe", "/select," + "\"" + fileDirectory + "\"");
                }
                catch (Exception ex)
                {
                    _logger.Error("An error occurred while exporting log files", ex);
                    QvsMessageDialog.ShowErrorDialog(FormResources.LogFileDialog_SaveFail, FormResources.LogFileDialog_Title, owner: HostWindowProvider.AsOwner(this));
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }
            catch (Exception ex)
            {
                ex.HandleUnknownException(_logger, nameof(BtnSave_Click));
            }
        }

        private void CopyLogFilesToTempDirectory()
        {
            foreach (string dirPath in Directory.GetDirectories(_logFileDirectory, "*", SearchOption.AllDirectories))
            {
                // Recreates the subfolder structure by replacing the log directory part of each
                // path with the temporary directory.
                Directory.CreateDirectory(dirPath.Replace(_logFileDirectory, _tempDirectory));
            }

            //Copy all the files & Replaces any files with the same name
            foreach (string path in Directory.GetFiles(_logFileDirectory, "*.*", SearchOption.AllDirectories))
            {
                // Overwrite is true, so copies left in the temporary folder from an earlier run
                // are replaced instead of causing an error.
                File.Copy(path, path.Replace(_logFileDirectory, _tempDirectory), true);
            }
        }

        private void RemoveTempDirectory()
        {
            // Deletes the top-level files, then the recursive delete removes subfolders and
            // everything left.
            Directory.GetFiles(_tempDirectory).ToList().ForEach(File.Delete);
            Directory.Delete(_tempDirectory, recursive: true);
        }

        internal static void ShowModal(WinForm.IWin32Window? owner = null)
        {
            // The constructor is private, so this method is the only way to open the window.
            var window = new LogFileWindow();
            HostWindowProvider.CenterOnHost(window, owner);
            window.ShowDialog();
        }

    }
}
