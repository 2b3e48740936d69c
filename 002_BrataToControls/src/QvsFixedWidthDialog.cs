using System.Windows.Forms;

namespace BrataTo.Controls
{
    /// <summary>
    /// Dialog of the standard dialog width that the user cannot resize.
    /// </summary>
    public class QvsFixedWidthDialog : QvsForm
    {
        public QvsFixedWidthDialog()
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Width = FormUtils.DIALOG_WIDTH;
        }
    }
}
