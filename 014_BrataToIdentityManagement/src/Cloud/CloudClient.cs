/*
 * Client for the cloud REST service covering analysis configurations, tenant settings, login
 * sessions, resources, access groups and unlock response codes. Requests go through
 * SendHttpRequestAsync, which hands each response to TranslateAndThrowIfErrorAsync. That method
 * turns failures into AuthorizationException but lets 409 through, so the save methods can raise
 * ReadOnlyException. Configuration, delete and session paths are built by filling placeholders in
 * patterns taken from TenantConfig, so it must be set, by constructor or property, before those
 * calls. Access-group support is read from the analysis path pattern, and it decides how saves and
 * deletes are sent.
 */
namespace BrataTo.IdentityManagement.Cloud;

using BrataTo.Analysis;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

public class CloudClient : ServerClient, IConfigurationUpdateService
{
    #region Cloud Endpoints
    private const string TENANT_CONFIGURATION_ENDPOINT = "tenant/v1/configuration/";
    #endregion

    #region Oauth Constants
    private const string PASSWORD_GRANT = "password";
    private const string REFRESH_TOKEN_GRANT = "refresh_token";
    #endregion

    #region QWL Constants
    private const string QWL_LOCK_ENDPOINT = "analysis/v1/qwl/unlock";
    #endregion

    #region Resource Constants
    private const string RESOURCE_ENDPOINT = "analysis/v1/resources/";
    #endregion

    #region Configuration Group Constants
    private const string CONFIGURATION_GROUPS_ENDPOINT = "analysis/v2/configuration-groups/";
    private const string CONFIGURATION_V2_PREFIX = "analysis/v2";
    #endregion

    #region Public Properties
    /// <summary>
    /// Null until supplied. Lookups below go through null-conditional access, so a missing value
    /// shows up as an AuthorizationException, a false, a null parameter or an empty pattern rather
    /// than a NullReferenceException.
    /// </summary>
    private TenantConfiguration _tenantConfig = null;
    public TenantConfiguration TenantConfig
    {
        get { return _tenantConfig; }
        set { _tenantConfig = value; }
    }

    public override int DefaultConfigurationVersion => 0;
    #endregion

    #region Constructors
    public CloudClient(HttpClientManager httpClientManager, TenantConfiguration config = null) : base(httpClientManager)
    {
        _tenantConfig = config;
        // Due to undocumented behavior of cloud, we need to increase the timeout to prevent a connection reset error.
        var sp = System.Net.ServicePointManager.FindServicePoint(new Uri(httpClientManager.BaseUri));
        // ConnectionLeaseTimeout is in milliseconds, so a pooled connection to the base URI's host
        // is retired 60 seconds after it opens; the service point is shared process-wide for that
        // host.
        sp.ConnectionLeaseTimeout = 60 * 1000;
    }
    #endregion

    #region Overridden Methods
    /// <summary>
    /// Every call in this class except the logout-page GET comes through here, so failing statuses
    /// other than 409 throw before the caller reads a body.
    /// </summary>
    protected override async Task<HttpResponseMessage> SendHttpRequestAsync(HttpRequestMessage request)
    {
        var response = await base.SendHttpRequestAsync(request);
        await TranslateAndThrowIfErrorAsync(response);
        return response;
    }

    /// <summary>
    /// The tenantId value is null when no TenantConfig is set.
    /// </summary>
    private System.Collections.Generic.IReadOnlyDictionary<string, string> MakeAuthParameters()
    {
        return new Dictionary<string, string>
                    {
                        {"tenantId", _tenantConfig?.TenantId}
                    };
    }

    public override async Task<List<BrataToConfigurationSummary>> GetConfigurationSummariesAsync()
    {
        var endpoint = GetConfigurationEndpoint("summary");
        using (var request = MakeRequest(endpoint, HttpMethod.Get, MakeAuthParameters(), null))
        using (var response = await SendHttpRequestAsync(request).ConfigureAwait(false))
        {
            return await DeserializeAsync<List<BrataToConfigurationSummary>>(response).ConfigureAwait(false);
        }
    }

    public override async Task<BrataToConfiguration> GetConfigurationAsync(string configurationId)
    {
        var endpoint = GetConfigurationEndpoint();
        // The endpoint ends in "/", so the id is appended directly: "analysis/2.1/" plus "abc"
        // gives "analysis/2.1/abc".
        using (var request = MakeRequest($"{endpoint}{configurationId}", HttpMethod.Get, MakeAuthParameters(), null))
        using (var response = await SendHttpRequestAsync(request).ConfigureAwait(false))
        using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
        {
            return await BrataToConfiguration.ReadConfigAsync(stream);
        }
    }

    public override async Task<bool> DeleteConfigurationAsync(string configurationId)
    {
        return await DeleteConfigurationInternalAsync(configurationId);
    }

    public override async Task<BrataToConfiguration> SaveConfigurationAsync(BrataToConfiguration configuration)
    {
        var endpoint = GetConfigurationEndpoint();
        // Posts the raw ConfigData together with the tenantId parameter, unlike the access-group
        // save, which sends a rebuilt body without it.
        using (var request = MakeRequest(endpoint, HttpMethod.Post, MakeAuthParameters(), configuration.ConfigData))
        using (var response = await SendHttpRequestAsync(request).ConfigureAwait(false))
        {
            // TranslateAndThrowIfErrorAsync passes a 409 through, so it is refused here.
            if (response.StatusCode == HttpStatusCode.Conflict)
                throw new ReadOnlyException("Read only configuration");
            using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
            {
                return await BrataToConfiguration.ReadConfigAsync(stream).ConfigureAwait(false);
            }
        }
    }

    public override async Task<BrataToConfiguration> SaveConfigurationWithAccessGroupsAsync(
        BrataToConfiguration configuration, List<AccessGroup> accessGroups)
    {
        // Tenants without v2 support fall back to the plain save, and accessGroups is then
        // ignored.
        if (!await IsAccessGroupsSupported())
            return await SaveConfigurationAsync(configuration);
        var endpoint = GetConfigurationEndpoint();
        // Only properties known to PostConfigurationRequest survive this round trip, and GroupIds
        // is overwritten next.
        var data = JsonSerializer.Deserialize<PostConfigurationRequest>(
            configuration.ConfigData, HttpClientManager.s_serializerOptions);
        // A null list becomes an empty GroupIds list, which is what UpdateConfigurationAsync
        // sends.
        data.GroupIds = accessGroups?.Select(x => x.Id).ToList() ?? [];
        using (var request = MakeRequest(endpoint, HttpMethod.Post, null, data))
        using (var response = await SendHttpRequestAsync(request).ConfigureAwait(false))
        {
            if (response.StatusCode == HttpStatusCode.Conflict)
                throw new ReadOnlyException("Read only configuration");
            using (var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
            {
                // An empty success body yields null instead of a parse failure, so callers of this
                // save must handle null.
                if (stream.Length == 0)
                {
                    _logger.Warn("Received empty response from server when saving configuration.");
                    return null;
                }
                return await BrataToConfiguration.ReadConfigAsync(stream).ConfigureAwait(false);
            }
        }
    }

    public override async Task<bool> IsAccessGroupsSupported()
    {
        await Task.CompletedTask.ConfigureAwait(false); // Stupid but necessary to avoid compiler warning
        // Any missing link in the chain gives false; true requires the pattern to contain
        // "analysis/v2".
        return _tenantConfig
            ?.Properties?.Api?.AnalysisPathPattern?.Contains(CONFIGURATION_V2_PREFIX) ?? false;
    }

    private string GetConfigurationEndpoint(string route = "")
    {
        // Takes the first advertised version that parses and equals the current schema version
        // under System.Version equality. Unparsable entries are skipped, and "2.0" does not match
        // "2.0.0".
        var configSchemaVersion =
            _tenantConfig
                ?.Properties?.Api?.ConfigurationSchemaVersion
                ?.Where(v => Version.TryParse(v, out var vers) && vers.Equals(ConfigurationUtil.CurrentShemaVersion))
                .FirstOrDefault();
        var schemaVersionPattern = _tenantConfig?.Properties?.Api?.AnalysisPathPattern;
        // The summary, get and save calls fail here, before sending anything, when no version
        // matches or no pattern exists.
        if (string.IsNullOrEmpty(configSchemaVersion) || string.IsNullOrEmpty(schemaVersionPattern))
            throw new AuthorizationException($"Tenant Configuration is Malformed. Please contact Admin for assistance.");
        // Example: pattern "analysis/{version}" with "2.1" gives "analysis/2.1/", and route
        // "summary" makes it "analysis/2.1/summary".
        var suffix = schemaVersionPattern.Replace("{version}", configSchemaVersion) + "/";
        return string.IsNullOrEmpty(route) ? suffix : suffix + route;
    }

    public override async Task<string> GetResourceAsync(string resourcePathSuffix)
    {
        using (var request = MakeRequest($"{RESOURCE_ENDPOINT}{resourcePathSuffix}", HttpMethod.Get, null, null))
        {
            // Removes any Authorization header from the request, so resources are fetched without
            // credentials.
            request.Headers.Authorization = null;
            using (var response = await SendHttpRequestAsync(request).ConfigureAwait(false))
            {
                return await response.Content.ReadAsStringAsync();
            }
        }
    }

    public override async Task<IEnumerable<AccessGroup>> GetAccessGroupsAsync()
    {
        var endpoint = $"{CONFIGURATION_GROUPS_ENDPOINT}me";
        // Each property of the serialized paging request becomes a string query parameter.
        // ToJsonString wraps strings in quotes, which Trim removes, while IncludeAll becomes
        // "true".
        var reqParams = (JsonSerializer.SerializeToNode(new PagingRequest
        {
            IncludeAll = true,
        }, HttpClientManager.s_serializerOptions)
            .AsObject()
            .ToDictionary(
                kvp => kvp.Key, kvp => kvp.Value?.ToJsonString().Trim('\"')));
        // Null Data gives an empty sequence; the mapping through ConfigurationGroup.Convert is
        // deferred until the result is enumerated.
        using (var request = MakeRequest(endpoint, HttpMethod.Get, reqParams, null))
        using (var response = await SendHttpRequestAsync(request).ConfigureAwait(false))
            return ((await DeserializeAsync<PagingResponse<ConfigurationGroup>>(response).ConfigureAwait(false)).Data
                    ?? new List<ConfigurationGroup>())
               .Select(x => x.Convert());
    }
    #endregion
    #region Interface Methods
    public async Task<BrataToConfiguration> UpdateConfigurationAsync(BrataToConfiguration configuration)
    {
        // An update is a save with no access groups.
        return await SaveConfigurationWithAccessGroupsAsync(configuration, null);
    }

    public async Task<bool> DeleteConfigurationVersionAsync(string configurationId, int versionNumber)
    {
        // Because a version number is given, the disableAll parameter is not added.
        return await DeleteConfigurationInternalAsync(configurationId, versionNumber);
    }
    #endregion
    #region Internal Methods
    /// <summary>
    /// Sends a PUT to the analysis path pattern with {version} replaced by the id plus "/disable",
    /// so "analysis/{version}" and "abc" give "analysis/abc/disable", and no TenantConfig gives
    /// "/disable". Other failures throw in SendHttpRequestAsync, so false is returned only for a
    /// 409.
    /// </summary>
    public async Task<bool> DeleteConfigurationInternalAsync(string configurationId, int? versionNumber = null)
    {
        var supportsAccessGroup = await IsAccessGroupsSupported();
        var endpoint = (_tenantConfig?.Properties?.Api?.AnalysisPathPattern ?? "")
            .Replace("{version}", configurationId) + "/disable";
        var queryParams = new Dictionary<string, string>();
        if (supportsAccessGroup && !versionNumber.HasValue)
            queryParams["disableAll"] = true.ToString();
        using (var request = MakeRequest(endpoint, HttpMethod.Put, queryParams, null))
        using (var response = await SendHttpRequestAsync(request).ConfigureAwait(false))
        {
            return response.IsSuccessStatusCode;
        }
    }

    /// <summary>
    /// Needs no TenantConfig, so it can run before one is set.
    /// </summary>
    public async Task<List<TenantConfiguration>> GetTenantConfigurationAsync(string tenant)
    {
        using (var request = MakeRequest($"{TENANT_CONFIGURATION_ENDPOINT}{tenant}", HttpMethod.Get, null, null))
        using (var response = await SendHttpRequestAsync(request).ConfigureAwait(false))
        {
            return await DeserializeAsync<List<TenantConfiguration>>(response).ConfigureAwait(false);
        }
    }

    public async Task<bool> LoginAsync(string token)
    {
        // The JWT is decoded but not validated, and a malformed token throws here. A token with no
        // "sub" claim returns false without any request.
        var sessionId = (new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(token).Claims
            .FirstOrDefault(c => c.Type == "sub"))?.Value;

        if (!string.IsNullOrEmpty(sessionId))
        {
            var endpoint = getSessionEndpoint(sessionId);
            using (var request = MakeRequest(endpoint, HttpMethod.Put, null, null))
            {
                // The session PUT authenticates with the caller's own token as Bearer.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                using (var response = await SendHttpRequestAsync(request).ConfigureAwait(false))
                {
                    // Only 200 counts; another success status such as 204 returns false.
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
        }

        return false;
    }

    public async Task<bool> LogoutAsync(System.IdentityModel.Tokens.Jwt.JwtSecurityToken token)
    {
        var sessionId = (token.Claims.FirstOrDefault(c => c.Type == "sub"))?.Value;
        if (!string.IsNullOrEmpty(sessionId))
        {
            var endpoint = getSessionEndpoint(sessionId);
            using (var request = MakeRequest(endpoint, HttpMethod.Delete, null, null))
            using (var response = await SendHttpRequestAsync(request).ConfigureAwait(false))
            {
                var auth = _tenantConfig?.Properties?.Auth;
                var logoutEndpoint = auth?.EndSessionEndpointPattern;
                var redirectUri = auth?.DesktopRedirectUri;
                var domain = auth?.Domain;
                var tenant = auth?.Tenant;
                var policy = auth?.Policy;

                if (string.IsNullOrEmpty(logoutEndpoint) || string.IsNullOrEmpty(redirectUri) || string.IsNullOrEmpty(domain) || string.IsNullOrEmpty(tenant) || string.IsNullOrEmpty(policy))
                {
                    throw new AuthorizationException("Tenant is not Configured Correctly on the Server. Please Contact SELDENO for Assistance.");
                }

                // Build Logout URL
                var tokenString = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler().WriteToken(token);
                // Placeholders are filled in order; "{domain}/{tenant}/logout" with "d" and "t"
                // becomes "d/t/logout".
                var logoutUrl = logoutEndpoint
                    .Replace("{domain}", domain)
                    .Replace("{tenant}", tenant)
                    .Replace("{policy}", policy)
                    .Replace("{redirectUri}", redirectUri)
                    .Replace("{tokenString}", tokenString);

                // Send Request to Logout Endpoint
                await _httpClientManager.HttpClient.GetAsync(logoutUrl);
                // The result reflects only the session DELETE and is true for 204.
                return response.StatusCode == HttpStatusCode.NoContent;
            }
        }

        return false;
    }

    private string getSessionEndpoint(string sessionId)
    {
        var sessionPattern = _tenantConfig?.Properties?.Api?.SessionPathPattern;
        var tenantId = _tenantConfig?.TenantId;
        if (string.IsNullOrEmpty(sessionPattern) || string.IsNullOrEmpty(tenantId))
            throw new AuthorizationException($"Tenant Configuration is Malformed. Please contact Admin for assistance.");
        // "sessions/{tenantId}/{sessionId}" with "t1" and "s9" gives "sessions/t1/s9".
        return
            sessionPattern
                .Replace("{tenantId}", tenantId)
                .Replace("{sessionId}", sessionId);
    }

    public override async Task<string> GetResponseCodeAsync(string fingerprint, string challengeCode)
    {
        Dictionary<string, string> queryParameters = new Dictionary<string, string>
        {
            { "id", fingerprint },
            { "challengeCode", challengeCode }
        };

        // The fingerprint travels as the "id" parameter, and the raw body is returned as the
        // response code.
        using (var request = MakeRequest(QWL_LOCK_ENDPOINT, HttpMethod.Get, queryParameters, null))
        using (var response = await SendHttpRequestAsync(request).ConfigureAwait(false))
        {
            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        }
        #endregion
        #region Error Handling
    }

    /// <summary>
    /// Shared by all instances; SaveConfigurationWithAccessGroupsAsync also uses it for its
    /// empty-body warning.
    /// </summary>
    private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(CloudClient));

    private async Task TranslateAndThrowIfErrorAsync(System.Net.Http.HttpResponseMessage httpMessage)
    {
        if (httpMessage.IsSuccessStatusCode)
            return;

        _logger.InfoFormat("BrataTo Cloud response to authorization request: {0} with HTTP response code: {1}",
            httpMessage.Content.ToString(), httpMessage.StatusCode);

        switch (httpMessage.StatusCode)
        {
            // Status 0 is not an HTTP code and is treated as the server being unreachable.
            case 0:
                throw new AuthorizationException("Unable to contact the BrataTo Cloud server.");

            case HttpStatusCode.BadRequest:
            case HttpStatusCode.Unauthorized:
            case HttpStatusCode.Forbidden:
                {
                    // The body's Detail becomes the message; a body that is not valid JSON makes
                    // Deserialize throw JsonException instead.
                    var error = JsonSerializer.Deserialize<CloudErrorDetails>(
                        await httpMessage.Content.ReadAsStringAsync().ConfigureAwait(false),
                        HttpClientManager.s_serializerOptions);
                    throw new AuthorizationException(error.Detail);
                }
            // A conflict is the caller's to translate (read-only configuration).
            case HttpStatusCode.Conflict:
                // Returning leaves the 409 for SaveConfigurationAsync and
                // SaveConfigurationWithAccessGroupsAsync to turn into ReadOnlyException.
                return;

            case HttpStatusCode.NotFound:
                throw new AuthorizationException("We were unable to reach the requested resource. If this persists please contact support for assistance.");

            case HttpStatusCode.InternalServerError:
                throw new AuthorizationException("There is currently an issue with your server. Please try again at a later time.");

            default:
                // Any other failing status, such as 503, gets this generic message.
                throw new AuthorizationException("Unable to contact BrataTo Cloud server, please try again in a few moments.");
        }
    }

    /// <summary>
    /// Error body shape; only Detail is read.
    /// </summary>
    public class CloudErrorDetails
    {
        public string Category { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
        public string Reason { get; set; }
        public string Detail { get; set; }
    }
    #endregion
}
