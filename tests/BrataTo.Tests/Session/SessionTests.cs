/*
 * Exercises the session build over StandInServer: choosing client and license strategy from the
 * server data, cloud sign-in, configuration load, select, save and delete on QTS, reachability
 * reports, and telemetry that reaches the server. Server data comes from SessionSupport, which
 * sets registry values for the read, and the factory is called through reflection. Tests that show
 * dialogs run inside UiThread.Run, so every await returns to one WinForms thread, while a
 * DialogAnswerer answers each dialog and records its text. Each configuration test builds its own
 * connection and ConfigurationManager through QtsSession and disposes the connection at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using BrataTo.Analysis;
using BrataTo.Common.Configuration.Permissions;
using BrataTo.Common.Licensing;
using BrataTo.Common.Main;
using BrataTo.Common.Telemetry;
using BrataTo.Common.Telemetry.Cloud;
using BrataTo.Core;
using BrataTo.Excel.Main;
using BrataTo.IdentityManagement;
using BrataTo.IdentityManagement.Cloud;
using BrataTo.Telemetry;
using Xunit;

namespace BrataTo.Tests.Session
{
    /// <summary>
    /// The session build's steps one by one (the build itself names WPF error windows, which Mono
    /// cannot load), over the server stand-in.
    /// </summary>
    [Collection("Server")]
    public class SessionTests
    {
        private readonly StandInServer _server;

        public SessionTests(StandInServer server)
        {
            _server = server;
            // Each test first makes sure the user settings and VersionGetter exist, since the
            // clients and managers below are built as after the add-in start.
            SessionSupport.EnsureAddInStarted();
        }

        /// <summary>
        /// Reads the server's own log of received requests as text, so a test can check which
        /// endpoints a flow called.
        /// </summary>
        private async Task<string> Requests()
        {
            using var http = _server.NewManager(_server.CloudUrl);
            using var response = await http.SendRequestAsync("/_standin/requests", HttpMethod.Get);
            return await response.Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task ServerClientFactoryPicksClientAndStrategyFromPing()
        {
            var cloudData = SessionSupport.MakeServerData(OfficeAppType.Word, _server.CloudUrl, "bratato", "cloud");
            // The last tuple item, the HTTP manager, is not needed here and is discarded.
            var (cloud, cloudStrategy, cloudType, cloudFeatures, _) = await SessionSupport.CreateClientAndStrategyAsync(cloudData);
            Assert.Equal("bratato", Assert.IsType<CloudClient>(cloud).TenantConfig.TenantId);
            // A cloud server yields CloudLicenseStrategy and supports snapshots.
            Assert.Equal(("CloudLicenseStrategy", ServerType.Cloud, true), (cloudStrategy.GetType().Name, cloudType, cloudFeatures.IsFeatureSupported(ServerFeature.Snapshots)));
            cloud.Dispose();

            // QTS server data has no tenant, and the result has no optional features at all.
            var qtsData = SessionSupport.MakeServerData(OfficeAppType.Excel, _server.QtsUrl, null, "qts");
            var (qts, qtsStrategy, qtsType, qtsFeatures, _) = await SessionSupport.CreateClientAndStrategyAsync(qtsData);
            Assert.IsType<QtsClient>(qts);
            Assert.Equal(("QtsLicenseStrategy", ServerType.QTS, ServerFeature.None), (qtsStrategy.GetType().Name, qtsType, qtsFeatures.Features));
            qts.Dispose();

            var unknownTenant = SessionSupport.MakeServerData(OfficeAppType.Word, _server.CloudUrl, "elsewhere", "cloud");
            // A tenant the server does not know fails the factory call itself with
            // AuthorizationException.
            await Assert.ThrowsAsync<AuthorizationException>(() => SessionSupport.CreateClientAndStrategyAsync(unknownTenant));
        }

        [Fact]
        public void CloudSignInEndsUnlicensed() => UiThread.Run(async () =>
        {
            var serverData = SessionSupport.MakeServerData(OfficeAppType.Word, _server.CloudUrl, "bratato", "cloud");
            var (client, strategy, _, _, _) = await SessionSupport.CreateClientAndStrategyAsync(serverData);
            using var monitor = new ServerStatusChangeMonitor(client);
            using var connection = new ConnectionManager(strategy, monitor, client, serverData);
            // The answerer is disposed before the later checks, which stops its polling timer.
            using (var user = new DialogAnswerer())
            {
                // Sign-in shows exactly one dialog and ends in AuthorizationException.
                await Assert.ThrowsAsync<AuthorizationException>(() => connection.RefreshTokenInformationAsync());
                Assert.Single(user.Seen);
            }
            Assert.False(connection.IsLicenseActive);
            // After the refused sign-in the license is inactive and there is no license token.
            Assert.Null(await connection.GetLicenseTokenAsync());
            string requests = await Requests();
            // The flow got as far as OIDC discovery but never called a sessions endpoint.
            Assert.Contains("GET /oidc/.well-known/openid-configuration", requests);
            Assert.DoesNotContain("/sessions/", requests);
        });

        /// <summary>
        /// Builds a QTS connection and a ConfigurationManager with the QTS name validator; the
        /// caller owns the connection and disposes it.
        /// </summary>
        private async Task<(ConnectionManager, ConfigurationManager)> QtsSession()
        {
            var serverData = SessionSupport.MakeServerData(OfficeAppType.Excel, _server.QtsUrl, null, "qts");
            var (client, strategy, _, _, _) = await SessionSupport.CreateClientAndStrategyAsync(serverData);
            var connection = new ConnectionManager(strategy, new ServerStatusChangeMonitor(client), client, serverData);
            return (connection, new ConfigurationManager(connection, new QtsConfigurationNameValidator((QtsClient)client)));
        }

        [Fact]
        public void ConfigurationsAreLoadedSelectedAndSavedAsANewName() => UiThread.Run(async () =>
        {
            var (connection, manager) = await QtsSession();
            using (connection)
            {
                // The selection before any load is the built-in configuration, whose name is tried
                // below as a reserved one.
                var builtIn = manager.SelectedConfiguration;
                string taken = "Taken " + Guid.NewGuid();
                await ((QtsClient)connection.ServerClient).SaveConfigurationAsync(ServerClientTests.Config(taken));
                await manager.LoadConfigurationsAsync();
                // The taken configuration is found after the built-in entry at index 0, and both
                // entries are enabled.
                int index = manager.LocalConfigurationSummaries.ToList().FindIndex(s => s.ConfigurationName == taken);
                Assert.True(index > 0 && manager.GetConfigurationEnabled(index));
                Assert.True(manager.GetConfigurationEnabled(0));

                BrataToConfiguration changedTo = null;
                manager.OnSelectedConfigurationChanged += (s, e) => changedTo = e.Configuration;
                // Selecting by id raises OnSelectedConfigurationChanged with the newly selected
                // configuration.
                await manager.SelectConfigAsync(manager.GetConfigurationId(index));
                Assert.Equal(taken, changedTo.ConfigurationName);

                // A modified copy is listed right after its original.
                manager.SetSelectedConfiguration(manager.SelectedConfiguration.CreateModified());
                Assert.True(manager.LocalConfigurationSummaries[index + 1].IsModifiedCopy);
                // The label adds the version in parentheses and a star for a modified copy, so
                // version 1 of the taken name reads "(1)*".
                Assert.Equal(taken + "(1)*", manager.GetConfigurationLabel(index + 1));

                // Save as: refused for an empty, a reserved and a used name, then saved and selected.
                string name = "Copy " + Guid.NewGuid();
                // The four names are typed in turn; the built-in name upper-cased is still refused
                // as reserved, so that check ignores letter case.
                using (var user = new DialogAnswerer("", builtIn.ConfigurationName.ToUpperInvariant(), taken, name))
                {
                    Assert.True(await manager.PublishConfigCopyAsync(null));
                    var seen = user.Seen;
                    // Dialogs 1 to 3 carry the refusals in the order the names were typed, and
                    // dialog 4 confirms the save under the last name.
                    Assert.Equal(5, seen.Count);
                    Assert.Contains("Name cannot be empty", seen[1]);
                    Assert.Contains("is a reserved name", seen[2]);
                    Assert.Contains("Name is already in use", seen[3]);
                    Assert.Contains("Configuration has been saved as: " + name, seen[4]);
                }
                // The saved copy is selected as a plain configuration at version 1, no longer a
                // modified copy.
                Assert.Equal((name, false, 1), (manager.SelectedConfiguration.ConfigurationName, manager.SelectedConfiguration.IsModifiedCopy, manager.SelectedConfiguration.Summary.ConfigurationVersion));
                Assert.Contains(manager.LocalConfigurationSummaries, s => s.ConfigurationName == name);

                await manager.GetExamplePhrasesAsync();
                // Example phrases include the resource of the configuration saved earlier through
                // the client.
                Assert.Contains(manager.ExamplePhrases, p => (string)p["id"] == "r-" + taken);
            }
        });

        [Fact]
        public void ConfigurationsAreSavedInPlaceAndDeleted() => UiThread.Run(async () =>
        {
            var (connection, manager) = await QtsSession();
            using (connection)
            {
                string name = "Own " + Guid.NewGuid();
                var saved = await ((QtsClient)connection.ServerClient).SaveConfigurationAsync(ServerClientTests.Config(name));
                await manager.LoadConfigurationsAsync();
                await manager.SelectConfigAsync(saved.ConfigurationId);

                // A selection without changes has nothing to save.
                Assert.False(await manager.PublishCurrentConfigurationAsync(null));
                var modified = manager.SelectedConfiguration.CreateModified();
                // Changing the data of the modified copy gives the in-place publish something to
                // save.
                modified.ConfigData["data"]["note"] = "changed";
                manager.SetSelectedConfiguration(modified);
                using (new DialogAnswerer())
                {
                    // The answerer confirms the publish, and the configuration is saved under its
                    // own id as version 2.
                    Assert.True(await manager.PublishCurrentConfigurationAsync(null));
                }
                Assert.Equal((2, false, "changed"), (manager.SelectedConfiguration.Summary.ConfigurationVersion, manager.SelectedConfiguration.IsModifiedCopy,
                    (string)manager.SelectedConfiguration.ConfigData["data"]["note"]));

                using (var user = new DialogAnswerer())
                {
                    Assert.True(await manager.DeleteConfigurationAsync(null));
                    // The one confirmation shown names the configuration with its version, here
                    // (2) after the in-place save.
                    Assert.Contains("Delete the configuration " + name + "(2)", user.Seen.Single());
                    // The built-in selection that follows cannot be deleted.
                    Assert.False(await manager.DeleteConfigurationAsync(null));
                }
                Assert.DoesNotContain(manager.LocalConfigurationSummaries, s => s.ConfigurationId == saved.ConfigurationId);
                // After the delete, the selection falls back to the first entry.
                Assert.Equal(manager.GetConfigurationId(0), manager.SelectedConfiguration.ConfigurationId);
            }
        });

        [Fact]
        public void ARefreshDoesNotSelectAVersionSavedByANewerClient() => UiThread.Run(async () =>
        {
            var (connection, manager) = await QtsSession();
            using (connection)
            {
                var saved = await ((QtsClient)connection.ServerClient).SaveConfigurationAsync(ServerClientTests.Config("Newer " + Guid.NewGuid()));
                await manager.LoadConfigurationsAsync();
                await manager.SelectConfigAsync(saved.ConfigurationId);
                // A separate client built with "99.0" updates the configuration; the test treats
                // it as the newer client saving the next version.
                using (var newer = new QtsClient(new HttpClientManager(_server.QtsUrl, 20000, "99.0", "Excel")))
                {
                    await newer.UpdateConfigurationAsync(saved);
                }

                await manager.LoadConfigurationsAsync();
                // The refresh does not keep that configuration selected and falls back to the
                // first entry.
                Assert.Equal(manager.GetConfigurationId(0), manager.SelectedConfiguration.ConfigurationId);
            }
        });

        [Fact]
        public async Task UnreachableServerIsReported()
        {
            var serverData = SessionSupport.MakeServerData(OfficeAppType.Excel, _server.QtsUrl, null, "qts");
            var (client, strategy, _, _, _) = await SessionSupport.CreateClientAndStrategyAsync(serverData);
            // Only the strategy is kept from the factory; its client is disposed and replaced by
            // one for an address the test expects not to answer.
            client.Dispose();
            var closed = new QtsClient(_server.NewManager("https://127.0.0.1:9"));
            using var monitor = new ServerStatusChangeMonitor(closed);
            using var connection = new ConnectionManager(strategy, monitor, closed, serverData);
            var reports = new System.Collections.Generic.List<bool>();
            // Each ConnectionAvailableCheck report is recorded by its reachable flag only.
            connection.ConnectionAvailableCheck += (reachable, expiry) => reports.Add(reachable);
            // No name validator is passed, as this test only loads.
            var manager = new ConfigurationManager(connection, null);

            await manager.LoadConfigurationsAsync();
            Assert.False(await monitor.CheckAsync());
            // Exactly two availability reports arrive, both false, and the selection stays on the
            // first entry.
            Assert.Equal(new[] { false, false }, reports);
            Assert.Equal(manager.GetConfigurationId(0), manager.SelectedConfiguration.ConfigurationId);
        }

        [Fact]
        public async Task TelemetryEventsArePostedAndRefusalsReported()
        {
            using var http = _server.NewManager(_server.CloudUrl);
            var telemetry = new CloudTelemetryService(http);
            string id = Guid.NewGuid().ToString();
            // Posted events can be read back with a GET on the same telemetry path, which must
            // hold the random id sent as a property.
            await telemetry.PostTelemetryAsync(new TelemetryPayload { EventName = "Navigate", Timestamp = DateTimeOffset.UtcNow, LogLevel = "Info",
                Properties = new System.Collections.Generic.Dictionary<string, string> { ["to"] = id } });
            using (var stored = await http.SendRequestAsync("platform/v1/telemetry", HttpMethod.Get))
            {
                Assert.Contains(id, await stored.Content.ReadAsStringAsync());
            }
            // A refused event is thrown, so the batcher keeps it queued.
            await Assert.ThrowsAsync<HttpRequestException>(() => telemetry.PostTelemetryAsync(new TelemetryPayload()));
        }

        /// <summary>
        /// A cloud session joined as the session factory joins it, under the add-in's context: its
        /// navigations reach the server until it is disposed (its logging-out popup runs on the
        /// test-only WPF stand-in). The finally resets the opt-in and poster if the test fails.
        /// </summary>
        [Fact]
        public void NavigationReachesTheCloudServerDuringASession() => UiThread.Run(async () =>
        {
            var serverData = SessionSupport.MakeServerData(OfficeAppType.Word, _server.CloudUrl, "bratato", "cloud");
            var (client, strategy, _, features, http) = await SessionSupport.CreateClientAndStrategyAsync(serverData);
            using var connection = new ConnectionManager(strategy, new ServerStatusChangeMonitor(client), client, serverData);
            var addIn = new ExcelAddinServiceContext(new ExcelRibbonServiceContext(new QvsServiceProvider()));
            // The session context gets a CloudTelemetryService on the HTTP manager the factory
            // returned, the fifth tuple item.
            var session = new SessionServiceContext(addIn.ServiceProvider, connection, new ConfigurationManager(connection, new ConfigurationNameValidator()),
                features, cloudTelemetryService: new CloudTelemetryService(http));
            try
            {
                // A new TelemetryClient is used, so its navigations can reach the server only
                // through what the session set up.
                var telemetry = new TelemetryClient();
                using var reader = _server.NewManager(_server.CloudUrl);
                async Task<bool> NavigateAndFindAtServerAsync()
                {
                    string id = Guid.NewGuid().ToString();
                    // 21 moves back and forth make at least the 20 events on which the batcher sends.
                    for (int i = 0; i < 21; i++)
                    {
                        telemetry.TrackNavigation(i % 2 == 0 ? NavigationLocation.Quality : NavigationLocation.Similarity, new Dictionary<string, string> { ["test"] = id });
                    }
                    string stored = "";
                    // Polls up to 20 times at 250 ms, about five seconds, and stops as soon as the
                    // id shows up in the stored events.
                    for (int wait = 0; wait < 20 && !stored.Contains(id); wait++)
                    {
                        await Task.Delay(250);
                        using var response = await reader.SendRequestAsync("platform/v1/telemetry", HttpMethod.Get);
                        stored = await response.Content.ReadAsStringAsync();
                    }
                    return stored.Contains(id);
                }

                Assert.True(await NavigateAndFindAtServerAsync());
                // After the session is disposed, a second round with a new id must not be found at
                // the server.
                session.Dispose();
                Assert.False(await NavigateAndFindAtServerAsync());
            }
            finally
            {
                TelemetryManager.SetNavigationTracking(false);
                TelemetryManager.SetNavigationEventPoster(null);
            }
        });
    }
}
