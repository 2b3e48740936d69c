/*
 * A small fixed modal form with a message, a "Don't ask again" check box and Remove and Cancel
 * buttons that close it through their DialogResult values.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BrataTo.Common.Analysis.QualityAnalysis
{
    /// <summary>
    /// Asks before a requirement is removed from the results (its marks are erased). Ticking
    /// "Don't ask again" turns the question off through SystemSettings.ShowRemoveReqMsgDialog.
    /// </summary>
    public class ConfirmRemoveWindow : Form
    {
        private Label messageLabel;
        private CheckBox dontAskAgainCheckBox;
        private Button removeButton;
        private Button cancelButton;

        public ConfirmRemoveWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True when the user chose Remove; false or null otherwise.
        /// </summary>
        public static bool? ShowModal(IWin32Window owner)
        {
            // The check box is read inside the using block, before the form is disposed.
            using (var window = new ConfirmRemoveWindow())
            {
                DialogResult result = window.ShowDialog(owner);
                if (result != DialogResult.OK)
                {
                    // Cancel, from the button or the Escape key, maps to false; any other non-OK
                    // result maps to null.
                    return result == DialogResult.Cancel ? false : (bool?)null;
                }
                // The check box counts only when Remove was chosen; after a cancel it is ignored.
                if (window.dontAskAgainCheckBox.Checked)
                {
                    SystemSettings.Default.ShowRemoveReqMsgDialog = false;
                }
                return true;
            }
        }

        private void InitializeComponent()
        {
            messageLabel = new Label();
            dontAskAgainCheckBox = new CheckBox();
            removeButton = new Button();
            cancelButton = new Button();
            SuspendLayout();
            // messageLabel
            messageLabel.Location = new Point(12, 12);
            messageLabel.Size = new Size(360, 48);
            messageLabel.Text = "The requirement will be removed from the results and its marks will be erased from the document. Remove it?";
            // dontAskAgainCheckBox
            dontAskAgainCheckBox.AutoSize = true;
            dontAskAgainCheckBox.Location = new Point(12, 66);
            dontAskAgainCheckBox.Text = "Don't ask again";
            // removeButton
            removeButton.DialogResult = DialogResult.OK;
            removeButton.Location = new Point(216, 96);
            removeButton.Size = new Size(75, 26);
            removeButton.Text = "Remove";
            // cancelButton
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(297, 96);
            cancelButton.Size = new Size(75, 26);
            cancelButton.Text = "Cancel";
            // ConfirmRemoveWindow
            AcceptButton = removeButton;
            CancelButton = cancelButton;
            ClientSize = new Size(384, 134);
            Controls.Add(messageLabel);
            Controls.Add(dontAskAgainCheckBox);
            Controls.Add(removeButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Remove Requirement";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
