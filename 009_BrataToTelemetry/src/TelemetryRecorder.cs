/*
 * Passes each record straight to the injected store; recording adds no filtering or formatting of
 * its own.
 */
namespace BrataTo.Telemetry
{
    internal class TelemetryRecorder : IRecordsTelemetry
    {
        private readonly IStore _telemetryStore;

        public TelemetryRecorder(IStore telemetryStore)
        {
            _telemetryStore = telemetryStore;
        }

        public void Record(TelemetryRecord record) => _telemetryStore.Store(record);
    }
}
