/*
 * The builder fills these settings and the auth service reads them. Scopes and QueryParameters
 * start empty, so they can be enumerated before any setter runs. BrowserPort reports the redirect
 * port only for loopback hosts.
 */
using Duende.IdentityModel.OidcClient.Browser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrataTo.Auth
{
    public class OidcAuthServiceOptions
    {
        public IEnumerable<string> Scopes { get; set; } = Enumerable.Empty<string>();

        public IDictionary<string, string> QueryParameters { get; set; } = new Dictionary<string, string>();

        public Uri RedirectUri { get; set; }

        public string Authority { get; set; }

        public string ClientId { get; set; }

        public ITokenStorage TokenStorage { get; set; }

        public Uri PostLogoutRedirectUri { get; set; }

        public IBrowser Browser { get; set; }

        public int? BrowserPort
        {
            get
            {
                // A loopback redirect on port 8088 returns 8088, one without an explicit port
                // returns the scheme default (80 for http), and any other host returns null.
                if (RedirectUri.Host == "127.0.0.1" || RedirectUri.Host == "localhost")
                {
                    return RedirectUri.Port;
                }

                return null;
            }
        }
    }
}
