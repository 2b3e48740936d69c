/*
 * Tests the HTTP client manager, the cloud and QTS clients, the configuration name validator and
 * the server info service, all over FakeServer instead of the network. Each test builds an
 * HttpClientManager whose bearer-token handler forwards to a FakeServer. The requests, headers and
 * bodies the code sends can then be read back from server.Requests. TokenProvider gives the
 * manager a fixed JWT made by the Jwt helper. TenantJson is one tenant record whose URL patterns
 * and auth fields drive the session, logout and access-group checks.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using BrataTo.Common.Configuration.Authentication;
using BrataTo.IdentityManagement;
using BrataTo.IdentityManagement.Cloud;
using Xunit;

namespace BrataTo.Tests.Infra;

public class IdentityTests
{
    private sealed class TokenProvider : ILicenseTokenProvider
    {
        public string Jwt;
        /// <summary>
        /// Wraps the preset string in a new JwtSecurityToken on each call; the token is parsed, not
        /// validated.
        /// </summary>
        public Task<JwtSecurityToken> GetLicenseTokenAsync() => Task.FromResult(new JwtSecurityToken(Jwt));
    }

    private const string TenantJson = "[{\"tenantId\":\"t1\",\"properties\":{\"api\":{\"analysisPathPattern\":\"analysis/v2/configurations/{version}\"," +
        "\"configurationSchemaVersion\":[\"2.0\"],\"sessionPathPattern\":\"tenant/v1/{tenantId}/sessions/{sessionId}\"},\"auth\":{" +
        "\"endSessionEndpointPattern\":\"https://idp.test/{tenant}/{policy}/logout?r={redirectUri}&d={domain}\",\"desktopRedirectUri\":\"app://done\"," +
        "\"domain\":\"acme\",\"tenant\":\"acme-t\",\"policy\":\"p1\",\"vsto\":{\"clientId\":\"cid\"}}}}]";

    private static TenantConfiguration Tenant() =>
        JsonSerializer.Deserialize<List<TenantConfiguration>>(TenantJson, HttpClientManager.SerializerOptions)[0];

    [Fact]
    public async Task ManagerSendsHttpsJsonWithClientHeadersAndBearerToken()
    {
        var server = new FakeServer(HttpStatusCode.OK, "{\"tenantPortal\":{\"url\":\"https://portal.test\"}}");
        using var manager = server.Manager();
        manager.SetTokenProvider(new TokenProvider { Jwt = Jwt.Active(("sub", "ann")) });

        var reply = await manager.SendRequestAndDeserializeAsync<ServerConfigResponse>("platform/x", HttpMethod.Post,
            new Dictionary<string, string> { ["q"] = "a b&c" }, new { PageSize = 3, IncludeAll = true });

        Assert.Equal("https://portal.test", reply.TenantPortal.Url);
        var request = server.Last;
        // The base URI's http scheme becomes https with port 8443 kept, and its path is dropped.
        // The query value "a b&c" is encoded as a+b%26c.
        Assert.Equal("https://127.0.0.1:8443/platform/x?q=a+b%26c", request.RequestUri.AbsoluteUri);
        // The anonymous body object is sent as JSON with camel-cased property names.
        Assert.Equal(("{\"pageSize\":3,\"includeAll\":true}", "application/json"), (server.LastBody, request.Content.Headers.ContentType.MediaType));
        // These header values are the "Word" and "7.1.0" passed when FakeServer.Manager constructs
        // the manager.
        Assert.Equal(("Word", "7.1.0"), (request.Headers.GetValues("Client-Type").Single(), request.Headers.GetValues("Client-Version").Single()));
        // The bearer parameter is the provider's token itself; parsing it back gives the subject
        // ann.
        Assert.Equal(("Bearer", "ann"), (request.Headers.Authorization.Scheme, new JwtSecurityToken(request.Headers.Authorization.Parameter).Subject));
        // MakeRequest with a string as the body is refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => manager.MakeRequest("x", HttpMethod.Post, null, "{\"a\":1}"));

        // A refusal is an error, not data; a plain http address without a port goes to the https port.
        var refusing = new FakeServer(HttpStatusCode.BadRequest, "{}");
        using var refusingManager = refusing.Manager("http://127.0.0.1/x");
        // The 400 reply throws HttpRequestException instead of being deserialized.
        await Assert.ThrowsAsync<HttpRequestException>(() => refusingManager.SendRequestAndDeserializeAsync<ServerConfigResponse>("platform/x", HttpMethod.Get));
        // With no port in the base address, the https default applies, so AbsoluteUri shows none.
        Assert.Equal("https://127.0.0.1/platform/x", refusing.Last.RequestUri.AbsoluteUri);
    }

    [Fact]
    public async Task ManagerRethrowsTimeoutsAndRefusesUseAfterDispose()
    {
        // The 5 second reply delay outlasts the 100 ms client timeout. ThrowsAnyAsync accepts
        // TaskCanceledException or any subclass.
        var manager = new FakeServer(HttpStatusCode.OK, "") { Delay = TimeSpan.FromSeconds(5) }.Manager();
        manager.HttpClient.Timeout = TimeSpan.FromMilliseconds(100);
        await Assert.ThrowsAnyAsync<TaskCanceledException>(() => manager.SendRequestAsync("ping", HttpMethod.Get));
        manager.Dispose();
        Assert.Throws<ObjectDisposedException>(() => manager.MakeRequest("ping", HttpMethod.Get));
    }

    [Fact]
    public async Task CloudClientReadsTenantAndOpensAndClosesSessions()
    {
        // Every request gets TenantJson, with 204 for DELETE and 200 otherwise.
        var server = new FakeServer(r => FakeServer.Reply(r.Method == HttpMethod.Delete ? HttpStatusCode.NoContent : HttpStatusCode.OK, TenantJson));
        using var client = new CloudClient(server.Manager());
        var tenant = (await client.GetTenantConfigurationAsync("acme")).Single();
        Assert.Equal(("/tenant/v1/configuration/acme", "t1", "cid"), (server.Last.RequestUri.AbsolutePath, tenant.TenantId, tenant.Properties.Auth.Vsto.ClientId));
        // IsAccessGroupsSupported is expected false until TenantConfig holds this tenant.
        Assert.False(await client.IsAccessGroupsSupported());
        client.TenantConfig = tenant;
        Assert.True(await client.IsAccessGroupsSupported());

        var token = Jwt.Active(("sub", "s42"));
        Assert.True(await client.LoginAsync(token));
        // The session path is filled from tenant t1 and the token's sub s42, and the same token
        // goes out as the bearer.
        Assert.Equal((HttpMethod.Put, "/tenant/v1/t1/sessions/s42", token), (server.Last.Method, server.Last.RequestUri.AbsolutePath, server.Last.Headers.Authorization.Parameter));
        Assert.False(await client.LoginAsync(Jwt.Active(("name", "no sub"))));
        // A token without sub makes LoginAsync return false without sending a request, so the
        // count stays at the first two.
        Assert.Equal(2, server.Requests.Count);

        Assert.True(await client.LogoutAsync(new JwtSecurityToken(token)));
        // Logout first DELETEs the session as the third request; the last request is the
        // end-session call.
        Assert.Equal(HttpMethod.Delete, server.Requests[2].request.Method);
        Assert.Equal("https://idp.test/acme-t/p1/logout?r=app://done&d=acme", server.Last.RequestUri.OriginalString);

        // With the policy blank, the end-session address cannot be built, and logout is expected
        // to throw AuthorizationException.
        tenant.Properties.Auth.Policy = "";
        await Assert.ThrowsAsync<AuthorizationException>(() => client.LogoutAsync(new JwtSecurityToken(token)));
    }

    [Theory]
    [InlineData(HttpStatusCode.Unauthorized, "{\"category\":\"auth\",\"detail\":\"Seat limit reached\"}", "Seat limit reached")]
    [InlineData(HttpStatusCode.InternalServerError, "", "There is currently an issue with your server. Please try again at a later time.")]
    [InlineData(HttpStatusCode.Forbidden, "<html>", null)]
    public async Task CloudClientTranslatesErrors(HttpStatusCode status, string body, string message)
    {
        using var client = new CloudClient(new FakeServer(status, body).Manager(), Tenant());
        var ex = await Assert.ThrowsAnyAsync<Exception>(() => client.GetResourceAsync("example-phrases"));
        // A JSON 401 yields its detail, and an empty 500 yields a fixed message. A non-JSON 403
        // fails while parsing, so only the exception type is checked.
        Assert.IsAssignableFrom(message == null ? typeof(JsonException) : typeof(AuthorizationException), ex);
        Assert.Equal(message ?? ex.Message, ex.Message);
    }

    [Theory]
    [InlineData(HttpStatusCode.BadRequest, "Server licence has expired", typeof(QTSReEnterCredentialException), "Refresh token has expired")]
    [InlineData(HttpStatusCode.Unauthorized, "{\"error\":\"Wrong password\"}", typeof(AuthenticationException), "Wrong password")]
    [InlineData(HttpStatusCode.Unauthorized, "oops", typeof(AuthenticationException), "There was an issue. Please see logs for details.")]
    [InlineData(HttpStatusCode.Forbidden, "", typeof(TokenInvalidException), "Invalid access token. Login to receive a new token.")]
    [InlineData(HttpStatusCode.ServiceUnavailable, "", typeof(Exception), "BrataTo for Teams' server license has expired.")]
    public async Task QtsClientTranslatesErrors(HttpStatusCode status, string body, Type type, string message)
    {
        using var client = new QtsClient(new FakeServer(status, body).Manager());
        var ex = await Assert.ThrowsAnyAsync<Exception>(() => client.GetResourceAsync("example-phrases"));
        // Both the exact exception type and the message are compared, so a subclass would fail
        // these rows.
        Assert.Equal((type, message), (ex.GetType(), ex.Message));
    }

    [Theory]
    [InlineData(HttpStatusCode.OK, "{\"server\":\"QTS\",\"version\":\"6.9.9\"}")]
    [InlineData(HttpStatusCode.InternalServerError, "{\"version\":\"7.0.0\"}")]
    public async Task QtsServerBelowSevenOrUnreadableIsOutdated(HttpStatusCode status, string body)
    {
        using var client = new QtsClient(new FakeServer(status, body).Manager());
        // 6.9.9 is below version 7, and a 500 reply counts as outdated even when it names 7.0.0.
        Assert.True(await client.IsServerOutdatedAsync());
    }

    [Fact]
    public async Task QtsAccessGroupsComeFromTheLicenceAndUsedNamesFromTheServer()
    {
        var server = new FakeServer(HttpStatusCode.OK, "[\"Base\",\"Mine\"]");
        using var client = new QtsClient(server.Manager());
        client.HttpClientManager.SetTokenProvider(new TokenProvider { Jwt = Jwt.Active(("accessGroups", "{\"name\":\"Team\",\"uuid\":\"u1\"}")) });
        // The expected group matches the token's accessGroups claim, Team/u1, not the names the
        // server returns.
        var group = (await client.GetAccessGroupsAsync()).Single();
        Assert.Equal(("Team", "u1"), (group.Name, group.Id));

        var validator = new QtsConfigurationNameValidator(client);
        await validator.RefreshUsedNamesAsync();
        Assert.Equal("/analysis/v2/configuration/names", server.Last.RequestUri.AbsolutePath);
        // The lookup ignores case: "mine" matches the server's "Mine".
        Assert.True(validator.IsUsedName("mine"));
        Assert.False(validator.IsUsedName("Other"));
    }

    [Fact]
    public async Task ServerInfoServiceRefusesBlankDomainsAndWrapsTransportFailures()
    {
        // Every request throws, standing in for a transport failure.
        var server = new FakeServer(_ => throw new HttpRequestException("down"));
        var service = new ServerInfoService(server.Manager());
        await Assert.ThrowsAsync<ArgumentException>(() => service.GetServerUrl(" "));
        // A whitespace-only domain is refused before any request is made.
        Assert.Empty(server.Requests);
        var ex = await Assert.ThrowsAsync<ServerInfoException>(() => service.GetServerUrl("acme.com"));
        Assert.IsType<HttpRequestException>(ex.InnerException);
    }

    [Fact]
    public void WrappingExceptionsKeepTheCause()
    {
        var cause = new InvalidOperationException("cause");
        Assert.Same(cause, new AuthenticationException(cause).InnerException);
        Assert.Same(cause, new AuthorizationException(cause).InnerException);
    }
}
