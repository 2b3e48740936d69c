using System.Windows.Forms;

namespace BrataTo.Controls.Labels
{
    /// <summary>
    /// Label in the add-in's font and text colour.
    /// </summary>
    public class QvsLabel : Label
    {
        public QvsLabel()
        {
            Font = FormUtils.FONT;
            ForeColor = ColorUtils.ACTIVE_TEXT;
        }
    }
}
