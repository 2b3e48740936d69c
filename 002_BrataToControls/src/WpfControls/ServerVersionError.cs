using System.Windows;
using System.Windows.Controls;

namespace BrataTo.Controls.WpfControls
{
    /// <summary>
    /// Error content: the server and this client version do not fit together.
    /// </summary>
    public class ServerVersionError : UserControl
    {
        public ServerVersionError(bool clientIsOutdated)
        {
            Content = new TextBlock { Text = clientIsOutdated ? "This version of BrataTo is too old for the server. Please update BrataTo." : "The server version is not supported by this version of BrataTo.", TextWrapping = TextWrapping.Wrap };
        }
    }
}
