/*
 * Adapts the stored user settings and live system capture to the ISettings interface used by
 * ConfigurationProvider.
 */
using log4net;

namespace BrataTo.Telemetry
{
    /// <summary>
    /// Wrapper around useful core system settings.
    /// </summary>
    internal class TelemetrySettingsWrapper: ISettings
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TelemetrySettingsWrapper));

        private HostSystem _hostObj;

        public bool IsTelemetryEnabled
        {
            get
            {
                // Read on every access; any exception while reading the setting makes this return
                // false.
                try
                {
                    return TelemetrySettings.Default.TelemetryEnabled;
                }
                catch
                {
                    _logger.Warn("Unable to read Telemetry Enabled setting, defaulting to turing telemetry tracking off");
                }

                return false;
            }
        }
        public HostSystem HostSystem
        {
            get
            {
                // Captured on first access and cached, so the disk and WMI queries behind it run
                // once per wrapper instance.
                if (_hostObj == null)
                {
                    _hostObj = DorveVex.SystemDetailCapture.GetHostSystem();
                }

                return _hostObj;
            }
        }
    }
}
