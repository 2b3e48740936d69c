/*
 * Records UI navigation as a chain of transitions: each move emits a Navigate event with the
 * previous location, the new one and the time spent on the previous one, then makes the new
 * location current. The current location and its entry time are shared state guarded by one lock.
 * The clock, the enabled check and the event sink are injected delegates. Modal scopes navigate to
 * a location and, when disposed, return to whatever was current before.
 */
using log4net;
using System;
using System.Collections.Generic;

namespace BrataTo.Telemetry
{
    internal sealed class NavigationTracker : ITracksNavigation
    {
        internal const string NavigateEventName = "Navigate";
        internal const string FromKey = "From";
        internal const string ToKey = "To";
        internal const string DwellKey = "DwellMsOnFrom";

        private static readonly ILog _logger = LogManager.GetLogger(typeof(NavigationTracker));

        /// <summary>
        /// Read once per transition, so the dwell on From and the entry time of the new location
        /// come from the same instant.
        /// </summary>
        private readonly Func<DateTime> _utcNow;
        private readonly Func<bool> _isEnabled;
        private readonly Action<string, IDictionary<string, string>> _emit;
        private readonly object _lock = new object();

        private NavigationLocation _current;
        private DateTime _enteredCurrentAt;

        public NavigationTracker(
            Func<DateTime> utcNow,
            Func<bool> isEnabled,
            Action<string, IDictionary<string, string>> emit = null)
        {
            _utcNow = utcNow ?? throw new ArgumentNullException(nameof(utcNow));
            _isEnabled = isEnabled ?? throw new ArgumentNullException(nameof(isEnabled));
            _emit = emit;
        }

        public void NavigateTo(NavigationLocation location, IDictionary<string, string> details = null)
        {
            // When disabled, nothing is emitted and the current location and entry time stay as
            // they were.
            if (!_isEnabled()) return;

            lock (_lock)
            {
                var from = _current;
                // Navigating to the current location emits nothing and keeps the original entry
                // time, so dwell keeps accumulating.
                if (from == location) return;

                var now = _utcNow();
                // Example: entered at 12.0 s and now 14.5 s gives a dwell of 2500; leaving None
                // gives 0, and Math.Max turns a clock that moved backwards into 0.
                var dwell = from == NavigationLocation.None
                    ? 0L
                    : (long)Math.Max(0, (now - _enteredCurrentAt).TotalMilliseconds);

                // Copies the caller's details so they are never modified; the From, To and dwell
                // keys overwrite any caller entries with the same names.
                var record = new Dictionary<string, string>(details ?? new Dictionary<string, string>())
                {
                    [FromKey] = from.ToString(),
                    [ToKey] = location.ToString(),
                    [DwellKey] = dwell.ToString(),
                };

                try
                {
                    _emit?.Invoke(NavigateEventName, record);
                }
                catch (Exception e)
                {
                    _logger.Warn("Failed to emit a navigation telemetry event.", e);
                }

                // State advances even when emit threw, so the next event starts from the new
                // location.
                _current = location;
                _enteredCurrentAt = now;
            }
        }

        public IDisposable BeginModalNavigation(NavigationLocation location, IDictionary<string, string> details = null)
        {
            if (!_isEnabled()) return null;

            NavigationLocation previous;
            // C# locks are re-entrant, so NavigateTo can take the same lock again; holding it
            // makes reading previous and moving one atomic step.
            lock (_lock)
            {
                previous = _current;
                NavigateTo(location, details);
            }
            return new ModalNavigationScope(this, location, previous);
        }

        public void Reset()
        {
            lock (_lock)
            {
                // After a reset the next transition leaves None and reports a dwell of 0.
                _current = NavigationLocation.None;
                _enteredCurrentAt = default;
            }
        }

        private void ReturnFromModal(NavigationLocation modal, NavigationLocation previous)
        {
            lock (_lock)
            {
                // If another navigation replaced the modal location before disposal, nothing is
                // emitted and the newer location stays current.
                if (_current == modal)
                {
                    NavigateTo(previous);
                }
            }
        }

        private sealed class ModalNavigationScope : IDisposable
        {
            private readonly NavigationTracker _tracker;
            private readonly NavigationLocation _modal;
            private readonly NavigationLocation _previous;
            private bool _disposed;

            public ModalNavigationScope(NavigationTracker tracker, NavigationLocation modal, NavigationLocation previous)
            {
                _tracker = tracker;
                _modal = modal;
                _previous = previous;
            }

            public void Dispose()
            {
                // Repeated Dispose calls return early, so only the first can navigate back.
                if (_disposed) return;
                _disposed = true;
                _tracker.ReturnFromModal(_modal, _previous);
            }
        }
    }
}
