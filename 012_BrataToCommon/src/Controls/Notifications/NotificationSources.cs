using log4net;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace BrataTo.Common.Controls.Notifications
{
    /// <summary>The checked-in notice list inside this build, used for offline builds and a failed fetch.</summary>
    public sealed class BundledNotificationSource : INotificationSource
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(BundledNotificationSource));

        public Task<IReadOnlyList<Notice>> GetNoticesAsync()
        {
            try
            {
                // A missing resource or malformed JSON gives an empty list instead of an
                // exception, so the remote feed can still be shown.
                return Task.FromResult(NotificationRules.ParseFeed(ShellResources.ReadText(ShellResources.BUNDLED_NOTICES)));
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to read the bundled notifications", ex);
                return Task.FromResult<IReadOnlyList<Notice>>(Array.Empty<Notice>());
            }
        }
    }

    /// <summary>
    /// The remote feed. The response is taken as given; the client and version filtering happens client-side.
    /// Any failure, including a timeout, an HTTP error or malformed JSON, yields no notices.
    /// </summary>
    public sealed class RemoteNotificationSource : INotificationSource
    {
        public static readonly TimeSpan DEFAULT_TIMEOUT = TimeSpan.FromSeconds(5);

        private static readonly ILog _logger = LogManager.GetLogger(typeof(RemoteNotificationSource));
        /// <summary>
        /// One shared client per process, so connections are reused across fetches.
        /// </summary>
        private static readonly Lazy<HttpClient> _httpClient = new(CreateHttpClient);

        private readonly string _url;
        private readonly string _clientType;
        private readonly string _clientVersion;
        private readonly TimeSpan _timeout;

        public RemoteNotificationSource(string url, string clientType, string clientVersion,
                                        TimeSpan timeout)
        {
            _url = url;
            _clientType = clientType;
            _clientVersion = clientVersion;
            _timeout = timeout;
        }

        public async Task<IReadOnlyList<Notice>> GetNoticesAsync()
        {
            try
            {
                // The token owns the deadline because the HttpClient timeout is infinite. A
                // cancelled request throws and ends in the catch below.
                using var cancellation = new System.Threading.CancellationTokenSource(_timeout);
                using var request = new HttpRequestMessage(HttpMethod.Get, _url);
                request.Headers.Add("Accept", "application/json");
                // These headers tell the server which app and version is asking. The response is
                // still filtered again on the client.
                request.Headers.Add("Client-Type", _clientType);
                request.Headers.Add("Client-Version", _clientVersion);

                using var response = await _httpClient.Value.SendAsync(request, cancellation.Token)
                    .ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                {
                    _logger.InfoFormat("Notification feed returned HTTP {0}", (int)response.StatusCode);
                    return Array.Empty<Notice>();
                }

                // Reading the body is also covered by the timeout token; parse errors fall into
                // the catch and yield no notices.
                return NotificationRules.ParseFeed(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
            catch (Exception ex)
            {
                _logger.Info("Notification feed unavailable", ex);
                return Array.Empty<Notice>();
            }
        }

        private static HttpClient CreateHttpClient()
        {
            // Add TLS 1.2 when the process's protocol list is set explicitly and lacks it.
            var current = ServicePointManager.SecurityProtocol;
            // A value of 0 means the system default, which is left alone. Any other setting has
            // TLS 1.2 ORed in, and existing protocols are never removed.
            if (current != 0 && (current & SecurityProtocolType.Tls12) == 0)
                ServicePointManager.SecurityProtocol = current | SecurityProtocolType.Tls12;

            // Use the Windows system/WPAD proxy explicitly.
            var proxy = WebRequest.GetSystemWebProxy();
            // Lets an authenticating proxy receive the user's Windows credentials.
            proxy.Credentials = CredentialCache.DefaultCredentials;

            var handler = new HttpClientHandler
            {
                Proxy = proxy,
                UseProxy = true,
                UseDefaultCredentials = false,
                // Accept only certificates that pass the standard validation.
                ServerCertificateCustomValidationCallback = (_, _, _, errors) => errors == System.Net.Security.SslPolicyErrors.None
            };

            // The caller owns the deadline through its cancellation token.
            return new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        }
    }
}
