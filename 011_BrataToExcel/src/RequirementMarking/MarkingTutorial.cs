/*
 * User control that shows the requirement-marking instructions laid out in its designer part.
 */
using System.Windows.Forms;

namespace BrataTo.Excel.RequirementMarking
{
    public partial class MarkingTutorial : UserControl
    {
        public MarkingTutorial()
        {
            InitializeComponent();
        }
    }
}
