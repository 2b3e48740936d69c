/*
 * Read-only configuration giving the tracking switch, host system and installation.
 */
namespace BrataTo.Telemetry
{
    internal interface ITelemetryConfiguration
    {
        bool IsTrackingEnabled { get; }

        HostSystem System { get; }

        Installation Installation { get; }
    }
}
