/*
 * Shared test helpers. Jwt builds unsigned tokens with chosen claims and validity window.
 * FakeServer stands in for the network beneath the project's HttpClientManager, recording each
 * request with its body before answering, so tests read what was sent through Requests, Last and
 * LastBody. TempDir gives each test a fresh folder that is removed afterwards.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using BrataTo.IdentityManagement;

namespace BrataTo.Tests.Infra;

/// <summary>Unsigned JWTs (the code reads tokens without checking signatures).</summary>
internal static class Jwt
{
    public static string Make(DateTime? notBefore, DateTime? expires, params (string type, string value)[] claims)
    {
        // Issuer "test", no audience. Each tuple becomes one claim, so repeated types such as
        // several "aud" stay separate. A null notBefore or expires leaves nbf or exp out.
        var payload = new JwtPayload("test", null, claims.Select(c => new Claim(c.type, c.value)), notBefore, expires);
        // A default header with no signing credentials gives a token with an empty signature part.
        return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(new JwtHeader(), payload));
    }

    public static string Active(params (string type, string value)[] claims) =>
        Make(DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddHours(1), claims);
}

/// <summary>Answers requests in-process in place of the network, recording what was sent.</summary>
internal sealed class FakeServer : HttpMessageHandler
{
    /// <summary>
    /// Builds each reply; it may throw instead, which reaches the caller as a failed send.
    /// </summary>
    private readonly Func<HttpRequestMessage, HttpResponseMessage> _answer;
    public readonly List<(HttpRequestMessage request, string body)> Requests = new();
    /// <summary>
    /// Waited before answering and cancelled with the request, which is how HttpClient timeouts are
    /// exercised.
    /// </summary>
    public TimeSpan Delay = TimeSpan.Zero;

    public FakeServer(Func<HttpRequestMessage, HttpResponseMessage> answer) { _answer = answer; }

    public FakeServer(HttpStatusCode status, string body) : this(_ => Reply(status, body)) { }

    public static HttpResponseMessage Reply(HttpStatusCode status, string body) =>
        new HttpResponseMessage(status) { Content = new StringContent(body ?? "") };

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The body is read before the delay and the answer; it is null when the request has no
        // content.
        Requests.Add((request, request.Content == null ? null : await request.Content.ReadAsStringAsync()));
        await Task.Delay(Delay, cancellationToken);
        return _answer(request);
    }

    /// <summary>
    /// Enumerable.Last throws InvalidOperationException when nothing has been recorded yet.
    /// </summary>
    public HttpRequestMessage Last => Requests.Last().request;
    public string LastBody => Requests.Last().body;

    /// <summary>The project's HttpClientManager with this handler under its bearer-token handler.</summary>
    public HttpClientManager Manager(string baseUri = "http://127.0.0.1:8443/ignored/path")
    {
        // The client type "Word" and version "7.1.0" are what the identity tests expect in the
        // request headers.
        var manager = new HttpClientManager(baseUri, 5000, "7.1.0", "Word");
        var bearer = (DelegatingHandler)typeof(HttpClientManager)
            .GetField("_bearerTokenHandler", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
        // Replaces the private handler's inner handler, so every request passes through
        // bearer-token handling and then stops here. DelegatingHandler allows this only before its
        // first request.
        bearer.InnerHandler = this;
        return manager;
    }
}

internal sealed class TempDir : IDisposable
{
    /// <summary>
    /// A new GUID per instance keeps parallel tests out of each other's folders.
    /// </summary>
    public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "bratato-tests-" + Guid.NewGuid().ToString("N"));

    public TempDir() { Directory.CreateDirectory(Path); }

    public string File(string name) => System.IO.Path.Combine(Path, name);

    public void Dispose()
    {
        // Only IOException is swallowed, so a locked leftover file does not fail the test; other
        // errors still surface.
        try { Directory.Delete(Path, true); } catch (IOException) { }
    }
}
