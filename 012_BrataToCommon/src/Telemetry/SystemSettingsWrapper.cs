/*
 * Passes the telemetry request date and Save straight through to the SystemSettings default
 * instance; the members are virtual, so a subclass can replace them without touching stored
 * settings.
 */
using System;

namespace BrataTo.Common.Telemetry
{
    /// <summary>The telemetry request settings of SystemSettings.</summary>
    public class SystemSettingsWrapper
    {
        public virtual DateTime TelemetryRequestDate
        {
            get => SystemSettings.Default.TelemetryRequestDate;
            set => SystemSettings.Default.TelemetryRequestDate = value;
        }

        public virtual void Save() => SystemSettings.Default.Save();
    }
}
