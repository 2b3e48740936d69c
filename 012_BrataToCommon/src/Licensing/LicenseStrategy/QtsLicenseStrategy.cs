/*
 * Refreshes the token through the shared authenticator and stores the resulting license
 * information for a QTS server in the inherited _currentLicense. On a WebException it logs the
 * error and returns TokenStore.License with the offline message, leaving the cached license
 * unchanged. It does not override deactivation.
 */
using System.Net;
using System.Threading.Tasks;
using log4net;
using BrataTo.Common.Configuration.Authentication;
using BrataTo.Common.Properties;
using BrataTo.Licensing;

namespace BrataTo.Common.Licensing.LicenseStrategy
{
    internal class QtsLicenseStrategy: ServerStrategy, ILicenseStrategy
    {
        static ILog _logger = LogManager.GetLogger(typeof(QtsLicenseStrategy));

        public QtsLicenseStrategy(IAuthenticator authenticator, ServerData serverData) : base(authenticator, serverData)
        {
        }

        public async Task<TokenizedLicenseInformation> GetLicenseInformationAsync()
        {
            try
            {
                string refreshedToken = await _authenticator.RefreshTokenAsync();
                // Unlike the cloud strategy, a refused refresh is reported as INACTIVE rather than
                // UNLICENSED.
                if (refreshedToken == null)
                {
                    _currentLicense = new TokenizedLicenseInformation(LicenseState.INACTIVE, null);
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
                // Only WebException is handled here; other exceptions from the refresh reach the
                // caller unlogged.
                return new TokenizedLicenseInformation(TokenStore.License, Resources.QtsOfflineMessage);
            }
        }
    }
}
