using System.Windows.Controls;

namespace BrataTo.Controls.Config
{
    /// <summary>
    /// Interaction logic for ProblemTypesView.xaml
    /// </summary>
    public partial class ProblemTypesView : UserControl
    {
        /// <summary>
        /// Plain view whose behaviour lives in its XAML.
        /// </summary>
        public ProblemTypesView()
        {
            InitializeComponent();
        }
    }
}
