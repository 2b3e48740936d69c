/*
 * User control that hosts the marking tutorial layout built by InitializeComponent, centred in a
 * three-column table.
 */
using System.Windows.Forms;

namespace BrataTo.Word.RequirementMarking
{
    public partial class MarkingTutorial : UserControl
    {
        public MarkingTutorial()
        {
            InitializeComponent();
        }

        private void tblCentering_Paint(object sender, PaintEventArgs e)
        {
        }
    }
}
