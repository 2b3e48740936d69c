/*
 * Code-behind for a WPF user control whose constructor only loads the layout defined in its XAML;
 * it has no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrataTo.Common.Configuration.Forms
{
    /// <summary>
    /// Interaction logic for ConfigurationMessage.xaml
    /// </summary>
    public partial class ConfigurationMessage : UserControl
    {
        public ConfigurationMessage()
        {
            InitializeComponent();
        }
    }
}
