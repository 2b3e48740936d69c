/*
 * Builds one MSAL public client for desktop sign-in from the tenant's auth settings, and offers
 * silent and interactive token requests plus a cleanup that signs the user out. Create compares
 * the incoming tenant configuration with the stored one and rebuilds the client only when they
 * differ. The client, configuration and auth mode sit in static fields, so every instance shares
 * what the latest rebuild produced. ClearStateAsync empties the token cache, then clears cookies
 * according to the mode chosen at build time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using log4net;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Broker;
using Microsoft.Identity.Client.Desktop;
using Microsoft.Web.WebView2.Core;
using BrataTo.Common;
using BrataTo.IdentityManagement;
using BrataTo.Telemetry;

namespace BrataTo.Common.Licensing
{
    public class MsalService
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(MsalService));
        private static readonly string[] SCOPES = {
            "openid",
            "profile",
            "offline_access"
        };
        /// <summary>
        /// ClearWebView2CookiesAsync opens a WebView2 environment over this folder to delete its
        /// cookies.
        /// </summary>
        public static readonly string USER_DATA_FOLDER = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".msal", "webview2", "data");
        private static bool _hasWebView2 = false;

        private static IPublicClientApplication _client;
        private static TenantConfiguration _tenantConfiguration;
        private static bool _hasTenantConfigChanges;
        private static MsalAuthMode _authMode;

        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int lpdwBufferLength);

        /// <summary>Factory that only rebuilds the client when the tenant config actually changed.</summary>
        public static MsalService Create(CoreWebView2Environment environment, TenantConfiguration tenantConfiguration)
        {
            // This must run before the constructor stores the new configuration, or the comparison
            // would be against itself. The first call always counts as a change.
            _hasTenantConfigChanges = _tenantConfiguration == null || !_tenantConfiguration.Equals(tenantConfiguration);
            var service = new MsalService(tenantConfiguration);
            service.Initialize(environment);
            return service;
        }

        private MsalService(TenantConfiguration tenantConfiguration)
        {
            _tenantConfiguration = tenantConfiguration
                ?? throw new ArgumentNullException(nameof(tenantConfiguration));
        }
        private void Initialize(CoreWebView2Environment environment)
        {
            // When nothing changed, the existing static client and auth mode stay in use and the
            // environment argument is ignored.
            if (!_hasTenantConfigChanges) return;

            // Every required value is checked before any client is built, so a missing field
            // throws and leaves the previous client in place.
            var auth = _tenantConfiguration?.Properties?.Auth
                ?? throw new Exception("No 'auth' block found in tenant configuration.");

            var clientId = auth.DesktopClientId ?? throw new Exception("Desktop Client ID is not Configured on the Server. Please Contact Fabrikam for Assistance.");
            var authorityTemplate = auth.MsalAuthorityPattern ?? throw new Exception("MSAL Authority Pattern is not Configured on the Server. Please Contact Fabrikam for Assistance.");
            var domain = auth.Domain ?? throw new Exception("Domain is not Configured on the Server. Please Contact Fabrikam for Assistance.");
            var tenant = auth.Tenant ?? throw new Exception("Tenant is not Configured on the Server. Please Contact Fabrikam for Assistance.");
            var policy = auth.Policy ?? throw new Exception("Policy is not Configured on the Server. Please Contact Fabrikam for Assistance.");

            // Fills placeholders by plain string replacement; for example the template
            // "{domain}/{tenant}/{policy}" with d, t and p becomes "d/t/p".
            var authority = authorityTemplate
                .Replace("{domain}", domain)
                .Replace("{tenant}", tenant)
                .Replace("{policy}", policy);

            _hasWebView2 = environment != null;

            var builder = PublicClientApplicationBuilder
                .Create(clientId)
                .WithB2CAuthority(authority)
                .WithRedirectUri("http://localhost")
                .WithBroker(new BrokerOptions(BrokerOptions.OperatingSystems.Windows)
                {
                    ListOperatingSystemAccounts = true
                });

            _client = builder.Build();

            // Broker wins, then WebView2 if an environment was supplied; otherwise _authMode keeps
            // its earlier value, which is Default until some rebuild sets it.
            if (_client.AppConfig.IsBrokerEnabled)
            {
                _authMode = MsalAuthMode.Broker;
            }
            else if (_hasWebView2)
            {
                // The same builder still carries the broker options; building again makes _client
                // include embedded-browser support.
                builder.WithWindowsEmbeddedBrowserSupport();
                _authMode = MsalAuthMode.WebView2;
                _client = builder.Build();
            }
        }

        internal async Task<AuthenticationResult> AcquireTokenSilentAsync()
        {
            // With an empty cache, FirstOrDefault passes a null account.
            var accounts = await _client.GetAccountsAsync();
            return await _client
                .AcquireTokenSilent(SCOPES, accounts.FirstOrDefault())
                .ExecuteAsync();
        }

        internal async Task<AuthenticationResult> AcquireTokenInteractiveAsync(string tenantId)
        {
            // Always shows the account picker and sends tenantId as the domain_hint query
            // parameter.
            return await _client.AcquireTokenInteractive(SCOPES)
                .WithPrompt(Prompt.SelectAccount)
                .WithExtraQueryParameters(new Dictionary<string, string>
                {
                    ["domain_hint"] = tenantId
                })
                .ExecuteAsync();
        }

        internal async Task ClearStateAsync()
        {
            // Tokens are cleared in every mode; in Broker mode nothing else is cleared.
            await ClearTokenCacheAsync();

            if (_authMode == MsalAuthMode.WebView2)
                await ClearWebView2CookiesAsync();
            else if (_authMode == MsalAuthMode.Default)
                PurgeWebViewCookies();
        }

        private async Task ClearTokenCacheAsync()
        {
            try
            {
                // A null account list is treated as empty.
                var accounts = (await _client.GetAccountsAsync())?.ToList() ?? new List<IAccount>();
                var removals = new List<Task>();
                foreach (var account in accounts)
                    removals.Add(_client.RemoveAsync(account));
                await Task.WhenAll(removals);
            }
            catch (MsalClientException e)
            {
                _logger.Error("Error clearing token cache: " + e.Message);
            }
        }

        private async Task ClearWebView2CookiesAsync()
        {
            try
            {
                // Creates a fresh environment over USER_DATA_FOLDER instead of reusing the one
                // given to Create; any failure here is logged and swallowed.
                var env = await CoreWebView2Environment.CreateAsync(null, USER_DATA_FOLDER, null);
                var webView = new Microsoft.Web.WebView2.WinForms.WebView2();
                await webView.EnsureCoreWebView2Async(env);
                webView.CoreWebView2.CookieManager.DeleteAllCookies();
            }
            catch (Exception e)
            {
                _logger.Error("Error clearing WebView2 cookies: " + e.Message);
            }
        }
        #region Cookie clearing per WebView

        private void PurgeWebViewCookies()
        {
            // Starts at zero so the finally block frees only a buffer that was actually allocated.
            IntPtr lpBuffer = IntPtr.Zero;
            try
            {
                const int BUFFER_SIZE = 4;
                // Unmanaged four-byte buffer that holds the integer option value InternetSetOption
                // reads by pointer.
                lpBuffer = Marshal.AllocHGlobal(BUFFER_SIZE);
                Marshal.WriteInt32(lpBuffer, 3);

                InternetSetOption(IntPtr.Zero, 81, lpBuffer, BUFFER_SIZE);
            }
            catch (Exception e)
            {
                _logger.Error("Error purging WebView cookies: " + e.Message);
            }
            finally
            {
                if (lpBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(lpBuffer);
            }
        }
        #endregion
    }
}
