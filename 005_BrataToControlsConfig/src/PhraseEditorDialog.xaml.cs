/*
 * A modal window for adding or editing one phrase of a PhrasePatternResourceModel held in
 * DataContext. When the DataContext changes, the model's phrase list and its related exclusion
 * models are handed to the validation rule stored in the window's resources. The submit commands
 * delegate to the model's own Executed and CanExecute handlers, then set DialogResult to true and
 * close. Cancel sets DialogResult to false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrataTo.Controls.Config
{
    /// <summary>
    /// Interaction logic for PhraseEditorDialog.xaml
    /// </summary>
    public partial class PhraseEditorDialog : Window
    {
        /// <summary>
        /// IsEdit defaults to false and Phrase to an empty string.
        /// </summary>
        public static readonly DependencyProperty IsEditProperty =
            DependencyProperty.Register(nameof(IsEdit), typeof(bool), typeof(PhraseEditorDialog), new PropertyMetadata(false));
        public static readonly DependencyProperty PhraseProperty =
            DependencyProperty.Register(nameof(Phrase), typeof(string), typeof(PhraseEditorDialog), new PropertyMetadata(""));

        public static RoutedCommand SubmitPhraseCmd = new RoutedCommand();
        public static RoutedCommand SubmitEditCmd = new RoutedCommand();
        public static RoutedCommand CancelCmd = new RoutedCommand();

        public PhraseEditorDialog()
        {
            InitializeComponent();

            // Runs after the first render so the text box exists with its bound text; for example,
            // text "abc" puts the caret at 3 and then gives the box focus.
            ContentRendered += (sender, args) =>
            {
                PhraseTextBox.CaretIndex = PhraseTextBox.Text.Length;
                PhraseTextBox.Focus();
            };
        }

        public bool IsEdit
        {
            get { return (bool)GetValue(IsEditProperty); }
            set { SetValue(IsEditProperty, value); }
        }

        public string Phrase
        {
            get { return (string)GetValue(PhraseProperty); }
            set { SetValue(PhraseProperty, value); }
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
            {
                // A direct cast, so any non-null DataContext that is not a
                // PhrasePatternResourceModel throws here.
                ViewModels.PhrasePatternResourceModel model = (ViewModels.PhrasePatternResourceModel)DataContext;
                // The rule must be set up here because Validate reads both lists without null
                // checks.
                PhraseValidationRule validationRule = (PhraseValidationRule)Resources["phraseValidationRule"];
                validationRule.PhrasesObservable = model.Phrases;
                validationRule.ExclusionModels = model.ExclusionModels;
            }
        }

        private void SubmitPhraseCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext is ViewModels.PhrasePatternResourceModel model)
            {
                model.AddPhraseCmdExecuted(sender, e);
            }
            // The dialog closes with a true result even when no model is present to add the
            // phrase.
            DialogResult = true;
            Close();
        }

        private void SubmitPhraseCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (DataContext is ViewModels.PhrasePatternResourceModel model)
            {
                // With no model, CanExecute keeps its default of false and the submit command
                // stays disabled.
                model.AddPhraseCmdCanExecute(sender, e);
            }
        }

        private void SubmitEditCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext is ViewModels.PhrasePatternResourceModel model)
            {
                model.SaveEditCmdExecuted(sender, e);
            }
            DialogResult = true;
            Close();
        }

        private void SubmitEditCmd_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (DataContext is ViewModels.PhrasePatternResourceModel model)
            {
                model.SaveEditCmdCanExecute(sender, e);
            }
        }

        public void CancelCmd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // A false DialogResult lets the caller of ShowDialog tell cancel apart from submit.
            DialogResult = false;
            Close();
        }
    }
}
