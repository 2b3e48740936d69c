/*
 * A user control with an Enabled dependency property that defaults to true, which its markup or a
 * parent can bind to.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrataTo.Controls.Config
{
    /// <summary>
    /// Interaction logic for PhrasePatternView.xaml
    /// </summary>
    public partial class PhrasePatternView : UserControl
    {
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.Register("Enabled", typeof(bool), typeof(PhrasePatternView), new PropertyMetadata(true));

        public bool Enabled
        {
            get { return (bool)GetValue(EnabledProperty); }
            set { SetValue(EnabledProperty, value); }
        }
        public PhrasePatternView()
        {
            InitializeComponent();
        }
    }
}
