/*
 * Owns the one HttpClient used to reach the server. It changes the base address to HTTPS,
 * registers a certificate callback, and puts a BearerTokenHandler in front of the default handler,
 * so requests gain a Bearer header once a token provider is set. MakeRequest builds absolute
 * requests with a query string, a JSON body and client headers. The Send methods dispatch them and
 * can deserialize the reply with the shared camel-case options. After Dispose, building requests
 * and checking certificates throw ObjectDisposedException.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using log4net;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Web;

namespace BrataTo.IdentityManagement
{
    public class HttpClientManager : IHttpClientService, IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(HttpClientManager));

        /// <summary>
        /// Shared serializer settings, also used by QtsClient: camel-case names when writing,
        /// case-insensitive matching when reading.
        /// </summary>
        internal static readonly JsonSerializerOptions s_serializerOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
        };

        private readonly HttpClient _httpClient;
        private readonly BearerTokenHandler _bearerTokenHandler;
        private readonly string _clientVersion;
        private readonly string _client;
        /// <summary>
        /// Keeps baseUri exactly as passed, path included, while HttpClient.BaseAddress holds the
        /// HTTPS origin derived from it.
        /// </summary>
        private readonly string _baseUri;

        public static JsonSerializerOptions SerializerOptions => s_serializerOptions;

        public string Client => _client;

        public string ClientVersion => _clientVersion;

        public HttpClient HttpClient => _httpClient;

        public string BaseUri => _baseUri;

        private bool _disposed;

        public HttpClientManager(
            string baseUri,
            int timeoutMs,
            string clientVersion,
            string client)
        {
            _clientVersion = clientVersion;
            _client = client;
            _baseUri = baseUri;

            var baseApi = new Uri(baseUri);
            var u = new Uri(baseApi.GetLeftPart(UriPartial.Authority));
            var serverBaseAddress = new UriBuilder(u);
            if (serverBaseAddress.Scheme != Uri.UriSchemeHttps)
            {
                _logger.DebugFormat("Received Server URL with non HTTPS scheme {0}, changing scheme to HTTPS", baseUri);
                serverBaseAddress.Scheme = Uri.UriSchemeHttps;
                if (u.IsDefaultPort)
                {
                    serverBaseAddress.Port = -1;
                }
            }

            // These are static, process-wide settings; each instance adds its own callback to the
            // shared validation event and removes it again in Dispose.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback +=
                new System.Net.Security.RemoteCertificateValidationCallback(SSLCertValidation);

            // BearerTokenHandler is first in the chain and passes requests on to a plain
            // HttpClientHandler; the HttpClient built on it owns this chain.
            _bearerTokenHandler = new BearerTokenHandler { InnerHandler = new HttpClientHandler() };
            _httpClient = new HttpClient(_bearerTokenHandler)
            {
                BaseAddress = serverBaseAddress.Uri,
                Timeout = TimeSpan.FromMilliseconds(timeoutMs)
            };
        }

        /// <summary>
        /// Until this is called, the handler sends requests without a Bearer header.
        /// </summary>
        public void SetTokenProvider(ILicenseTokenProvider tokenProvider)
        {
            _bearerTokenHandler.SetTokenProvider(tokenProvider);
        }

        public Task<JwtSecurityToken> GetCurrentTokenAsync()
        {
            return _bearerTokenHandler.GetCurrentTokenAsync();
        }

        /// <summary>
        /// Accepts a certificate whose thumbprint equals the fixed value below, whatever the policy
        /// errors, or any certificate the platform reports with no policy errors. Anything else is
        /// rejected and the connection fails.
        /// </summary>
        bool SSLCertValidation(object sender, X509Certificate certificate,
            X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // A disposed instance throws here instead of judging the certificate.
            ThrowExceptionIfDisposed();

            var c = new X509Certificate2(certificate);
            var sslStatus = c.Thumbprint;
            _logger.InfoFormat("SSL certificate thumbprint: {0}", sslStatus);

            // SELDENO cert
            if (sslStatus.Equals("CB670D73F7F6BC589670FEED28FE3F81C4CC470D"))
            {
                _logger.Info("Found default SELDENO certificate.");
                return true;
            }
            // Has SSL access
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                _logger.Info("Found a valid custom certificate.");
                return true;
            }

            _logger.Error("The server certificate failed to validate.");
            return false;
        }

        public HttpRequestMessage MakeRequest(
            string endpoint,
            HttpMethod method,
            IReadOnlyDictionary<string, string> queryParameters = null,
            object body = null)
        {
            ThrowExceptionIfDisposed();
            // The URI is rebuilt from the base address's scheme, host and port plus the endpoint,
            // so the endpoint alone supplies the path.
            var uriBuilder = new UriBuilder(
                _httpClient.BaseAddress.Scheme,
                _httpClient.BaseAddress.Host,
                _httpClient.BaseAddress.Port,
                endpoint)
            {
                Query = BuildQueryString(queryParameters),
            };
            var requestMessage = new HttpRequestMessage(method, uriBuilder.Uri);
            if (body != null)
            {
                // A string body would be serialized again as a JSON string literal, so it is
                // refused.
                if (body is string)
                {
                    throw new ArgumentException("body must be an object to be serialized; do not pass a pre-serialized JSON string.", nameof(body));
                }

                // Serialized with the shared camel-case options and sent as UTF-8
                // application/json.
                string jsonContent = JsonSerializer.Serialize(body, body.GetType(), s_serializerOptions);
                requestMessage.Content = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            }

            // Client-Type and Client-Version headers are added to every request built here.
            requestMessage.Headers.Add("Client-Type", _client);
            requestMessage.Headers.Add("Client-Version", _clientVersion);

            return requestMessage;
        }

        /// <summary>
        /// Joins URL-encoded pairs with '&amp;' in enumeration order: {"a":"x y","b":"1"} gives
        /// a=x+y&amp;b=1, and a null or empty map gives an empty query.
        /// </summary>
        private static string BuildQueryString(IEnumerable<KeyValuePair<string, string>> queryParameters)
        {
            if (queryParameters == null)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            var firstParam = true;
            foreach (var param in queryParameters)
            {
                if (firstParam)
                {
                    firstParam = false;
                }
                else
                {
                    sb.Append('&');
                }

                sb.Append(HttpUtility.UrlEncode(param.Key));
                sb.Append('=');
                sb.Append(HttpUtility.UrlEncode(param.Value));
            }
            return sb.ToString();
        }

        public async Task<HttpResponseMessage> SendRequestAsync(
            string endpoint,
            HttpMethod method,
            Dictionary<string, string> queryParameters = null,
            object body = null)
        {
            var request = MakeRequest(endpoint, method, queryParameters, body);
            _logger.DebugFormat("Sending {0} to {1}", request.Method, request.RequestUri);
            try
            {
                // Goes through the handler chain, so the Bearer header is added here when a
                // provider is set.
                return await _httpClient.SendAsync(request)
                    .ConfigureAwait(false);
            }
            catch (TaskCanceledException ex)
            {
                // HttpClient reports its timeout as TaskCanceledException; it is logged with the
                // configured timeout and rethrown unchanged.
                _logger.Error(string.Format("Request to {0} timed out after {1} seconds", request.RequestUri.AbsolutePath, _httpClient.Timeout.TotalSeconds), ex);
                throw;
            }
        }

        public async Task<T> SendRequestAndDeserializeAsync<T>(
            string endpoint,
            HttpMethod method,
            Dictionary<string, string> queryParameters = null,
            object body = null)
        {
            using (var response = await SendRequestAsync(endpoint, method, queryParameters, body))
            {
                // EnsureSuccessStatusCode throws HttpRequestException, so a non-success reply
                // never reaches deserialization.
                if (!response.IsSuccessStatusCode)
                {
                    _logger.ErrorFormat("Http response indicates non-success. {0} ({1})", response.StatusCode, response.ReasonPhrase);
                    response.EnsureSuccessStatusCode();
                }
                using (Stream responseStream = await response.Content.ReadAsStreamAsync()
                    .ConfigureAwait(false))
                {
                    return (await JsonSerializer.DeserializeAsync<T>(responseStream, s_serializerOptions).ConfigureAwait(false))!;
                }
            }
        }

        private void ThrowExceptionIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        public void Dispose()
        {
            // The flag is set first, so MakeRequest or the certificate callback throws from this
            // point on.
            _disposed = true;
            // A new delegate over the same method and instance compares equal, so this removes the
            // one added in the constructor.
            ServicePointManager.ServerCertificateValidationCallback -=
                new System.Net.Security.RemoteCertificateValidationCallback(SSLCertValidation);

            // Disposing the HttpClient also releases the handler chain it was built with.
            HttpClient.Dispose();
        }
    }
}
