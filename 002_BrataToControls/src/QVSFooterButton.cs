using System.Windows.Forms;

namespace BrataTo.Controls
{
    /// <summary>
    /// Flat footer button in the dark button colours; designers set the rest.
    /// </summary>
    public class QVSFooterButton : Button
    {
        public QVSFooterButton()
        {
            FlatStyle = FlatStyle.Flat;
            FlatAppearance.BorderSize = 0;
            BackColor = ColorUtils.ACTIVE_BTN_DARK;
            ForeColor = ColorUtils.ACTIVE_BTN_TEXT_DARK;
            Font = FormUtils.FONT;
            AutoSize = true;
            UseVisualStyleBackColor = false;
        }
    }
}
