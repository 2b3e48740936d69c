/*
 * Modal WPF window where the user picks Excel or DOORS format and a target path, then exports the
 * document's marked requirements. Choosing a format radio button resets the path to that format's
 * desktop default. The export click confirms any overwrite, gathers content controls whose tag
 * marks them as requirements, turns each into text and passes the list to the chosen
 * IRequirementExporter. Outcomes are reported through message dialogs, and a successful export is
 * recorded in telemetry with its count and exporter type.
 */
using Microsoft.Office.Tools.Word;
using Microsoft.Win32;
using BrataTo.Common.Debugging;
using BrataTo.Common.Extensions;
using BrataTo.Common.Telemetry;
using BrataTo.Controls;
using BrataTo.Core;
using BrataTo.Word.ContentControls;
using Microsoft.Office.Interop.Word;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;
using Window = System.Windows.Window;
using Document = Microsoft.Office.Tools.Word.Document;
using ContentControl = Microsoft.Office.Interop.Word.ContentControl;
using log4net;

namespace BrataTo.Word.Exporter
{
    /// <summary>
    /// Interaction logic for ExportWindow.xaml
    /// </summary>
    internal sealed partial class ExportWindow : Window {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ExportWindow));

        private const string FILE_FILTER = "CSV files|*.csv|All Files|*.*";
        private const string EXCEL_FILENAME_SUFFIX = "Excel";
        private const string DOORS_FILENAME_SUFFIX = "DOORS";

        private readonly string _defaultExcelFilename;
        private readonly string _defaultDOORSFilename;
        private readonly ITelemetryClient _telemetryClient;

        internal ExportWindow(Document doc) {
            this._telemetryClient = new TelemetryClient();
            this._doc = doc;
            // Both defaults are built once here from the desktop folder, a backslash, doc.Name
            // passed through SubstringBeforeLast("."), and a fixed "_Excel.csv" or "_DOORS.csv"
            // ending.
            this._defaultExcelFilename = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + "\\" +
                                         doc.Name.SubstringBeforeLast(".") +
                                         "_Excel.csv";
            this._defaultDOORSFilename = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + "\\" +
                                         doc.Name.SubstringBeforeLast(".") +
                                         "_DOORS.csv";
            this.InitializeComponent();
            // Excel is the initial path. It is set after InitializeComponent because txtFilename
            // is only assigned from then on.
            this.txtFilename.Text = _defaultExcelFilename;
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e) {
            GlobalSyncContext.EnsureContext();

            try {
                var filename = txtFilename.Text;
                // The existing-file check is made here, since the save dialog has OverwritePrompt
                // off. Any answer other than true, including null, stops the export before
                // anything is written.
                if (System.IO.File.Exists(filename)) {
                    var result = QvsMessageDialog.ShowWarningYesNoDialog($"{filename} already exists, do you want to replace it?", "Export", false, this.AsOwner());
                    if (result != true) {
                        return;
                    }
                }

                // Failures in writing are logged and shown as a file error here. Anything thrown
                // elsewhere in the handler reaches the outer catch and DebugHelper.
                try {
                    // DOORS is used whenever rdoExcel is unchecked or its state is null.
                    if (rdoExcel.IsChecked.GetValueOrDefault())
                        ExportRequirements(new ExcelExporter());
                    else
                        ExportRequirements(new DoorsExporter());
                }
                catch (Exception ex) {
                    _logger.Error("Error occurred while writing export file", ex);
                    QvsMessageDialog.ShowErrorDialog($"Unable to write to file {filename}", "Export Error", owner: this.AsOwner());
                }
            }
            catch (Exception exc) {
                DebugHelper.HandleUnknownException(exc, _logger);
            }
        }

        private void ExportRequirements(IRequirementExporter exporter) {
            // The list is built once as an array, so the Any check, the written file and the
            // telemetry count all see the same items.
            var requirements = GetRequirementsFromDoc(_doc);
            // Controls that yield no text are left out, so they count toward neither Any nor the
            // exported count.
            if (requirements.Any()) {
                // Exceptions from the exporter propagate to BtnExport_Click, so neither the
                // success dialog nor telemetry run when writing fails.
                exporter.ExportRequirementsToFile(requirements, txtFilename.Text);
                QvsMessageDialog.ShowSuccessDialog("Export file created successfully.", "Export", owner: this.AsOwner());
                TrackExportTelemetry(exporter, requirements.Count.ToString());
            } else
                QvsMessageDialog.ShowErrorDialog("Nothing to export: no requirements have been marked by BrataTo", "Export Error", owner: this.AsOwner());
        }

        private static System.Collections.Generic.IReadOnlyList<string> GetRequirementsFromDoc(Document doc) {
            // Order follows the document's ContentControls collection. Controls whose extraction
            // fails or yields blank text come back as null and are dropped.
            return doc.ContentControls.Cast<ContentControl>()
                .Where(c => ContentControlType.IsMarkedRequirement(c.Tag)).Select(RequirementControlTextExtractor.Extract).Where(t => t != null)
                .ToArray();
        }

        private void BtnFileChooser_Click(object sender, RoutedEventArgs e) {
            GlobalSyncContext.EnsureContext();
            try {
                // The dialog starts with only the file-name part of the current path. The chosen
                // full path replaces the text box value only when the user confirms.
                var dlg = new SaveFileDialog {
                    FileName = System.IO.Path.GetFileName(txtFilename.Text),
                    Filter = FILE_FILTER,
                    Title = "Select Location",
                    OverwritePrompt = false
                };

                if (dlg.ShowDialog().GetValueOrDefault()) {
                    GlobalSyncContext.EnsureContext();
                    txtFilename.Text = dlg.FileName;
                }
            }
            catch (Exception exc) {
                DebugHelper.HandleUnknownException(exc, _logger);
            }
        }

        private void TxtFilename_TextChanged(object sender, TextChangedEventArgs e) {
            if (btnExport != null) // initial text changed event before button is initialized
                btnExport.IsEnabled = txtFilename.Text.Length > 0;
        }

        private void RdoExcel_Checked(object sender, RoutedEventArgs e) {
            // The guard covers Checked events raised while InitializeComponent is still building
            // the window. Switching format discards any path the user typed.
            if (txtFilename != null) {
                txtFilename.Text = _defaultExcelFilename;
            }
        }

        private void RdoDoors_Checked(object sender, RoutedEventArgs e) {
            if (txtFilename != null) {
                txtFilename.Text = _defaultDOORSFilename;
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes the window and ends the ShowDialog call in
            // ExportDialog.Show.
            this.DialogResult = false;
        }

        private void TrackExportTelemetry(IRequirementExporter exporter, string requirementsCount) {
            var properties = new System.Collections.Generic.Dictionary<string, string>();
            properties.Add("RequirementExportCount", requirementsCount);
            // Records the full type name, e.g. "BrataTo.Word.Exporter.DoorsExporter".
            properties.Add("Exporter", exporter.GetType().ToString());
            _telemetryClient.Track(TelemetryClient.TelemetryEvent.Action, "ExportRequirements", properties);
        }
    }
}
