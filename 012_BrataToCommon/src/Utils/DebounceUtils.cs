/*
 * Wraps an event handler or action so that a burst of calls runs it once, after the given number
 * of milliseconds pass with no further call. Each wrapper keeps one timer in its closure. Every
 * call disposes the pending timer and starts a fresh one-shot timer. That timer's callback runs
 * the target, then disposes itself.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Threading;
using Timer = System.Threading.Timer;

namespace BrataTo.Common.Utils
{
    public static class DebounceUtils
    {
        // For logic (non-UI) or explicit delay just in UI handlers
        public static EventHandler Debounce(EventHandler eventHandler, int milliseconds)
        {
            // Shared by every call to the returned handler; holds the pending timer, or null once
            // it has fired.
            Timer timer = null;
            return (sender, e) =>
            {
                timer?.Dispose();
                timer = null;
                Timer self = null;
                // self lets the callback reach its own timer after a later call has replaced
                // timer. The period Timeout.Infinite makes it fire once: with 300 ms and calls at
                // 0, 100 and 250 ms, the handler runs once, near 550 ms.
                self = timer = new Timer(_ =>
                {
                    // The callback runs on a thread-pool thread. A live Control sender gets the
                    // handler queued onto its UI thread with BeginInvoke; any other sender runs it
                    // on the timer's thread.
                    var ctrl = sender as Control;
                    if (ctrl != null && !ctrl.IsDisposed)
                    {
                        ctrl.BeginInvoke(new Action(() => eventHandler?.Invoke(sender, e)));
                    }
                    else
                    {
                        eventHandler?.Invoke(sender, e);
                    }
                    self?.Dispose();
                    // Clears the shared field only if it still holds this timer, so a newer timer
                    // started in the meantime is kept.
                    Interlocked.CompareExchange(ref timer, null, self);
                }, null, milliseconds, Timeout.Infinite);
            };
        }

        public static EventHandler<TEventArgs> Debounce<TEventArgs>(EventHandler<TEventArgs> eventHandler, int milliseconds)
        where TEventArgs : EventArgs
        {
            Timer timer = null;
            // Overwritten on every call, so the timer that fires passes the sender and arguments
            // of the latest call.
            object lastSender = null;
            TEventArgs lastArgs = null;
            return (sender, e) =>
            {
                lastSender = sender;
                lastArgs = e;
                timer?.Dispose();
                timer = null;
                Timer self = null;
                self = timer = new Timer(_ =>
                {
                    var ctrl = lastSender as Control;
                    if (ctrl != null && !ctrl.IsDisposed)
                    {
                        ctrl.BeginInvoke(new Action(() => eventHandler?.Invoke(lastSender, lastArgs)));
                    }
                    else
                    {
                        eventHandler?.Invoke(lastSender, lastArgs);
                    }
                    self?.Dispose();
                    Interlocked.CompareExchange(ref timer, null, self);
                }, null, milliseconds, Timeout.Infinite);
            };
        }

        public static Action Debounce(Action action, int milliseconds)
        {
            Timer timer = null;
            return () =>
            {
                timer?.Dispose();
                timer = null;
                Timer self = null;
                self = timer = new Timer(_ =>
                {
                    // There is no Control check here, so the action always runs on the timer's
                    // thread-pool thread.
                    action?.Invoke();
                    self?.Dispose();
                    Interlocked.CompareExchange(ref timer, null, self);
                }, null, milliseconds, Timeout.Infinite);
            };
        }
    }
}
