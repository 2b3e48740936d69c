using System.Windows.Controls;

namespace BrataTo.Controls.Config
{
    /// <summary>
    /// Interaction logic for GlossaryToolTip.xaml
    /// </summary>
    public partial class GlossaryToolTip : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the tooltip content comes from bindings.
        /// </summary>
        public GlossaryToolTip()
        {
            InitializeComponent();
        }
    }
}
