using System;
using System.Collections.Generic;

namespace BrataTo.Common.Telemetry.Cloud
{
    /// <summary>One event as posted to the cloud telemetry endpoint.</summary>
    public sealed class TelemetryPayload
    {
        public string EventName { get; set; }

        public DateTimeOffset Timestamp { get; set; }

        public string LogLevel { get; set; }

        public Dictionary<string, string> Properties { get; set; }
    }
}
