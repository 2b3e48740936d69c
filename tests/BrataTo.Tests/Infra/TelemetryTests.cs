/*
 * Tests telemetry output: events written by the log4net appender as JSON lines carrying their
 * session context, and navigation events handed to a poster only after opt-in. Both tests go
 * through the process-wide TelemetryManager, so each first calls EndTracking to close sessions
 * earlier tests left open and start from a new app session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using BrataTo.Core;
using BrataTo.Telemetry;
using log4net;
using log4net.Repository.Hierarchy;
using Xunit;

namespace BrataTo.Tests.Infra;

public class TelemetryTests
{
    // Telemetry reads its switch from the process-wide user settings, which the add-in start creates.
    private static void EnsureUserSettings()
    {
        // This lock on the type object is the same one SessionSupport takes, so tests running in
        // parallel do not both create the settings instance.
        lock (typeof(UserSettingsRepository))
        {
            try { _ = UserSettingsRepository.Instance; }
            catch (InvalidOperationException)
            {
                // Instance throws InvalidOperationException until an instance exists; the created
                // one gets a fresh folder under the temp path.
                UserSettingsRepository.CreateInstance(Path.Combine(Path.GetTempPath(), "bratato-tests-" + Guid.NewGuid().ToString("N")));
            }
        }
    }

    [Fact]
    public void EventsAreWrittenAsJsonLinesWithTheirSessionContext()
    {
        EnsureUserSettings();
        TelemetryManager.EndTracking();
        using var dir = new TempDir();
        // The appender goes on the root of the repository for TelemetryManager's assembly, and
        // Configured is set so loggers there write through it.
        var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(TelemetryManager).Assembly);
        var appender = Log4NetTelemetryLogger.CreateTelemetryAppender(dir.Path);
        hierarchy.Root.AddAppender(appender);
        hierarchy.Configured = true;
        try
        {
            // A message from an ordinary logger must not reach the telemetry file: the first line
            // asserted below is the app session start.
            LogManager.GetLogger("Other").Info("not telemetry");
            var tracker = TelemetryManager.GetTelemetryTracker();
            tracker.Track("Button_Click", "Ribbon", new Dictionary<string, string> { ["Button"] = "Analyze" });
            var doc = Guid.NewGuid().ToString();
            TelemetryManager.RegisterQvsSession(doc, "7.1", new License("cloud", 1700000000));
            tracker.Track(new InvalidOperationException("boom"));
            TelemetryManager.DeregisterQvsSession(doc);
            TelemetryManager.EndTracking();
        }
        finally
        {
            // Removing and closing the appender in finally closes the file before it is read and
            // keeps later tests' logging out of it.
            hierarchy.Root.RemoveAppender(appender);
            appender.Close();
        }

        var file = Directory.GetFiles(dir.Path, "Telemetry_*.jsonl").Single();
        var lines = File.ReadAllLines(file).Select(l => JsonNode.Parse(l)).ToList();
        // EndTracking also ends sessions other tests of this process left open, before the app session.
        Assert.Equal(new[] { "AppSession Start", "Telemetry Button_Click", "QvsSession Start", "Error InvalidOperationException", "QvsSession End", "AppSession End" },
            lines.Take(5).Append(lines.Last()).Select(l => (string)l["event"]["type"] + " " + (string)l["event"]["name"]));

        var appSession = (string)lines[0]["event"]["details"]["SessionId"];
        Assert.All(lines, l => Assert.True(appSession == (string)l["context"]["activeAppSessionId"] && Guid.TryParse((string)l["id"], out _)));
        // timeStamp is in Unix seconds, so it must fall within the last minute before this check.
        Assert.InRange((int)lines[1]["context"]["timeStamp"], DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        Assert.Equal(("Ribbon", "Analyze"), ((string)lines[1]["event"]["origin"], (string)lines[1]["event"]["details"]["Button"]));
        // No QVS session is registered yet when the button event is tracked.
        Assert.Null((string)lines[1]["context"]["activeQvsSessionId"]);

        var qvsSession = (string)lines[2]["event"]["details"]["SessionId"];
        Assert.Equal(("7.1", "cloud"), ((string)lines[2]["event"]["details"]["QvsVersion"], (string)lines[2]["event"]["details"]["QvsLicenceType"]));
        Assert.Equal((qvsSession, "boom"), ((string)lines[3]["context"]["activeQvsSessionId"], (string)lines[3]["event"]["details"]["Message"]));
        Assert.Equal(qvsSession, (string)lines[4]["event"]["details"]["SessionId"]);
        Assert.Null((string)lines.Last()["context"]["activeQvsSessionId"]);
    }

    [Fact]
    public void NavigationIsPostedOnlyWhenOptedInWithDwellAndSessionIds()
    {
        EnsureUserSettings();
        TelemetryManager.EndTracking();
        var posted = new List<IDictionary<string, string>>();
        // The poster collects each event's details and checks that every event is named Navigate.
        TelemetryManager.SetNavigationEventPoster((name, details) => { Assert.Equal("Navigate", name); posted.Add(details); });
        var navigation = TelemetryManager.GetNavigationTracker();

        navigation.NavigateTo(NavigationLocation.Home);
        // Before SetNavigationTracking(true), a navigation posts nothing and BeginModalNavigation
        // returns null.
        Assert.Null(navigation.BeginModalNavigation(NavigationLocation.Help));
        Assert.Empty(posted);

        TelemetryManager.SetNavigationTracking(true);
        TelemetryManager.SetFocusedDocument("doc-9");
        // The caller's To entry is overridden by the tracker's own value, while Extra is passed
        // through, as the first posted entry shows.
        navigation.NavigateTo(NavigationLocation.Home, new Dictionary<string, string> { ["To"] = "ignored", ["Extra"] = "x" });
        navigation.NavigateTo(NavigationLocation.Configuration);
        TelemetryManager.EndTracking();

        Assert.Equal(new[] { "None>Home", "Home>Configuration" }, posted.Select(d => d["From"] + ">" + d["To"]));
        // The first event comes from None with a dwell of "0"; documentId comes from
        // SetFocusedDocument and sessionId is empty here.
        Assert.Equal(("0", "x", "doc-9", ""), (posted[0]["DwellMsOnFrom"], posted[0]["Extra"], posted[0]["documentId"], posted[0]["sessionId"]));
        Assert.True(Guid.TryParse(posted[0]["appSessionId"], out _) && long.Parse(posted[1]["DwellMsOnFrom"]) >= 0);
    }
}
