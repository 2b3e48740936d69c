using log4net;
using BrataTo.Common.Debugging;
using BrataTo.Common.Properties;
using BrataTo.Controls;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrataTo.Common.Analysis
{
    /// <summary>
    /// Shown in place of a tab's results when its analysis was cancelled, with a button that reruns
    /// the whole analysis.
    /// </summary>
    public class AnalysisCancelledControl : UserControl
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(AnalysisCancelledControl));

        private Action rerunAnalysisAction;
        private string analysisType;

        public AnalysisCancelledControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The kind of analysis named in the message, e.g. "Quality" (set by the designer code).
        /// </summary>
        public string AnalysisType
        {
            get => analysisType;
            set
            {
                analysisType = value;
                analysisCancelledMessageLabel.Text = $"The {value} analysis was cancelled before it finished.";
            }
        }

        /// <summary>
        /// Names the analysis in the message; until this is called, the button does nothing.
        /// </summary>
        public void Setup(AnalysisType analysisType, Action rerunAnalysisAction)
        {
            AnalysisType = analysisType.ToString();
            this.rerunAnalysisAction = rerunAnalysisAction;
        }

        private void RerunAnalysisButton_Click(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    rerunAnalysisAction?.Invoke();
                }
                catch (Exception ex)
                {
                    _logger.Error("An error while rerunning the analysis.", ex);
                    QvsMessageDialog.ShowErrorDialog(Resources.Server_Communication_Error, Resources.InternalError, QvsMessageDialog.Buttons.OK, false, this);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(RerunAnalysisButton_Click));
            }
        }

        private void InitializeComponent()
        {
            analysisCancelledCaptionLabel = new Label();
            analysisCancelledMessageLabel = new Label();
            RerunAnalysisButton = new Button();
            SuspendLayout();
            // analysisCancelledCaptionLabel
            analysisCancelledCaptionLabel.AutoSize = true;
            analysisCancelledCaptionLabel.Font = new Font("Segoe UI", 14.25F, FontStyle.Bold);
            analysisCancelledCaptionLabel.ForeColor = Color.FromArgb(251, 64, 0);
            analysisCancelledCaptionLabel.Location = new Point(37, 52);
            analysisCancelledCaptionLabel.Name = "analysisCancelledCaptionLabel";
            analysisCancelledCaptionLabel.Text = "Analysis Cancelled";
            // analysisCancelledMessageLabel
            analysisCancelledMessageLabel.AutoSize = true;
            analysisCancelledMessageLabel.Font = new Font("Segoe UI", 9.75F);
            analysisCancelledMessageLabel.Location = new Point(39, 87);
            analysisCancelledMessageLabel.MaximumSize = new Size(500, 0);
            analysisCancelledMessageLabel.Name = "analysisCancelledMessageLabel";
            analysisCancelledMessageLabel.Text = "The analysis was cancelled before it finished.";
            // RerunAnalysisButton
            RerunAnalysisButton.AutoSize = true;
            RerunAnalysisButton.BackColor = Color.FromArgb(50, 97, 165);
            RerunAnalysisButton.FlatAppearance.BorderSize = 0;
            RerunAnalysisButton.FlatStyle = FlatStyle.Flat;
            RerunAnalysisButton.ForeColor = Color.White;
            RerunAnalysisButton.Location = new Point(42, 130);
            RerunAnalysisButton.Name = "RerunAnalysisButton";
            RerunAnalysisButton.Size = new Size(102, 26);
            RerunAnalysisButton.Text = "Reanalyze All";
            RerunAnalysisButton.UseVisualStyleBackColor = false;
            RerunAnalysisButton.Click += RerunAnalysisButton_Click;
            // AnalysisCancelledControl
            Controls.Add(analysisCancelledCaptionLabel);
            Controls.Add(analysisCancelledMessageLabel);
            Controls.Add(RerunAnalysisButton);
            Name = "AnalysisCancelledControl";
            Size = new Size(692, 300);
            ResumeLayout(false);
            PerformLayout();
        }

        private Label analysisCancelledCaptionLabel;
        private Label analysisCancelledMessageLabel;
        private Button RerunAnalysisButton;
    }
}
