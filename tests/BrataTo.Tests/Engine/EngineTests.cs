/*
 * Runs the analysis engine through a DocPipeline built from the single built-in configuration.
 * Pipeline() loads three requirements with one ExecuteCmds call. Its command is a JSON object
 * keyed by requirement GUID, and a null value removes that requirement. Each analysis stream is
 * then read into a result class with camel-case JSON options. The tests cover quality problems and
 * scores, EARS templates, glossary terms, units, terms, similar pairs, exclusion prefixes, updates
 * and deletes, concurrent use of one pipeline, configuration and input errors, the HTML report,
 * rewriter data, schema migration and engine locking.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using BrataTo.Analysis;
using BrataTo.Analysis.AnalysisArtifacts;
using BrataTo.Analysis.Quality;
using BrataTo.Analysis.Similarity;
using BrataTo.Analysis.Terms;
using BrataTo.Analysis.Units;
using SELDENO.QwlAnalyzer;
using ProblemTypeIdentifier = BrataTo.Analysis.Quality.ProblemTypeIdentifier;
using Xunit;

namespace BrataTo.Tests.Engine
{
    /// <summary>
    /// The analysis engine (stubs/qwl_analyzer) through 010's DocPipeline, QwlConfig and QwlLocking,
    /// read back into 003's result classes with the options QwlService uses.
    /// </summary>
    public class EngineTests
    {
        /// <summary>
        /// Camel case maps the engine's JSON property names onto the C# properties of the result
        /// classes.
        /// </summary>
        static readonly JsonSerializerOptions Options = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

        /// <summary>
        /// R1 and R3 open the same way and differ only in "5 ms" against "10 ms" and in R3's
        /// "Note:" tail. R2 holds a vague word, a universal quantifier and a passive verb.
        /// </summary>
        const string R1 = "When the pump starts, the controller shall open the valve within 5 ms.";
        /// <summary>
        /// The escaped character lies outside the Basic Multilingual Plane, so it takes two UTF-16
        /// units. That shifts the index of every word after it, and the span check on R2 depends on
        /// this.
        /// </summary>
        const string R2 = "The \U0001F6B0 controller shall open the valve quickly and all errors are logged.";
        const string R3 = "When the pump starts, the controller shall open the valve within 10 ms. Note: see the 5 ms case.";
        /// <summary>
        /// Fixed GUIDs let the tests predict key order and pair ids.
        /// </summary>
        static readonly Guid G1 = new("11111111-1111-4111-8111-111111111111");
        static readonly Guid G2 = new("22222222-2222-4222-8222-222222222222");
        static readonly Guid G3 = new("33333333-3333-4333-8333-333333333333");

        static string BuiltIn() => QwlConfig.GetSeldenoConfigsForVersion(QwlConfig.GetLatestSchemaVersion()).Single();

        /// <summary>
        /// Each requirement becomes { displayId: "R" + prio, text, sortPriority }, so priority 1
        /// shows as "R1" in the report. A null text becomes a null value, which removes that
        /// requirement.
        /// </summary>
        static string Cmd(params (Guid id, string text, int prio)[] reqs) => JsonSerializer.Serialize(
            reqs.ToDictionary(r => r.id, r => r.text == null ? null : new { displayId = "R" + r.prio, text = r.text, sortPriority = r.prio }), Options);

        static DocPipeline Pipeline()
        {
            var p = new DocPipeline(BuiltIn(), IOMode.Utf8, Features.EarsTemplates);
            // The requirements are sent in the order G3, G1, G2, yet the results are expected
            // keyed G1, G2, G3.
            p.ExecuteCmds(Cmd((G3, R3, 3), (G1, R1, 1), (G2, R2, 2)));
            return p;
        }

        /// <summary>
        /// The stream factory runs inside the using, so each stream is disposed once it has been
        /// deserialised.
        /// </summary>
        static T Read<T>(Func<Stream> run)
        {
            using var s = run();
            return JsonSerializer.Deserialize<T>(s, Options);
        }

        /// <summary>
        /// Any id other than G1 or G2 maps to R3, so the span checks work only for the three fixed
        /// requirements.
        /// </summary>
        static string Text(Guid id) => id == G1 ? R1 : id == G2 ? R2 : R3;

        [Fact]
        public void QualityAnalysisFindsProblemsWithSpansScoresAndSummary()
        {
            using var p = Pipeline();
            var q = Read<QualityAnalysisResult>(p.QualityAnalysisStream);

            Assert.Equal(new[] { G1, G2, G3 }, q.Requirements.Keys);
            var r2 = q.Requirements[G2];
            Assert.Equal(new[] { "VagueWords", "UniversalQuantifiers", "PassiveVoice" }, r2.Problems.Select(x => x.Type.ToString()));
            Assert.Equal(new[] { "quickly", "all", "are logged" },
                r2.Problems.SelectMany(x => x.TriggerWords).Select(t => t.Span.GetText(R2)));
            // Three problems give R2 a score of 2, and R1, with none, scores 5.
            Assert.Equal(2, r2.Score);
            Assert.Empty(q.Requirements[G1].Problems);
            Assert.Equal(5, q.Requirements[G1].Score);

            var s = q.Summary;
            // The scores are 5, 2 and 5. One requirement falls in bin 1 and two in bin 4, and (5 +
            // 2 + 5) / 3 = 4.0 puts the overall score in bin 3.
            Assert.Equal(new[] { 0, 1, 0, 0, 2 }, s.ScoreBins.Select(b => b.Count));
            Assert.Equal((4f, "4.0", 3, 1, 1), (s.OverallScore, s.OverallScoreDisplay, s.OverallScoreBinIndex, s.WarningCount, s.AlertCount));
            Assert.Equal(1, s.ProblemSummary[ProblemTypeIdentifier.VagueWords]);
            Assert.Equal(1, s.WarningSummary[ProblemTypeIdentifier.PassiveVoice]);
        }

        [Fact]
        public void EarsTemplateFollowsTheOpeningWords()
        {
            using var p = Pipeline();
            var q = Read<QualityAnalysisResult>(p.QualityAnalysisStream);

            var t1 = q.Requirements[G1].TemplateAnalysisResult;
            Assert.True(t1.IsCompliant);
            Assert.Equal("Event-Driven", t1.Template);
            // R1 opens with "When", so it matches the event-driven template, and each section span
            // is read back from R1.
            Assert.Equal(new[] { "trigger: the pump starts", "system name: controller", "system response: open the valve within 5 ms" },
                t1.Sections.Select(x => x.Name + ": " + x.Span.GetText(R1)));
            Assert.Equal("Ubiquitous", q.Requirements[G2].TemplateAnalysisResult.Template);
            // The pipeline is updated in place: G3's new text is analysed again and fails the
            // template with a single Required problem.
            p.ExecuteCmds(Cmd((G3, "The valve opens.", 3)));
            var t3 = Read<QualityAnalysisResult>(p.QualityAnalysisStream).Requirements[G3].TemplateAnalysisResult;
            Assert.False(t3.IsCompliant);
            Assert.Equal(ETemplateProblemSeverity.Required, t3.Problems.Single().Severity);

            // Without Features.EarsTemplates, no template result is produced at all.
            using var plain = new DocPipeline(BuiltIn(), IOMode.Utf8, Features.None);
            plain.ExecuteCmds(Cmd((G1, R1, 1)));
            Assert.Null(Read<QualityAnalysisResult>(plain.QualityAnalysisStream).Requirements[G1].TemplateAnalysisResult);
        }

        [Fact]
        public void GlossaryPhrasesGiveGlossaryTerms()
        {
            var cfg = JsonNode.Parse(BuiltIn());
            const string id = "9a000000-0000-4000-8000-000000000001";
            // A glossary term has to be added in two places: as a resource, and by id in the
            // Glossary entity's resource list.
            cfg["data"]["resourceList"].AsArray().Add(new JsonObject { ["id"] = id, ["phrase"] = "Valve", ["definition"] = "A tap." });
            cfg["data"]["analysisEntityList"].AsArray().Single(e => (string)e["entityName"] == "Glossary")["resources"].AsArray().Add(id);
            using var p = new DocPipeline(cfg.ToJsonString(), IOMode.Utf8, Features.None);
            p.ExecuteCmds(Cmd((G2, R2, 2)));

            var term = Assert.Single(Read<QualityAnalysisResult>(p.QualityAnalysisStream).Requirements[G2].GlossaryTerms);
            // The phrase "Valve" matches the lowercase "valve" in R2, and the span covers the text
            // as it is written in R2.
            Assert.Equal((Guid.Parse(id), "valve"), (term.Id, term.Span.GetText(R2)));
        }

        [Fact]
        public void UnitsTermsAndSimilarPairsComeFromTheTexts()
        {
            using var p = Pipeline();

            var unit = Assert.Single(Read<UnitAnalysisResult>(p.UnitAnalysisStream).FoundUnits);
            Assert.Equal(("millisecond", "Time"), (unit.Unit.Name, unit.Unit.QuantityType));
            // Only one match is expected from each requirement, because R3's second "5 ms" lies
            // after its "Note:" prefix.
            Assert.Equal(new[] { G1 + ":ms", G3 + ":ms" }, unit.RequirementUnitMatches
                .SelectMany(m => m.UnitMatches.Select(u => m.RequirementId + ":" + u.Span.GetText(Text(Guid.Parse(m.RequirementId))))));

            var terms = Read<TermAnalysisResult>(p.TermAnalysisStream).FoundTerms.ToDictionary(t => t.Lemma);
            var pumpStarts = terms["pump starts"];
            Assert.Equal(new[] { G1.ToString(), G3.ToString() }, pumpStarts.PhraseInstancesPerRequirement.Keys);
            // Index 1 is the instance that belongs to R3, the second of the two requirements in
            // which the phrase occurs.
            Assert.Equal("pump starts", pumpStarts.PhraseInstances[1].Span.GetText(R3));
            Assert.Equal(3, terms["controller"].PhraseInstancesPerRequirement.Count);
            Assert.DoesNotContain("errors", terms.Keys);
            Assert.Contains(terms["pump"].SimilarTerms, t => t.Lemma == "pump starts" && t.SimilarityScore == 0.5);

            // R3 is cut at its exclusion prefix "Note:": 10 shared words of 12
            var pair = Assert.Single(Read<List<RequirementsPairSimilarity>>(p.SimilarityAnalysisStream));
            Assert.Equal((G1.ToString(), G3.ToString()), (pair.FirstRequirementId, pair.SecondRequirementId));
            // 10 / 12 is about 0.833, compared here to six decimal places. The report rounds it to
            // 0.83.
            Assert.Equal(10.0 / 12, pair.SimilarityScore, 6);
        }

        [Fact]
        public void TextAfterAnExclusionPrefixIsLeftOutOfTheAnalysis()
        {
            // "quickly" and "are logged" (problems in R2), "5 ms" (a unit) and "errors" (in R2 too) stand only after "Note:"
            const string r4 = "The pump stops. Note: errors are logged quickly after 5 ms.";
            var g4 = Guid.NewGuid();
            using var p = new DocPipeline(BuiltIn(), IOMode.Utf8, Features.None);
            p.ExecuteCmds(Cmd((G2, R2, 2), (g4, r4, 4)));

            var problem = Assert.Single(Read<QualityAnalysisResult>(p.QualityAnalysisStream).Requirements[g4].Problems);
            // Once the note is cut off, "The pump stops." is all that is left, and it is flagged
            // as having no directive.
            Assert.Equal((ProblemTypeIdentifier.NoDirectives, "The pump stops."), (problem.Type, problem.TriggerWords.Single().Span.GetText(r4)));
            Assert.Empty(Read<UnitAnalysisResult>(p.UnitAnalysisStream).FoundUnits);
            Assert.Empty(Read<TermAnalysisResult>(p.TermAnalysisStream).FoundTerms);
        }

        [Fact]
        public void UpdateAndDeleteChangeTheNextResult()
        {
            using var p = Pipeline();
            // G2 loses its problem words and G3 is removed. A null entry for an id the pipeline
            // never held causes no error.
            p.ExecuteCmds(Cmd((G2, "The controller shall open the valve.", 2), (G3, null, 0), (Guid.NewGuid(), null, 0)));

            var q = Read<QualityAnalysisResult>(p.QualityAnalysisStream);
            Assert.Equal(new[] { G1, G2 }, q.Requirements.Keys);
            Assert.Equal(5, q.Requirements[G2].Score);
            Assert.Empty(Read<List<RequirementsPairSimilarity>>(p.SimilarityAnalysisStream));
            // The millisecond unit is still found in G1, but no match for the removed G3 remains.
            Assert.Empty(Read<UnitAnalysisResult>(p.UnitAnalysisStream).FoundUnits.Single().RequirementUnitMatches.Where(m => m.RequirementId == G3.ToString()));
        }

        [Fact]
        public void AnalysesRunTogetherOnOneHandle()
        {
            using var p = Pipeline();
            // Forty tasks share one pipeline, cycling through five kinds of call. Every fifth task
            // (i = 0, 5, …, 35) adds a new requirement, eight in all.
            var runs = Enumerable.Range(0, 40).Select(i => Task.Run(() =>
            {
                switch (i % 5)
                {
                    case 0: p.ExecuteCmds(Cmd((Guid.NewGuid(), R2 + i, 10 + i))); break;
                    case 1: Read<QualityAnalysisResult>(p.QualityAnalysisStream); break;
                    case 2: Read<UnitAnalysisResult>(p.UnitAnalysisStream); break;
                    case 3: Read<TermAnalysisResult>(p.TermAnalysisStream); break;
                    default: Read<List<RequirementsPairSimilarity>>(p.SimilarityAnalysisStream); break;
                }
            })).ToArray();
            // WaitAll rethrows any task's exception, so a failure in concurrent use fails the
            // test.
            Task.WaitAll(runs);
            // The three starting requirements plus the eight added ones give 11.
            Assert.Equal(11, Read<QualityAnalysisResult>(p.QualityAnalysisStream).Requirements.Count);
        }

        [Fact]
        public void DuplicateTriggerWordInTwoEnabledCategoriesIsRefused()
        {
            var cfg = JsonNode.Parse(BuiltIn());
            var entities = cfg["data"]["analysisEntityList"].AsArray();
            var resources = cfg["data"]["resourceList"].AsArray();
            var quantifiers = entities.Single(e => (string)e["entityName"] == "UniversalQuantifiers");
            // This adds "Quickly" to the quantifier phrases, while "quickly" is already a vague
            // word. The clash is expected to be found regardless of case.
            resources.Single(r => (string)r["id"] == (string)quantifiers["resources"][0])["phrases"].AsArray().Add("Quickly");

            var ex = Assert.Throws<DuplicateTriggerException>(() => new DocPipeline(cfg.ToJsonString(), IOMode.Utf8, Features.None));
            Assert.Equal(new[] { "VagueWords", "UniversalQuantifiers" }, ex.Categories);
            Assert.Equal("quickly", ex.Phrase, ignoreCase: true);

            // Once one of the two categories is disabled, the same configuration builds a pipeline
            // without error.
            quantifiers["enabled"] = false;
            new DocPipeline(cfg.ToJsonString(), IOMode.Utf8, Features.None).Dispose();
        }

        [Fact]
        public void BadInputGivesEngineErrors()
        {
            // This is rejected as well-formed-less JSON, as is a configuration with an empty data
            // object.
            Assert.Throws<QwlException>(() => new DocPipeline("{not json", IOMode.Utf8, Features.None));
            Assert.Throws<QwlException>(() => new DocPipeline("{\"data\":{}}", IOMode.Utf8, Features.None));
            using var p = Pipeline();
            // A command keyed by something other than a GUID, or one that is an array rather than
            // an object, is rejected.
            Assert.Throws<QwlException>(() => p.ExecuteCmds("{\"R1\":{\"text\":\"x\"}}"));
            Assert.Throws<QwlException>(() => p.ExecuteCmds("[]"));
        }

        [Fact]
        public void ReportIsAnHtmlPageThatFollowsTheReportOptions()
        {
            using var p = Pipeline();
            // The metadata as ReportDialog.CreateMetaData serialises it
            string Report(ReportConfig config) => p.Report(JsonSerializer.Serialize(
                new AnalysisReportData { DocumentName = "Pumps <A&B>", ReportClient = "WORD", ReportConfig = config }, Options));

            var html = Report(ReportConfig.Instance);
            // The document name is HTML-escaped in the heading.
            Assert.Contains("<h1>Pumps &lt;A&amp;B&gt;</h1>", html);
            Assert.Contains("<th>reportClient</th><td>WORD</td>", html);
            Assert.Contains("Overall score: 4.0", html);
            Assert.Contains("<th>Score</th>", html);
            Assert.Contains("PassiveVoice (are logged)", html);
            Assert.Contains("<li>millisecond: R1, R3</li>", html);
            Assert.Contains("<li>pump starts: R1, R3</li>", html);
            Assert.Contains("<li>R1 / R3: 0.83</li>", html);
            Assert.Contains("window.pagedPreviewComplete = true", html);

            // A scoring range of { 2 } keeps only requirements scoring 2, so R2 appears and R1
            // does not. The named report also has no overall score, no score column, and no unit,
            // term or similarity sections.
            html = Report(new ReportConfig { Name = "Pump review", IncludeIndividualRequirements = true, ScoringRange = new() { 2 } });
            Assert.Contains("<h1>Pump review</h1>", html);
            Assert.Contains(R2, html);
            foreach (var left in new[] { R1, "<th>Score</th>", "Overall score", "<h2>Units and terms</h2>", "<h2>Similar requirements</h2>" })
                Assert.DoesNotContain(left, html);
            // Metadata that is not JSON makes the report call throw.
            Assert.Throws<QwlException>(() => p.Report("nope"));
        }

        [Fact]
        public void RewriterDataSplitsOffExclusionsAndListsEnabledTypes()
        {
            using var p = Pipeline();
            var r3 = p.RewriterRequirementData()[G3];
            // The text is split where "Note:" begins, so the requirement part keeps its trailing
            // space.
            Assert.Equal(("When the pump starts, the controller shall open the valve within 10 ms. ", "Note: see the 5 ms case."), (r3.Requirement, r3.Exclusions));
            var cfg = p.RewriterConfigData();
            Assert.Equal(new[] { "shall", "must", "will" }, cfg.AllowedImperatives);
            Assert.Contains(SELDENO.QwlAnalyzer.ProblemTypeIdentifier.PassiveVoice, cfg.EnabledProblemTypes);
        }

        [Fact]
        public void SchemaMigrationAndBuiltInConfigurations()
        {
            var old = JsonNode.Parse(BuiltIn());
            old["configurationSchemaVersion"] = "2.0";
            // A 2.0 configuration is migrated to the latest schema version, and a 4.0
            // configuration is refused.
            Assert.Equal(QwlConfig.GetLatestSchemaVersion(), (string)ConfigurationUtil.MigrateConfiguration(old.ToJsonString())["configurationSchemaVersion"]);
            old["configurationSchemaVersion"] = "4.0";
            Assert.Throws<NotSupportedException>(() => ConfigurationUtil.MigrateConfiguration(old.ToJsonString()));
            Assert.Empty(QwlConfig.GetSeldenoConfigsForVersion("2.0"));
            Assert.Equal("SELDENO Standard", ConfigurationUtil.GetSeldenoConfigNames().Single());
        }

        [Fact]
        public void EngineUnlockRefusesAndTheChallengeIsNeverEmpty()
        {
            Assert.NotEmpty(QwlLocking.ChallengeCode());
            // Unlock refuses even a challenge code produced by the engine, and it still gives an
            // error message.
            var ex = Assert.Throws<QwlException>(() => QwlLocking.Unlock(QwlLocking.ChallengeCode()));
            Assert.NotEmpty(ex.Message);
        }
    }
}
