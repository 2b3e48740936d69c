/*
 * Fetches the rewrite thresholds from the platform settings endpoint on the first call and caches
 * them in Settings, so later calls reuse the stored value without another request.
 */
using BrataTo.IdentityManagement;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace BrataTo.Rewriter
{
    public class RewriteSettingsService
    {
        private const string SETTINGS_ENDPOINT = "platform/v1/settings";

        private readonly IHttpClientService _httpClientService;

        public RewriteSettings Settings { get; private set; }

        public RewriteSettingsService(IHttpClientService httpClientService)
        {
            _httpClientService = httpClientService ?? throw new ArgumentNullException(nameof(httpClientService));
        }

        public async Task<RewriteSettings> GetRewriteSettingsAsync()
        {
            // A null result is never cached, so a missing response is fetched again on the next
            // call.
            if (Settings == null)
            {
                // Fetch the settings from the BrataTo API.
                var rewriteSettingsResponse = await _httpClientService
                    .SendRequestAndDeserializeAsync<RewriteSettingsResponse>(SETTINGS_ENDPOINT, HttpMethod.Get);

                // The null-conditional keeps a null response from throwing and leaves Settings
                // null.
                Settings = rewriteSettingsResponse?.Rewrite;
            }

            return Settings;
        }
    }
}
