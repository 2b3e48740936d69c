/*
 * Keeps the session's licence, hands its token to server requests, and reacts to the server and
 * the clock. RefreshTokenInformationAsync asks the strategy for a licence and stores it through
 * SetLicense. SetLicense is the one place the licence changes: it starts or stops the expiry timer
 * and raises LicenseValidated. The timer's warning first tries to renew through the strategy and
 * raises LicenseExpiring only if that fails, while its expiry event swaps in an EXPIRED licence.
 * Reachability changes from the monitor are forwarded as ConnectionAvailableCheck together with
 * the licence expiry. ReleaseLicense ends the server session of the last held token, then
 * deactivates the strategy.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Threading;
using System.Threading.Tasks;
using BrataTo.Common.Events;
using BrataTo.Common.Properties;
using BrataTo.Controls;
using BrataTo.IdentityManagement;
using BrataTo.IdentityManagement.Cloud;
using BrataTo.Licensing;
using log4net;

namespace BrataTo.Common.Licensing
{
    /// <summary>
    /// Holds the session's licence as the strategy gives it, supplies its token to every server
    /// request, watches the server's reachability and the licence's expiry, and gives the licence
    /// back on logout.
    /// </summary>
    public sealed class ConnectionManager : ILicenseTokenProvider, IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ConnectionManager));
        /// <summary>
        /// The lead time handed to LicenseExpiryTimer as its first argument. The warning it raises
        /// is the moment OnLicenseExpiryWarning tries to renew the licence.
        /// </summary>
        private const double REFRESH_MINUTES_BEFORE_EXPIRY = 5;

        private readonly ServerStatusChangeMonitor _serverStatusChangeMonitor;
        private readonly LicenseExpiryTimer _expiryTimer;
        /// <summary>
        /// The token of the last active licence. It is set only when an active licence arrives and
        /// is not cleared when the licence turns inactive, so ReleaseLicense can still end that
        /// server session after a logout or an expiry.
        /// </summary>
        private JwtSecurityToken _heldToken;

        /// <summary>Raised with (configurations reachable, licence expiry in UTC).</summary>
        public event Action<bool, DateTime> ConnectionAvailableCheck;

        /// <summary>Raised whenever the licence changes; IsActivated false means it is lost.</summary>
        public event EventHandler<LicenseValidatedEventArgs> LicenseValidated;

        /// <summary>Raised when the licence will expire soon and could not be renewed.</summary>
        public event EventHandler LicenseExpiring;

        public ILicenseStrategy LicenseStrategy { get; }

        public ServerClient ServerClient { get; }

        public ServerData ServerData { get; }

        public TokenizedLicenseInformation LicenseInformation { get; private set; }

        public bool IsLicenseActive => LicenseInformation.IsLicenseActive;

        public ConnectionManager(ILicenseStrategy licenseStrategy, ServerStatusChangeMonitor serverStatusChangeMonitor, ServerClient serverClient, ServerData serverData)
        {
            LicenseStrategy = licenseStrategy ?? throw new ArgumentNullException(nameof(licenseStrategy));
            _serverStatusChangeMonitor = serverStatusChangeMonitor ?? throw new ArgumentNullException(nameof(serverStatusChangeMonitor));
            ServerClient = serverClient ?? throw new ArgumentNullException(nameof(serverClient));
            ServerData = serverData ?? throw new ArgumentNullException(nameof(serverData));
            // Starting with an invalid licence means IsLicenseActive and the wasActive check in
            // SetLicense never read null.
            LicenseInformation = TokenizedLicenseInformation.GetInvalidLicenseInformation();

            _serverStatusChangeMonitor.ServerStatusChanged += OnServerStatusChanged;
            // The timer gets the constructing thread's synchronization context, or a plain
            // SynchronizationContext when that thread has none.
            _expiryTimer = new LicenseExpiryTimer(REFRESH_MINUTES_BEFORE_EXPIRY, SynchronizationContext.Current ?? new SynchronizationContext());
            _expiryTimer.LicenseExpiryWarning += OnLicenseExpiryWarning;
            _expiryTimer.LicenseExpiry += OnLicenseExpiry;
        }

        /// <summary>
        /// Signs in through the strategy and takes the licence it gives. Without an active licence
        /// the user is told why and the result is false.
        /// </summary>
        public async Task<bool> RefreshTokenInformationAsync()
        {
            var license = await LicenseStrategy.GetLicenseInformationAsync();
            // The licence is stored whether or not it is active, so a failed sign-in also replaces
            // whatever was held before.
            SetLicense(license);
            if (!license.IsLicenseActive)
            {
                // The dialog opens on the calling thread and waits for the user before the result
                // is returned.
                QvsMessageDialog.ShowErrorDialog(MakeLicenseMessage(license), Resources.QvsLicenseErrorCaption);
            }
            return license.IsLicenseActive;
        }

        public Task<JwtSecurityToken> GetLicenseTokenAsync()
        {
            // The task is already complete. An inactive licence yields null, so the caller gets no
            // token rather than a stale one.
            return Task.FromResult(IsLicenseActive ? LicenseInformation.JwtSecurityToken : null);
        }

        public Task<bool> IsAccessGroupsSupported() => ServerClient.IsAccessGroupsSupported();

        /// <summary>
        /// Drops the licence at once (logout); the server session is ended by ReleaseLicense.
        /// </summary>
        public void InvalidateLicense()
        {
            SetLicense(new TokenizedLicenseInformation(LicenseState.INACTIVE));
        }

        /// <summary>
        /// Ends the server session of the licence and deactivates the strategy.
        /// </summary>
        public async Task ReleaseLicense()
        {
            // The field is read and cleared before any await. A second ReleaseLicense call
            // therefore finds null and sends no second logout.
            var token = _heldToken;
            _heldToken = null;
            try
            {
                // Only CloudClient and QtsClient sessions are logged out. Any other ServerClient
                // type skips straight to the finally block.
                if (token != null && ServerClient is CloudClient cloudClient)
                {
                    await cloudClient.LogoutAsync(token);
                }
                else if (token != null && ServerClient is QtsClient qtsClient)
                {
                    await qtsClient.LogoutAsync(token);
                }
            }
            finally
            {
                // This runs even when the logout throws, so the licence always ends inactive and
                // the strategy is deactivated. The exception still propagates afterwards.
                SetLicense(new TokenizedLicenseInformation(LicenseState.INACTIVE));
                await LicenseStrategy.DeactivateAsync();
            }
        }

        /// <summary>
        /// Tells the panes whether the server's configurations could be reached.
        /// </summary>
        internal void ReportConnection(bool canReachConfigurations)
        {
            // The expiry is taken from whatever licence is current, including an invalid or
            // expired one.
            ConnectionAvailableCheck?.Invoke(canReachConfigurations, LicenseInformation.LicenseExpirationUtcTime);
        }

        /// <summary>
        /// The text telling the user why the licence is not active.
        /// </summary>
        public static string MakeLicenseMessage(TokenizedLicenseInformation license)
        {
            // A licence's own error text takes precedence over the text for its state. A null
            // licence makes license?.CurrentState null, which falls to the default case.
            if (!string.IsNullOrEmpty(license?.ErrorMessage))
            {
                return license.ErrorMessage;
            }
            switch (license?.CurrentState)
            {
                case LicenseState.ACTIVE: return Resources.LicenseActive;
                case LicenseState.EXPIRED: return Resources.LicenseMessageExpired;
                case LicenseState.INACTIVE: return Resources.LicenseMessageInactive;
                case LicenseState.SUSPENDED: return Resources.LicenseMessageSuspended;
                case LicenseState.ERROR: return Resources.LicenseMessageError;
                case LicenseState.UNLICENSED: return Resources.LicenseMessageUnlicensed;
                default: return Resources.LicenseNoInformation;
            }
        }

        private void SetLicense(TokenizedLicenseInformation license)
        {
            // This is read before the licence is replaced, so the event below can tell a loss
            // apart from a non-event.
            bool wasActive = LicenseInformation.IsLicenseActive;
            LicenseInformation = license;
            if (license.IsLicenseActive)
            {
                _heldToken = license.JwtSecurityToken;
                _expiryTimer.StartTimers(license.LicenseExpirationUtcTime);
            }
            else
            {
                _expiryTimer.StopTimer();
            }
            // Inactive to inactive raises nothing, for example InvalidateLicense before any
            // sign-in. Active to active, such as a renewal, raises again with true.
            if (wasActive || license.IsLicenseActive)
            {
                LicenseValidated?.Invoke(this, new LicenseValidatedEventArgs(license.IsLicenseActive, LicenseStrategy));
            }
        }

        private void OnServerStatusChanged(bool online) => ReportConnection(online);

        /// <summary>
        /// Being async void, this must not let an exception escape, so the strategy call is
        /// wrapped. A renewal counts only if it is active and expires later than the current
        /// licence. For example, current 12:00 and new 13:00 is accepted; new 12:00 falls through
        /// to LicenseExpiring.
        /// </summary>
        private async void OnLicenseExpiryWarning(object sender, EventArgs e)
        {
            try
            {
                var license = await LicenseStrategy.GetLicenseInformationAsync();
                if (license.IsLicenseActive && license.LicenseExpirationUtcTime > LicenseInformation.LicenseExpirationUtcTime)
                {
                    SetLicense(license);
                    return;
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("The licence could not be renewed before it expires.", ex);
            }
            LicenseExpiring?.Invoke(this, EventArgs.Empty);
        }

        private void OnLicenseExpiry(object sender, EventArgs e)
        {
            // The licence was active until now, so SetLicense raises LicenseValidated with false.
            SetLicense(new TokenizedLicenseInformation(LicenseState.EXPIRED));
        }

        public void Dispose()
        {
            // The ServerClient passed in is disposed here as well, so this object owns it.
            _serverStatusChangeMonitor.ServerStatusChanged -= OnServerStatusChanged;
            _expiryTimer.Dispose();
            ServerClient.Dispose();
        }
    }
}
