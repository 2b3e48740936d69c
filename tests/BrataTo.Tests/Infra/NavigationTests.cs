/*
 * Checks that CloudNavigator asks the tenant-portal navigation endpoint for the portal address,
 * and throws InvalidOperationException when the reply's url is a javascript: address or the reply
 * has no url.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using BrataTo.Platform.Navigation;
using Xunit;

namespace BrataTo.Tests.Infra;

public class NavigationTests
{
    [Theory]
    [InlineData("{\"url\":\"javascript:alert(1)\"}")]
    [InlineData("{}")]
    public async Task PortalAddressThatIsNotAWebAddressIsNotOpened(string reply)
    {
        var server = new FakeServer(HttpStatusCode.OK, reply);
        var navigator = new CloudNavigator(server.Manager());
        await Assert.ThrowsAsync<InvalidOperationException>(() => navigator.NavigateToPortal("https://portal.test/back?x=1"));
        // The return address travels percent-encoded in returnUrl, with lowercase escapes such as
        // %3a for ':' and %3f for '?'.
        Assert.Equal("/platform/v1/navigations/tenant-portal?returnUrl=https%3a%2f%2fportal.test%2fback%3fx%3d1", server.Last.RequestUri.PathAndQuery);
        await Assert.ThrowsAsync<InvalidOperationException>(() => navigator.NavigateToPortal(" "));
        Assert.Equal("", server.Last.RequestUri.Query);
    }
}
