using System.Windows;
using System.Windows.Controls;

namespace BrataTo.Controls.WpfControls
{
    /// <summary>
    /// Error content: the server refused the tenant configuration.
    /// </summary>
    public class TenantConfigError : UserControl
    {
        public TenantConfigError()
        {
            Content = new TextBlock { Text = "The tenant configuration does not allow this user to use BrataTo. Please contact your administrator.", TextWrapping = TextWrapping.Wrap };
        }
    }
}
