/*
 * Posts a snapshot payload to one fixed relative endpoint through an injected HTTP service and
 * returns the deserialized creation response.
 */
using BrataTo.Analysis.AnalysisArtifacts;
using BrataTo.IdentityManagement;
using BrataTo.Snapshots.Models;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace BrataTo.Common.Analysis.Snapshots
{
    public class SnapshotClient
    {
        private readonly IHttpClientService _httpClientService;

        public SnapshotClient(IHttpClientService httpClientService)
        {
            // Rejects a null service at construction, so PostSnapshotAsync never runs without one.
            _httpClientService = httpClientService ?? throw new ArgumentNullException(nameof(httpClientService));
        }

        /// <summary>
        /// A relative path; no base address is added here, so resolving it is left to the injected
        /// service.
        /// </summary>
        private const string SNAPSHOTS_ENDPOINT = "analysis/v1/snapshots";

        /// <summary>
        /// The payload is passed along without checks, including null, and any HTTP or
        /// deserialization failure surfaces from the service call.
        /// </summary>
        public async Task<CreateSnapshotResponse> PostSnapshotAsync(SnapshotRequestPayload snapshotRequest)
        {
            // No query parameters are sent, only the payload body.
            return await _httpClientService.SendRequestAndDeserializeAsync<CreateSnapshotResponse>(SNAPSHOTS_ENDPOINT, HttpMethod.Post, null, snapshotRequest);
        }
    }
}
