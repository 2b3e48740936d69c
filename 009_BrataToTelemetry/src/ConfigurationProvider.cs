/*
 * Builds the telemetry configuration from the injected settings, reading the enabled flag and host
 * system through its properties on each access.
 */
using System;
using log4net;

namespace BrataTo.Telemetry
{
    internal class ConfigurationProvider
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ConfigurationProvider));

        private readonly ISettings Settings;
        public bool TelemetryEnabled => Settings.IsTelemetryEnabled;
        public HostSystem System => Settings.HostSystem;

        public ConfigurationProvider(ISettings settings)
        {
            Settings = settings;
        }
        
        internal ITelemetryConfiguration GetInitializedTelemetryConfig()
        {
            try
            {
                // A disabled setting only logs a warning; the configuration is still built and
                // carries the false flag.
                if (!TelemetryEnabled)
                {
                    _logger.Warn("Telemetry tracking is not enabled");
                }
                
                return new TelemetryConfig(
                    TelemetryEnabled,
                    System,
                    null
                );
            }
            catch (Exception e)
            {
                // If reading the settings throws, tracking is forced off and a configuration is
                // returned instead of the exception.
                _logger.Error("Unable to Initialize TelemetryTracker", e);
                return new TelemetryConfig(
                    false,
                    System,
                    null);
            }
        }
    }
}
