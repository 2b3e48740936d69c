/*
 * Wraps modal navigation telemetry scopes so that errors are logged as warnings and never reach
 * the calling form. Begin disposes any scope still open before starting a new one for the
 * location. End disposes the scope and always returns null, so callers can clear their field in
 * one assignment.
 */
using BrataTo.Common.Telemetry;
using BrataTo.Telemetry;
using log4net;
using System;

namespace BrataTo.Common.Controls;

internal static class DialogNavigationScope
{
    private static readonly ILog _logger = LogManager.GetLogger(typeof(DialogNavigationScope));
    private static readonly ITelemetryClient _telemetryClient = new TelemetryClient();

    public static IDisposable? Begin(IDisposable? existingScope, NavigationLocation location)
    {
        try
        {
            existingScope?.Dispose();
            return _telemetryClient.TrackModalNavigation(location);
        }
        catch (Exception ex)
        {
            _logger.Warn("There was a problem tracking dialog navigation telemetry ", ex);
            return null;
        }
    }

    public static IDisposable? End(IDisposable? scope)
    {
        try
        {
            scope?.Dispose();
        }
        catch (Exception ex)
        {
            _logger.Warn("There was a problem tracking dialog navigation telemetry ", ex);
        }

        return null;
    }
}
