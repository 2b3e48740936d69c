/*
 * A WinForms user control that stands in for a tab's results after an analysis fails: a caption, a
 * message and a button that calls an action supplied through Setup. The protected constructor lets
 * a subclass reuse the same layout with its own caption and outcome phrase. The outcome phrase is
 * kept so the AnalysisType setter can rebuild the message with the analysis name. A click runs the
 * action. Failures inside it are logged and shown in an error dialog, and anything that escapes
 * that goes to DebugHelper.
 */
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
    /// Shown in place of a tab's results when its analysis failed, with a button that reruns
    /// the whole analysis.
    /// </summary>
    public class AnalysisErrorControl : UserControl
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(AnalysisErrorControl));

        private Action rerunAnalysisAction;
        private string analysisType;
        /// <summary>
        /// The phrase that ends every message, e.g. "could not be completed".
        /// </summary>
        private readonly string outcome;

        public AnalysisErrorControl() : this("Analysis Error", "could not be completed")
        {
        }

        /// <summary>
        /// For a control of the same look that tells another outcome of the analysis.
        /// </summary>
        protected AnalysisErrorControl(string caption, string outcome)
        {
            // Kept for the AnalysisType setter. For example, outcome "was cancelled before it
            // finished" with type "Quality" later reads "The Quality analysis was cancelled before
            // it finished."
            this.outcome = outcome;
            InitializeComponent();
            // The labels exist only after InitializeComponent, so their texts are set after it.
            analysisErrorCaptionLabel.Text = caption;
            analysisErrorMessageLabel.Text = $"The analysis {outcome}.";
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
                // Replaces the generic message from the constructor; it is rebuilt on every set,
                // so the last value wins.
                analysisErrorMessageLabel.Text = $"The {value} analysis {outcome}.";
            }
        }

        /// <summary>
        /// Until this is called, the button does nothing.
        /// </summary>
        public void Setup(Action rerunAnalysisAction)
        {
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
                    // Failures of the action are reported to the user here, and the click handler
                    // does not rethrow them.
                    _logger.Error("An error while rerunning the analysis.", ex);
                    QvsMessageDialog.ShowErrorDialog(Resources.Server_Communication_Error, Resources.InternalError, QvsMessageDialog.Buttons.OK, false, this);
                }
            }
            catch (Exception ex)
            {
                // Reached only if logging or the error dialog itself throws.
                DebugHelper.HandleUnknownException(ex, _logger, nameof(RerunAnalysisButton_Click));
            }
        }

        private void InitializeComponent()
        {
            analysisErrorCaptionLabel = new Label();
            analysisErrorMessageLabel = new Label();
            RerunAnalysisButton = new Button();
            SuspendLayout();
            // analysisErrorCaptionLabel
            analysisErrorCaptionLabel.AutoSize = true;
            analysisErrorCaptionLabel.Font = new Font("Segoe UI", 14.25F, FontStyle.Bold);
            analysisErrorCaptionLabel.ForeColor = Color.FromArgb(251, 64, 0);
            analysisErrorCaptionLabel.Location = new Point(37, 52);
            analysisErrorCaptionLabel.Name = "analysisErrorCaptionLabel";
            // analysisErrorMessageLabel
            analysisErrorMessageLabel.AutoSize = true;
            analysisErrorMessageLabel.Font = new Font("Segoe UI", 9.75F);
            analysisErrorMessageLabel.Location = new Point(39, 87);
            analysisErrorMessageLabel.MaximumSize = new Size(500, 0);
            analysisErrorMessageLabel.Name = "analysisErrorMessageLabel";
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
            // AnalysisErrorControl
            Controls.Add(analysisErrorCaptionLabel);
            Controls.Add(analysisErrorMessageLabel);
            Controls.Add(RerunAnalysisButton);
            Name = GetType().Name;
            Size = new Size(692, 300);
            ResumeLayout(false);
            PerformLayout();
        }

        private Label analysisErrorCaptionLabel;
        private Label analysisErrorMessageLabel;
        private Button RerunAnalysisButton;
    }
}
