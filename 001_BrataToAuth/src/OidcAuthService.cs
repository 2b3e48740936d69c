/*
 * Wraps an OIDC client for interactive login, refresh-token renewal and end-session logout, and
 * keeps tokens in the configured storage. Login and refresh both map the client result into a
 * TokenInformation, save it to storage as JSON, and return the same values as an AuthResult whose
 * expiry stays a DateTimeOffset. Refresh and logout read that stored JSON back when no token is
 * passed in, so a login or an earlier refresh must have saved tokens first. The service owns the
 * HttpClient and releases it in Dispose.
 */
using Duende.IdentityModel.Client;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Browser;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace BrataTo.Auth
{
    /// <summary>
    /// Provides OIDC authentication operations including interactive login,
    /// silent refresh via refresh token, and logout handling.
    /// </summary>
    public class OidcAuthService : IDisposable
    {

        /// <summary>
        /// Built once in the constructor from the options, and every login and refresh goes through
        /// it.
        /// </summary>
        private OidcClient _oidcClient;
        /// <summary>
        /// Used only for logout's discovery fetch and end-session POST.
        /// </summary>
        private HttpClient _httpClient;

        public OidcAuthServiceOptions Config { get; }
        public OidcAuthService(OidcAuthServiceOptions config)
        {
            Config = config;
            // Scopes are joined with single spaces, so openid and email become "openid email".
            // Pushed authorization is off, so the authorize parameters travel in the browser URL.
            _oidcClient = new OidcClient(new OidcClientOptions
            {
                Authority = config.Authority,
                Browser = config.Browser,
                RedirectUri = config.RedirectUri.ToString(),
                ClientId = config.ClientId,
                Scope = string.Join(@" ", config.Scopes),
                DisablePushedAuthorization = true
            });

            // Keeps the scheme and host only and drops the port and path, so endpoints on the
            // provider's host that sit outside the authority path still pass discovery validation.
            var uri = new Uri(config.Authority);
            var authHost = uri.Scheme + "://" + uri.Host;
            // Skips the userinfo request after login.
            _oidcClient.Options.LoadProfile = false;
            // A discovery document whose issuer differs from Authority is still accepted.
            _oidcClient.Options.Policy.Discovery.ValidateIssuerName = false;
            _oidcClient.Options.Policy.Discovery.AdditionalEndpointBaseAddresses.Add(authHost);
            _httpClient = new HttpClient(new HttpClientHandler());
        }

        /// <summary>
        /// Performs an interactive login using the configured browser.
        /// </summary>
        public async Task<AuthResult> LoginInteractiveAsync()
        {
            // QueryParameters go out as extra front-channel parameters on the authorize request,
            // and CancellationToken.None means the caller cannot cancel this call.
            var loginResult = await _oidcClient.LoginAsync(
                new LoginRequest() { FrontChannelExtraParameters = Parameters.FromObject(Config.QueryParameters) }, CancellationToken.None);

            if (loginResult.IsError)
            {
                // An UnknownError from the browser becomes AuthCancelledException, and any other
                // error surfaces with the provider's description.
                if (loginResult.Error == BrowserResultType.UnknownError.ToString())
                {
                    throw new AuthCancelledException();
                }

                throw new Exception(@"Unable to login due to: " + loginResult.ErrorDescription);
            }

            // The expiry is stored as Unix seconds for JSON, while the returned AuthResult keeps
            // the DateTimeOffset.
            var tokenInfo = new TokenInformation
            {
                AccessToken = loginResult.AccessToken,
                IdToken = loginResult.IdentityToken,
                ExpiresIn = loginResult.AccessTokenExpiration.ToUnixTimeSeconds(),
                RefreshToken = loginResult.RefreshToken
            };
            // Saved before returning so that a later RefreshTokenAsync or LogoutSilentlyAsync
            // without arguments can find the refresh token.
            await Config.TokenStorage.Save(JsonSerializer.Serialize(tokenInfo));

            return new AuthResult
            {
                AccessToken = loginResult.AccessToken,
                ExpiresIn = loginResult.AccessTokenExpiration,
                IdToken = loginResult.IdentityToken,
                RefreshToken = loginResult.RefreshToken,
            };
        }

        /// <summary>
        /// Logs out the current user silently at the end session endpoint and clears the stored tokens.
        /// </summary>
        public async Task LogoutSilentlyAsync()
        {
            var tokenInfo = await GetTokenInfo();

            // With no stored tokens, logout returns without sending any request.
            if (tokenInfo == null)
            {
                return;
            }

            var tokenRequest = new Dictionary<string, string>
            {
                ["client_id"] = Config.ClientId,
                ["refresh_token"] = tokenInfo?.RefreshToken
            };

            // Uses ProviderInformation loaded by an earlier login or refresh, or runs discovery
            // when none has been loaded in this process.
            var endSessionEndpoint = _oidcClient.Options.ProviderInformation?.EndSessionEndpoint;
            if (_oidcClient.Options.ProviderInformation == null)
            {
                var disco = await _httpClient.GetDiscoveryDocumentAsync(new DiscoveryDocumentRequest
                {
                    Address = Config.Authority,
                    Policy = _oidcClient.Options.Policy.Discovery
                });
                // A discovery failure throws before the POST, and the stored tokens stay in place.
                if (disco.IsError)
                {
                    throw new Exception(@"Failed to logout user. Error: " + disco.Error);
                }

                endSessionEndpoint = disco.EndSessionEndpoint;
            }

            var response = await _httpClient.PostAsync(endSessionEndpoint,
                new FormUrlEncodedContent(tokenRequest));

            // Storage is cleared only after a success status, so a failed logout keeps the tokens.
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(@"Failed to logout user. Error: " + response.ReasonPhrase);
            }

            await Config.TokenStorage.Clear();
        }

        /// <summary>
        /// Uses the given refresh token, or the stored one when the argument is null or whitespace.
        /// A missing token or a failed refresh throws UiLoginRequiredException.
        /// </summary>
        public async Task<AuthResult> RefreshTokenAsync(string refreshToken = null)
        {
            TokenInformation tokenInfo = null;
            if (string.IsNullOrWhiteSpace(refreshToken))
            {
                var tokenInfoJson = await Config.TokenStorage.Load();
                if (!string.IsNullOrEmpty(tokenInfoJson))
                {
                    tokenInfo = JsonSerializer.Deserialize<TokenInformation>(tokenInfoJson);
                    refreshToken = tokenInfo.RefreshToken;
                }
            }

            // Reached with an empty token when storage is empty or the stored JSON has no refresh
            // token.
            if (string.IsNullOrEmpty(refreshToken))
            {
                throw new UiLoginRequiredException();
            }

            var refreshTokenResult = await _oidcClient.RefreshTokenAsync(refreshToken);
            if (refreshTokenResult.IsError)
            {
                throw new UiLoginRequiredException();
            }

            var loadedToken = new TokenInformation
            {
                AccessToken = refreshTokenResult.AccessToken,
                IdToken = refreshTokenResult.IdentityToken,
                RefreshToken = refreshTokenResult.RefreshToken,
                ExpiresIn = refreshTokenResult.AccessTokenExpiration.ToUnixTimeSeconds()
            };
            // Saves the refreshed set, so the next call without an argument reads these tokens.
            await Config.TokenStorage.Save(JsonSerializer.Serialize(loadedToken));

            return new AuthResult
            {
                AccessToken = refreshTokenResult.AccessToken,
                ExpiresIn = refreshTokenResult.AccessTokenExpiration,
                IdToken = refreshTokenResult.IdentityToken,
                RefreshToken = refreshTokenResult.RefreshToken,
            };
        }

        /// <summary>
        /// Returns null when storage holds null or an empty string, and otherwise deserializes the
        /// stored JSON.
        /// </summary>
        private async Task<TokenInformation> GetTokenInfo()
        {
            var tokenInfoJson = await Config.TokenStorage.Load();
            if (string.IsNullOrEmpty(tokenInfoJson))
            {
                return null;
            }

            return JsonSerializer.Deserialize<TokenInformation>(tokenInfoJson);
        }

        public void Dispose()
        {
            // Only the HttpClient is released here.
            _httpClient?.Dispose();
        }
    }
}
