/*
 * Holds the application session for the process lifetime and the currently active QVS session, and
 * returns a fresh ContextDetails snapshot on every read. A shared lock keeps snapshot reads and
 * UpdateCurrentContext from overlapping.
 */
using System;

namespace BrataTo.Telemetry
{
    internal sealed class TelemetryContextManager : IManagesContext
    {
        private readonly ApplicationSession _currentAppSession;
        private QvsSession _qvsSession;

        private readonly object lockObject = new object();

        public bool IsTrackingEnabled { get; }
        public HostSystem HostSystem { get; private set; }
        public ContextDetails CurrentContextDetails
        {
            get
            {
                lock (lockObject)
                {
                    // Seconds since the Unix epoch, truncated by the int cast: 90.7 seconds
                    // elapsed becomes 90.
                    var currentUnixTimeStamp = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;

                    return new ContextDetails(
                        _currentAppSession,
                        _qvsSession,
                        currentUnixTimeStamp);
                }
            }
        }

        public TelemetryContextManager(
            ITelemetryConfiguration telemetryConfig,
            ApplicationSession appSession)
        {
            // Both arguments are required; the tracking flag and host system are copied once here
            // and do not change afterwards.
            if (telemetryConfig == null) throw new ArgumentNullException(nameof(telemetryConfig));
            if (appSession == null) throw new ArgumentNullException(nameof(appSession));

            _currentAppSession = appSession;
            IsTrackingEnabled = telemetryConfig.IsTrackingEnabled;
            HostSystem = telemetryConfig.System;
        }

        public void UpdateCurrentContext(QvsSession qvsSessionID)
        {
            lock (lockObject)
            {
                _qvsSession = qvsSessionID;
            }
        }
    }
}
