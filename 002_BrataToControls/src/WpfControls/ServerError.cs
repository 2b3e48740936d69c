using System.Windows;
using System.Windows.Controls;

namespace BrataTo.Controls.WpfControls
{
    /// <summary>
    /// Error content: the server could not be reached.
    /// </summary>
    public class ServerError : UserControl
    {
        public ServerError(string serverUrl)
        {
            Content = new TextBlock { Text = "The server " + serverUrl + " could not be reached. Check the network connection and the server address.", TextWrapping = TextWrapping.Wrap };
        }
    }
}
