using System.IO;
using BrataTo.Common.Controls;
using BrataTo.Telemetry;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace BrataTo.Common.Debugging
{
    /// <summary>
    /// Sets up log4net for the add-in: the general log and the telemetry log, both in the
    /// add-in's local log folder.
    /// </summary>
    public static class LoggingConfig
    {
        /// <summary>The folder holding the log files (also the telemetry log).</summary>
        public static string LogFileDirectory { get; private set; }

        public static void Configure(OfficeApp officeApp)
        {
            LogFileDirectory = Path.Combine(officeApp.LocalUserFolderPath, "Logs");
            Directory.CreateDirectory(LogFileDirectory);

            var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(LoggingConfig).Assembly);
            var appender = new RollingFileAppender
            {
                Name = "BrataTo",
                File = Path.Combine(LogFileDirectory, "BrataTo.log"),
                Layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline"),
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaxSizeRollBackups = 5,
                MaximumFileSize = "10MB",
                StaticLogFileName = true,
                LockingModel = new FileAppender.MinimalLock()
            };
            // The telemetry logger writes only to its own file.
            appender.AddFilter(new log4net.Filter.LoggerMatchFilter { LoggerToMatch = "Telemetry", AcceptOnMatch = false });
            appender.ActivateOptions();

            hierarchy.Root.AddAppender(appender);
            hierarchy.Root.AddAppender(Log4NetTelemetryLogger.CreateTelemetryAppender(LogFileDirectory));
            hierarchy.Root.Level = log4net.Core.Level.Info;
            hierarchy.Configured = true;
        }
    }
}
