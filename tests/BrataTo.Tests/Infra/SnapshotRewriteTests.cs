/*
 * Tests the JSON contracts of the snapshot, rewrite and rewrite-settings clients against
 * FakeServer, reading the last request and body it got. The snapshot test posts one full payload
 * and walks the sent JSON to check camelCase names, key types and which fields are left out. The
 * rewrite test checks the exact request body and the score filter on the suggestions. The settings
 * test feeds two replies in turn to show when RewriteSettingsService caches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using BrataTo.Analysis;
using BrataTo.Analysis.AnalysisArtifacts;
using BrataTo.Analysis.Quality;
using BrataTo.Analysis.Terms;
using BrataTo.Common.Analysis.Snapshots;
using BrataTo.Rewriter;
using BrataTo.Snapshots.Model;
using Xunit;

namespace BrataTo.Tests.Infra;

public class SnapshotRewriteTests
{
    [Fact]
    public async Task SnapshotIsPostedAsCamelCaseJsonAndTimelineRead()
    {
        var server = new FakeServer(HttpStatusCode.OK, "{\"timelineUrl\":\"https://portal.test/timeline/7\"}");
        var requirement = new AnalyzedRequirement
        {
            Score = 3,
            RequirementText = "The pump shall be fast.",
            Problems = new List<Problem> { new Problem { Type = ProblemTypeIdentifier.VagueWords, TriggerWords = new[] { new TriggerWord("fast", new Span(18, 22)) } } },
            IsSelected = true,
        };
        // The summary dictionaries have a string key and an int key, and both come out as JSON
        // property names, as the lookups below show.
        var payload = new SnapshotRequestPayload
        {
            Metadata = new SnapshotMetadata { ConfigurationId = "c1" },
            Source = new SnapshotSourceData { LastSyncedAt = 1700000000 },
            SummaryData = new SnapshotSummaryData { ProblemSummary = new Dictionary<string, int> { ["VagueWords"] = 1 }, ScoreSummary = new Dictionary<int, int> { [3] = 1 } },
            Data = new SnapshotAnalysisData
            {
                Quality = new List<AnalyzedRequirement> { requirement },
                Terms = new List<Term> { new Term(" pump ", new List<PhraseInstance>(), new List<SimilarTerm>()) },
                TermConsistencyStrength = new TermConsistencyStrengthRange(),
                EarsAnalysisEnabled = true,
            },
        };

        var response = await new SnapshotClient(server.Manager()).PostSnapshotAsync(payload);

        Assert.Equal("https://portal.test/timeline/7", response.TimelineUrl);
        Assert.Equal((HttpMethod.Post, "/analysis/v1/snapshots"), (server.Last.Method, server.Last.RequestUri.AbsolutePath));
        var body = JsonNode.Parse(server.LastBody);
        Assert.Equal(("c1", 1700000000L), ((string)body["metadata"]["configurationId"], (long)body["source"]["lastSyncedAt"]));
        // The int key 3 of ScoreSummary is written as the property name "3", so it is read back by
        // string.
        Assert.Equal((1, 1), ((int)body["summaryData"]["scoreSummary"]["3"], (int)body["summaryData"]["problemSummary"]["VagueWords"]));
        var quality = body["data"]["quality"][0];
        Assert.Equal(("The pump shall be fast.", "VagueWords", 18), ((string)quality["requirementText"], (string)quality["problems"][0]["type"], (int)quality["problems"][0]["triggerWords"][0]["span"]["start"]));
        // The JsonNode indexer gives null for a missing or null property, so this passes only if
        // neither isSelected nor the problem's problemData is in the body with a value.
        Assert.Null(quality["isSelected"] ?? quality["problems"][0]["problemData"]);
        // The lemma given as " pump " is sent trimmed, and a default TermConsistencyStrengthRange
        // sends a max of 100.
        Assert.Equal(("pump", 100), ((string)body["data"]["terms"][0]["lemma"], (int)body["data"]["termConsistencyStrength"]["max"]));
    }

    [Fact]
    public async Task RewriteIsRequestedAndSuggestionsBetterThanTheOriginalKept()
    {
        var server = new FakeServer(HttpStatusCode.OK, "{\"isSuccess\":true,\"value\":{\"initialInput\":\"The pump shall be fast.\"," +
            "\"rewriteSuccessful\":true,\"rewriteOperationId\":\"op1\",\"suggestedRequirements\":[" +
            "{\"requirement\":\"A\",\"score\":2},{\"requirement\":\"B\",\"score\":5},{\"requirement\":\"C\",\"score\":4}]}}");
        var manager = server.Manager();
        var service = new RewriteService(manager, new RewriteSettingsService(manager));

        var response = await service.PostRequirementRewriteAsync(new RewriteRequestPayload
        {
            Requirement = "The pump shall be fast.", ConfigurationId = "c1", RewriteStyle = RewriteStyle.EARS,
        });

        Assert.Equal((HttpMethod.Post, "/rewriter/v1/rewrite-requirement"), (server.Last.Method, server.Last.RequestUri.AbsolutePath));
        // The body must match exactly: camelCase names in this order, and RewriteStyle.EARS
        // written as the number 1 rather than its name.
        Assert.Equal("{\"requirement\":\"The pump shall be fast.\",\"configurationId\":\"c1\",\"rewriteStyle\":1}", server.LastBody);
        Assert.True(response.IsSuccess && response.Value.RewriteSuccessful && response.Value.RewriteOperationId == "op1");
        // With threshold 3, the suggestion scored 2 is dropped and those scored 5 and 4 are kept
        // in reply order, B then C.
        Assert.Equal(new[] { "B", "C" }, response.Value.SuggestedRequirements.FilterByScore(3).Select(s => s.Requirement));
    }

    [Fact]
    public async Task RewriteSettingsAreFetchedOnceAndRetriedWhenMissing()
    {
        // The first reply has no rewrite section and the second has one; each request takes the
        // next answer in turn.
        var answers = new Queue<string>(new[] { "{}", "{\"rewrite\":{\"manualRewriteThreshold\":6,\"automaticRewriteThreshold\":3}}" });
        var server = new FakeServer(_ => FakeServer.Reply(HttpStatusCode.OK, answers.Dequeue()));
        var settingsService = new RewriteSettingsService(server.Manager());

        // A reply without settings yields null and is not cached, so the next call asks the server
        // again.
        Assert.Null(await settingsService.GetRewriteSettingsAsync());
        var settings = await settingsService.GetRewriteSettingsAsync();
        Assert.Equal((6, 3), (settings.ManualRewriteThreshold, settings.AutomaticRewriteThreshold));
        // The third call returns the same instance without a new request, as the count of two
        // below shows.
        Assert.Same(settings, await settingsService.GetRewriteSettingsAsync());
        Assert.Equal((2, "/platform/v1/settings"), (server.Requests.Count, server.Last.RequestUri.AbsolutePath));
    }
}
