/*
 * Code-behind that only loads the view's XAML layout and holds no logic.
 */
using System.Windows.Controls;

namespace BrataTo.Controls.Config
{
    public partial class ExclusionPrefixView : UserControl
    {
        public ExclusionPrefixView()
        {
            InitializeComponent();
        }
    }
}
