using Duende.IdentityModel.OidcClient.Browser;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace BrataTo.Auth
{
    /// <summary>
    /// Collects options step by step and creates the service through Build, which fills in defaults
    /// and checks required settings.
    /// </summary>
    public class OidcAuthServiceBuilder
    {
        public OidcAuthServiceOptions Configuration { get; }

        private OidcAuthServiceBuilder()
        {
            Configuration = new OidcAuthServiceOptions();
        }

        public static OidcAuthServiceBuilder Create()
        {
            return new OidcAuthServiceBuilder();
        }

        /// <summary>
        /// Set the authority for the service which is the authentication provider of the domain.
        /// This is the base address of the provider, not the address of its discovery document.
        /// </summary>
        public OidcAuthServiceBuilder WithAuthority(string authority)
        {
            Configuration.Authority = authority;
            return this;
        }

        /// <summary>
        /// Set the client application identifier.
        /// </summary>
        public OidcAuthServiceBuilder WithClientId(string clientId)
        {
            Configuration.ClientId = clientId;
            return this;
        }

        /// <summary>
        /// Set the uri the token response is redirected after successful authentication.
        /// This uri has to be white listed in the provider (Allowed Callback URLs) and in the device.
        /// If you specify a port on the uri, the same port will be reserved in the machine. e.g. http://127.0.0.1:8088
        /// </summary>
        public OidcAuthServiceBuilder WithRedirectUri(string redirectUri)
        {
            // Throws if the string is not an absolute URI.
            Configuration.RedirectUri = new Uri(redirectUri);
            return this;
        }

        /// <summary>
        /// Equivalent to <see cref="WithRedirectUri"/> with a value of http://localhost.
        /// </summary>
        public OidcAuthServiceBuilder WithDefaultRedirectUri()
        {
            // No explicit port, so BrowserPort yields 80 for this value.
            Configuration.RedirectUri = new Uri("http://localhost");
            return this;
        }

        /// <summary>
        /// Define the list of scopes that define what information the user will give access to.
        /// </summary>
        public OidcAuthServiceBuilder WithScopes(IEnumerable<string> scopes)
        {
            // Replaces any earlier scopes; the required defaults are merged later in Build.
            Configuration.Scopes = scopes ?? Enumerable.Empty<string>();
            return this;
        }

        public OidcAuthServiceBuilder WithScopes(string scopes)
        {
            // A null or empty string leaves the current scopes unchanged.
            if (string.IsNullOrEmpty(scopes)) return this;
            // Splitting on single spaces keeps empty entries from doubled spaces, e.g. "a  b"
            // gives "a", "", "b".
            return WithScopes(scopes.Split(' '));
        }

        /// <summary>
        /// Set if additional information should be sent to the idp via query parameters.
        /// </summary>
        public OidcAuthServiceBuilder WithQueryParameters(IDictionary<string, string> queryParameters)
        {
            // A null dictionary resets to an empty one so the login request never receives null.
            Configuration.QueryParameters = queryParameters ?? new Dictionary<string, string>();
            return this;
        }

        /// <summary>
        /// This enables the plugin to store some data to validate if the current user session is still valid. If this is not specified the user always has to go through the signon process. 
        /// </summary>
        public OidcAuthServiceBuilder WithTokenStorage(ITokenStorage tokenStorage)
        {
            Configuration.TokenStorage = tokenStorage;
            return this;
        }

        /// <summary>
        /// Use the default token storage (windows) to save session data.
        /// </summary>
        public OidcAuthServiceBuilder WithDefaultTokenStorage()
        {
            // Only Windows has a default storage; any other platform throws here, and also from
            // Build when no storage was set.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                WithWindowsTokenStorage();
            }
            else
            {
                throw new PlatformNotSupportedException();
            }

            return this;
        }

        public OidcAuthServiceBuilder WithPostLogoutRedirectUri(string redirectUri)
        {
            Configuration.PostLogoutRedirectUri = new Uri(redirectUri);
            return this;
        }

        public OidcAuthServiceBuilder WithBrowser(IBrowser browser)
        {
            Configuration.Browser = browser;
            return this;
        }

        /// <summary>
        /// Builds the OidcAuthService instance with the configured options.
        /// </summary>
        public OidcAuthService Build()
        {
            // Validation also mutates Configuration, adding scopes and possibly default storage,
            // so a second Build sees the merged values.
            EnsureConfiguration();
            return new OidcAuthService(Configuration);
        }

        #region Private

        /// <summary>
        /// Use a file to save the data with a user specific encryption.
        /// </summary>
        private OidcAuthServiceBuilder WithWindowsTokenStorage()
        {
            // One file per user profile; the folders are created by the WindowsTokenStorage
            // constructor.
            var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), @".bratato", @"auth", @"data.dat");

            Configuration.TokenStorage = new WindowsTokenStorage(filePath);
            return this;
        }
        private void EnsureConfiguration()
        {
            // openid, offline_access and email are always requested; the set drops duplicates,
            // e.g. "email profile" yields four scopes.
            var scope = new HashSet<string> { @"openid", @"offline_access", @"email" };
            foreach (var s in Configuration.Scopes)
            {
                scope.Add(s);
            }

            Configuration.Scopes = scope;

            if (Configuration.TokenStorage == null)
            {
                WithDefaultTokenStorage();
            }

            // Checked last, so a missing browser throws after scopes and storage have already been
            // changed.
            if (Configuration.Browser == null)
            {
                throw new InvalidOidcConfigurationException(@"Browser is not set.");
            }
        }

        #endregion

    }
}
