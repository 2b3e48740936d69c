/*
 * Exercises the QTS and cloud server clients end to end against the StandInServer shared through
 * the Server collection. Each test saves configurations under fresh GUID names so runs do not
 * collide, then reads, updates and deletes them and checks which exception type and message each
 * refusal maps to. The last test covers the snapshot, rewrite, rewrite-settings and server-info
 * services over one HTTP manager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using BrataTo.Analysis;
using BrataTo.Analysis.AnalysisArtifacts;
using BrataTo.Common.Analysis.Snapshots;
using BrataTo.IdentityManagement;
using BrataTo.IdentityManagement.Cloud;
using BrataTo.Rewriter;
using BrataTo.Snapshots.Model;
using Xunit;

namespace BrataTo.Tests.Session
{
    /// <summary>
    /// Tests in the Server collection share one StandInServer and are not run in parallel with each
    /// other.
    /// </summary>
    [Collection("Server")]
    public class ServerClientTests
    {
        private readonly StandInServer _server;

        public ServerClientTests(StandInServer server) => _server = server;

        /// <summary>
        /// Builds a configuration whose data holds one resource, id "r-" plus the name, with the
        /// four phrases a to d; with no id, the saved result carries the id the server gave it.
        /// </summary>
        internal static BrataToConfiguration Config(string name, string schema = "3.0", string id = null) => new BrataToConfiguration(new JsonObject
        {
            ["configurationId"] = id, ["configurationName"] = name, ["configurationSchemaVersion"] = schema,
            ["data"] = new JsonObject { ["resourceList"] = new JsonArray(new JsonObject { ["id"] = "r-" + name, ["phrases"] = new JsonArray("a", "b", "c", "d") }) },
        });

        [Fact]
        public async Task UnlockCodeAndSignOutAreRefused()
        {
            using (var cloud = new CloudClient(_server.NewManager(_server.CloudUrl)))
            {
                // The cloud client refuses an unlock code with AuthorizationException, and the QTS
                // client below with AuthenticationException, both with the same message text.
                var ex = await Assert.ThrowsAsync<AuthorizationException>(() => cloud.GetResponseCodeAsync("key", "challenge"));
                Assert.Contains("unlock code is refused", ex.Message);
            }
            using (var qts = new QtsClient(_server.NewManager(_server.QtsUrl)))
            {
                var ex = await Assert.ThrowsAsync<AuthenticationException>(() => qts.GetResponseCodeAsync("key", "challenge"));
                Assert.Contains("unlock code is refused", ex.Message);
                // Signing out of QTS with a null token throws TokenInvalidException.
                await Assert.ThrowsAsync<TokenInvalidException>(() => qts.LogoutAsync(null));
            }
        }

        [Fact]
        public async Task QtsServerKeepsTheConfigurationsItIsSent()
        {
            using var qts = new QtsClient(_server.NewManager(_server.QtsUrl));
            Assert.False(await qts.IsServerOutdatedAsync());
            string name = "Qts " + Guid.NewGuid();
            var saved = await qts.SaveConfigurationAsync(Config(name));
            string id = saved.ConfigurationId;
            // An update of the saved configuration raises its version from 1 to 2.
            Assert.Equal(2, (await qts.UpdateConfigurationAsync(saved)).Summary.ConfigurationVersion);
            Assert.Contains((await qts.GetConfigurationSummariesAsync()), s => s.ConfigurationId == id && s.ConfigurationVersion == 2);
            // The examples resource lists the resource with only the first three of the four
            // phrases sent: a, b and c.
            Assert.Contains("{\"id\":\"r-" + name + "\",\"phrases\":[\"a\",\"b\",\"c\"]}", await qts.GetResourceAsync(ServerClient.EXAMPLES_SUFFIX));

            // Another configuration may not take the name (409 is passed through); a body without data is a 400.
            await Assert.ThrowsAsync<ReadOnlyException>(() => qts.SaveConfigurationWithAccessGroupsAsync(Config(name, id: Guid.NewGuid().ToString()), null));
            var bad = await Assert.ThrowsAsync<AuthenticationException>(() => qts.SaveConfigurationAsync(new BrataToConfiguration(new JsonObject { ["configurationName"] = "x" })));
            Assert.Equal("There was an issue with the inputs provided.", bad.Message);

            Assert.True(await qts.DeleteConfigurationVersionAsync(id, 2));
            // Deleting version 2 leaves version 1 as the current one.
            Assert.Equal(1, (await qts.GetConfigurationAsync(id)).Summary.ConfigurationVersion);
            Assert.True(await qts.DeleteConfigurationAsync(id));
            // ThrowsAsync<Exception> matches the exact type, so the QTS client reports a deleted
            // configuration as a plain Exception, unlike the cloud client below.
            var gone = await Assert.ThrowsAsync<Exception>(() => qts.GetConfigurationAsync(id));
            Assert.StartsWith("We were unable to reach a resource", gone.Message);
        }

        [Fact]
        public async Task CloudServerKeepsTheConfigurationsOfItsTenant()
        {
            using var cloud = new CloudClient(_server.NewManager(_server.CloudUrl));
            // An unknown tenant id gives an empty list, while an empty one returns the single
            // tenant the server knows.
            Assert.Empty(await cloud.GetTenantConfigurationAsync("elsewhere"));
            cloud.TenantConfig = (await cloud.GetTenantConfigurationAsync("")).Single();
            var groups = (await cloud.GetAccessGroupsAsync()).ToList();
            Assert.Equal("Everyone", groups.Single().Name);

            string name = "Cloud " + Guid.NewGuid();
            // The cloud save passes _server.Schema in place of the default "3.0".
            var saved = await cloud.SaveConfigurationWithAccessGroupsAsync(Config(name, _server.Schema), groups);
            Assert.Contains(await cloud.GetConfigurationSummariesAsync(), s => s.ConfigurationId == saved.ConfigurationId && s.ConfigurationName == name);
            Assert.Equal(name, (await cloud.GetConfigurationAsync(saved.ConfigurationId)).ConfigurationName);
            // Saving another id under a name already in use gives System.Data.ReadOnlyException,
            // as on QTS.
            await Assert.ThrowsAsync<System.Data.ReadOnlyException>(() => cloud.SaveConfigurationAsync(Config(name, _server.Schema, Guid.NewGuid().ToString())));

            Assert.True(await cloud.DeleteConfigurationAsync(saved.ConfigurationId));
            var gone = await Assert.ThrowsAsync<AuthorizationException>(() => cloud.GetConfigurationAsync(saved.ConfigurationId));
            Assert.StartsWith("We were unable to reach the requested resource", gone.Message);
        }

        [Fact]
        public async Task SnapshotsRewritesSettingsAndPortalComeFromTheServer()
        {
            using var http = _server.NewManager(_server.CloudUrl);
            var snapshot = await new SnapshotClient(http).PostSnapshotAsync(new SnapshotRequestPayload
            {
                Metadata = new SnapshotMetadata { ConfigurationName = "Base" },
                Source = new SnapshotSourceData { DocumentId = "doc-1", DocumentName = "Spec.docx" },
            });
            // The timeline address is the cloud URL plus /portal/timeline/ and the document id.
            Assert.Equal(_server.CloudUrl + "/portal/timeline/doc-1", snapshot.TimelineUrl);

            var settings = new RewriteSettingsService(http);
            var rewrite = new RewriteService(http, settings);
            await settings.GetRewriteSettingsAsync();
            // The rewrite service sees the thresholds the settings service fetched just before, 5
            // and 4.
            Assert.Equal((5, 4), (rewrite.RewriteSettings.ManualRewriteThreshold, rewrite.RewriteSettings.AutomaticRewriteThreshold));
            var reply = await rewrite.PostRequirementRewriteAsync(new RewriteRequestPayload
            {
                Requirement = "the pump should stop quickly when the tank is full", RewriteStyle = RewriteStyle.EARS,
            });
            Assert.True(reply.IsSuccess && reply.Value.RewriteSuccessful);
            Assert.Equal("When the tank is full, the pump shall stop within 1 second.", reply.Value.SuggestedRequirements.Single().Requirement);

            // Only the known tenant has a portal address; any other name gives null.
            Assert.Equal(_server.CloudUrl + "/portal", await new ServerInfoService(http).GetServerUrl("bratato"));
            Assert.Null(await new ServerInfoService(http).GetServerUrl("elsewhere"));
        }
    }
}
