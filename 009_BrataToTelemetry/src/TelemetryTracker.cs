/*
 * Turns each event into a TelemetryRecord stamped with the current context snapshot and passes it
 * to the recorder, but only while the context manager reports tracking as enabled.
 */
namespace BrataTo.Telemetry
{
    internal sealed class TelemetryTracker : ITracksTelemetry
    {
        private readonly IRecordsTelemetry _telemetryRecorder;
        private readonly IManagesContext _contextManager;

        private readonly object lockObject = new object();

        public TelemetryTracker(
            IRecordsTelemetry telemetryRecorder,
            IManagesContext contextManager)
        {
            _telemetryRecorder = telemetryRecorder;
            _contextManager = contextManager;
        }

        public void Track(TelemetryEvent telemetryEvent)
        {
            // A null event is dropped without error.
            if (telemetryEvent == null) return;

            // The lock serializes building and storing records, so concurrent Track calls reach
            // the recorder one at a time.
            lock (lockObject)
            {
                if (_contextManager.IsTrackingEnabled)
                {
                    var telemetryRecord =
                        new TelemetryRecord(
                            telemetryEvent,
                            _contextManager.CurrentContextDetails.Context);

                    _telemetryRecorder.Record(telemetryRecord);
                }
            }
        }
    }
}
