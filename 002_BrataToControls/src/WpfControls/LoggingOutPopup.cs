using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using log4net;

namespace BrataTo.Controls.WpfControls
{
    /// <summary>
    /// Shown while the licence is released at logout; closes itself when the release ends,
    /// whether or not it succeeded.
    /// </summary>
    public class LoggingOutPopup : Window
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(LoggingOutPopup));

        public LoggingOutPopup(Func<Task> releaseLicense)
        {
            Title = "BrataTo";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Content = new TextBlock { Text = "Logging out...", Margin = new Thickness(24) };

            Loaded += async (s, e) =>
            {
                try
                {
                    await releaseLicense();
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to release the licence", ex);
                }
                finally
                {
                    Close();
                }
            };
        }
    }
}
