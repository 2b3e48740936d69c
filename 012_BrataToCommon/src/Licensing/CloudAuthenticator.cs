using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using BrataTo.Auth;
using BrataTo.Common.Auth;
using BrataTo.Common.Configuration.Authentication;
using BrataTo.Common.Controls;
using BrataTo.Common.Properties;
using BrataTo.IdentityManagement;
using BrataTo.IdentityManagement.Cloud;
using log4net;

namespace BrataTo.Common.Licensing
{
    /// <summary>
    /// Cloud sign-in: the tenant's OIDC provider (silently with the stored refresh token, else in
    /// the sign-in window), then a server session opened with the token it issued, which is the
    /// licence.
    /// </summary>
    public sealed class CloudAuthenticator : IAuthenticator
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(CloudAuthenticator));

        private static readonly string TOKEN_FILE = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".bratato", "auth", "data.dat");

        private readonly CloudClient _cloudClient;
        private readonly OidcAuthService _authService;

        public CloudAuthenticator(CloudClient cloudClient, TenantConfiguration tenantConfiguration)
        {
            _cloudClient = cloudClient ?? throw new ArgumentNullException(nameof(cloudClient));
            var auth = tenantConfiguration?.Properties?.Auth;
            if (string.IsNullOrEmpty(auth?.Authority) || string.IsNullOrEmpty(auth.DesktopRedirectUri))
            {
                throw new AuthorizationException("Tenant is not Configured Correctly on the Server. Please Contact SELDENO for Assistance.");
            }

            var builder = OidcAuthServiceBuilder.Create()
                .WithAuthority(auth.Authority)
                .WithClientId(auth.Vsto?.ClientId ?? auth.DesktopClientId)
                .WithRedirectUri(auth.DesktopRedirectUri)
                .WithScopes(auth.Vsto?.Scope)
                .WithTokenStorage(new WindowsTokenStorage(TOKEN_FILE))
                .WithBrowser(new WinFormsWebView(Resources.AuthenticationPrompt));
            if (!string.IsNullOrEmpty(auth.Hint?.Name))
            {
                builder.WithQueryParameters(new Dictionary<string, string> { [auth.Hint.Name] = auth.Hint.Value });
            }
            _authService = builder.Build();
        }

        /// <summary>
        /// Null when the server opens no session for the token. A refused sign-in is shown to the
        /// user and thrown as AuthorizationException; a cancelled one as AuthCancelledException.
        /// </summary>
        public async Task<string> RefreshTokenAsync()
        {
            try
            {
                AuthResult result;
                try
                {
                    result = await _authService.RefreshTokenAsync(TokenStore.Refresh);
                }
                catch (UiLoginRequiredException)
                {
                    result = await _authService.LoginInteractiveAsync();
                }

                if (!await _cloudClient.LoginAsync(result.AccessToken))
                {
                    return null;
                }
                TokenStore.License = result.AccessToken;
                TokenStore.Refresh = result.RefreshToken;
                return result.AccessToken;
            }
            catch (AuthCancelledException)
            {
                throw;
            }
            catch (HttpRequestException ex) when (ex.InnerException is WebException offline)
            {
                // Unreachable server: the strategy falls back to the stored licence.
                throw offline;
            }
            catch (Exception ex)
            {
                _logger.Error("Cloud sign-in failed", ex);
                CloudConnectionFailDialog.Show(ex.Message);
                throw ex as AuthorizationException ?? new AuthorizationException(ex.Message);
            }
        }

        /// <summary>
        /// Ends the sign-in at the provider and forgets the stored tokens.
        /// </summary>
        public async Task ClearLoggedInUserAsync()
        {
            try
            {
                await _authService.LogoutSilentlyAsync();
            }
            catch (Exception ex)
            {
                _logger.Warn("Signing out at the provider failed", ex);
            }
            TokenStore.Clear();
        }
    }
}
