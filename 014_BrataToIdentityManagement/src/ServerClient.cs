/*
 * Abstract base for clients that talk to a configuration server over HTTP through one
 * HttpClientManager. The constructor takes the client version and client name from that manager,
 * and derived classes build requests with MakeRequest, send them with SendHttpRequestAsync and
 * read JSON replies with DeserializeAsync. Each of these steps goes through the same manager, so
 * its HttpClient, timeout and serializer options are shared by all requests. Disposing the client
 * also disposes the manager, so the client owns it.
 */
using log4net;
using BrataTo.Analysis;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace BrataTo.IdentityManagement
{
    public abstract class ServerClient : IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ServerClient));
        /// <summary>
        /// Path of the endpoint used to ask the server what type it is.
        /// </summary>
        public const string SERVER_TYPE_ENDPOINT = "/ping";

        public const string EXAMPLES_SUFFIX = "example-phrases";

        protected internal const string SELDENO_DEFAULT_CERT_THUMBPRINT = "CB670D73F7F6BC589670FEED28FE3F81C4CC470D";

        protected readonly string _clientVersion;

        protected readonly string _client;

        protected readonly HttpClientManager _httpClientManager;

        public abstract int DefaultConfigurationVersion { get; }

        public HttpClientManager HttpClientManager => _httpClientManager;

        public ServerClient(HttpClientManager httpClientManager)
        {
            // A null manager or a null Client on it fails here, before anything is stored. The
            // client version is copied without a null check.
            _httpClientManager = httpClientManager ?? throw new ArgumentNullException(nameof(httpClientManager));
            _clientVersion = httpClientManager.ClientVersion;
            _client = httpClientManager.Client ?? throw new ArgumentNullException("Client");
        }

        /// <summary>
        /// Virtual so derived classes can change how requests go out.
        /// </summary>
        protected virtual async Task<HttpResponseMessage> SendHttpRequestAsync(HttpRequestMessage request)
        {
            _logger.DebugFormat("Sending {0} to {1}", request.Method, request.RequestUri);
            try
            {
                // ConfigureAwait(false) means the continuation does not resume on the caller's
                // synchronization context.
                return await HttpClientManager.HttpClient.SendAsync(request).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (TaskCanceledException ex)
            {
                // SendAsync signals an elapsed HttpClient.Timeout with TaskCanceledException, so
                // the log names the path and the configured timeout in seconds. The bare throw
                // keeps the original stack trace.
                _logger.Error(string.Format("Request to {0} timed out after {1} seconds", request.RequestUri.AbsolutePath, _httpClientManager.HttpClient.Timeout.TotalSeconds), ex);
                throw;
            }
        }

        protected internal HttpRequestMessage MakeRequest(string endpoint, HttpMethod method, IReadOnlyDictionary<string, string> queryParameters = null, object body = null)
        {
            // Query string, headers and body serialization are handled by the manager.
            return HttpClientManager.MakeRequest(endpoint, method, queryParameters, body);
        }

        protected async Task<T> DeserializeAsync<T>(HttpResponseMessage response)
        {
            using (Stream contentStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                // Uses the manager's shared serializer options and cannot be cancelled. The using
                // block closes the content stream once deserialization finishes.
                return await JsonSerializer.DeserializeAsync<T>(contentStream, HttpClientManager.s_serializerOptions, CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        public abstract Task<List<BrataToConfigurationSummary>> GetConfigurationSummariesAsync();

        public abstract Task<BrataToConfiguration> SaveConfigurationAsync(BrataToConfiguration configuration);

        public abstract Task<BrataToConfiguration> SaveConfigurationWithAccessGroupsAsync(BrataToConfiguration configuration, List<AccessGroup> accessGroups);

        public abstract Task<bool> DeleteConfigurationAsync(string configurationId);

        public abstract Task<BrataToConfiguration> GetConfigurationAsync(string configId);

        public abstract Task<string> GetResponseCodeAsync(string fingerprint, string challengeCode);

        public abstract Task<string> GetResourceAsync(string pathSuffix);

        public abstract Task<IEnumerable<AccessGroup>> GetAccessGroupsAsync();
        public abstract Task<bool> IsAccessGroupsSupported();        

        public void Dispose()
        {
            // The manager is disposed with the client, so it must not be handed on to anything
            // that outlives this client.
            _httpClientManager.Dispose();
        }
    }
}
