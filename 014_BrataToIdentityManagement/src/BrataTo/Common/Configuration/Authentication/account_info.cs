/*
 * Holds the server client together with its exception types, a server-backed configuration-name
 * validator and the access-group model. QtsClient builds each request with MakeRequest and sends
 * it through its overridden SendHttpRequestAsync. That override turns every non-success status
 * except 409 into a typed exception through TranslateAndThrowifErrorAsync; the body is then
 * deserialized or read as text. The login methods put Basic credentials and machine-identity query
 * parameters on the token endpoint and return the JwtData reply, while GetAccessGroupsAsync reads
 * groups back out of the current Bearer token's claims. QtsConfigurationNameValidator caches names
 * fetched through the client, so RefreshUsedNamesAsync must run before IsUsedName gives current
 * answers.
 */
using System.Text.Json.Serialization;
using BrataTo.IdentityManagement;
using System;
using BrataTo.Common.Licensing.Common;
using log4net;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Linq;
using System.Net.Http;
using BrataTo.Common.Configuration.Authentication;
using System.Text.Json.Nodes;
using BrataTo.Analysis;
using System.Data;
using log4net.Repository.Hierarchy;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Principal;
using System.Diagnostics;
using System.Management;

namespace BrataTo.Common.Configuration.Authentication
{
    /// <summary>
    /// Thrown when QTS LicenceMetaData records don't match the supplied credentials.
    /// The client should prompt the end user to check their credentials and re-enter
    /// them to solve the issue. 
    /// Re-authorisation does not need to be triggered when encountering this exception.
    /// </summary>
    public class QTSReEnterCredentialException : Exception
    {
        /// <summary>
        /// Constructors are internal, so only this assembly can raise it; QtsClient throws it when
        /// a 400 reply mentions the expired server licence.
        /// </summary>
        internal QTSReEnterCredentialException() { }

        internal QTSReEnterCredentialException(string message)
            : base(message) { }

        internal QTSReEnterCredentialException(string message, Exception inner)
            : base(message, inner) { }
    }
}

namespace BrataTo.Common.Licensing.Common
{
    [System.Serializable]
    public class LicensePoolException : Exception
    {
        public LicensePoolException(string message) : base(message) { }
    }
}

namespace BrataTo.IdentityManagement
{
    /// <summary>
    /// Name validator whose used-name list is filled from the server instead of staying empty as it
    /// does in the base class.
    /// </summary>
    public class QtsConfigurationNameValidator : ConfigurationNameValidator
    {
        private readonly QtsClient _qtsClient;

        public QtsConfigurationNameValidator(QtsClient qtsClient)
        {
            // A validator with no client could never refresh its names, so a null client is
            // rejected when the validator is constructed.
            _qtsClient = qtsClient ?? throw new ArgumentNullException(nameof(qtsClient));
        }

        /// <summary>
        /// Case-insensitive match against the cached list, so "Plan" and "PLAN" collide; the list
        /// is empty until RefreshUsedNamesAsync has completed.
        /// </summary>
        public override bool IsUsedName(string configName)
        {
            return usedNames.Any(
                    seldenoConfigName => string.Equals(seldenoConfigName, configName, StringComparison.OrdinalIgnoreCase)
                );
        }

        public override async Task RefreshUsedNamesAsync()
        {
            // The list is cleared before the await, so a failed fetch leaves it empty and
            // IsUsedName then reports no name as used.
            usedNames.Clear();
            usedNames.AddRange(await _qtsClient.GetAllConfigurationNamesAsync());
        }
    }

    /// <summary>
    /// Represents the access group object when serialized by JSON
    /// </summary>
    public class AccessGroup
    {
        private readonly string _name;
        private readonly string _id;

        /// <summary>
        /// Immutable pair built by the constructor; the id travels under the JSON key "uuid".
        /// </summary>
        public AccessGroup(string name, string id)
        {
            _name = name;
            _id = id;
        }

        public string Name { get { return _name; } }

        [JsonPropertyName("uuid")]
        public string Id { get { return _id; } }
    }

    /// <summary>
    /// Provides methods for requesting tokens (interacting with OAuth2 stuff).
    /// </summary>
    public class QtsClient : ServerClient, IConfigurationUpdateService, IDisposable
    {
        /// <summary>
        /// Lowest server version IsServerOutdatedAsync accepts, compared using System.Version
        /// ordering.
        /// </summary>
        private const string MIN_QTS_VERSION = "7.0.0";
        private const string SERVER_VERSION_ENDPOINT = "/ping";

        /// <summary>
        /// Summary listing path; the full configuration path below has the configuration id
        /// appended to it.
        /// </summary>
        private const string CONFIGURATION_SUMMARY_ENDPOINT = "/analysis/v2/configuration/summary/";

        private const string CONFIGURATION_ENDPOINT = "/analysis/v2/configuration/";

        /// <summary>
        /// Appended to CONFIGURATION_ENDPOINT to form the POST path used when saving with access
        /// groups.
        /// </summary>
        private const string ACCESS_GROUPS_SUFFIX = "with-access";

        // token/qvs/login
        private const string TOKEN_LOGIN_ENDPOINT = "/token/qvs/login";

        // token/qvs/logout
        private const string TOKEN_LOGOUT_ENDPOINT = "/token/qvs/logout";

        /// <summary>
        /// Path for the unlock request in GetResponseCodeAsync.
        /// </summary>
        private const string QWL_LOCK_ENDPOINT = "analysis/v1/qwl/unlock";
        /// <summary>
        /// Prefix that GetResourceAsync puts in front of the caller's path suffix.
        /// </summary>
        private const string RESOURCES_ENDPOINT = "/analysis/resources/";

        /// <summary>
        /// Grant types sent as grant_type: password for credential or SID logins, and refresh_token
        /// when a previously issued token is replayed.
        /// </summary>
        private const string PASSWORD_GRANT = "password";
        private const string REFRESH_TOKEN_GRANT = "refresh_token";

        private static readonly ILog _logger = LogManager.GetLogger(typeof(QtsClient));

        public override int DefaultConfigurationVersion => 1;

        public QtsClient(HttpClientManager httpClientManager)
            : base(httpClientManager) { }

        /// <summary>
        /// Pings in QTS to get the server version.
        /// </summary>
        /// <returns>True if the server is outdated according to MIN_QTS_VERSION. False otherwise.</returns>
        public async Task<bool> IsServerOutdatedAsync()
        {
            try
            {
                // Calls the base sender directly, so a non-success status comes back as a response
                // and is reported as outdated instead of being turned into an exception by the
                // override.
                using (var request = MakeRequest(SERVER_VERSION_ENDPOINT, HttpMethod.Get))
                using (var response = await base.SendHttpRequestAsync(request))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return true;
                    }

                    var responseJson = await response.Content.ReadAsStringAsync();
                    _logger.Debug("Server version response: " + responseJson);
                    try
                    {
                        // Expects a flat JSON object of string values. {"version":"7.1.0"} is not
                        // below 7.0.0 and returns false, while "6.9.2" returns true; non-string
                        // values throw JsonException, which is logged and treated as outdated.
                        var versionDict = JsonSerializer.Deserialize<Dictionary<string, string>>(
                            responseJson,
                            HttpClientManager.s_serializerOptions);
                        if (versionDict != null &&
                            versionDict.TryGetValue("version", out string versionString) &&
                            !string.IsNullOrEmpty(versionString))
                        {
                            Version requiredVersion = Version.Parse(MIN_QTS_VERSION);
                            // TryParse needs at least major.minor, so a bare "7" fails and falls
                            // through to returning true.
                            if (Version.TryParse(versionString, out Version serverVersion))
                            {
                                bool isOutdated = serverVersion < requiredVersion;
                                _logger.Info($"Server version: {serverVersion}, Minimum required: {requiredVersion}, Is outdated: {isOutdated}");
                                return isOutdated;
                            }
                        }
                    }
                    catch (JsonException jsonEx)
                    {
                        _logger.Error("Error parsing server version JSON: " + jsonEx.Message, jsonEx);
                    }
                    // If we can't parse the version or it's an unexpected format, assume it needs updating
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Network failures and timeouts are also treated as outdated instead of being
                // passed to the caller.
                _logger.Error("Error checking server version: " + ex.Message, ex);
                return true;
            }
        }

        /// <summary>
        /// Sends the request and throws a translated exception if the response indicates an error.
        /// </summary>
        /// <returns>The HTTP response.</returns>
        protected override async Task<HttpResponseMessage> SendHttpRequestAsync(HttpRequestMessage request)
        {
            var response = await base.SendHttpRequestAsync(request);
            // Callers that use this override therefore see only success responses or 409 Conflict,
            // which the translator lets through.
            await TranslateAndThrowifErrorAsync(response);
            return response;
        }

        /// <summary>
        /// Builds the login query. The provider type's enum name is lower-cased, so ActiveDirectory
        /// is sent as identity=activedirectory, and client_id is the machine UUID from GetSystemID.
        /// </summary>
        private IReadOnlyDictionary<string, string> MakeAuthParameters(AuthenticationType identityProviderType, string grantType)
        {
            return new Dictionary<string, string>()
            {
                {"identity", identityProviderType.ToString().ToLowerInvariant()},
                {"grant_type", grantType},
                {"client_id", GetSystemID()},
                {"client_version", _clientVersion},
                {"client", _client},
            };
        }

        public override async Task<List<BrataToConfigurationSummary>> GetConfigurationSummariesAsync()
        {
            using (var request = MakeRequest(CONFIGURATION_SUMMARY_ENDPOINT, HttpMethod.Get))
            using (var response = await SendHttpRequestAsync(request)
                    .ConfigureAwait(false))
            {
                // The summary list comes straight from the response body through DeserializeAsync.
                return await this.DeserializeAsync<List<BrataToConfigurationSummary>>(response)
                    .ConfigureAwait(false);
            }
        }

        public override async Task<BrataToConfiguration> GetConfigurationAsync(string configurationId)
        {
            using (var request = MakeRequest(CONFIGURATION_ENDPOINT + configurationId, HttpMethod.Get))
            using (var response = await SendHttpRequestAsync(request)
                    .ConfigureAwait(false))
            using (Stream stream = await response.Content
                    .ReadAsStreamAsync()
                    .ConfigureAwait(false))
            {
                // The body is passed as a stream to BrataToConfiguration.ReadConfigAsync instead
                // of being deserialized here.
                return await BrataToConfiguration.ReadConfigAsync(stream);
            }
        }

        public override async Task<bool> DeleteConfigurationAsync(string configurationId)
        {
            using (var request = MakeRequest(CONFIGURATION_ENDPOINT + configurationId, HttpMethod.Delete))
            using (var response = await SendHttpRequestAsync(request)
                .ConfigureAwait(false))
            {

                // Because the override throws on every other failure, this returns false only for
                // 409 Conflict.
                return response.IsSuccessStatusCode;
            }
        }

        public override async Task<BrataToConfiguration> SaveConfigurationAsync(BrataToConfiguration configuration)
        {
            // Saving without access groups sends accessGroups as null in the same request body.
            return await SaveConfigurationWithAccessGroupsAsync(configuration, null);
        }

        public override async Task<BrataToConfiguration> SaveConfigurationWithAccessGroupsAsync(BrataToConfiguration configuration, List<AccessGroup> accessGroups)
        {
            // Anonymous object that puts the configuration data and the groups in one POST body.
            var newConfigurationRequest = new
            {
                accessGroups,
                configuration = configuration.ConfigData
            };

            using (var request = MakeRequest(
                $"{CONFIGURATION_ENDPOINT}{ACCESS_GROUPS_SUFFIX}",
                HttpMethod.Post,
                null,
                newConfigurationRequest))
            using (var response = await SendHttpRequestAsync(request)
                .ConfigureAwait(false))
            {
                // 409 is the only failure the translator lets through, and here it means the
                // target configuration is read-only.
                if (response.StatusCode == HttpStatusCode.Conflict)
                {
                    throw new ReadOnlyException("Read only configuration");
                }

                using (Stream stream = await response.Content
                        .ReadAsStreamAsync()
                        .ConfigureAwait(false))
                {
                    // An empty success body is treated as no configuration and is not passed to
                    // ReadConfigAsync.
                    if (stream.Length == 0)
                    {
                        _logger.Warn("Received empty response from server when saving configuration.");
                        return null;
                    }

                    return await BrataToConfiguration.ReadConfigAsync(stream)
                        .ConfigureAwait(false);
                }
            }
        }

        public async Task<BrataToConfiguration> UpdateConfigurationAsync(BrataToConfiguration configuration)
        {
            // PUT to the path of the configuration's own ConfigurationId; the server's stored
            // result is read back and returned.
            using (var request = MakeRequest(
                    CONFIGURATION_ENDPOINT + configuration.ConfigurationId,
                    HttpMethod.Put,
                    null,
                    configuration.ConfigData))
            using (var response = await SendHttpRequestAsync(request)
                    .ConfigureAwait(false))
            using (Stream stream = await response.Content
                    .ReadAsStreamAsync()
                    .ConfigureAwait(false))
            {
                return await BrataToConfiguration.ReadConfigAsync(stream)
                    .ConfigureAwait(false);
            }
        }

        public async Task<bool> DeleteConfigurationVersionAsync(string configurationId, int versionNumber)
        {
            using (var request = MakeRequest($"{CONFIGURATION_ENDPOINT}{configurationId}/versions/{versionNumber}", HttpMethod.Delete))
            using (var response = await SendHttpRequestAsync(request)
                .ConfigureAwait(false))
            {
                // Reached only for 409, since every other failure has already thrown inside
                // SendHttpRequestAsync.
                if (!response.IsSuccessStatusCode)
                {
                    _logger.ErrorFormat("Failed to delete configuration version {0}. HTTP status code: {1}", versionNumber, response.StatusCode);
                    throw new Exception($"Failed to delete configuration version {versionNumber}. HTTP status code: {response.StatusCode}");
                }
                return true;
            }
        }

        public override async Task<IEnumerable<AccessGroup>> GetAccessGroupsAsync()
        {
            // The token comes from the provider set on HttpClientManager, the same one whose token
            // is added to outgoing requests.
            var licenseToken = await _httpClientManager.GetCurrentTokenAsync().ConfigureAwait(false);

            // Each claim of type accessGroups holds one JSON-encoded group. The Select is lazy, so
            // parsing, and any JsonException, happens when the caller enumerates; a null token
            // yields an empty sequence.
            return licenseToken?
                .Claims
                .Where(c => c.Type == "accessGroups")
                .Select(c => JsonSerializer.Deserialize<AccessGroup>(c.Value, HttpClientManager.s_serializerOptions))
                ?? Enumerable.Empty<AccessGroup>();
        }

        /// <summary>
        /// Returns true for this server client; the awaited completed task only satisfies the async
        /// signature.
        /// </summary>
        public override async Task<bool> IsAccessGroupsSupported()
        {
            await Task.CompletedTask.ConfigureAwait(false);

            return true;
        }

        internal async Task<List<string>> GetAllConfigurationNamesAsync()
        {
            using (var request = MakeRequest("/analysis/v2/configuration/names", HttpMethod.Get))
            using (var response = await SendHttpRequestAsync(request)
                .ConfigureAwait(false))
            {
                // Supplies the list that QtsConfigurationNameValidator caches for its used-name
                // checks.
                return await this.DeserializeAsync<List<string>>(response)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends request to logout with QTS server.
        /// </summary>
        public async Task<bool> LogoutAsync(JwtSecurityToken licenseToken)
        {
            // The request has no body and no Authorization header of its own, so the handler adds
            // the Bearer token if a provider is set.
            using (var request = MakeRequest(
                TOKEN_LOGOUT_ENDPOINT,
                HttpMethod.Post))
            using (var response = await SendHttpRequestAsync(request)
                .ConfigureAwait(false))
            {
                // Only a 200 reply counts as logged out; other 2xx codes and 409 return false.
                return response.StatusCode == HttpStatusCode.OK;
            }
        }

        public async Task<JwtData> AuthenticateThroughInternalProviderAsync(
            string username,
            string password)
        {
            var queryParameters = MakeAuthParameters(
                AuthenticationType.Internal,
                PASSWORD_GRANT);
            using (var request = MakeRequest(
                TOKEN_LOGIN_ENDPOINT,
                HttpMethod.Get,
                queryParameters))
            {
                // Basic credentials are username:password encoded as ASCII and then Base64, so "a"
                // and "b" give "YTpi"; any non-ASCII character becomes '?' before encoding.
                var byteArray = Encoding.ASCII.GetBytes(username + ":" + password);
                request.Headers.Authorization = new AuthenticationHeaderValue(
                    "Basic",
                    Convert.ToBase64String(byteArray));
                using (var response = await SendHttpRequestAsync(request)
                    .ConfigureAwait(false))
                {
                    return await this.DeserializeAsync<JwtData>(response)
                        .ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Refresh login uses the same endpoint and query as the password login, but with
        /// grant_type=refresh_token.
        /// </summary>
        public async Task<JwtData> AuthenticateThroughInternalProviderAsync(
            string resetToken)
        {
            var queryParameters = MakeAuthParameters(
                AuthenticationType.Internal,
                REFRESH_TOKEN_GRANT);

            using (var request = MakeRequest(
                TOKEN_LOGIN_ENDPOINT,
                HttpMethod.Get,
                queryParameters))
            {
                // no need to encode the resetToken - it already is
                request.Headers.Authorization = new AuthenticationHeaderValue(
                    "Basic",
                    resetToken);
                using (var response = await SendHttpRequestAsync(request)
                    .ConfigureAwait(false))
                {
                    return await this.DeserializeAsync<JwtData>(response)
                        .ConfigureAwait(false);
                }
            }
        }

        public async Task<JwtData> AuthenticateThroughActiveDirectoryAsync()
        {
            // Active Directory login sends identity=activedirectory with the password grant.
            var queryParameters = MakeAuthParameters(
                AuthenticationType.ActiveDirectory,
                PASSWORD_GRANT);

            using (var request = MakeRequest(
                TOKEN_LOGIN_ENDPOINT,
                HttpMethod.Get,
                queryParameters))
            {
                // The current Windows user's SID stands in for the username, with an empty
                // password, so "SID:" is what gets encoded; a null SID becomes an empty username.
                var sid = GetUserSID() ?? String.Empty;
                var byteArray = Encoding.ASCII.GetBytes(sid + ":");

                request.Headers.Authorization = new AuthenticationHeaderValue(
                    "Basic",
                    Convert.ToBase64String(byteArray));
                using (var response = await SendHttpRequestAsync(request)
                    .ConfigureAwait(false))
                {
                    return await this.DeserializeAsync<JwtData>(response)
                        .ConfigureAwait(false);
                }
            }

        }

        /// <summary>
        /// Sends the fingerprint and challenge code as the id and challengeCode query parameters
        /// and returns the raw response body as the code, without parsing it.
        /// </summary>
        public override async Task<string> GetResponseCodeAsync(string fingerprint, string challengeCode)
        {
            var queryParameters = new Dictionary<string, string> {
                { "id", fingerprint },
                { "challengeCode", challengeCode }
            };
            using (var request = MakeRequest(
                QWL_LOCK_ENDPOINT,
                HttpMethod.Get,
                queryParameters))
            using (var response = await SendHttpRequestAsync(request)
                .ConfigureAwait(false))
            {
                var getResponseCodeResult = await response.Content
                    .ReadAsStringAsync()
                    .ConfigureAwait(false);

                return getResponseCodeResult;
            }
        }

        public override async Task<string> GetResourceAsync(string pathSuffix)
        {
            // The path suffix is appended to RESOURCES_ENDPOINT, and the body is returned as plain
            // text.
            using (var request = MakeRequest(RESOURCES_ENDPOINT + pathSuffix, HttpMethod.Get))
            using (var response = await SendHttpRequestAsync(request)
                .ConfigureAwait(false))
            {
                var getResourceResult = await response.Content
                    .ReadAsStringAsync()
                    .ConfigureAwait(false);

                return getResourceResult;
            }
        }

        /// <summary>
        /// Maps a failed status to an exception; success and 409 Conflict return normally so
        /// callers can inspect the response.
        /// </summary>
        private async Task TranslateAndThrowifErrorAsync(HttpResponseMessage httpMessage)
        {
            if (httpMessage.IsSuccessStatusCode)
            {
                return;
            }

            _logger.InfoFormat(
                "BrataTo for Teams (QTS) response to authorization request: {0} with HTTP response code: {1}",
                httpMessage.Content.ToString(),
                httpMessage.StatusCode);

            var statusCode = httpMessage.StatusCode;
            switch (statusCode)
            {
                // Status 0 is not a real HTTP code; it is matched here as the case where the
                // server cannot be reached.
                case 0:
                    throw new Exception("Unable to contact the BrataTo for Teams server.");

                case HttpStatusCode.BadRequest: // 400
                    var badRequestContent = await httpMessage.Content
                        .ReadAsStringAsync()
                        .ConfigureAwait(false);
                    // A 400 whose body mentions the expired server licence becomes
                    // QTSReEnterCredentialException; any other 400 becomes a general
                    // AuthenticationException.
                    if (badRequestContent.Contains("Server licence has expired"))
                    {
                        throw new QTSReEnterCredentialException("Refresh token has expired");
                    }
                    throw new AuthenticationException("There was an issue with the inputs provided.");

                case HttpStatusCode.Forbidden: // 403
                    throw new TokenInvalidException("Invalid access token. Login to receive a new token.");

                case HttpStatusCode.Unauthorized: // 401
                    string error;
                    try
                    {
                        // The 401 body is read as a flat string map and its error value becomes
                        // the exception message. If the key is missing, error stays null; a body
                        // that is not such a map, or is JSON null, lands in the catch and is
                        // wrapped.
                        using (Stream stream = await httpMessage.Content
                            .ReadAsStreamAsync()
                            .ConfigureAwait(false))
                        {
                            var tempDict = await JsonSerializer.DeserializeAsync<Dictionary<string, string>>(
                                stream,
                                HttpClientManager.s_serializerOptions)
                                .ConfigureAwait(false);
                            tempDict.TryGetValue("error", out error);
                        }
                    } catch (Exception ex)
                    {
                        _logger.Error(ex.Message, ex);
                        throw new AuthenticationException("There was an issue. Please see logs for details.", ex);
                    }

                    throw new AuthenticationException(error);

                case HttpStatusCode.NotFound: // 404
                    // A 404 is reported as a connection problem with Active Directory, whichever
                    // endpoint was called.
                    throw new Exception("We were unable to reach a resource. Ask your administrator to check if Active Directory is connected.");

                case HttpStatusCode.InternalServerError: // 500
                    throw new Exception("There was an issue with your request. Please check your inputs and the server logs for details.");

                // Any status not listed, such as 502, gets this same licence-expired message.
                default:
                    throw new Exception("BrataTo for Teams' server license has expired.");
                // Its place after default has no effect on matching; it returns so 409 reaches the
                // caller.
                case HttpStatusCode.Conflict:
                    return;
            }
        }

        static string GetUserSID()
        {
            // Reads the SID of the Windows identity the process runs as.
            var win = WindowsIdentity.GetCurrent();
            return win.User.Value;
        }

        static string GetSystemID()
        {
            using (ManagementClass mc = new ManagementClass("Win32_ComputerSystemProduct"))
            {
                // Queries WMI for the machine's product UUID; Single throws if the query returns
                // no instance or more than one.
                return (string)mc.GetInstances().Cast<ManagementObject>().Single()["UUID"];
            }

        }
    }
}
