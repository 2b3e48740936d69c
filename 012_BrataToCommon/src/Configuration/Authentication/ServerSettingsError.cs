using System.Windows;
using System.Windows.Controls;

namespace BrataTo.Common.Configuration.Authentication
{
    /// <summary>
    /// Error content: the server settings (registry value ServerUrl and the server type) are
    /// missing or unreadable.
    /// </summary>
    public class ServerSettingsError : UserControl
    {
        public ServerSettingsError()
        {
            Content = new TextBlock { Text = "The BrataTo server settings are missing or invalid. Please contact your administrator.", TextWrapping = TextWrapping.Wrap };
        }
    }
}
