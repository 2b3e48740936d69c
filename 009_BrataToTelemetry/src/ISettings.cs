/*
 * Read-only settings: a telemetry on/off flag and the host system.
 */
namespace BrataTo.Telemetry
{
    internal interface ISettings
    {
        bool IsTelemetryEnabled { get; }
        HostSystem HostSystem { get; }
    }
}
