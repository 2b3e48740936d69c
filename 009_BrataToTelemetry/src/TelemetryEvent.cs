/*
 * Describes one tracked occurrence: a name, a kind, where it came from, and string key-value
 * details.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BrataTo.Telemetry
{
    public class TelemetryEvent
    {
        /// <summary>
        /// When written with System.Text.Json, the kind is serialized by member name, such as
        /// Error, rather than as a number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter<EventType>))]
        public enum EventType
        {
            Error,
            Telemetry,
            AppSession,
            QvsSession
        }

        public string Name { get; private set; }
        public EventType Type { get; private set; }
        public string Origin { get; private set; }
        public IDictionary<string, string> Details { get; private set; }

        public TelemetryEvent(
            string name,
            EventType type = EventType.Telemetry,
            string origin = "",
            IDictionary<string, string> trackedProperties = null)
        {
            Name = name;
            Origin = origin;
            // Details are never null, because a null argument becomes an empty dictionary.
            Details = trackedProperties ?? new Dictionary<string, string>();
            Type = type;
        }
    }
}
