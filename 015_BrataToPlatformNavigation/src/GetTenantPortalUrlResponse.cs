/*
 * Holds the portal address read from the navigation service reply.
 */
namespace BrataTo.Platform.Navigation
{
	public class GetTenantPortalUrlResponse
	{
		public string Url { get; set; }
	}
}
