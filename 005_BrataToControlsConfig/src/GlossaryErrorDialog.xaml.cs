/*
 * Modal error window for glossary problems, created through ShowError or ShowHeaderError. Both
 * center it on the owner and block until it closes. The constructor stores the error kind and, for
 * header errors, the list of missing headers in dependency properties. The window keeps the
 * GlossaryView it was opened from and forwards its download-template command to that view.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
namespace BrataTo.Controls.Config
{
    /// <summary>
    /// Interaction logic for GlossaryErrorBase.xaml
    /// </summary>
    public partial class GlossaryErrorBase : Window
    {
        // Define an enum for all the error types
        public enum GlossaryErrorType
        {
            General,
            Parse,
            Header,
            FileType
        }

        /// <summary>
        /// Routed command whose Executed handler passes the call on to the stored GlossaryView.
        /// </summary>
        public static readonly RoutedCommand DownloadTemplateCommand = new RoutedCommand();

        public static DependencyProperty ErrorTypeProperty = DependencyProperty.Register("ErrorType", typeof(GlossaryErrorType), typeof(GlossaryErrorBase), new PropertyMetadata(GlossaryErrorType.General));
        public static DependencyProperty MissingHeadersProperty = DependencyProperty.Register("MissingHeaders", typeof(List<string>), typeof(GlossaryErrorBase), new PropertyMetadata(null));

        private GlossaryView _glossaryView;

        public GlossaryErrorBase(GlossaryErrorType errorType, GlossaryView glossaryView, List<string> missingHeaders = null)
        {
            InitializeComponent();
            this.ErrorType = errorType;
            this.MissingHeaders = missingHeaders;
            _glossaryView = glossaryView;
        }
        /// <summary>
        /// Passes no header list, so MissingHeaders stays null for these errors.
        /// </summary>
        public static void ShowError (GlossaryErrorType errorType, GlossaryView glossaryView, Window owner)
        {
            GlossaryErrorBase dialog = new GlossaryErrorBase(errorType, glossaryView){
                Owner = owner, 
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            dialog.ShowDialog();
        }

        /// <summary>
        /// The caller supplies both the missing column names and, separately, the error type.
        /// </summary>
        public static void ShowHeaderError(GlossaryErrorType errorType, GlossaryView glossaryView, Window owner, List<string> missingHeaders)
        {
            GlossaryErrorBase dialog = new GlossaryErrorBase(errorType, glossaryView, missingHeaders)
            {
                Owner = owner,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            dialog.ShowDialog();
        }

        private void DownloadTemplateCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Depends on the GlossaryView given to the constructor to carry out the template
            // download.
            _glossaryView.DownloadTemplateCommand_Execute(sender, e);
        }

        public GlossaryErrorType ErrorType
        {
            get { return (GlossaryErrorType)GetValue(ErrorTypeProperty); }
            set { SetValue(ErrorTypeProperty, value); }
        }

        public List<string> MissingHeaders
        {
            get { return (List<string>)GetValue(MissingHeadersProperty); }
            set { SetValue(MissingHeadersProperty, value); }
        }
    }
}
