/*
 * Closes the session's work when ConnectionManager reports that the licence was lost, and warns
 * the user when it reports an imminent expiry. Both handlers post their UI work through
 * GlobalSyncContext, because the events can come from timers or async continuations. On a loss it
 * destroys all ribbon controllers, refreshes the ribbon, and explains the loss unless the new
 * state is INACTIVE. Dispose unsubscribes both handlers.
 */
using System;
using BrataTo.Common.Events;
using BrataTo.Common.Main;
using BrataTo.Common.Main.Views;
using BrataTo.Common.Properties;
using BrataTo.Controls;
using BrataTo.Core;
using log4net;

namespace BrataTo.Common.Licensing
{
    /// <summary>
    /// When the session's licence is lost (logout, expiry), closes every pane of the session and
    /// tells the user why; warns before the licence expires.
    /// </summary>
    public sealed class LostLicenseHandler : IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(LostLicenseHandler));

        private readonly ConnectionManager _connectionManager;
        private readonly RibbonControllerRegistry _controllerRegistry;
        private readonly MainRibbon _ribbon;

        public LostLicenseHandler(ConnectionManager connectionManager, RibbonControllerRegistry controllerRegistry, MainRibbon ribbon)
        {
            _connectionManager = connectionManager ?? throw new ArgumentNullException(nameof(connectionManager));
            _controllerRegistry = controllerRegistry ?? throw new ArgumentNullException(nameof(controllerRegistry));
            _ribbon = ribbon ?? throw new ArgumentNullException(nameof(ribbon));
            _connectionManager.LicenseValidated += OnLicenseValidated;
            _connectionManager.LicenseExpiring += OnLicenseExpiring;
        }

        private void OnLicenseValidated(object sender, LicenseValidatedEventArgs e)
        {
            // An activation, including a renewal, needs no action.
            if (e.IsActivated)
            {
                return;
            }
            // The licence is captured now, so the message describes the licence that caused the
            // loss even if another one arrives before the posted work runs.
            var license = _connectionManager.LicenseInformation;
            GlobalSyncContext.Post(() =>
            {
                try
                {
                    _controllerRegistry.DestroyAllControllers();
                    _ribbon.Refresh();
                    // A logout is the user's own choice; any other loss is explained.
                    if (license.CurrentState != BrataTo.Licensing.LicenseState.INACTIVE)
                    {
                        QvsMessageDialog.ShowWarningDialog(ConnectionManager.MakeLicenseMessage(license), Resources.QvsLicenseErrorCaption);
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and not rethrown, so it does not escape the posted
                    // callback.
                    _logger.Error("Closing the session after the licence was lost failed", ex);
                }
            });
        }

        private void OnLicenseExpiring(object sender, EventArgs e)
        {
            // Only an informational notice is shown; the licence stays active until
            // OnLicenseExpiry in ConnectionManager.
            GlobalSyncContext.Post(() => QvsMessageDialog.ShowInfoDialog(Resources.LicenseExpirationMessage, Resources.LicenseExpirationCaption));
        }

        public void Dispose()
        {
            // Detaching prevents a disposed handler from closing panes on later licence changes.
            _connectionManager.LicenseValidated -= OnLicenseValidated;
            _connectionManager.LicenseExpiring -= OnLicenseExpiring;
        }
    }
}
