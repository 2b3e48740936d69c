/*
 * Forwards tracking calls to the static TelemetryManager and its trackers. Track, TrackNavigation
 * and TrackModalNavigation catch any exception and log it as a warning. The navigation calls do
 * nothing when TelemetryManager returns no navigation tracker. The session members and EndTracking
 * pass straight through to TelemetryManager.
 */
using System;
using System.Collections.Generic;
using BrataTo.Common.Licensing;
using BrataTo.IdentityManagement;
using BrataTo.Telemetry;
using log4net;

namespace BrataTo.Common.Telemetry
{
    /// <summary>
    /// The add-in's telemetry over 009's TelemetryManager. A failure to record is logged and never
    /// reaches the caller.
    /// </summary>
    public sealed class TelemetryClient : ITelemetryClient
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TelemetryClient));

        /// <summary>
        /// Each member's name, taken through ToString, becomes the recorded event name, so renaming
        /// a member changes what is recorded.
        /// </summary>
        public enum TelemetryEvent
        {
            Action,
            Analysis,
            Button_Click,
            ConvertDocumentFormat,
            Dropdown_Change,
            Remove_Requirements,
            Resize,
            Search,
            Slider_Change
        }

        /// <summary>The event is recorded under its enum name, with the name as its origin.</summary>
        public void Track(TelemetryEvent telemetryEvent, string name, Dictionary<string, string> properties = null)
        {
            try
            {
                // For example, Track(TelemetryEvent.Button_Click, "Analyze") records the event
                // "Button_Click" with "Analyze" as its name; properties may stay null.
                TelemetryManager.GetTelemetryTracker().Track(telemetryEvent.ToString(), name, properties);
            }
            catch (Exception ex)
            {
                _logger.Warn($"Could not track {telemetryEvent} {name}", ex);
            }
        }

        public void Track(Exception exception)
        {
            try
            {
                TelemetryManager.GetTelemetryTracker().Track(exception);
            }
            catch (Exception ex)
            {
                _logger.Warn("Could not track an exception", ex);
            }
        }

        public void TrackNavigation(NavigationLocation location, IDictionary<string, string> details = null)
        {
            try
            {
                // The null-conditional call skips navigation when there is no navigation tracker.
                TelemetryManager.GetNavigationTracker()?.NavigateTo(location, details);
            }
            catch (Exception ex)
            {
                _logger.Warn($"Could not track navigation to {location}", ex);
            }
        }

        /// <summary>Never null: without a tracker the handle does nothing.</summary>
        public IDisposable TrackModalNavigation(NavigationLocation location)
        {
            try
            {
                // A missing tracker and a throwing one both yield a NoScope, so callers can
                // dispose the result in a using block in every case.
                return TelemetryManager.GetNavigationTracker()?.BeginModalNavigation(location) ?? new NoScope();
            }
            catch (Exception ex)
            {
                _logger.Warn($"Could not track modal navigation to {location}", ex);
                return new NoScope();
            }
        }

        /// <summary>The server type is recorded as the session's licence type.</summary>
        public void RegisterQvsSession(string sessionId, string version, ServerData serverData, ServerType serverType)
        {
            // The server type's enum name is passed as the licence name, together with the fixed
            // value 0.
            TelemetryManager.RegisterQvsSession(sessionId, version, new License(serverType.ToString(), 0));
        }

        public void DeregisterQvsSession(string sessionId)
        {
            TelemetryManager.DeregisterQvsSession(sessionId);
        }

        public string GetCurrentlyTrackedSystemID() => TelemetryManager.GetCurrentlyTrackedSystemID();

        public void EndTracking()
        {
            TelemetryManager.EndTracking();
        }

        /// <summary>
        /// Empty handle returned when modal tracking cannot start, so disposing it does nothing.
        /// </summary>
        private sealed class NoScope : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
