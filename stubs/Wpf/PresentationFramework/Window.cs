// Stand-in for WPF's PresentationFramework, which Mono lacks: only the window members that 002's
// logging-out popup uses, so that the tests can end a session. Nothing is drawn. ShowDialog raises
// Loaded and runs the work posted to the window's thread until Close, as WPF's modal loop does.
// Copied into the test output only.
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows
{
    public enum ResizeMode { NoResize, CanMinimize, CanResize, CanResizeWithGrip }

    public enum WindowStartupLocation { Manual, CenterScreen, CenterOwner }

    public struct Thickness
    {
        private readonly double _uniformLength;

        public Thickness(double uniformLength)
        {
            _uniformLength = uniformLength;
        }
    }

    public class FrameworkElement
    {
        public Thickness Margin { get; set; }

        public event RoutedEventHandler Loaded;

        protected void OnLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());
    }

    public class Window : Controls.ContentControl
    {
        private readonly BlockingCollection<Action> _posted = new BlockingCollection<Action>();

        public string Title { get; set; }

        public SizeToContent SizeToContent { get; set; }

        public ResizeMode ResizeMode { get; set; }

        public WindowStartupLocation WindowStartupLocation { get; set; }

        public bool? ShowDialog()
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new ModalContext(_posted));
            try
            {
                OnLoaded();
                foreach (Action work in _posted.GetConsumingEnumerable())
                {
                    work();
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            return false;
        }

        public void Close() => _posted.CompleteAdding();

        private sealed class ModalContext : SynchronizationContext
        {
            private readonly BlockingCollection<Action> _posted;

            public ModalContext(BlockingCollection<Action> posted)
            {
                _posted = posted;
            }

            public override void Post(SendOrPostCallback d, object state) => _posted.Add(() => d(state));
        }
    }
}

namespace System.Windows.Controls
{
    public class ContentControl : FrameworkElement
    {
        public object Content { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }
}
