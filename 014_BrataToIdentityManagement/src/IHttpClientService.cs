/*
 * Sends a request by endpoint, method, optional query parameters and optional body; the generic
 * form also deserializes the response into T.
 */
namespace BrataTo.IdentityManagement
{
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading.Tasks;
    public interface IHttpClientService
    {
        Task<HttpResponseMessage> SendRequestAsync(string endpoint, HttpMethod method, Dictionary<string, string> queryParameters = null, object body = null);

        Task<T> SendRequestAndDeserializeAsync<T>(string endpoint, HttpMethod method, Dictionary<string, string> queryParameters = null, object body = null);
    }
}
