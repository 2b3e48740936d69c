using System.Windows;
using System.Windows.Controls;

namespace BrataTo.Controls.WpfControls
{
    /// <summary>
    /// Content of the logout confirmation; warns when an unsaved modified configuration would be lost.
    /// </summary>
    public class LogoutConfirmation : UserControl
    {
        public LogoutConfirmation(bool selectedConfigIsModifiedCopy)
        {
            Content = new TextBlock { Text = selectedConfigIsModifiedCopy ? "Do you want to log out? The modified copy of the selected configuration has not been saved and will be lost." : "Do you want to log out?", TextWrapping = TextWrapping.Wrap };
        }
    }
}
