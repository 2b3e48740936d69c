/*
 * Modal window whose two buttons end the dialog: setting DialogResult on a window shown with
 * ShowDialog closes it and returns true when the import is completed or false when it is
 * cancelled.
 */
using System.Windows;
using System.Windows.Controls;
using BrataTo.Controls.Config.ViewModels;

namespace BrataTo.Controls.Config
{
    /// <summary>
    /// Interaction logic for GlossaryDuplicateResolverView.xaml
    /// </summary>
    public partial class GlossaryDuplicateResolverView : Window
    {
        public GlossaryDuplicateResolverView()
        {
            InitializeComponent();
        }

        private void CompleteImport_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
