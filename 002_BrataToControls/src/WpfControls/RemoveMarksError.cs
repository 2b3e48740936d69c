using System.Windows;
using System.Windows.Controls;

namespace BrataTo.Controls.WpfControls
{
    /// <summary>
    /// Error content: removing requirement marks failed; the window title carries the reason.
    /// </summary>
    public class RemoveMarksError : UserControl
    {
        public RemoveMarksError()
        {
            Content = new TextBlock { Text = "The marks could not be removed.", TextWrapping = TextWrapping.Wrap };
        }
    }
}
