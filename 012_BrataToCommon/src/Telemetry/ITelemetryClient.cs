using System;
using System.Collections.Generic;
using BrataTo.Common.Licensing;
using BrataTo.IdentityManagement;
using BrataTo.Telemetry;

namespace BrataTo.Common.Telemetry
{
    /// <summary>What the add-in reports to telemetry: user actions, errors, screens and sessions.</summary>
    public interface ITelemetryClient
    {
        void Track(TelemetryClient.TelemetryEvent telemetryEvent, string name, Dictionary<string, string> properties = null);

        void Track(Exception exception);

        void TrackNavigation(NavigationLocation location, IDictionary<string, string> details = null);

        /// <summary>A modal screen shown until the returned handle is disposed.</summary>
        IDisposable TrackModalNavigation(NavigationLocation location);

        void RegisterQvsSession(string sessionId, string version, ServerData serverData, ServerType serverType);

        void DeregisterQvsSession(string sessionId);

        string GetCurrentlyTrackedSystemID();

        void EndTracking();
    }
}
