/*
 * Holds one Windows Forms synchronization context, created by Init, and uses it to run work on the
 * thread that called Init. Init must run first, on that thread. Every other member goes through
 * the SynchronizationContext property, which throws InvalidOperationException until then.
 * PostAsync wraps a posted delegate in a task that completes with the delegate's result or its
 * exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BrataTo.Core
{
    public static class GlobalSyncContext
    {
        private static SynchronizationContext _syncContext;

        public static void Init()
        {
            _syncContext = new WindowsFormsSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(_syncContext);
        }

        public static SynchronizationContext SynchronizationContext =>
            _syncContext ?? throw new InvalidOperationException("Global sync context not set");

        public static void Post(Action d) => SynchronizationContext.Post((a) => d(), null);


        /// <summary>
        /// Installs the shared context as current on the calling thread, so awaits made there
        /// resume through it.
        /// </summary>
        public static void EnsureContext() => SynchronizationContext.SetSynchronizationContext(SynchronizationContext);


        public static Task PostAsync(Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            var tcs = new TaskCompletionSource<int>();

            SynchronizationContext.Post(_ =>
            {
                try
                {
                    action();
                    tcs.SetResult(0);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            }, null);

            return tcs.Task;
        }

        public static Task<T> PostAsync<T>(Func<T> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));

            var tcs = new TaskCompletionSource<T>();

            SynchronizationContext.Post(_ =>
            {
                try
                {
                    var result = func();
                    tcs.SetResult(result);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            }, null);

            return tcs.Task;
        }

    }
}
