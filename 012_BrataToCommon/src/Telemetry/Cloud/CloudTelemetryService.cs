using System;
using System.Net.Http;
using System.Threading.Tasks;
using BrataTo.IdentityManagement;

namespace BrataTo.Common.Telemetry.Cloud
{
    /// <summary>
    /// Posts telemetry events to the cloud service.
    /// </summary>
    public sealed class CloudTelemetryService
    {
        private const string TELEMETRY_ENDPOINT = "platform/v1/telemetry";

        private readonly IHttpClientService _httpClientService;

        public CloudTelemetryService(IHttpClientService httpClientService)
        {
            _httpClientService = httpClientService ?? throw new ArgumentNullException(nameof(httpClientService));
        }

        /// <summary>
        /// Throws when the server does not accept the event, so the batcher keeps it for the next flush.
        /// </summary>
        public async Task PostTelemetryAsync(TelemetryPayload payload)
        {
            using (var response = await _httpClientService.SendRequestAsync(TELEMETRY_ENDPOINT, HttpMethod.Post, null, payload).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
