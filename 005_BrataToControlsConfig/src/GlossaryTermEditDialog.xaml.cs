/*
 * Dialog for adding or editing one glossary term. It works on its own GlossaryResourceModel and
 * hands it to the GlossaryEntityModel in DataContext only when the update command runs. A
 * GlossaryTermValidator from the window resources checks the term against the other entries, and
 * the update command stays disabled while that check fails or the phrase is blank.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrataTo.Controls.Config.ViewModels;

namespace BrataTo.Controls.Config
{
    /// <summary>
    /// Interaction logic for GlossaryTermEditDialog.xaml
    /// </summary>
    public partial class GlossaryTermEditDialog : Window
    {
        public static readonly RoutedCommand UpdateCommand = new RoutedCommand();

        private GlossaryResourceModel _resourceModel;

        public GlossaryTermEditDialog()
        {
            // Add mode starts from a fresh id with an empty phrase and definition.
            ResourceModel = new GlossaryResourceModel(Guid.NewGuid(), "", "");
            InitializeComponent();
        }

        public GlossaryTermEditDialog(GlossaryResourceModel selectedTerm)
        {
            // Edit mode copies the id, phrase and definition into a new model, so typing in the
            // dialog leaves the selected term unchanged until the update runs.
            ResourceModel = new GlossaryResourceModel(selectedTerm.Id, selectedTerm.Phrase, selectedTerm.Definition);
            InitializeComponent();

            this.ContentRendered += (sender, args) =>
            {
                // Once the window first renders, the caret is moved to the end of the existing
                // term.
                TermTextBox.CaretIndex = TermTextBox.Text.Length;
                TermTextBox.Focus();
            };
        }

        public GlossaryResourceModel ResourceModel
        {
            get { return _resourceModel; }
            set { _resourceModel = value; }
        }

        private void UpdateCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ((GlossaryEntityModel)DataContext).Update(ResourceModel);
            this.DialogResult = true;
            this.Close();
        }

        private void UpdateCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            bool hasError = Validation.GetHasError(TermTextBox);
            e.CanExecute = !hasError && !string.IsNullOrWhiteSpace(this.ResourceModel.Phrase);
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if(this.DataContext is GlossaryEntityModel vm)
            {
                var validator = (GlossaryTermValidator)Resources["GlossaryTermValidator"];
                // The term being edited is left out by Id, so keeping its own phrase is not
                // reported as a duplicate. In add mode the new Guid matches no entry, so nothing
                // is excluded.
                validator.GlossaryTerms = new System.Collections.ObjectModel.ObservableCollection<GlossaryResourceModel>(vm.GlossaryEntries.Where(t => t.Id != ResourceModel.Id));
            }
        }
    }
}
