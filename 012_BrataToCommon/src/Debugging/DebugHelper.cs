/*
 * Logs an unexpected exception with its type, the calling member's name, its message and its stack
 * trace, then sends it to telemetry and passes a generic message to ShowErrorDialog. When a loaded
 * assembly's name marks a test host, the exception is rethrown wrapped before any of that runs.
 * One telemetry client is created when the type initializes and is shared by all calls.
 */
using BrataTo.Common.Telemetry;
using BrataTo.Controls;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

using log4net;

using BrataTo.Common.Properties;

using static BrataTo.Controls.QvsMessageDialog;

namespace BrataTo.Common.Debugging
{
    public static class DebugHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void HandleUnknownException(this Exception exception, ILog logger, [CallerMemberName] string callerName = "")
        {
            // This runs first so that under tests the exception surfaces as a failure and nothing
            // is logged, tracked or shown.
            ThrowIfTesting(exception);
            string errMessage = $"Error {exception.GetType().FullName} in {callerName}: {exception.Message + exception.StackTrace}";
            logger.Error(errMessage, exception);
            string message = "An error has occurred. If the error persists, restart BrataTo or contact support.";

            _telemetryClient.Track(exception);

            ShowErrorDialog(message, Resources.QvsErrorCaption);
        }
        private static void ThrowIfTesting(Exception exception)
        {
            // The assembly name is lowercased before the prefix check, so the match ignores case.
            if (AppDomain.CurrentDomain.GetAssemblies().Any(a => a.FullName.ToLowerInvariant().StartsWith("microsoft.visualstudio.testplatform")))
            {
                throw new Exception(exception.Message, exception);
            };
        }

        private static readonly ITelemetryClient _telemetryClient = new TelemetryClient();
    }
}
