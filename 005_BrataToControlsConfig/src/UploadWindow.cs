/*
 * Builds in code a small fixed-size window with a caption and an indeterminate progress bar.
 * ShowUploadWindow shows it modeless, centred on the owner, or on the screen when there is no
 * owner. It returns the window so the caller can close it.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrataTo.Controls.Config
{
    /// <summary>
    /// Modeless busy window shown while a glossary file is read; the caller closes it.
    /// </summary>
    public class UploadWindow : Window
    {
        public UploadWindow()
        {
            Title = "Glossary Import";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            StackPanel panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock { Text = "Uploading glossary...", Margin = new Thickness(0, 0, 0, 8) });
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Width = 240, Height = 14 });
            Content = panel;
        }

        public static UploadWindow ShowUploadWindow(Window owner)
        {
            UploadWindow window = new UploadWindow
            {
                Owner = owner,
                WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner
            };
            // Show returns at once, unlike ShowDialog, so the caller's work keeps running while
            // the window is up.
            window.Show();
            return window;
        }
    }
}
