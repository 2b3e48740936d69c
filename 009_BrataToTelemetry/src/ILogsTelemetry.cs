/*
 * Sink for already formatted telemetry text, one record per call.
 */
namespace BrataTo.Telemetry
{
    internal interface ILogsTelemetry
    {
        void LogTelemetry(string telemetryRecord);
    }
}
