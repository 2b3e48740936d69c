/*
 * Checks analysis model data without Excel. Problem type details must cover each enum member with
 * a unique name and its texts, configuration summaries must deserialize from server-style JSON,
 * and a configuration must read from JSON, copy itself, compare its data and derive its exclusion
 * prefixes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using BrataTo.Analysis;
using BrataTo.Analysis.Quality;
using BrataTo.IdentityManagement;
using Xunit;

namespace BrataTo.Tests.Infra;

public class AnalysisModelTests
{
    [Fact]
    public void EveryProblemTypeHasItsResourceTextsAndGuidance()
    {
        // Parses each enum name back into its value, giving one entry per declared member.
        var ids = Enum.GetNames(typeof(ProblemTypeIdentifier)).Select(n => (ProblemTypeIdentifier)Enum.Parse(typeof(ProblemTypeIdentifier), n)).ToArray();
        var details = ids.Select(ProblemTypeDetails.GetDetailsForProblemType).ToList();

        // Each member must map to details carrying the same identifier and a non-empty name; the
        // ?. makes a missing entry fail here instead of throwing.
        Assert.All(ids.Zip(details, (id, d) => id == d?.TypeIdentifer && !string.IsNullOrEmpty(d.Name)), Assert.True);
        // No two problem types share a name.
        Assert.Equal(ids.Length, details.Select(d => d.Name).Distinct().Count());
        // Looking a type up by its name returns the same details instance.
        Assert.All(details, d => Assert.Same(d, ProblemTypeDetails.GetDetailsForProblemName(d.Name)));
        Assert.All(details, d => Assert.NotNull(d.PositiveExample + d.NegativeExample + d.AskYourself + d.PossibleExceptions));
        // Only the types ordered below TemplateSection must have both a description and a tooltip.
        Assert.All(details.Where(d => d.TypeIdentifer < ProblemTypeIdentifier.TemplateSection),
            d => Assert.False(string.IsNullOrEmpty(d.Description) || string.IsNullOrEmpty(d.Tooltip)));
        Assert.Equal("Vague Words", new Problem { Type = ProblemTypeIdentifier.VagueWords }.ProblemData.ToString());
        // Name lookup is case-sensitive: the lower-case name finds nothing.
        Assert.Null(ProblemTypeDetails.GetDetailsForProblemName("vague words"));
    }

    [Fact]
    public void SummariesAreReadFromServerJson()
    {
        const string json = "[{\"configurationId\":\"c1\",\"configurationName\":\"Base\",\"configurationVersion\":3," +
            "\"configurationSchemaVersion\":\"2.0\",\"modifiedDate\":1700000000,\"minClientVersion\":\"7.0\",\"publishedBy\":\"ann\"}]";
        // The shared serializer options map the camelCase JSON keys onto the summary properties.
        var s = JsonSerializer.Deserialize<List<BrataToConfigurationSummary>>(json, HttpClientManager.SerializerOptions).Single();
        Assert.Equal(("c1", "Base", 3, "2.0", 1700000000L, "7.0", "ann"),
            (s.ConfigurationId, s.ConfigurationName, s.ConfigurationVersion, s.ConfigurationSchemaVersion, s.ModifiedDate, s.MinClientVersion, s.PublishedBy));
        // The display name is the name followed by the version in parentheses, e.g. "Base(3)".
        Assert.Equal(("Base(3)", false), (s.ConfigurationDisplayName, s.IsModifiedCopy));
    }

    [Fact]
    public async Task ConfigurationIsReadCopiedComparedAndGivesItsExclusionPrefixes()
    {
        const string json = "{\"configurationId\":\"c1\",\"configurationName\":\"Base\",\"data\":{" +
            "\"analysisEntityList\":[{\"detectionEngine\":\"Phrase\",\"resources\":[\"r1\"]},{\"detectionEngine\":\"ListPattern\",\"resources\":[\"r2\"]}]," +
            "\"resourceList\":[{\"id\":\"r1\",\"list\":[\"x\"]},{\"id\":\"r2\",\"list\":[\"Note:\",\"Rationale:\"]}]}}";
        var config = await BrataToConfiguration.ReadConfigAsync(new MemoryStream(Encoding.UTF8.GetBytes(json)));

        // Prefixes come from the ListPattern entity's resource r2; the Phrase entity's resource r1
        // contributes none.
        Assert.Equal(new[] { "Note:", "Rationale:" }, config.ExclusionPrefixes);
        Assert.Equal(("c1", "Base", false), (config.ConfigurationId, config.ConfigurationDisplayName, config.IsModifiedCopy));
        var copy = config.CreateModified();
        // The copy is flagged as modified and gets "*" appended to its display name.
        Assert.Equal((true, "Base*"), (copy.IsModifiedCopy, copy.ConfigurationDisplayName));
        Assert.True(config.HasEqualConfigData(copy.ConfigData));
        // Changing the copy's resource list makes the data differ, while the original keeps its
        // two prefixes.
        copy.ConfigData["data"]["resourceList"][1]["list"].AsArray().Add("Remark:");
        Assert.False(config.HasEqualConfigData(copy.ConfigData));
        Assert.Equal(2, config.ExclusionPrefixes.Count);
        Assert.Empty(new BrataToConfiguration(new JsonObject()).ExclusionPrefixes);
        // A JSON "null" body throws JsonException instead of yielding a configuration.
        await Assert.ThrowsAsync<JsonException>(() => BrataToConfiguration.ReadConfigAsync(new MemoryStream(Encoding.UTF8.GetBytes("null"))));
    }
}
