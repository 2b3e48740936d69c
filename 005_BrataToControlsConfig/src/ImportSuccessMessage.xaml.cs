/*
 * A user control with one int Count dependency property, which its markup can bind to.
 */
using System.Windows.Controls;

namespace BrataTo.Controls.Config
{
    /// <summary>
    /// Interaction logic for ImportSuccessMessage.xaml
    /// </summary>
    public partial class ImportSuccessMessage : UserControl
    {
        /// <summary>
        /// Registered with no metadata, so Count is 0 until it is set or bound.
        /// </summary>
        private static System.Windows.DependencyProperty CountProperty =
            System.Windows.DependencyProperty.Register("Count", typeof(int), typeof(ImportSuccessMessage));

        public int Count
        {
            get
            {
                return (int)GetValue(CountProperty);
            }
            set
            {
                SetValue(CountProperty, value);
            }
        }

        public ImportSuccessMessage()
        {
            InitializeComponent();
        }
    }
}
