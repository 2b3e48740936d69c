/*
 * Contract for a component that takes one TelemetryRecord per Record call.
 */
namespace BrataTo.Telemetry
{
    internal interface IRecordsTelemetry
    {
        void Record(TelemetryRecord record);
    }
}
