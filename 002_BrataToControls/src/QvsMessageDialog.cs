using System.Drawing;
using System.Windows.Forms;

namespace BrataTo.Controls
{
    /// <summary>
    /// Message boxes in the add-in's look. Every method returns true for OK/Yes (or the first
    /// button), false for No (or the second button) and null when the window is closed otherwise.
    /// The bool parameter every caller passes as false has no known meaning and is not used.
    /// </summary>
    public static class QvsMessageDialog
    {
        public enum Buttons
        {
            OK,
            YesNo
        }

        public static bool? ShowErrorDialog(string text, string caption, Buttons buttons = Buttons.OK, bool flag = false, IWin32Window owner = null)
            => Show(text, caption, SystemIcons.Error, buttons, owner);

        public static bool? ShowErrorDialog(string text, string caption, IWin32Window owner)
            => Show(text, caption, SystemIcons.Error, Buttons.OK, owner);

        public static bool? ShowErrorYesNoDialog(string text, string caption)
            => Show(text, caption, SystemIcons.Error, Buttons.YesNo, null);

        public static bool? ShowWarningYesNoDialog(string text, string caption, bool flag = false, IWin32Window owner = null)
            => Show(text, caption, SystemIcons.Warning, Buttons.YesNo, owner);

        public static bool? ShowInfoYesNoDialog(string text, string caption)
            => Show(text, caption, SystemIcons.Information, Buttons.YesNo, null);

        public static bool? ShowInfoDialog(string text, string caption, Buttons buttons = Buttons.OK, IWin32Window owner = null)
            => Show(text, caption, SystemIcons.Information, buttons, owner);

        public static bool? ShowWarningDialog(string text, string caption, Buttons buttons = Buttons.OK, IWin32Window owner = null)
            => Show(text, caption, SystemIcons.Warning, buttons, owner);

        public static bool? ShowSuccessDialog(string text, string caption, Buttons buttons = Buttons.OK, IWin32Window owner = null)
            => Show(text, caption, SystemIcons.Information, buttons, owner);

        /// <summary>
        /// The header is shown in the larger font above the main text; the two result buttons
        /// default to Yes and No.
        /// </summary>
        public static bool? ShowQuestionDialog(string headerText, string title, bool showQuestionIcon = false, string mainText = null,
            string resultButtonOneText = null, string resultButtonTwoText = null, IWin32Window owner = null)
        {
            string text = string.IsNullOrEmpty(mainText) ? headerText : headerText + "\n\n" + mainText;
            return Show(text, title, showQuestionIcon ? SystemIcons.Question : null, Buttons.YesNo, owner,
                resultButtonOneText ?? "Yes", resultButtonTwoText ?? "No");
        }

        private static bool? Show(string text, string caption, Icon icon, Buttons buttons, IWin32Window owner,
            string yesText = "Yes", string noText = "No")
        {
            using (Form form = new Form())
            {
                form.Text = caption;
                form.Font = FormUtils.FONT;
                form.BackColor = ColorUtils.DIALOG_BACKGROUND;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                form.StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;

                TableLayoutPanel table = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, Padding = new Padding(12) };
                if (icon != null)
                {
                    table.Controls.Add(new PictureBox { Image = icon.ToBitmap(), Size = new Size(32, 32) }, 0, 0);
                }
                table.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(FormUtils.DIALOG_WIDTH, 0) }, 1, 0);

                FlowLayoutPanel buttonPanel = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
                if (buttons == Buttons.YesNo)
                {
                    Button no = new QVSFooterButton { Text = noText, DialogResult = DialogResult.No };
                    Button yes = new QVSFooterButton { Text = yesText, DialogResult = DialogResult.Yes };
                    buttonPanel.Controls.Add(no);
                    buttonPanel.Controls.Add(yes);
                    form.AcceptButton = yes;
                }
                else
                {
                    Button ok = new QVSFooterButton { Text = "OK", DialogResult = DialogResult.OK };
                    buttonPanel.Controls.Add(ok);
                    form.AcceptButton = ok;
                }
                table.Controls.Add(buttonPanel, 1, 1);
                form.Controls.Add(table);

                switch (form.ShowDialog(owner))
                {
                    case DialogResult.OK:
                    case DialogResult.Yes:
                        return true;
                    case DialogResult.No:
                        return false;
                    default:
                        return null;
                }
            }
        }
    }
}
