// Stand-in for WPF's PresentationCore, which Mono lacks: the Loaded event's handler type and the
// SizeToContent setting that 002's logging-out popup uses. Copied into the test output only.
namespace System.Windows
{
    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public enum SizeToContent { Manual, Width, Height, WidthAndHeight }
}
