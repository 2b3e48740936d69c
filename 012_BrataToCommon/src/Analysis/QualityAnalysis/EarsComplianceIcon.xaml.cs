/*
 * A user control whose code-behind only runs the XAML initialization and exposes one bool
 * dependency property, IsCompliant, registered without metadata so it defaults to false and markup
 * can bind to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrataTo.Common.Analysis.QualityAnalysis
{
    /// <summary>
    /// Interaction logic for EarsComplianceIcon.xaml
    /// </summary>
    public partial class EarsComplianceIcon : UserControl
    {
        public static readonly DependencyProperty IsCompliantProperty =
            DependencyProperty.Register(nameof(IsCompliant), typeof(bool), typeof(EarsComplianceIcon));

        public EarsComplianceIcon()
        {
            InitializeComponent();
        }

        public bool IsCompliant
        {
            get => (bool)GetValue(IsCompliantProperty);
            set => SetValue(IsCompliantProperty, value);
        }
    }
}
