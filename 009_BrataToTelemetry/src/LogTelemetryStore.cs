/*
 * Stores telemetry by serializing each record to one JSON string with the shared serializer
 * options from HttpClientManager, then passing it to the telemetry logger.
 */
using System.Text.Json;
using System;
using BrataTo.IdentityManagement;

namespace BrataTo.Telemetry
{
    internal class LogTelemetryStore : IStore
    {
        private readonly ILogsTelemetry _logger;

        public LogTelemetryStore(ILogsTelemetry logger)
        {
            _logger = logger;
        }

        public void Store(TelemetryRecord telemetryRecord)
        {
            // Convert to JSON and write to the telemetry log
            var jsonString = JsonSerializer.Serialize(telemetryRecord, HttpClientManager.SerializerOptions);

            _logger.LogTelemetry(jsonString);
        }
    }
}
