/*
 * Fetches the tenant portal address from the platform service, rejects anything but an absolute
 * http or https address, then opens it with the system's default handler.
 */
using BrataTo.IdentityManagement;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;

namespace BrataTo.Platform.Navigation
{
    public class CloudNavigator
    {
        private readonly IHttpClientService _httpClientService;

        public CloudNavigator(IHttpClientService httpClientService)
        {
            _httpClientService = httpClientService;
        }

		public async Task NavigateToPortal(string returnUrl = null)
		{
			var relativeUrl = $"platform/v1/navigations/tenant-portal";
			var query = new Dictionary<string, string>();

			// A blank or whitespace-only return address is left out of the query entirely.
			if (!string.IsNullOrWhiteSpace(returnUrl))
			{
				query["returnUrl"] = returnUrl;
			}

			var response = await _httpClientService.SendRequestAndDeserializeAsync<GetTenantPortalUrlResponse>(
				relativeUrl,
				HttpMethod.Get,
				query,
				null
			).ConfigureAwait(false);

			var fullUrl = response?.Url;

			// A null response or a missing Url makes TryCreate fail, so the method throws instead
			// of launching anything.
			if (!Uri.TryCreate(fullUrl, UriKind.Absolute, out var portalUri)
				|| (portalUri.Scheme != Uri.UriSchemeHttps && portalUri.Scheme != Uri.UriSchemeHttp))
			{
				throw new InvalidOperationException("The portal address is not a valid web address.");
			}

			// Shell execution lets the operating system open the address in its default browser.
			Process.Start(new ProcessStartInfo(fullUrl) { UseShellExecute = true });
		}
	}
}
