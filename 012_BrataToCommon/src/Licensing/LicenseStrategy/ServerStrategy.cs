using System;
using System.Threading.Tasks;
using BrataTo.Common.Configuration.Authentication;
using BrataTo.Licensing;

namespace BrataTo.Common.Licensing.LicenseStrategy
{
    /// <summary>
    /// What the server licence strategies share: the authenticator that signs in and the licence it
    /// last gave.
    /// </summary>
    internal abstract class ServerStrategy
    {
        protected IAuthenticator _authenticator;
        protected TokenizedLicenseInformation _currentLicense;
        protected readonly ServerData _serverData;

        protected ServerStrategy(IAuthenticator authenticator, ServerData serverData)
        {
            _authenticator = authenticator ?? throw new ArgumentNullException(nameof(authenticator));
            _serverData = serverData ?? throw new ArgumentNullException(nameof(serverData));
            _currentLicense = TokenizedLicenseInformation.GetInvalidLicenseInformation();
        }

        /// <summary>
        /// Forgets the licence and the stored tokens, so the next start signs in again.
        /// </summary>
        public virtual Task<bool> DeactivateAsync()
        {
            _currentLicense = new TokenizedLicenseInformation(LicenseState.INACTIVE);
            TokenStore.Clear();
            return Task.FromResult(true);
        }
    }
}
