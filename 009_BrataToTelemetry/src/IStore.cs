/*
 * Contract for a sink that takes one TelemetryRecord per Store call.
 */
namespace BrataTo.Telemetry
{
    internal interface IStore
    {
        void Store(TelemetryRecord telemetryRecord);
    }
}
