/*
 * Raises a warning event a set number of minutes before a license expires, and an expiry event
 * when it expires, by checking once a minute. A System.Threading.Timer ticks on a pool thread, and
 * its callback posts each check to the SynchronizationContext given to the constructor, so both
 * events are raised on that context. StartTimers stores the expiry time and starts the timer. Each
 * check compares the previous check time and the current one against both thresholds, so an event
 * fires only on the check that crosses its threshold.
 */
using System;
using System.Threading;
using log4net;

namespace BrataTo.Licensing
{
    public sealed class LicenseExpiryTimer : IDisposable
    {
        public event EventHandler LicenseExpiryWarning;
        public event EventHandler LicenseExpiry;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(LicenseExpiryTimer));
        private static readonly TimeSpan _checkInterval = TimeSpan.FromMinutes(1.0);

        private readonly Timer _checkTimer;
        private readonly TimeSpan _refreshTimeBeforeExpiry;

        private DateTime _lastCheck;
        private DateTime _licenseExpiry;

        public LicenseExpiryTimer(double refreshOnMinutesBeforeExpiry, SynchronizationContext syncContext)
        {
            if (syncContext == null) throw new ArgumentNullException("syncContext");

            // The timer is created stopped, with an infinite due time and period, and carries the
            // sync context as its state for the callback.
            _checkTimer = new Timer(CheckIntervallCallback, syncContext, Timeout.Infinite, Timeout.Infinite);
            _refreshTimeBeforeExpiry = TimeSpan.FromMinutes(refreshOnMinutesBeforeExpiry);
        }

        /// <summary>
        /// Stamps the tick time before posting, so the check uses the moment the timer fired rather
        /// than the moment the context ran it.
        /// </summary>
        private void CheckIntervallCallback(object state)
        {
            ((SynchronizationContext) state).Post(CheckLicense, DateTime.UtcNow);
        }

        private void CheckLicense(object state)
        {
            var checkTime = (DateTime) state;

            /*_checkTimer sometimes tics at 0.999 s. In this case the correct time for the last check is now plus 1 minute.*/
            if (_lastCheck > checkTime)
            { /*[_lastCheck] -something- [checkTime] -1s- [lastCheck + 1 min]*/
                // Example: if _lastCheck is 10:05:00.000 and this tick is stamped 10:04:59.999,
                // checkTime becomes 10:06:00, which keeps check times moving forward.
                checkTime = _lastCheck + _checkInterval;
            }

            // The expiry fires only on the crossing check. Example: with expiry at 12:00, a last
            // check at 11:59:30 and this check at 12:00:30, the event is raised.
            if (_lastCheck < _licenseExpiry && checkTime >= _licenseExpiry)
            {
                // Stopping first means no checks follow expiry. Handler exceptions are logged and
                // not rethrown, so a bad subscriber can't break the context.
                StopTimer();
                try
                {
                    LicenseExpiry?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception x)
                {
                    _logger.Error(x);
                }
            }
            else
            {
                // Example: with expiry at 12:00 and 5 minutes before expiry configured, the
                // warning threshold is 11:55. Because this is the else branch, a check that
                // crosses both thresholds raises only the expiry.
                DateTime refreshTime = _licenseExpiry - _refreshTimeBeforeExpiry;

                if (_lastCheck < refreshTime && checkTime >= refreshTime)
                {
                    try
                    {
                        LicenseExpiryWarning?.Invoke(this, EventArgs.Empty);
                    }
                    catch (Exception x)
                    {
                        _logger.Error(x);
                    }
                }
            }

            // Recorded in both branches, so the next check's window starts where this one ended.
            _lastCheck = checkTime;
        }

        public void StartTimers(DateTime? licenseExpirationUtcTime)
        {
            // Calling again with the same non-default expiry returns early, so the running timer
            // and its check history are left untouched.
            if (_licenseExpiry != DateTime.MinValue
                && licenseExpirationUtcTime == _licenseExpiry)
            {
                return;
            }

            StopTimer();

            // A null expiry leaves the timer stopped and keeps the previous _licenseExpiry.
            if (licenseExpirationUtcTime == null) return;

            DateTime currentTime = DateTime.UtcNow;
            _licenseExpiry = licenseExpirationUtcTime.Value;
            // For an already expired license, the expiry is stored but the timer stays stopped and
            // no event is raised.
            if (currentTime >= _licenseExpiry) return;

            // A zero due time runs the first check at once and then one every minute. Change
            // returning false is turned into an exception.
            if (!_checkTimer.Change(TimeSpan.FromMilliseconds(0), _checkInterval))
                throw new InvalidOperationException("Failed to start license timer.");

            _logger.Debug($"Starting license expiry timers. Expires at: {licenseExpirationUtcTime}/Current " +
                    $"Time: {currentTime}/Time To Exp: {_licenseExpiry - currentTime}");
        }

        public void StopTimer()
        {
            // A value of -1 ms equals Timeout.Infinite, which disables both the due time and the
            // period.
            _checkTimer.Change(TimeSpan.FromMilliseconds(-1), TimeSpan.FromMilliseconds(-1));
        }

        public void Dispose()
        {
            _checkTimer.Dispose();
        }
    }
}
