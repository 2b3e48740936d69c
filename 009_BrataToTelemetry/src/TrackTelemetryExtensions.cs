/*
 * Shorthand Track overloads that build a TelemetryEvent from a name with an optional origin and
 * properties, or from an exception.
 */
using System;
using System.Collections.Generic;

namespace BrataTo.Telemetry
{
   public static class TrackTelemetryExtensions
    {
        /// <summary>
        /// A call with only a name binds here rather than to the next overload, because C# prefers
        /// the candidate that needs no default arguments.
        /// </summary>
        public static void Track(this ITracksTelemetry self,
            string telemetryEventName)
        {
            self.Track(new TelemetryEvent(telemetryEventName, 
                TelemetryEvent.EventType.Telemetry));
        }

        public static void Track(this ITracksTelemetry self,
            string telemetryEventName, 
            string origin = "", 
            IDictionary<string, string> trackedProperties = null)
        {
            self.Track(new TelemetryEvent(telemetryEventName,
                TelemetryEvent.EventType.Telemetry, 
                origin,
                trackedProperties));
        }

        public static void Track(this ITracksTelemetry self,
            Exception e)
        {
            // The exception's short type name becomes the event name, its Source the origin, and
            // its message the single Message detail.
            TelemetryEvent telemetryEvent = new TelemetryEvent(e.GetType().Name, 
                TelemetryEvent.EventType.Error, 
                e.Source,
                new Dictionary<string, string>{["Message"] = e.Message});
            
            self.Track(telemetryEvent);
        }
    }
}
