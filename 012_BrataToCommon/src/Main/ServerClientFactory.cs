/*
 * Connects to a configured server and builds the objects needed to talk to it and license against
 * it. CreateClientAndStrategyAsync creates one HttpClientManager and pings the server through
 * GetServerTypeAsync to learn its kind. It then builds a matching client, authenticator and
 * license strategy for Cloud or QTS servers. The same manager is used for the ping, passed to the
 * client and returned in the tuple.
 */
using log4net;
using BrataTo.Common.Licensing;
using BrataTo.Common.Licensing.LicenseStrategy;
using BrataTo.IdentityManagement;
using BrataTo.IdentityManagement.Cloud;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using BrataTo.Common.Utils;
using BrataTo.Licensing;

namespace BrataTo.Common.Main
{
    internal static class ServerClientFactory
    {
        static readonly ILog _logger = LogManager.GetLogger(typeof(ServerClientFactory));

        public static async Task<(ServerClient, ILicenseStrategy, ServerType, ServerFeatures, HttpClientManager)> CreateClientAndStrategyAsync(ServerData serverData)
        {
            // Built once and reused, so the ping below and whichever client is created all go
            // through this instance.
            var httpClientManager = new HttpClientManager(
                serverData.ServerUrl,
                SystemSettings.Default.ServerTimeoutMS,
                VersionGetter.Instance.QvsVersion.ToString(),
                VersionGetter.Instance.OfficeApp.Name
            );
            var pingResult = await GetServerTypeAsync(httpClientManager).ConfigureAwait(false);

            var serverType = pingResult;
            // Features depend only on the detected type, and both branches return them unchanged.
            var features = ServerFeatures.CreateServerFeatures(serverType);

            switch (serverType)
            {
                case ServerType.Cloud:
                    var cloudClient = new CloudClient(httpClientManager, null);
                    var tenantConfs = await cloudClient.GetTenantConfigurationAsync(serverData.Tenant);
                    TenantConfiguration tenantConf;
                    // Only the first tenant configuration is used when several come back. An empty
                    // result is logged and stops creation with an AuthorizationException.
                    if (tenantConfs.Count > 0)
                    {
                        tenantConf = tenantConfs.First();
                        // The configuration is set on the client before the authenticator is built
                        // from the same value.
                        cloudClient.TenantConfig = tenantConf;
                        _logger.Debug("Tenant configuration found for tenant " + serverData.Tenant);
                    }
                    else
                    {
                        _logger.Error("No tenant configuration found for tenant " + serverData.Tenant);
                        throw new AuthorizationException("No tenant configuration found for tenant " + serverData.Tenant);
                    }
                    var cloudAuthenticator = new CloudAuthenticator(cloudClient, tenantConf);
                    ILicenseStrategy strategy = new CloudLicenseStrategy(cloudAuthenticator, serverData);
                    return (cloudClient, strategy, serverType, features, httpClientManager);

                case ServerType.QTS:
                    var qtsClient = new QtsClient(httpClientManager);
                    // An outdated QTS server aborts with ServerVersionException before any
                    // authenticator or strategy is created.
                    if (await qtsClient.IsServerOutdatedAsync())
                    {
                        throw new ServerVersionException("The server version is outdated. Please update the server to the latest version.");
                    }
                    var teamsAuthenticator = new TeamsAuthenticator(qtsClient, serverData);
                    strategy = new QtsLicenseStrategy(teamsAuthenticator, serverData);
                    return (qtsClient, strategy, serverType, features, httpClientManager);

                // Any other type throws here, including Unknown from a failed or unrecognized
                // ping.
                default:
                    throw new Exception("Unknown license strategy");
            }
        }

        public static async Task<ServerType> GetServerTypeAsync(HttpClientManager httpClientManager)
        {
            using (var request = httpClientManager.MakeRequest("/ping", HttpMethod.Get, null, null))
            using (var response = await httpClientManager.HttpClient.SendAsync(request).ConfigureAwait(false))
            {
                // A non-success status, an empty body or a body matching neither marker all fall
                // through to Unknown.
                if (response.IsSuccessStatusCode)
                {
                    var type = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!string.IsNullOrEmpty(type))
                    {
                        // The QTS check runs first, so a body containing both "QTS" and "Cloud
                        // Server" is treated as QTS. Matching is a case-sensitive substring
                        // search.
                        if (type.Contains("QTS"))
                            return ServerType.QTS;

                        if (type.Contains("Cloud Server"))
                            return ServerType.Cloud;
                    }
                }
            }

            return ServerType.Unknown;
        }
    }
}
