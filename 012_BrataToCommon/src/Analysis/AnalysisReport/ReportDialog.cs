/*
 * A fixed WinForms dialog that loads a ReportConfig into a name box and check boxes. On Save it
 * writes the choices back, asks for an output path and awaits QwlService.Report with JSON metadata
 * built from the document, the results and the config. The engine is given a fresh temporary HTML
 * path, which is deleted afterwards whether or not the report succeeded. The dialog result becomes
 * OK only after the report was written. A failure shows the exception message and leaves the
 * dialog open for another try.
 */
using log4net;
using BrataTo.Analysis;
using BrataTo.Analysis.AnalysisArtifacts;
using BrataTo.Common.BrataToDocument;
using BrataTo.Common.Licensing;
using BrataTo.Common.Model;
using BrataTo.Common.Telemetry.Cloud;
using BrataTo.Controls;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;

namespace BrataTo.Common.Analysis.AnalysisReport
{
    /// <summary>
    /// Asks which parts the report holds and where it goes, then has the engine write it through
    /// QwlService.Report: HTML, or PDF when the default browser can print one.
    /// </summary>
    public class ReportDialog : Form
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ReportDialog));

        /// <summary>
        /// camelCase turns property names such as DocumentName into documentName in the metadata
        /// JSON.
        /// </summary>
        private static readonly JsonSerializerOptions SERIALIZER_OPTIONS = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        private readonly QVSDocument _qvsDocument;
        private readonly AnalysisResults _analysisResults;
        private readonly ReportConfig _reportConfig;
        private readonly QwlService _qwlService;

        /// <summary>
        /// Shows the dialog; OK means a report was written.
        /// </summary>
        public static DialogResult ShowReportDialog(QVSDocument qvsDocument, AnalysisResults analysisResults, ReportConfig reportConfig,
            IRequirementsModel requirementsModel, QwlService qwlService, ConnectionManager connectionManager, CloudTelemetryEventBatcher telemetryBatcher)
        {
            // The using block disposes the form once ShowDialog returns, whatever the result.
            using (var dialog = new ReportDialog(qvsDocument, analysisResults, reportConfig, qwlService))
            {
                return dialog.ShowDialog();
            }
        }

        private ReportDialog(QVSDocument qvsDocument, AnalysisResults analysisResults, ReportConfig reportConfig, QwlService qwlService)
        {
            _qvsDocument = qvsDocument ?? throw new ArgumentNullException(nameof(qvsDocument));
            _analysisResults = analysisResults ?? throw new ArgumentNullException(nameof(analysisResults));
            _reportConfig = reportConfig ?? throw new ArgumentNullException(nameof(reportConfig));
            _qwlService = qwlService ?? throw new ArgumentNullException(nameof(qwlService));
            InitializeComponent();

            // A null or empty saved name falls back to the document name.
            nameTextBox.Text = string.IsNullOrEmpty(reportConfig.Name) ? qvsDocument.DocumentName : reportConfig.Name;
            includeIndividualRequirementsCheckBox.Checked = reportConfig.IncludeIndividualRequirements;
            includeScoringCheckBox.Checked = reportConfig.IncludeScoring;
            includeScoreSummaryCheckBox.Checked = reportConfig.IncludeScoreSummary;
            includeAnalysisBreakdownCheckBox.Checked = reportConfig.IncludeAnalysisBreakdown;
            includeUnitTermConsistencyCheckBox.Checked = reportConfig.IncludeUnitTermConsistency;
            includeRequirementSimilarityCheckBox.Checked = reportConfig.IncludeRequirementSimilarity;
            includeConfigurationAppendixCheckBox.Checked = reportConfig.IncludeConfigurationAppendix;
            includeEarsConformanceCheckBox.Checked = reportConfig.IncludeEarsConformance;
            viewReportCheckBox.Checked = reportConfig.ViewReport;
            // PDF is offered only when the default browser is one that can print it.
            saveAsPdfCheckBox.Enabled = IsPdfBrowserFound();
            // Enabled is set first because Checked depends on it. A config with SaveAsPdf true but
            // no supported browser shows unchecked, and ReadConfig then stores false.
            saveAsPdfCheckBox.Checked = saveAsPdfCheckBox.Enabled && reportConfig.SaveAsPdf;
        }

        private static bool IsPdfBrowserFound()
        {
            try
            {
                // Path.GetFileName reduces the browser's full path to its file name before the
                // support check.
                return SupportedBrowsersUtil.IsBrowserSupported(Path.GetFileName(QwlService.GetDefaultBrowserPath()));
            }
            catch (Exception ex)
            {
                // Any failure to find or check the browser only disables PDF; it does not stop the
                // dialog.
                _logger.Info("No default browser found for PDF reports.", ex);
                return false;
            }
        }

        /// <summary>
        /// Copies the choices back into the shared ReportConfig, so the next report starts from
        /// them.
        /// </summary>
        private void ReadConfig()
        {
            // This runs before the save-file prompt, so the choices are stored even if the user
            // then cancels that prompt.
            _reportConfig.Name = nameTextBox.Text;
            _reportConfig.IncludeIndividualRequirements = includeIndividualRequirementsCheckBox.Checked;
            _reportConfig.IncludeScoring = includeScoringCheckBox.Checked;
            _reportConfig.IncludeScoreSummary = includeScoreSummaryCheckBox.Checked;
            _reportConfig.IncludeAnalysisBreakdown = includeAnalysisBreakdownCheckBox.Checked;
            _reportConfig.IncludeUnitTermConsistency = includeUnitTermConsistencyCheckBox.Checked;
            _reportConfig.IncludeRequirementSimilarity = includeRequirementSimilarityCheckBox.Checked;
            _reportConfig.IncludeConfigurationAppendix = includeConfigurationAppendixCheckBox.Checked;
            _reportConfig.IncludeEarsConformance = includeEarsConformanceCheckBox.Checked;
            _reportConfig.ViewReport = viewReportCheckBox.Checked;
            _reportConfig.SaveAsPdf = saveAsPdfCheckBox.Checked;
        }

        /// <summary>
        /// The engine's report metadata: the results, the document and the chosen parts.
        /// </summary>
        internal static string CreateMetaData(QVSDocument qvsDocument, AnalysisResults analysisResults, ReportConfig reportConfig)
        {
            // ToList gives the metadata its own list of the analysed requirements at this moment.
            var reportData = new AnalysisReportData
            {
                DocumentName = qvsDocument.DocumentName,
                AnalysisDate = analysisResults.TimeOfAnalysis,
                AnalyzedRequirements = analysisResults.AnalyzedRequirements.ToList(),
                FoundUnits = analysisResults.FoundUnits,
                FoundTerms = analysisResults.Terms,
                OverallScore = analysisResults.OverallScore,
                WarningCount = analysisResults.WarningCount,
                ReportClient = qvsDocument.ReportClientName,
                CurrentTermMatchingStrength = analysisResults.CurrentTermMatchingStrength,
                ReportConfig = reportConfig,
                BrataToConfig = analysisResults.AnalysisConfig,
                ConfigName = analysisResults.ConfigName,
                SimilarityMatchingStrength = analysisResults.CurrentSimilarityMatchingStrength,
                RequirementSimilarities = analysisResults.RequirementsSimilairities
            };
            return JsonSerializer.Serialize(reportData, SERIALIZER_OPTIONS);
        }

        private async void okButton_Click(object sender, EventArgs e)
        {
            ReadConfig();
            // The extension, the filter and the default extension all follow SaveAsPdf, so the
            // suggested file matches the format the engine will write.
            string extension = _reportConfig.SaveAsPdf ? ".pdf" : ".html";
            string outputPath;
            // Characters invalid in file names are dropped from the suggestion, e.g. "A/B:C"
            // becomes "ABC.html"; a null name gives just the extension.
            using (var saveFileDialog = new SaveFileDialog
            {
                FileName = string.Concat((_reportConfig.Name ?? string.Empty).Split(Path.GetInvalidFileNameChars())) + extension,
                Filter = _reportConfig.SaveAsPdf ? "PDF (*.pdf)|*.pdf" : "HTML (*.html)|*.html",
                DefaultExt = extension
            })
            {
                if (saveFileDialog.ShowDialog(this) != DialogResult.OK)
                {
                    // Returning here leaves the buttons and cursor untouched, since nothing has
                    // been changed yet.
                    return;
                }
                outputPath = saveFileDialog.FileName;
            }

            // Both buttons stay disabled while the report is awaited, so a second click cannot
            // start another report or close the dialog mid-run.
            okButton.Enabled = cancelButton.Enabled = false;
            UseWaitCursor = true;
            // A GUID name gives each run its own temporary file.
            string htmlTempFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");
            try
            {
                // The requirement count is passed alongside the metadata.
                await _qwlService.Report(htmlTempFilePath, outputPath, CreateMetaData(_qvsDocument, _analysisResults, _reportConfig),
                    _analysisResults.AnalyzedRequirements.Count, _reportConfig.SaveAsPdf);
                if (_reportConfig.ViewReport)
                {
                    // Opens the saved file with the application Windows associates with its
                    // extension.
                    Process.Start(outputPath);
                }
                // Setting DialogResult closes the modal dialog with OK.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                _logger.Error("Report generation failed.", ex);
                // The dialog stays open, so the user can change choices and try again.
                QvsMessageDialog.ShowErrorDialog(ex.Message, "Report", QvsMessageDialog.Buttons.OK, false, this);
            }
            finally
            {
                // File.Delete does not throw when the file is absent, so this is harmless if the
                // engine never created it.
                File.Delete(htmlTempFilePath);
                UseWaitCursor = false;
                // Re-enabled after success too, though the dialog is closing by then.
                okButton.Enabled = cancelButton.Enabled = true;
            }
        }

        /// <summary>
        /// Places a check box at the left margin at the given top and adds it to the form,
        /// returning it for the field.
        /// </summary>
        private CheckBox AddCheckBox(string text, int top)
        {
            var checkBox = new CheckBox { AutoSize = true, Location = new Point(12, top), Text = text };
            Controls.Add(checkBox);
            return checkBox;
        }

        /// <summary>
        /// The check boxes are stacked 24 pixels apart, with a wider gap before the output options.
        /// Save has no DialogResult, so only its click handler can close with OK, while Cancel
        /// closes the dialog by itself.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            var nameLabel = new Label { AutoSize = true, Location = new Point(12, 15), Text = "Report name" };
            nameTextBox = new TextBox { Location = new Point(100, 12), Size = new Size(272, 20) };
            Controls.Add(nameLabel);
            Controls.Add(nameTextBox);
            includeIndividualRequirementsCheckBox = AddCheckBox("Individual requirements", 44);
            includeScoringCheckBox = AddCheckBox("Scoring", 68);
            includeScoreSummaryCheckBox = AddCheckBox("Score summary", 92);
            includeAnalysisBreakdownCheckBox = AddCheckBox("Analysis breakdown", 116);
            includeUnitTermConsistencyCheckBox = AddCheckBox("Unit and term consistency", 140);
            includeRequirementSimilarityCheckBox = AddCheckBox("Requirement similarity", 164);
            includeConfigurationAppendixCheckBox = AddCheckBox("Configuration appendix", 188);
            includeEarsConformanceCheckBox = AddCheckBox("EARS conformance", 212);
            saveAsPdfCheckBox = AddCheckBox("Save as PDF", 244);
            viewReportCheckBox = AddCheckBox("Open the report when it is saved", 268);
            okButton = new Button { Location = new Point(216, 300), Size = new Size(75, 26), Text = "Save" };
            okButton.Click += okButton_Click;
            cancelButton = new Button { DialogResult = DialogResult.Cancel, Location = new Point(297, 300), Size = new Size(75, 26), Text = "Cancel" };
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;
            ClientSize = new Size(384, 338);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Report";
            ResumeLayout(false);
            PerformLayout();
        }

        private TextBox nameTextBox;
        private CheckBox includeIndividualRequirementsCheckBox;
        private CheckBox includeScoringCheckBox;
        private CheckBox includeScoreSummaryCheckBox;
        private CheckBox includeAnalysisBreakdownCheckBox;
        private CheckBox includeUnitTermConsistencyCheckBox;
        private CheckBox includeRequirementSimilarityCheckBox;
        private CheckBox includeConfigurationAppendixCheckBox;
        private CheckBox includeEarsConformanceCheckBox;
        private CheckBox saveAsPdfCheckBox;
        private CheckBox viewReportCheckBox;
        private Button okButton;
        private Button cancelButton;
    }
}
