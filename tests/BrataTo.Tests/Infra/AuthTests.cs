/*
 * Tests the OIDC sign-in service builder, its sign-in, refresh and logout calls, and the Windows
 * token store. The tests use in-memory fakes for the browser and the token storage, plus a local
 * HTTP identity provider. RefusingProvider serves discovery and an empty key set, answers every
 * POST with 400 invalid_grant, and records each POST's path and body. That lets a test check
 * exactly what the service sent, while no token is ever issued. Each test builds the service
 * through OidcAuthServiceBuilder and then inspects the storage field, the recorded browser URLs
 * and the recorded POSTs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using BrataTo.Auth;
using Duende.IdentityModel.OidcClient.Browser;
using Xunit;

namespace BrataTo.Tests.Infra;

public class AuthTests
{
    /// <summary>
    /// Keeps the serialized token info in one public field, so a test can seed it or read it
    /// directly. Clear sets it to null, which the tests read as nothing stored.
    /// </summary>
    private sealed class MemoryStorage : ITokenStorage
    {
        public string Value;
        public Task Save(string tokenInfo) { Value = tokenInfo; return Task.CompletedTask; }
        public Task<string> Load() => Task.FromResult(Value);
        public Task Clear() { Value = null; return Task.CompletedTask; }
    }

    /// <summary>
    /// Never opens anything: each call appends options.StartUrl to Urls and returns a BrowserResult
    /// of the preset Result type, with that type's name as the error text.
    /// </summary>
    private sealed class Browser : IBrowser
    {
        public readonly List<string> Urls = new();
        public BrowserResultType Result;
        public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            Urls.Add(options.StartUrl);
            return Task.FromResult(new BrowserResult { ResultType = Result, Error = Result.ToString() });
        }
    }

    /// <summary>An identity provider on loopback http that publishes its endpoints and refuses every token and logout request.</summary>
    private sealed class RefusingProvider : IDisposable
    {
        private readonly HttpListener _listener = new();
        /// <summary>
        /// The serving task writes this list while the test thread reads it, so each write takes a
        /// lock on the list.
        /// </summary>
        public readonly List<string> Posts = new();
        public string Authority { get; }

        public RefusingProvider()
        {
            // Binding to port 0 makes the OS pick a free loopback port. The port is read and the
            // probe released, so HttpListener can claim that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Authority = $"http://127.0.0.1:{port}/idp";
            // HttpListener prefixes must end in a slash. This prefix covers every path under /idp,
            // so discovery, authorize, token, jwks and logout requests all reach Serve.
            _listener.Prefixes.Add(Authority + "/");
            _listener.Start();
            // Serve runs on the thread pool without being awaited, so the constructor returns as
            // soon as the listener has started.
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // Once Dispose closes the listener, GetContextAsync throws, and returning here
                // ends the loop.
                try { ctx = await _listener.GetContextAsync(); } catch { return; }
                var path = ctx.Request.Url.AbsolutePath;
                var body = path.EndsWith("/jwks") ? "{\"keys\":[]}" : $"{{\"issuer\":\"{Authority}\",\"authorization_endpoint\":\"{Authority}/authorize\"," +
                    $"\"token_endpoint\":\"{Authority}/token\",\"jwks_uri\":\"{Authority}/jwks\",\"end_session_endpoint\":\"{Authority}/logout\"}}";
                // Each POST is recorded as "path body", e.g. "/idp/token
                // grant_type=refresh_token&...", and then refused. GETs keep the JSON chosen above
                // with the default status.
                if (ctx.Request.HttpMethod == "POST")
                {
                    using (var reader = new StreamReader(ctx.Request.InputStream))
                        lock (Posts) Posts.Add(path + " " + reader.ReadToEnd());
                    ctx.Response.StatusCode = 400;
                    body = "{\"error\":\"invalid_grant\"}";
                }
                var bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }

    [Fact]
    public void BuilderRefusesAMissingBrowserAndAddsTheRequiredScopes()
    {
        var storage = new MemoryStorage();
        var builder = OidcAuthServiceBuilder.Create().WithAuthority("https://idp.test/t").WithClientId("cid")
            .WithDefaultRedirectUri().WithScopes("email api").WithTokenStorage(storage);
        // Everything except the browser is configured, so Build fails on the browser check with
        // this exact message.
        Assert.Equal("Browser is not set.", Assert.Throws<InvalidOidcConfigurationException>(() => builder.Build()).Message);

        using var service = builder.WithBrowser(new Browser()).Build();
        // The scopes passed, "email api", are expected after openid and offline_access, in that
        // order.
        Assert.Equal(new[] { "openid", "offline_access", "email", "api" }, service.Config.Scopes);

        // This builder sets neither a client id nor token storage. Off Windows, Build is expected
        // to throw PlatformNotSupportedException; on Windows the test asserts nothing for this
        // case.
        var noStorage = OidcAuthServiceBuilder.Create().WithAuthority("https://idp.test/t").WithDefaultRedirectUri().WithBrowser(new Browser());
        if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            Assert.Throws<PlatformNotSupportedException>(() => noStorage.Build());
    }

    [Fact]
    public async Task SignInRequestAndRefusedRenewAndLogoutKeepTheStoredTokens()
    {
        using var idp = new RefusingProvider();
        var browser = new Browser { Result = BrowserResultType.UnknownError };
        var storage = new MemoryStorage();
        using var service = OidcAuthServiceBuilder.Create().WithAuthority(idp.Authority).WithClientId("cid").WithRedirectUri("http://127.0.0.1:7890/cb")
            .WithQueryParameters(new Dictionary<string, string> { ["domain_hint"] = "acme" }).WithTokenStorage(storage).WithBrowser(browser).Build();

        // With nothing stored, refresh asks for an interactive login; the empty Posts check below
        // shows no token request was made.
        await Assert.ThrowsAsync<UiLoginRequiredException>(() => service.RefreshTokenAsync());
        // The fake browser reports UnknownError, which sign-in surfaces as AuthCancelledException
        // after opening exactly one URL.
        await Assert.ThrowsAsync<AuthCancelledException>(() => service.LoginInteractiveAsync());
        var url = new Uri(browser.Urls.Single());
        var query = HttpUtility.ParseQueryString(url.Query);
        Assert.Equal(idp.Authority + "/authorize", url.GetLeftPart(UriPartial.Path));
        // The authorize request must use the code flow with PKCE S256 and carry the extra
        // domain_hint. With no WithScopes call, the expected scope is "openid offline_access
        // email".
        Assert.Equal(("code", "cid", "http://127.0.0.1:7890/cb", "S256", "acme", "openid offline_access email"),
            (query["response_type"], query["client_id"], query["redirect_uri"], query["code_challenge_method"], query["domain_hint"], query["scope"]));
        Assert.Empty(idp.Posts);
        Assert.Null(storage.Value);

        // Seeds a stored token record whose refresh token is r-1. Refresh should send r-1 even
        // though the provider will refuse it.
        storage.Value = "{\"AccessToken\":\"a\",\"RefreshToken\":\"r-1\",\"IdToken\":\"i\",\"ExpiresIn\":1}";
        await Assert.ThrowsAsync<UiLoginRequiredException>(() => service.RefreshTokenAsync());
        // Form-encoded bodies contain no spaces, so splitting the record on spaces yields the path
        // and then the body.
        var post = HttpUtility.ParseQueryString(idp.Posts.Single().Split(' ')[1]);
        Assert.Equal(("/idp/token", "refresh_token", "r-1"), (idp.Posts[0].Split(' ')[0], post["grant_type"], post["refresh_token"]));

        // ThrowsAsync matches the exact type, so logout is expected to fail with a plain
        // Exception. That happens after the logout POST; the stored tokens stay in place
        // afterwards.
        await Assert.ThrowsAsync<Exception>(() => service.LogoutSilentlyAsync());
        Assert.StartsWith("/idp/logout client_id=cid&refresh_token=r-1", idp.Posts[1]);
        Assert.NotNull(storage.Value);

        // After a restart no discovery has run yet; logout runs it and still reaches the provider.
        using var restarted = OidcAuthServiceBuilder.Create().WithAuthority(idp.Authority).WithClientId("cid").WithRedirectUri("http://127.0.0.1:7890/cb")
            .WithTokenStorage(storage).WithBrowser(browser).Build();
        await Assert.ThrowsAsync<Exception>(() => restarted.LogoutSilentlyAsync());
        Assert.StartsWith("/idp/logout client_id=cid&refresh_token=r-1", idp.Posts[2]);
    }

    [Fact]
    public async Task WindowsTokenStorageEncryptsAndDropsAnUnreadableFile()
    {
        using var dir = new TempDir();
        var storage = new WindowsTokenStorage(Path.Combine(dir.Path, "auth", "data.dat"));
        Assert.Null(await storage.Load());

        // The path's auth folder does not exist yet, so Save has to create it for the file reads
        // below to succeed.
        await storage.Save("{\"RefreshToken\":\"r-1\"}");
        // The file on disk must not contain the refresh token in plain text, while Load must still
        // return the original JSON.
        Assert.DoesNotContain("r-1", File.ReadAllText(storage.FilePath));
        Assert.Equal("{\"RefreshToken\":\"r-1\"}", await storage.Load());

        // Three bytes that cannot be decrypted: Load is expected to return null and delete the
        // file rather than throw.
        File.WriteAllBytes(storage.FilePath, new byte[] { 1, 2, 3 });
        Assert.Null(await storage.Load());
        Assert.False(File.Exists(storage.FilePath));
    }
}
