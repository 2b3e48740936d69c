/*
 * Covers the two ends of telemetry. In the first test, a log4net MemoryAppender and a navigation
 * poster are attached to TelemetryManager's process-wide state, a TelemetryClient is driven, and
 * everything is detached again in a finally block. The test then checks the single "Telemetry" log
 * line and the last two navigation posts. In the second test, TelemetryPackager zips a temporary
 * directory, and unzipping the result shows which files went in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrataTo.Common.Telemetry;
using BrataTo.Core;
using BrataTo.Telemetry;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Xunit;

namespace BrataTo.Tests.Common
{
    public class TelemetryClientTests
    {
        [Fact]
        public void EventsGoToTheTelemetryLogAndModalScreensToTheNavigationSink()
        {
            // The lock makes sure that, when reading Instance throws InvalidOperationException,
            // only one caller creates the settings repository. It is created under a new temporary
            // directory.
            lock (typeof(UserSettingsRepository))
            {
                try { _ = UserSettingsRepository.Instance; }
                catch (InvalidOperationException)
                {
                    UserSettingsRepository.CreateInstance(Path.Combine(Path.GetTempPath(), "bratato-tests-" + Guid.NewGuid().ToString("N")));
                }
            }
            var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(TelemetryManager).Assembly);
            var log = new MemoryAppender();
            hierarchy.Root.AddAppender(log);
            hierarchy.Configured = true;
            var posted = new List<IDictionary<string, string>>();
            // Only the details dictionary is kept, because the assertions read only its "From" and
            // "To" entries.
            TelemetryManager.SetNavigationEventPoster((name, details) => posted.Add(details));
            TelemetryManager.SetNavigationTracking(true);
            var client = new TelemetryClient();
            try
            {
                client.Track(TelemetryClient.TelemetryEvent.Button_Click, "CommonTestsRibbon", new Dictionary<string, string> { ["Button"] = "Help" });
                client.TrackNavigation(NavigationLocation.Marking);
                // Disposing the modal tracker posts the move back, so entering and leaving Help
                // gives "Marking>Help" and then "Help>Marking".
                using (client.TrackModalNavigation(NavigationLocation.Help)) { }
            }
            finally
            {
                TelemetryManager.SetNavigationTracking(false);
                TelemetryManager.SetNavigationEventPoster(null);
                hierarchy.Root.RemoveAppender(log);
            }

            var line = log.GetEvents().Where(e => e.LoggerName == "Telemetry").Select(e => e.RenderedMessage)
                          .Single(m => m.Contains("CommonTestsRibbon"));
            Assert.Contains("\"Button_Click\"", line);
            Assert.Contains("\"Help\"", line);
            // Only the last two posts are compared, so any posts made before these calls do not
            // affect the result.
            Assert.Equal(new[] { "Marking>Help", "Help>Marking" }, posted.Skip(posted.Count - 2).Select(d => d["From"] + ">" + d["To"]));
        }

        [Fact]
        public void TheTelemetryPackageHoldsTheTelemetryLogsOnly()
        {
            var dir = Path.Combine(Path.GetTempPath(), "bratato-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "Telemetry_Word_1.jsonl"), "{}");
                // A rotated copy with a ".1" suffix counts as a telemetry log and is expected in
                // the package.
                File.WriteAllText(Path.Combine(dir, "Telemetry_Word_1.jsonl.1"), "{}");
                File.WriteAllText(Path.Combine(dir, "BrataTo.log"), "general log");
                var package = Path.Combine(dir, "out.seldeno");
                // The stale non-zip content has to be replaced, or extracting the package would
                // fail.
                File.WriteAllText(package, "old");

                new TelemetryPackager().Package(dir, package);

                var unpacked = Path.Combine(dir, "unpacked");
                // Extracting into a subfolder keeps the files read back separate from the source
                // files, since GetFiles lists only the top level.
                System.IO.Compression.ZipFile.ExtractToDirectory(package, unpacked);
                Assert.Equal(new[] { "Telemetry_Word_1.jsonl", "Telemetry_Word_1.jsonl.1" }, Directory.GetFiles(unpacked).Select(Path.GetFileName).OrderBy(n => n));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
