/*
 * Writes telemetry strings to a dedicated log4net logger named Telemetry and builds the rolling
 * file appender that captures that logger's output, one line per record.
 */
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using log4net.Appender;
using log4net.Filter;
using log4net.Layout;

namespace BrataTo.Telemetry
{
    // See: https://stackoverflow.com/questions/37927358/log-to-different-files-using-log4net
    // See: https://stackoverflow.com/questions/5986623/marker-based-filtering-using-log4net
    public class Log4NetTelemetryLogger : ILogsTelemetry
    {
        private readonly log4net.ILog _logger;

        public Log4NetTelemetryLogger()
        {
            // The name must match the appender's LoggerToMatch filter, otherwise the DenyAllFilter
            // drops the records.
            _logger = log4net.LogManager.GetLogger("Telemetry");
        }

        public void LogTelemetry(string telemetryRecord)
        {
            _logger.Info(telemetryRecord);
        }

        public static IAppender CreateTelemetryAppender(string logFolder)
        {
            var productName =
                Process.GetCurrentProcess().MainModule.FileVersionInfo.FileDescription?.Replace(" ", "_") ?? "QVS";
            var systemId = DorveVex.SystemDetailCapture.GetGuid();

            var appender = new RollingFileAppender
            {
                Name = "Telemetry",
                File = Path.Combine(logFolder, $"Telemetry_{productName}_{systemId}.jsonl"),
                Layout = new PatternLayout
                {
                    ConversionPattern = "%message%n"
                },
                LockingModel = new FileAppender.MinimalLock(),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaxSizeRollBackups = 5,
                MaximumFileSize = "10MB",
                StaticLogFileName = true
            };

            // log4net tries filters in order, so events from the Telemetry logger are accepted
            // first and everything else falls through to DenyAllFilter.
            appender.AddFilter(new LoggerMatchFilter { LoggerToMatch = "Telemetry", AcceptOnMatch = true });
            appender.AddFilter(new DenyAllFilter());
            appender.ActivateOptions();

            return appender;
        }
    }
}
