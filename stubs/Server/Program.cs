// Stand-in for the project's server: the BrataTo cloud service and the on-premise QTS team server,
// as called by 014 CloudClient / QtsClient / ServerInfoService, 006 SnapshotClient, 007 RewriteService /
// RewriteSettingsService, 015 CloudNavigator and 012's session classes. HTTPS on 127.0.0.1 only.
// It keeps what it is sent in memory and answers from it. Its licence and sign-in parts always
// refuse: the cloud session PUT, the QTS login, the engine unlock code; the OIDC endpoints it serves
// never issue a token.
// Options: --port N (0 = any free port), --qts (answer /ping as a QTS server), --cert F --key F (PEM),
// --tenant NAME (default "bratato"), --schema-versions 3.0,2.0 (tenant schema list),
// --groups "Everyone,Authors" (access groups), --exit-with PID (stop when that process has ended).
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting.Server.Features;

var opt = new Dictionary<string, string>();
for (int i = 0; i < args.Length; i++)
    opt[args[i].TrimStart('-')] = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : "true";
string Opt(string k, string d) => opt.TryGetValue(k, out var v) ? v : d;

bool qts = Opt("qts", "false") == "true";
string tenant = Opt("tenant", "bratato");
string[] schemaVersions = Opt("schema-versions", "3.0").Split(',', StringSplitOptions.RemoveEmptyEntries);
var groups = Opt("groups", "Everyone").Split(',', StringSplitOptions.RemoveEmptyEntries)
    .Select(n => (Id: new Guid(MD5.HashData(Encoding.UTF8.GetBytes(n))).ToString(), Name: n)).ToList();
var cert = X509Certificate2.CreateFromPemFile(Opt("cert", "server.crt"), Opt("key", "server.key"));
// PEM keys are ephemeral on some platforms; a PKCS#12 round trip makes the key usable for TLS.
cert = X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pkcs12), null);
var signingKey = RSA.Create(2048);

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, int.Parse(Opt("port", "0")), l => l.UseHttps(cert)));
var app = builder.Build();

var gate = new object();
var requests = new List<string>();
var configs = new List<Config>();
var snapshots = new List<JsonObject>();
var telemetry = new List<JsonNode>();
JsonObject settings = new() { ["rewrite"] = new JsonObject { ["manualRewriteThreshold"] = 5, ["automaticRewriteThreshold"] = 4 } };

app.Use(async (ctx, next) =>
{
    lock (gate) requests.Add($"{ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString}");
    await next();
});

string Base(HttpRequest r) => $"https://{r.Host}";
IResult Json(JsonNode n, int status = 200) => Results.Text(n?.ToJsonString() ?? "null", "application/json", Encoding.UTF8, status);
// One error body readable by both clients: the cloud reads "detail", QTS reads "error" (string values only).
IResult Refuse(int status, string detail) => Json(new JsonObject
{
    ["category"] = "licence", ["type"] = "refused", ["code"] = status.ToString(), ["reason"] = ((HttpStatusCode)status).ToString(),
    ["detail"] = detail, ["error"] = detail
}, status);
async Task<JsonNode> Body(HttpRequest r)
{
    using var reader = new StreamReader(r.Body);
    var text = await reader.ReadToEndAsync();
    try { return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text); } catch (JsonException) { return null; }
}
string Str(JsonNode n, string key) => n?[key] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

// ---- server type and tenant ----
app.MapGet("/ping", () => qts
    ? Json(new JsonObject { ["server"] = "QTS", ["version"] = "7.0.0" })
    : Results.Text("BrataTo Cloud Server"));

JsonObject Tenant(HttpRequest r, string name) => new()
{
    ["tenantId"] = name, ["alias"] = name, ["tokenExchangeEnabled"] = false,
    ["properties"] = new JsonObject
    {
        ["api"] = new JsonObject
        {
            ["analysisPathPattern"] = "analysis/v2/configurations/{version}",
            ["configurationSchemaVersion"] = new JsonArray(schemaVersions.Select(v => (JsonNode)v).ToArray()),
            ["sessionPathPattern"] = "tenant/v1/{tenantId}/sessions/{sessionId}",
        },
        ["auth"] = new JsonObject
        {
            ["authority"] = Base(r) + "/oidc", ["domain"] = r.Host.Host, ["tenant"] = name, ["policy"] = "signin",
            ["desktopClientId"] = "bratato-desktop", ["desktopRedirectUri"] = "http://localhost/signed-in",
            ["authorizationEndpointPattern"] = Base(r) + "/oidc/authorize",
            ["tokenEndpointPattern"] = Base(r) + "/oidc/token",
            ["endSessionEndpointPattern"] = Base(r) + "/oidc/logout?tenant={tenant}&policy={policy}&post_logout_redirect_uri={redirectUri}&id_token_hint={tokenString}",
            ["hint"] = new JsonObject { ["name"] = "tenant", ["value"] = name },
            ["vsto"] = new JsonObject { ["clientId"] = "bratato-desktop", ["scope"] = "analysis" },
        },
    },
};
app.MapGet("/tenant/v1/configuration/{name?}", (HttpRequest r, string name) =>
    Json(string.IsNullOrEmpty(name) || string.Equals(name, tenant, StringComparison.OrdinalIgnoreCase)
        ? new JsonArray(Tenant(r, tenant)) : new JsonArray()));

// ---- sign-in and licence: always refused ----
app.MapPut("/tenant/v1/{tenantId}/sessions/{sessionId}", () => Refuse(401, "No licence is available for this account."));
app.MapDelete("/tenant/v1/{tenantId}/sessions/{sessionId}", () => Results.NoContent());
app.MapGet("/token/qvs/login", (string grant_type) => grant_type == "refresh_token"
    ? Refuse(400, "Server licence has expired. Please sign in again.")
    : Refuse(401, "Sign-in refused: this server grants no licence."));
app.MapPost("/token/qvs/logout", () => Refuse(403, "There is no session to end."));
app.MapGet("/analysis/v1/qwl/unlock", () => Refuse(401, "The engine unlock code is refused: this server grants no licence."));

// The metadata lacks subject_types_supported and id_token_signing_alg_values_supported. OpenID
// Connect Discovery makes both required in a provider's metadata.
app.MapGet("/oidc/.well-known/openid-configuration", (HttpRequest r) => Json(new JsonObject
{
    ["issuer"] = Base(r) + "/oidc", ["authorization_endpoint"] = Base(r) + "/oidc/authorize",
    ["token_endpoint"] = Base(r) + "/oidc/token", ["jwks_uri"] = Base(r) + "/oidc/jwks",
    ["end_session_endpoint"] = Base(r) + "/oidc/logout",
    ["response_types_supported"] = new JsonArray("code"), ["code_challenge_methods_supported"] = new JsonArray("S256"),
}));
app.MapGet("/oidc/jwks", () =>
{
    var p = signingKey.ExportParameters(false);
    return Json(new JsonObject { ["keys"] = new JsonArray(new JsonObject
    {
        ["kty"] = "RSA", ["use"] = "sig", ["kid"] = "standin", ["alg"] = "RS256",
        ["n"] = Convert.ToBase64String(p.Modulus).TrimEnd('=').Replace('+', '-').Replace('/', '_'),
        ["e"] = Convert.ToBase64String(p.Exponent).TrimEnd('=').Replace('+', '-').Replace('/', '_'),
    }) });
});
app.MapGet("/oidc/authorize", (string redirect_uri, string state) => string.IsNullOrEmpty(redirect_uri)
    ? Results.BadRequest()
    : Results.Redirect($"{redirect_uri}?error=access_denied&error_description={Uri.EscapeDataString("Sign-in refused: this server grants no licence.")}&state={Uri.EscapeDataString(state ?? "")}"));
app.MapPost("/oidc/token", () => Json(new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "This server issues no tokens." }, 400));
// This endpoint answers 200 and ignores post_logout_redirect_uri. An OpenID Connect provider
// following RP-Initiated Logout sends the browser back to a registered post_logout_redirect_uri.
app.MapMethods("/oidc/logout", new[] { "GET", "POST" }, () => Results.Ok());

// ---- configurations ----
Config Find(string id) => configs.FirstOrDefault(c => !c.Disabled && c.Id == id);
Config ByName(string name) => configs.FirstOrDefault(c => !c.Disabled && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
JsonObject Summary(Config c) => new()
{
    ["configurationId"] = c.Id, ["configurationName"] = c.Name, ["configurationVersion"] = c.Versions.Count,
    ["configurationSchemaVersion"] = Str(c.Latest, "configurationSchemaVersion"),
    ["modifiedDate"] = c.Latest["modifiedDate"]?.GetValue<long>() ?? 0,
    ["minClientVersion"] = Str(c.Latest, "minClientVersion"), ["publishedBy"] = Str(c.Latest, "publishedBy"),
};
bool SameSchema(string a, string b) => Version.TryParse(a, out var x) && Version.TryParse(b, out var y) ? x == y : a == b;
JsonArray Summaries(string schema) => new(configs.Where(c => !c.Disabled && (schema == null || SameSchema(Str(c.Latest, "configurationSchemaVersion"), schema)))
    .Select(c => (JsonNode)Summary(c)).ToArray());

// Saves one configuration: a configuration whose name is taken gets a new version when the request
// names no other id; a new name makes a new configuration. Returns null with a status on refusal.
(JsonObject, int) Save(HttpRequest r, JsonObject config, IEnumerable<string> groupIds, string forId = null)
{
    string name = Str(config, "configurationName");
    if (string.IsNullOrWhiteSpace(name) || config["data"] is not JsonObject) return (null, 400);
    string sentId = forId ?? Str(config, "configurationId");
    var target = forId != null ? Find(forId) : ByName(name);
    if (forId != null && target == null) return (null, 404);
    var other = ByName(name);
    if (other != null && target != null && other != target) return (null, 409);
    if (forId == null && target != null && !string.IsNullOrEmpty(sentId) && sentId != target.Id) return (null, 409);
    if (target == null) configs.Add(target = new Config { Id = Guid.NewGuid().ToString() });
    var stored = (JsonObject)config.DeepClone();
    stored["configurationId"] = target.Id;
    stored["configurationVersion"] = target.Versions.Count + 1;
    stored["modifiedDate"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    stored["minClientVersion"] = r.Headers["Client-Version"].FirstOrDefault() ?? "0.0";
    stored["publishedBy"] = r.Headers["Client-Type"].FirstOrDefault() ?? "unknown";
    target.Name = name;
    target.Versions.Add(stored);
    if (groupIds != null) target.GroupIds = groupIds.ToList();
    return (stored, 200);
}
IResult Saved((JsonObject Config, int Status) s) => s.Config != null ? Json(s.Config)
    : s.Status == 409 ? Refuse(409, "The configuration name is already in use.")
    : s.Status == 404 ? Refuse(404, "No such configuration.") : Refuse(400, "The configuration is malformed.");

// cloud: analysis/v2/configurations/{version}/...
app.MapGet("/analysis/v2/configurations/{v}/summary", (string v) => { lock (gate) return Json(Summaries(v)); });
app.MapGet("/analysis/v2/configurations/{v}/{id}", (string v, string id) =>
{
    lock (gate) { var c = Find(id); return c == null ? Refuse(404, "No such configuration.") : Json(c.Latest); }
});
app.MapPost("/analysis/v2/configurations/{v}/", async (HttpRequest r, string v) =>
{
    var body = await Body(r) as JsonObject;
    if (body == null) return Refuse(400, "The configuration is malformed.");
    lock (gate)
    {
        if (body["groupIds"] is not JsonArray ids) return Saved(Save(r, body, null));
        var config = new JsonObject
        {
            ["configurationName"] = Str(body, "configurationName"), ["configurationSchemaVersion"] = Str(body, "configurationSchemaVersion") ?? v,
            ["data"] = body["data"]?.DeepClone(),
        };
        var unknown = ids.Select(i => (string)i).Where(i => groups.All(g => g.Id != i)).ToList();
        return unknown.Count > 0 ? Refuse(400, "Unknown access group " + unknown[0]) : Saved(Save(r, config, ids.Select(i => (string)i)));
    }
});
app.MapPut("/analysis/v2/configurations/{id}/disable", (string id, bool? disableAll) =>
{
    lock (gate)
    {
        var c = Find(id);
        if (c == null) return Refuse(404, "No such configuration.");
        if (disableAll == true || c.Versions.Count == 1) c.Disabled = true; else c.Versions.RemoveAt(c.Versions.Count - 1);
        return Results.Ok();
    }
});
app.MapGet("/analysis/v2/configuration-groups/me", (int? pageNumber, int? pageSize) =>
{
    int n = Math.Max(1, pageNumber ?? 1), s = Math.Max(1, pageSize ?? 20);
    return Json(new JsonObject
    {
        ["data"] = new JsonArray(groups.Skip((n - 1) * s).Take(s).Select(g => (JsonNode)new JsonObject { ["groupId"] = g.Id, ["name"] = g.Name }).ToArray()),
        ["pageNumber"] = n, ["pageSize"] = s, ["totalCount"] = groups.Count,
    });
});

// QTS: /analysis/v2/configuration/...
app.MapGet("/analysis/v2/configuration/summary", () => { lock (gate) return Json(Summaries(null)); });
app.MapGet("/analysis/v2/configuration/names", () => { lock (gate) return Json(new JsonArray(configs.Where(c => !c.Disabled).Select(c => (JsonNode)c.Name).ToArray())); });
app.MapGet("/analysis/v2/configuration/{id}", (string id) =>
{
    lock (gate) { var c = Find(id); return c == null ? Refuse(404, "No such configuration.") : Json(c.Latest); }
});
app.MapDelete("/analysis/v2/configuration/{id}", (string id) =>
{
    lock (gate) { var c = Find(id); if (c == null) return Refuse(404, "No such configuration."); c.Disabled = true; return Results.Ok(); }
});
app.MapDelete("/analysis/v2/configuration/{id}/versions/{n:int}", (string id, int n) =>
{
    lock (gate)
    {
        var c = Find(id);
        var version = c?.Versions.FirstOrDefault(x => x["configurationVersion"]?.GetValue<int>() == n);
        if (version == null) return Refuse(404, "No such configuration version.");
        c.Versions.Remove(version);
        if (c.Versions.Count == 0) c.Disabled = true;
        return Results.Ok();
    }
});
app.MapPost("/analysis/v2/configuration/with-access", async (HttpRequest r) =>
{
    var body = await Body(r);
    if (body?["configuration"] is not JsonObject config) return Refuse(400, "The configuration is malformed.");
    var ids = (body["accessGroups"] as JsonArray)?.Select(g => Str(g, "uuid")).ToList();
    lock (gate) return Saved(Save(r, config, ids));
});
app.MapPut("/analysis/v2/configuration/{id}", async (HttpRequest r, string id) =>
{
    if (await Body(r) is not JsonObject config) return Refuse(400, "The configuration is malformed.");
    lock (gate) return Saved(Save(r, config, null, id));
});

// Example phrases: the first three entries of every resource list of the stored configurations.
IResult Resource(string name)
{
    if (name != "example-phrases") return Refuse(404, "No such resource.");
    lock (gate)
    {
        var result = new JsonArray();
        foreach (var res in configs.Where(c => !c.Disabled).SelectMany(c => (c.Latest["data"]?["resourceList"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()))
        {
            var entry = new JsonObject { ["id"] = Str(res, "id") };
            foreach (var field in new[] { "phrases", "list" })
                if (res[field] is JsonArray items) entry[field] = new JsonArray(items.Take(3).Select(i => i?.DeepClone()).ToArray());
            if (entry.Count > 1 && result.All(e => Str(e, "id") != Str(entry, "id"))) result.Add(entry);
        }
        return Json(result);
    }
}
app.MapGet("/analysis/v1/resources/{name}", (string name) => Resource(name));
app.MapGet("/analysis/resources/{name}", (string name) => Resource(name));

// ---- settings, snapshots, rewrite, portal, telemetry ----
app.MapGet("/platform/v1/settings", () => { lock (gate) return Json(settings.DeepClone()); });
app.MapPut("/platform/v1/settings", async (HttpRequest r) =>
{
    if (await Body(r) is not JsonObject s) return Refuse(400, "Malformed settings.");
    lock (gate) settings = s;
    return Results.Ok();
});

app.MapPost("/analysis/v1/snapshots", async (HttpRequest r) =>
{
    var body = await Body(r) as JsonObject;
    string doc = Str(body?["source"], "documentId");
    if (string.IsNullOrEmpty(doc)) return Refuse(400, "A snapshot needs a source document id.");
    lock (gate) snapshots.Add(body);
    return Json(new JsonObject { ["timelineUrl"] = $"{Base(r)}/portal/timeline/{Uri.EscapeDataString(doc)}" });
});
app.MapGet("/portal/timeline/{doc}", (string doc) =>
{
    lock (gate)
    {
        var rows = snapshots.Where(s => Str(s["source"], "documentId") == doc).Select(s =>
            $"<li>{WebUtility.HtmlEncode(Str(s["metadata"], "configurationName"))}: {s["summaryData"]?["requirementCount"]} requirements, score {WebUtility.HtmlEncode(Str(s["summaryData"], "overallScoreDisplay"))}</li>");
        return Results.Content($"<html><body><h1>Snapshots of {WebUtility.HtmlEncode(doc)}</h1><ul>{string.Concat(rows)}</ul></body></html>", "text/html");
    }
});

app.MapPost("/rewriter/v1/rewrite-requirement", async (HttpRequest r) =>
{
    var body = await Body(r);
    string text = Str(body, "requirement");
    if (string.IsNullOrWhiteSpace(text)) return Refuse(400, "No requirement to rewrite.");
    bool ears = body["rewriteStyle"]?.ToString() is "1" or "EARS";
    var suggestions = Rewriter.Suggest(text, ears);
    return Json(new JsonObject
    {
        ["isSuccess"] = true,
        ["value"] = new JsonObject
        {
            ["initialInput"] = text, ["rewriteSuccessful"] = suggestions.Count > 0, ["rewriteOperationId"] = Guid.NewGuid().ToString(),
            ["suggestedRequirements"] = new JsonArray(suggestions.Select(s => (JsonNode)new JsonObject { ["requirement"] = s, ["score"] = Rewriter.Score(s) }).ToArray()),
        },
    });
});

app.MapGet("/platform/v1/navigations/tenant-portal", (HttpRequest r, string returnUrl) =>
    Json(new JsonObject { ["url"] = Base(r) + "/portal" + (string.IsNullOrWhiteSpace(returnUrl) ? "" : "?returnUrl=" + Uri.EscapeDataString(returnUrl)) }));
app.MapGet("/platform/v1/servers/configurations", (HttpRequest r, string domain) =>
    Json(new JsonObject { ["tenantPortal"] = string.Equals(domain, tenant, StringComparison.OrdinalIgnoreCase) || domain == r.Host.Host
        ? new JsonObject { ["url"] = Base(r) + "/portal" } : null }));
app.MapGet("/portal", () => Results.Content($"<html><body><h1>{WebUtility.HtmlEncode(tenant)}</h1><p>{configs.Count(c => !c.Disabled)} configurations, {snapshots.Count} snapshots.</p></body></html>", "text/html"));

app.MapPost("/platform/v1/telemetry", async (HttpRequest r) =>
{
    var body = await Body(r);
    if (string.IsNullOrEmpty(Str(body, "eventName"))) return Refuse(400, "A telemetry event needs a name.");
    lock (gate) telemetry.Add(body);
    return Results.Accepted();
});
app.MapGet("/platform/v1/telemetry", () => { lock (gate) return Json(new JsonArray(telemetry.Select(t => t.DeepClone()).ToArray())); });
app.MapGet("/_standin/requests", () => { lock (gate) return Results.Text(string.Join("\n", requests)); });

if (int.TryParse(Opt("exit-with", ""), out int owner))
{
    _ = Task.Run(async () =>
    {
        while (Directory.Exists("/proc/" + owner)) await Task.Delay(1000);
        await app.StopAsync();
    });
}
await app.StartAsync();
Console.WriteLine("Listening on " + app.Services.GetRequiredService<Microsoft.AspNetCore.Hosting.Server.IServer>()
    .Features.Get<IServerAddressesFeature>().Addresses.First());
await app.WaitForShutdownAsync();

class Config
{
    public string Id;
    public string Name;
    public bool Disabled;
    public List<string> GroupIds = new();
    public List<JsonObject> Versions = new();
    public JsonObject Latest => Versions[^1];
}

// Derives rewrite suggestions from the requirement text: vague or weak wording replaced, the
// sentence tidied, and for the EARS style the "When <trigger>, the <system> shall <response>" form.
static class Rewriter
{
    static readonly (string Pattern, string Replacement)[] Rules =
    {
        (@"\b(should|must|will|may|might|could|can)\b", "shall"), (@"\band/or\b", "or"),
        (@"\s*\b(etc\.?|as appropriate|if possible|as needed|and so on)\b", ""), (@"\b(quickly|fast)\b", "within 1 second"),
        (@"\buser[- ]friendly\b", "usable without training"),
    };
    static readonly Regex Vague = new(@"\b(should|may|might|could|etc|appropriate|possible|quickly|fast|user[- ]friendly|and/or|some|several)\b", RegexOptions.IgnoreCase);

    public static List<string> Suggest(string text, bool ears)
    {
        string s = Regex.Replace(text.Trim(), @"\s+", " ").TrimEnd('.', ';', ' ');
        foreach (var (p, rep) in Rules) s = Regex.Replace(s, p, rep, RegexOptions.IgnoreCase);
        if (s.Length == 0) return new List<string>();
        s = char.ToUpperInvariant(s[0]) + s[1..] + ".";
        if (ears)
        {
            var m = Regex.Match(s, @"^(?<subject>.+?) shall (?<response>.+?)(?: (?:when|if|after|on) (?<trigger>.+?))?\.$", RegexOptions.IgnoreCase);
            if (m.Success && !Regex.IsMatch(s, @"^(When|While|If|Where)\b"))
                s = m.Groups["trigger"].Success
                    ? $"When {m.Groups["trigger"].Value}, {Lower(m.Groups["subject"].Value)} shall {m.Groups["response"].Value}."
                    : $"{m.Groups["subject"].Value} shall {m.Groups["response"].Value}.";
        }
        var result = new List<string>();
        if (!string.Equals(s, text.Trim(), StringComparison.Ordinal)) result.Add(s);
        return result;
    }

    static string Lower(string s) => s.StartsWith("The ", StringComparison.Ordinal) ? "the " + s[4..] : s;

    public static int Score(string s) => Math.Max(1, 5 - Vague.Matches(s).Count);
}
