/*
 * Holds the services for one server session in a child service provider built over the
 * application's provider. The constructor seeds it with the connection, configuration and feature
 * objects, plus whichever optional snapshot, rewrite, telemetry and navigator services the caller
 * supplies. It also ties the shared MainRibbon to this session: it sets the ribbon's server-URL
 * and portal-navigation delegates and subscribes to its LogOut event, which invalidates the
 * license. When cloud telemetry is present, a batcher forwards global navigation events to that
 * service. Dispose undoes this wiring and then disposes the provider.
 */
using log4net;
using Microsoft.Extensions.DependencyInjection;
using BrataTo.Common.Analysis.Snapshots;
using BrataTo.Common.Configuration.Permissions;
using BrataTo.Common.Licensing;
using BrataTo.Common.Telemetry;
using BrataTo.Common.Telemetry.Cloud;
using BrataTo.Common.Utils;
using BrataTo.Core;
using BrataTo.IdentityManagement;
using BrataTo.Rewriter;
using BrataTo.Telemetry;
using System;
using System.Threading.Tasks;

namespace BrataTo.Common.Main
{
    public sealed class SessionServiceContext : IServiceContext, IDisposable
    {
        public IServiceProvider ServiceProvider => _serviceProvider;

        /// <summary>
        /// Built over the parent provider in the constructor; Dispose disposes it as its final
        /// step.
        /// </summary>
        private readonly QvsServiceProvider _serviceProvider;
        private readonly MainRibbon _mainRibbon;

        /// <summary>
        /// Each session gets its own telemetry client, used only for session register and
        /// deregister calls.
        /// </summary>
        private readonly ITelemetryClient _telemetryClient = new TelemetryClient();

        private static readonly log4net.ILog _logger = LogManager.GetLogger(typeof(SessionServiceContext));
        /// <summary>
        /// Stays null unless a cloud telemetry service was passed in; Dispose checks for null
        /// before draining it.
        /// </summary>
        private readonly CloudTelemetryEventBatcher? _navigationTelemetryBatcher;

        public SessionServiceContext(IServiceProvider parentProvider,
            ConnectionManager connectionManager,
            ConfigurationManager permissionsManager,
            ServerFeatures serverFeatures,
            ServerInfoService? serverInfoService = null,
            SnapshotClient? snapshotClient = null,
            RewriteService? rewriteService = null,
            RewriteSettingsService? rewriteSettingsService = null,
            CloudTelemetryService? cloudTelemetryService = null,
            BrataTo.Platform.Navigation.CloudNavigator? cloudNavigator = null)
        {
            if (parentProvider == null)
            {
                throw new ArgumentNullException(nameof(parentProvider));
            }

            _serviceProvider = new QvsServiceProvider(parentProvider);

            //Retrieve services from the main provider first so we don't overwrite session services with shared services
            _mainRibbon = _serviceProvider.GetService<MainRibbon>();

            // These three are always registered; each optional service below is added only when it
            // is non-null.
            _serviceProvider.AddService(serverFeatures);
            _serviceProvider.AddService(connectionManager);
            _serviceProvider.AddService(permissionsManager);

            if (snapshotClient != null)
            {
                _serviceProvider.AddService(snapshotClient);
            }

            if (serverInfoService != null)
            {
                // Only the ribbon delegate is taken from the server info service; the service
                // itself is not added to the provider.
                _mainRibbon.GetServerUrl = serverInfoService.GetServerUrl;
            }

            //Rewriter Services
            if (rewriteService != null)
            {
                _serviceProvider.AddService(rewriteService);
            }

            if (rewriteSettingsService != null)
            {
                _serviceProvider.AddService(rewriteSettingsService);
            }

            //Telemetry Services
            if (cloudTelemetryService != null)
            {
                _serviceProvider.AddService(cloudTelemetryService);

                // Each batch the batcher flushes is posted asynchronously to the cloud telemetry
                // service captured by this lambda.
                _navigationTelemetryBatcher = new CloudTelemetryEventBatcher(
                    async (payload) =>
                    {
                        await cloudTelemetryService.PostTelemetryAsync(payload);
                    },
                    20,
                    null,
                    500);

                // Routes the global navigation events into this session's batcher and opts
                // navigation in. Dispose resets the poster to null and opts navigation out.
                TelemetryManager.SetNavigationEventPoster(_navigationTelemetryBatcher.Enqueue);
                TelemetryManager.SetNavigationTracking(true);
            }

            //Cloud Navigator
            if (cloudNavigator != null)
            {
                _serviceProvider.AddService(cloudNavigator);
            }

            // When there is no navigator, the ribbon still gets a delegate that returns an
            // already-completed task, so NavigateToPortal is never null while the session is
            // alive.
            if (cloudNavigator != null)
            {
                _mainRibbon.NavigateToPortal = () => cloudNavigator.NavigateToPortal();
            }
            else
            {
                _mainRibbon.NavigateToPortal = () => Task.CompletedTask;
            }

            // Created after the services above have been registered.
            _serviceProvider.CreateAndAddService<LostLicenseHandler>();

            // Removed again in Dispose; otherwise the shared ribbon would keep calling into this
            // session after it is gone.
            _mainRibbon.LogOut += _mainRibbon_LogOut;
        }

        private void _mainRibbon_LogOut(object sender, EventArgs e)
        {
            // Resolves the ConnectionManager that the constructor added to this session's
            // provider.
            var connectionManager = _serviceProvider.GetService<ConnectionManager>();
            connectionManager.InvalidateLicense();
        }

        public void RegisterQvsSessionTelemetry(ServerData serverData, ServerType serverType)
        {
            // The session id is the object's hash code as a decimal string, and deregistration
            // computes it the same way, so both calls name the same session for a given instance.
            int hashCode = GetHashCode();
            string sessionId = hashCode.ToString(); 

            // If no QVS version is known, null is passed as the version.
            _telemetryClient.RegisterQvsSession(sessionId, VersionGetter.Instance.QvsVersion?.ToString(), serverData, serverType);
        }

        public void DeregisterQvsSessionTelemetry()
        {
            // Exceptions are tracked rather than thrown because Dispose calls this method while
            // the session is closing.
            try
            {
                int hashCode = GetHashCode();
                string sessionId = hashCode.ToString();
                _telemetryClient.DeregisterQvsSession(sessionId);
            }
            catch (Exception ex)
            {
                _telemetryClient.Track(ex); // do NOT await in a non-async method
            }
        }

        public void Dispose()
        {
            //The logout popup manages session disposal, so we don't have to.
            var popup = new BrataTo.Controls.WpfControls.LoggingOutPopup(this._serviceProvider.GetService<BrataTo.Common.Licensing.ConnectionManager>().ReleaseLicense);
            // ShowDialog blocks until the popup closes; the popup receives
            // ConnectionManager.ReleaseLicense to run.
            popup.ShowDialog();

            //It's safe to fire and forget here since the app session is already closing
            //and the user can't interact with them anymore.
            DeregisterQvsSessionTelemetry();

            if (_navigationTelemetryBatcher != null)
            {
                // The sentinel is queued while the batcher is still live. Navigation is then opted
                // out and the poster detached so no new events arrive before disposal.
                _navigationTelemetryBatcher.EnqueueSentinel("navigation");

                TelemetryManager.SetNavigationTracking(false);
                TelemetryManager.SetNavigationEventPoster(null);

                _navigationTelemetryBatcher.Dispose();
            }

            // The ribbon outlives this session, so the handler and both delegates are cleared
            // before the services they reach are disposed.
            _mainRibbon.LogOut -= _mainRibbon_LogOut;
            _mainRibbon.GetServerUrl = null;
            _mainRibbon.NavigateToPortal = null;
            // Disposed last, because the popup above still resolves ConnectionManager from it.
            _serviceProvider.Dispose();
        }
    }
}
