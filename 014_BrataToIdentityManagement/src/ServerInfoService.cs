/*
 * Looks up the tenant portal URL for a domain by sending a GET to the server configuration
 * endpoint with the domain as a query parameter. IHttpClientService sends the request and
 * deserializes the reply into ServerConfigResponse. Of that reply, only TenantPortal.Url is read.
 * A missing URL gives null rather than an error. HTTP failures, timeouts and unexpected errors are
 * logged and wrapped in ServerInfoException, while argument errors pass through unchanged.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BrataTo.IdentityManagement
{
    /// <summary>
    /// Service for retrieving server configuration information from the central configuration API.
    /// </summary>
    public class ServerInfoService
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ServerInfoService));
        /// <summary>
        /// Relative path; the base address comes from the injected service.
        /// </summary>
        private const string SERVER_CONFIG_ENDPOINT = "platform/v1/servers/configurations";
        
        private readonly IHttpClientService _httpClientService;

        public ServerInfoService(IHttpClientService httpClientService)
        {
            _httpClientService = httpClientService ?? throw new ArgumentNullException(nameof(httpClientService));
        }

        /// <summary>
        /// Gets the server URL for the specified domain from the server configuration API.
        /// </summary>
        public async Task<string> GetServerUrl(string domain)
        {
            // This check sits outside the try block, so a null, empty or whitespace domain throws
            // ArgumentException without being logged.
            if (string.IsNullOrWhiteSpace(domain))
            {
                throw new ArgumentException("Domain cannot be null or empty.", nameof(domain));
            }

            try
            {
                _logger.Debug($"Requesting server configuration for domain: {domain}");

                // The domain is passed as a query parameter, not as part of the path.
                var queryParams = new Dictionary<string, string>
                {
                    ["domain"] = domain
                };

                var response = await _httpClientService.SendRequestAndDeserializeAsync<ServerConfigResponse>(
                    SERVER_CONFIG_ENDPOINT,
                    HttpMethod.Get,
                    queryParams
                ).ConfigureAwait(false);

                // The null-conditional chain covers three cases: no response, no TenantPortal
                // object, or no Url. Each of them returns null. An empty string Url is not caught
                // here and is returned as it is.
                if (response?.TenantPortal?.Url == null)
                {
                    _logger.Warn($"Server configuration response does not contain a valid URL for domain: {domain}");
                    return null;
                }

                _logger.Debug($"Successfully retrieved server URL for domain: {domain}");
                return response.TenantPortal.Url;
            }
            catch (HttpRequestException ex)
            {
                _logger.Error($"HTTP request failed while getting server URL for domain '{domain}': {ex.Message}", ex);
                throw new ServerInfoException($"Failed to retrieve server configuration for domain '{domain}'", ex);
            }
            catch (TaskCanceledException ex)
            {
                _logger.Error($"Request timeout while getting server URL for domain '{domain}': {ex.Message}", ex);
                throw new ServerInfoException($"Request timeout while retrieving server configuration for domain '{domain}'", ex);
            }
            catch (ArgumentException ex)
            {
                // Re-throw argument exceptions as-is
                _logger.Error($"Invalid argument while getting server URL for domain '{domain}': {ex.Message}", ex);
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error($"Unexpected error while getting server URL for domain '{domain}': {ex.Message}", ex);
                throw new ServerInfoException($"Unexpected error while retrieving server configuration for domain '{domain}'", ex);
            }
        }
    }

    /// <summary>
    /// Exception thrown when server information retrieval fails.
    /// </summary>
    public class ServerInfoException : Exception
    {
        public ServerInfoException(string message) : base(message) { }
        public ServerInfoException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Response model for server configuration API
    /// </summary>
    public class ServerConfigResponse
    {
        public TenantPortalInfo TenantPortal { get; set; }

        /// <summary>
        /// Nested type for the tenantPortal object in the reply.
        /// </summary>
        public class TenantPortalInfo
        {
            public string Url { get; set; }
        }
    }
}
