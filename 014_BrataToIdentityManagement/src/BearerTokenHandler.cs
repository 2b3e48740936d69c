/*
 * Sits in the HttpClient handler chain and adds a Bearer header to outgoing requests, using the
 * token from the license-token provider that was set most recently. When there is no provider, or
 * the provider yields no token, requests go out unchanged. The provider can be replaced at any
 * time, even while requests are in flight.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using System.Text.Json;
using BrataTo.Analysis;
using BrataTo.Common.Configuration.Authentication;
using BrataTo.Common.Licensing.Common;
using System.Linq;
using System.Text.Json.Nodes;
using System.Security.Claims;
using System.Security.Principal;
using System.Management;


namespace BrataTo.IdentityManagement
{
    /// <summary>
    /// Custom delegating handler that adds Bearer tokens to outgoing HTTP requests
    /// </summary>
    internal sealed class BearerTokenHandler : DelegatingHandler
    {
        /// <summary>
        /// Volatile so a provider set on one thread is seen by SendAsync running on another thread;
        /// it stays null until SetTokenProvider is called.
        /// </summary>
        private volatile ILicenseTokenProvider _tokenProvider;

        public void SetTokenProvider(ILicenseTokenProvider tokenProvider)
        {
            _tokenProvider = tokenProvider;
        }

        public async Task<JwtSecurityToken> GetCurrentTokenAsync()
        {
            // Yields a null token instead of throwing when no provider has been set.
            return await (_tokenProvider?.GetLicenseTokenAsync() ?? Task.FromResult<JwtSecurityToken>(null));
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Add Bearer token to the request if available and not already present
            var tokenProvider = _tokenProvider;
            // A request that already has an Authorization header keeps it and skips the provider
            // call, so the Basic login requests that QtsClient builds are not overwritten.
            if (tokenProvider != null && !request.Headers.Contains("Authorization"))
            {
                var licenseToken = await tokenProvider.GetLicenseTokenAsync().ConfigureAwait(false);
                if (licenseToken != null)
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", licenseToken.RawData);
                }
            }

            // Send the request up the pipeline
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
    }
}
