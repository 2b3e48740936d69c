/*
 * Sends a requirement rewrite request to the BrataTo API through the shared HTTP client service
 * and deserializes the reply into a PostRewriteResponse. It also exposes whatever rewrite settings
 * the injected settings service currently holds.
 */
using BrataTo.IdentityManagement;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace BrataTo.Rewriter
{
    public class RewriteService
    {
        private readonly IHttpClientService _httpClientService;
        private readonly RewriteSettingsService _rewriteSettingsService;

        private const string REWRITE_ENDPOINT = "rewriter/v1/rewrite-requirement";

        public RewriteService(
            IHttpClientService httpClientService,
            RewriteSettingsService rewriteSettingsService)
        {
            _httpClientService = httpClientService ?? throw new ArgumentNullException(nameof(httpClientService));
            _rewriteSettingsService = rewriteSettingsService ?? throw new ArgumentNullException(nameof(rewriteSettingsService));
        }

        /// <summary>
        /// Reads the cached value only, so this stays null until GetRewriteSettingsAsync on the
        /// settings service has completed.
        /// </summary>
        public RewriteSettings RewriteSettings => _rewriteSettingsService.Settings;

        public async Task<PostRewriteResponse> PostRequirementRewriteAsync(RewriteRequestPayload rewriteRequest)
        {
            // Posts rewriteRequest to the relative endpoint, passing null for the argument between
            // the method and the payload.
            return await _httpClientService.SendRequestAndDeserializeAsync<PostRewriteResponse>(
                REWRITE_ENDPOINT, HttpMethod.Post, null, rewriteRequest);
        }
    }
}
