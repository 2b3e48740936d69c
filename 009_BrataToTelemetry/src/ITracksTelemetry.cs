/*
 * Public contract for handing a TelemetryEvent over to be tracked.
 */
namespace BrataTo.Telemetry
{
    public interface ITracksTelemetry
    {
        void Track(TelemetryEvent telemetryEvent);
    }
}
