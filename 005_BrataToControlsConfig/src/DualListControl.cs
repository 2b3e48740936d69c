/*
 * Hosts a phrase list whose add, edit, remove, save and example commands are either handled here
 * or handed to a PhrasePatternResourceModel found in DataContext. Adding and editing open a modal
 * PhraseEditorDialog that is given this control's DataContext, so the dialog works on the same
 * view model. The delegating commands do nothing, and report themselves not executable, when
 * DataContext is some other type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrataTo.Controls.Config.ViewModels;

namespace BrataTo.Controls.Config
{
    public partial class DualListControl : UserControl
    {
        /// <summary>
        /// Bindable on/off flag that defaults to true when nothing sets it.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.Register("Enabled", typeof(bool), typeof(DualListControl), new PropertyMetadata(true));

        public bool Enabled
        {
            get { return (bool)GetValue(EnabledProperty); }
            set { SetValue(EnabledProperty, value); }
        }

        public DualListControl()
        {
            InitializeComponent();
        }

        private void RemovePhraseCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext is PhrasePatternResourceModel vm)
            {
                vm.RemovePhraseCmdExecuted(sender, e);
            }
        }

        private void RemovePhraseCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Removal needs a selected phrase in PhraseList, so with nothing selected the command
            // stays disabled.
            e.CanExecute = PhraseList.SelectedItem != null;
        }

        private void AddPhraseCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var phraseEditor = new PhraseEditorDialog
            {
                Owner = Window.GetWindow(this),
                Title = "Add",
                IsEdit = false,
                DataContext = DataContext
            };
            phraseEditor.ShowDialog();
        }

        private void AddPhraseCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void BeginEditCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Edit mode preloads the dialog with the selected item cast to string, so the list is
            // expected to hold strings. BeginEditCmd_CanExecute keeps this from running with no
            // selection.
            PhraseEditorDialog phraseEditor = new PhraseEditorDialog
            {
                Owner = Window.GetWindow(this),
                Title = "Edit",
                IsEdit = true,
                Phrase = (string)PhraseList.SelectedItem,
                DataContext = DataContext
            };
            phraseEditor.ShowDialog();
        }

        private void BeginEditCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = PhraseList.SelectedItem != null;
        }

        private void SaveEditCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext is PhrasePatternResourceModel vm)
            {
                vm.SaveEditCmdExecuted(sender, e);
            }
        }

        private void SaveEditCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // If DataContext is not the view model, e.CanExecute keeps its default of false and
            // the save command stays disabled.
            if (DataContext is PhrasePatternResourceModel vm)
            {
                vm.SaveEditCmdCanExecute(sender, e);
            }
        }

        private void AddExampleCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext is PhrasePatternResourceModel vm)
            {
                vm.AddExampleCmdExecuted(sender, e);
            }
        }

        private void AddExampleCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (DataContext is PhrasePatternResourceModel vm)
            {
                vm.AddExampleCmdCanExecute(sender, e);
            }
        }
    }
}
