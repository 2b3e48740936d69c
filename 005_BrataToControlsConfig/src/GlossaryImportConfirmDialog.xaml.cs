/*
 * Modal confirmation for a glossary import that offers three outcomes: cancel, import or export.
 */
using System.Windows;
using BrataTo.Controls.Config.ViewModels;

namespace BrataTo.Controls.Config
{
    /// <summary>
    /// Interaction logic for GlossaryImportConfirmDialog.xaml
    /// </summary>
    public partial class GlossaryImportConfirmDialog : Window
    {
        /// <summary>
        /// Set by the button handlers. If the window is closed any other way, Result keeps the
        /// enum's default value.
        /// </summary>
        public ImportConfirmResult Result { get; private set; }

        public GlossaryImportConfirmDialog(GlossaryEntityModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }
        
        public static ImportConfirmResult ShowGlossaryImportConfirm(GlossaryEntityModel viewModel, Window parent)
        {
            GlossaryImportConfirmDialog dialog = new GlossaryImportConfirmDialog(viewModel);
            dialog.Owner = parent;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The buttons hide the window instead of closing it, which ends ShowDialog. Close then
            // disposes of the window, and Result can still be read afterwards.
            dialog.ShowDialog();
            dialog.Close();
            return dialog.Result;
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Result = ImportConfirmResult.Cancel;
            this.Hide();
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            Result = ImportConfirmResult.Import;
            this.Hide();

        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            Result = ImportConfirmResult.Export;
            this.Hide();
        }
    }
}
