using System.Windows.Forms;

namespace BrataTo.Controls
{
    /// <summary>
    /// Base window of the add-in's WinForms dialogs: shared font, background and icon.
    /// </summary>
    public class QvsForm : Form
    {
        public QvsForm()
        {
            Font = FormUtils.FONT;
            BackColor = ColorUtils.DIALOG_BACKGROUND;
            Icon = Properties.Resources.BrataTo;
        }
    }
}
