/*
 * Builds the session service context for a server connection and keeps it in a single-context
 * registry, so later handle requests reuse it. Building runs in order: read server settings,
 * create the client and license strategy, refresh the token, run the QwlLocking challenge and
 * unlock, load configurations and example phrases, then create the optional services that the
 * server type and feature flags allow. Most failures show an error window and return null. Once a
 * ConnectionManager and ServerStatusChangeMonitor exist, these early exits dispose both. A
 * successful build registers the session for telemetry before returning it.
 */
using log4net;
using Microsoft.Extensions.DependencyInjection;
using BrataTo.Common.Configuration.Authentication;
using BrataTo.Common.Configuration.Forms;
using BrataTo.Common.Configuration.Permissions;
using BrataTo.Common.Licensing;
using BrataTo.Common.Telemetry.Cloud;
using BrataTo.Controls.WpfControls;
using BrataTo.Core;
using BrataTo.IdentityManagement;
using BrataTo.IdentityManagement.Cloud;
using BrataTo.Licensing;
using BrataTo.Rewriter;
using SELDENO.QwlAnalyzer;
using BrataTo.Common.Analysis.Snapshots;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace BrataTo.Common.Main
{
    public sealed class SessionServiceContextFactory
    {
        private readonly IServiceProvider _parentProvider;
        /// <summary>
        /// MakeHandleAsync builds a new context only when TryGet finds none registered.
        /// </summary>
        private readonly SingleContextRegistry<SessionServiceContext> _sessionContextRegistry;
        private static readonly log4net.ILog _logger = LogManager.GetLogger(typeof(SessionServiceContextFactory));

        public SessionServiceContextFactory(IServiceProvider parentProvider)
        {
            _parentProvider = parentProvider
                ?? throw new ArgumentNullException(nameof(parentProvider));
            _sessionContextRegistry = new SingleContextRegistry<SessionServiceContext>();
        }

        /// <summary>
        /// Returns null when the build is abandoned (bad settings, closed connection window,
        /// client, token or unlock failure); nothing is registered then, so the next call starts
        /// over.
        /// </summary>
        public async Task<IContextHandle<SessionServiceContext>?> MakeHandleAsync()
        {
            if (!_sessionContextRegistry.TryGet(out var contextHandle))
            {
                var context = await BuildSessionServiceContextAsync(_parentProvider);

                if (context == null)
                {
                    return null;
                }

                // Only a fully built context is registered and wrapped in a handle.
                contextHandle = _sessionContextRegistry.Register(context);
            }

            return contextHandle;
        }

        private async Task<SessionServiceContext?> BuildSessionServiceContextAsync(IServiceProvider parentProvider)
        {
            var serverDataFactory = parentProvider.GetRequiredService<ServerDataFactory>();

            ServerData? serverData;
            try
            {
                // Returns null when the user closes the server connection window; a
                // ServerDataException means the stored settings are invalid.
                serverData = serverDataFactory.CreateServerData();
            }
            catch (ServerDataException)
            {
                ErrorWindow.ShowError(new ServerSettingsError(), "Server Settings Error");
                return null;
            }

            //User closed the server connection window
            if (serverData == null)
            {
                return null;
            }

            //Client & strategy creation
            ServerClient client;
            ServerType serverType;
            ServerFeatures serverFeatures;
            HttpClientManager httpClientManager;
            ILicenseStrategy strategy;
            try
            {
                (client, strategy, serverType, serverFeatures, httpClientManager) = await ServerClientFactory.CreateClientAndStrategyAsync(serverData);
            }
            catch (ServerVersionException ex)
            {
                //ServerClient already logged the stacktrace
                _logger.Error("Server version exception", ex);
                ErrorWindow.ShowError(new ServerVersionError(false), "Server Version Error");
                return null;
            }
            catch (Exception ex)
            {
                _logger.Error("Error building client", ex);
                // HTTP failures and authorization failures each show their own error window and
                // return null; any other exception reaches the rethrow below.
                if (ex is HttpRequestException)
                {
                    ErrorWindow.ShowError(new ServerError(serverData.ServerUrl), "Server Error");
                    return null;
                }
                else if (ex is AuthorizationException)
                {
                    _logger.Error(ex.Message);
                    ErrorWindow.ShowError(new TenantConfigError(), "Tenant Config Error");
                    return null;
                }

                // A bare throw keeps the original stack trace for the caller of MakeHandleAsync.
                throw;
            }

            CloudClient? cloudClient = client as CloudClient;

            //Monitor server status
            var serverStatusChangeMonitor = new ServerStatusChangeMonitor(client);

            // From this point on, every early return disposes this connection manager and the
            // status monitor.
            var connectionManager = new ConnectionManager(strategy, serverStatusChangeMonitor, client, serverData);

            //Qts validator
            ConfigurationNameValidator? configurationNameValidator = null;
            // QTS gets a validator built on the client cast to QtsClient, Cloud gets the plain
            // validator, and any other server type leaves it null.
            if (serverType == ServerType.QTS)
            {
                configurationNameValidator = new QtsConfigurationNameValidator((BrataTo.IdentityManagement.QtsClient)client);
            }
            else if (serverType == ServerType.Cloud)
            {
                configurationNameValidator = new ConfigurationNameValidator();
            }

            //Refresh token
            bool tokenSuccess;
            try
            {
                // A false result means the refresh did not succeed; it is handled below,
                // separately from exceptions.
                tokenSuccess = await connectionManager.RefreshTokenInformationAsync();
            }
            catch (Exception ex)
            {
                CleanUpConnection(ref connectionManager, ref serverStatusChangeMonitor);

                // Authorization failures and user cancellation are only logged, with no error
                // window; every other exception also shows a server error.
                if (ex is AuthorizationException)
                {
                    _logger.Error(ex.Message);
                }
                else if (ex is BrataTo.Auth.AuthCancelledException)
                {
                    _logger.Error("User canceled authentication");
                }
                else
                {
                    _logger.Error("Error refreshing token information", ex);
                    ErrorWindow.ShowError(new ServerError(serverData.ServerUrl), "Server Error");
                }
                return null;
            }
            // A failed refresh cleans up quietly, without showing an error.
            if (!tokenSuccess)
            {
                CleanUpConnection(ref connectionManager, ref serverStatusChangeMonitor);
                return null;
            }

            //Unlock
            httpClientManager.SetTokenProvider(connectionManager);
            try
            {
                string challengeCode = QwlLocking.ChallengeCode();
                // A null or empty challenge code skips the server round trip and the unlock.
                if (!string.IsNullOrEmpty(challengeCode))
                {
                    // QTS servers use the QTS key fingerprint; every other server type uses the
                    // cloud one.
                    string keyFingerprint = serverType == ServerType.QTS
                        ? QwlLocking.QtsKeyFingerprint()
                        : QwlLocking.CloudKeyFingerprint();

                    string packagedUnlockCode = await client.GetResponseCodeAsync(keyFingerprint, challengeCode);
                    QwlLocking.Unlock(packagedUnlockCode);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error unlocking qwl", ex);
                ErrorWindow.ShowError(new UnlockError(), "Server Error");
                CleanUpConnection(ref connectionManager, ref serverStatusChangeMonitor);
                return null;
            }

            //Configuration
            var permissionsManager = new ConfigurationManager(connectionManager, configurationNameValidator);
            // These loads have no try/catch here, so an exception from either propagates to the
            // caller of MakeHandleAsync.
            await permissionsManager.LoadConfigurationsAsync();
            await permissionsManager.GetExamplePhrasesAsync();

            SnapshotClient? snapshotClient = null;
            // Depends only on the feature flag, so snapshots can exist for QTS as well as Cloud.
            if (serverFeatures.IsFeatureSupported(ServerFeature.Snapshots))
            {
                snapshotClient = new SnapshotClient(httpClientManager);
            }

            ServerInfoService? serverInfoService = null;
            BrataTo.Platform.Navigation.CloudNavigator? cloudNavigator = null;
            RewriteService? rewriteService = null;
            RewriteSettingsService? rewriteSettingsService = null;
            CloudTelemetryService? cloudTelemetryService = null;
            // Everything in this block is Cloud-only; for QTS these stay null and the context
            // skips registering them.
            if (serverType == ServerType.Cloud)
            {
                serverInfoService = new ServerInfoService(httpClientManager);

                if (serverFeatures.IsFeatureSupported(ServerFeature.Rewrite))
                {
                    // The settings service is created first because the rewrite service takes it,
                    // and its settings are fetched before the context is built.
                    rewriteSettingsService = new RewriteSettingsService(httpClientManager);
                    rewriteService = new RewriteService(httpClientManager, rewriteSettingsService);

                    await rewriteSettingsService.GetRewriteSettingsAsync();
                }

                if (serverFeatures.IsFeatureSupported(ServerFeature.CloudTelemetry))
                {
                    cloudTelemetryService = new CloudTelemetryService(httpClientManager);
                }

                //Cloud Navigator is only supported for Cloud, not QTS
                cloudNavigator = new BrataTo.Platform.Navigation.CloudNavigator(httpClientManager);
            }

            // The connection manager and the other services passed here now belong to the session
            // context.
            var sessionContext = new SessionServiceContext(parentProvider, connectionManager, permissionsManager, serverFeatures, serverInfoService, snapshotClient, rewriteService, rewriteSettingsService, cloudTelemetryService, cloudNavigator);
            // Registration uses the new context's hash code as its session id.
            sessionContext.RegisterQvsSessionTelemetry(serverData, serverType);
            return sessionContext;
        }

        private void CleanUpConnection(ref ConnectionManager connectionManager, ref ServerStatusChangeMonitor serverStatusChangeMonitor)
        {
            connectionManager.Dispose();
            // The connection manager is disposed before the status monitor it was constructed
            // with.
            serverStatusChangeMonitor.Dispose();
        }
    }
}
