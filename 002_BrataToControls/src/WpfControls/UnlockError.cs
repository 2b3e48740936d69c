using System.Windows;
using System.Windows.Controls;

namespace BrataTo.Controls.WpfControls
{
    /// <summary>
    /// Error content: the analysis engine could not be unlocked.
    /// </summary>
    public class UnlockError : UserControl
    {
        public UnlockError()
        {
            Content = new TextBlock { Text = "The analysis engine could not be unlocked, so requirements cannot be analysed.", TextWrapping = TextWrapping.Wrap };
        }
    }
}
