/*
 * Docks a WPF ConfigurationMessage, wrapped in an ElementHost, to the top of the given WinForms
 * control, waits three seconds, then removes and disposes it. The caller's await finishes only
 * after the strip is gone.
 */
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using BrataTo.Common.Configuration.Forms;

namespace BrataTo.Common.Controls
{
    /// <summary>
    /// Shows the selected configuration's name for a few seconds in a strip at the top of a
    /// control.
    /// </summary>
    public static class ConfigMessageHost
    {
        private const int SHOW_MS = 3000;
        private const int HEIGHT = 28;

        public static async Task ShowMessageAsync(string configurationDisplayName, Control host)
        {
            var message = new ConfigurationMessage();
            message.textBlockConfigName.Text = $"Configuration: {configurationDisplayName}";
            var strip = new ElementHost { Child = message, Dock = DockStyle.Top, Height = HEIGHT };

            host.Controls.Add(strip);
            // Keeps the strip in front of the host's other controls.
            strip.BringToFront();
            try
            {
                await Task.Delay(SHOW_MS);
            }
            finally
            {
                // The host may have been disposed during the delay, so the strip is only removed
                // from a live host but is always disposed.
                if (!host.IsDisposed)
                    host.Controls.Remove(strip);
                strip.Dispose();
            }
        }
    }
}
