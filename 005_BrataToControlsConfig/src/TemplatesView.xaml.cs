using System.Windows.Controls;

namespace BrataTo.Controls.Config
{
    /// <summary>
    /// Interaction logic for TemplatesView.xaml
    /// </summary>
    public partial class TemplatesView : UserControl
    {
        /// <summary>
        /// Plain view defined entirely in XAML.
        /// </summary>
        public TemplatesView()
        {
            InitializeComponent();
        }
    }
}
