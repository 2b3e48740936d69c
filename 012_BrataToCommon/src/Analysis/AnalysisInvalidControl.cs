/*
 * Shows an invalid-analysis notice with a rerun button and a square side image. Setup must be
 * called first to supply the callback; until then a click does nothing, because the stored action
 * is null. Resizing the image panel recomputes the image bounds, and every handler catches its own
 * exceptions so none escapes the event.
 */
using log4net;
using BrataTo.Common.Debugging;
using BrataTo.Common.Properties;
using BrataTo.Controls;
using System;
using System.Windows.Forms;

namespace BrataTo.Common.Analysis
{
    public partial class AnalysisInvalidControl : UserControl
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(AnalysisInvalidControl));

        private AnalysisType analysisType;
        private Action rerunAnalysisAction;
        public AnalysisInvalidControl()
        {
            InitializeComponent();
        }

        public void Setup(AnalysisType analysisType, Action rerunAnalysisAction)
        {
            this.analysisType = analysisType;
            this.rerunAnalysisAction = rerunAnalysisAction;
        }

        private void pictureBoxPanel_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                // The side is the smaller panel dimension, so a 692x517 panel gives a 517x517
                // image placed at (175, 0), flush with the bottom-right corner.
                int size = pictureBoxPanel.Height;
                if (pictureBoxPanel.Width < pictureBoxPanel.Height)
                {
                    size = pictureBoxPanel.Width;
                }
                sideXpictureBox.Width = sideXpictureBox.Height = size;
                sideXpictureBox.Location = new System.Drawing.Point(pictureBoxPanel.Width - size, pictureBoxPanel.Height - size);
            }
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(pictureBoxPanel_SizeChanged));
            }
        }

        private void RerunAnalysisButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Failures in the rerun callback are logged and shown to the user as an error
                // dialog; the outer catch covers anything thrown while reporting them.
                try
                {
                    rerunAnalysisAction?.Invoke();
                }
                catch (Exception ex)
                {
                    _logger.Error("An error while show Settings dialog.", ex);
                    QvsMessageDialog.ShowErrorDialog(Resources.Server_Communication_Error, Resources.InternalError, QvsMessageDialog.Buttons.OK, false, this);
                }
            }
            //"HandleUnknownException" to prevent VSTO from HardCrash on unahndled exceptions
            catch (Exception ex)
            {
                DebugHelper.HandleUnknownException(ex, _logger, nameof(RerunAnalysisButton_Click));
            }
        }
    }
}
