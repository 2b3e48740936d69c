/*
 * One stored telemetry entry: the event, the context snapshot taken when it was tracked, and a
 * fresh random GUID string identifying the record.
 */
using System;

namespace BrataTo.Telemetry
{
    internal class TelemetryRecord
    {
        public string ID { get; private set; }
        public TelemetryEvent Event { get; private set; }
        public Context Context { get; private set; }

        public TelemetryRecord(TelemetryEvent telemetryEvent, Context eventContext)
        {
            ID = Guid.NewGuid().ToString();
            Event = telemetryEvent;
            Context = eventContext;
        }
    }
}
