/*
 * Gets license state from a cloud server by refreshing the authentication token and stores the
 * result in the inherited _currentLicense. If the network call fails, it returns
 * TokenStore.License with the offline message instead. Deactivation runs the base server
 * deactivation first and then clears the logged-in user through the authenticator, which must be a
 * CloudAuthenticator.
 */
using log4net;
using BrataTo.Licensing;
using System.Net;
using System.Threading.Tasks;
using BrataTo.Common.Configuration.Authentication;
using BrataTo.Common.Properties;

namespace BrataTo.Common.Licensing.LicenseStrategy
{
    internal class CloudLicenseStrategy : ServerStrategy, ILicenseStrategy
    {
        static ILog _logger = LogManager.GetLogger(typeof(CloudLicenseStrategy));

        public CloudLicenseStrategy(IAuthenticator authenticator, ServerData serverData) : base(authenticator, serverData)
        {
        }

        public async Task<TokenizedLicenseInformation> GetLicenseInformationAsync()
        {
            try
            {
                string refreshedToken = await _authenticator.RefreshTokenAsync();
                // A null token means the refresh reached the server but no license was granted, so
                // the cached license is replaced with UNLICENSED.
                if (refreshedToken == null)
                {
                    _currentLicense = new TokenizedLicenseInformation(LicenseState.UNLICENSED, null);
                }
                else
                {
                    _currentLicense = new TokenizedLicenseInformation(refreshedToken, null);
                }

                return _currentLicense;
            }
            catch (WebException exception)
            {
                _logger.Info(exception);
                // This fallback is not written to _currentLicense, so the cached value stays as
                // the last successful refresh left it. Only WebException is caught; any other
                // failure reaches the caller.
                return new TokenizedLicenseInformation(TokenStore.License, Resources.QtsOfflineMessage);
            }
        }

        public override async Task<bool> DeactivateAsync()
        {
            await base.DeactivateAsync();
            // The cast throws InvalidCastException if the strategy was built with any other
            // IAuthenticator.
            await ((CloudAuthenticator)_authenticator).ClearLoggedInUserAsync();

            // True is returned whenever both awaits finish without throwing; the base method's
            // result is not checked.
            return true;
        }
    }
}
