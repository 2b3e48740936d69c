/*
 * Immutable result of ConfigurationProvider: whether tracking is on, the captured host system and
 * an installation object, all fixed at construction.
 */
namespace BrataTo.Telemetry
{
    internal class TelemetryConfig: ITelemetryConfiguration
    {
        public bool IsTrackingEnabled { get; }
        public HostSystem System { get; }
        public Installation Installation { get; }

        public TelemetryConfig(
            bool isTelemetryEnabled, 
            HostSystem hostSystem,
            Installation install)
        {
            IsTrackingEnabled = isTelemetryEnabled;
            System = hostSystem;
            Installation = install;
        }
    }
}
