using System.Windows;
using System.Windows.Controls;

namespace BrataTo.Controls.WpfControls
{
    /// <summary>
    /// Modal error window showing the given content above an OK button.
    /// </summary>
    public class ErrorWindow : Window
    {
        public ErrorWindow(object content, string title)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            Button ok = new Button { Content = "OK", IsDefault = true, IsCancel = true, MinWidth = 80, Margin = new Thickness(0, 12, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (s, e) => Close();

            StackPanel panel = new StackPanel { Margin = new Thickness(16), MaxWidth = 420 };
            panel.Children.Add(new ContentControl { Content = content });
            panel.Children.Add(ok);
            Content = panel;
        }

        public static void ShowError(object content, string title)
        {
            new ErrorWindow(content, title).ShowDialog();
        }
    }
}
