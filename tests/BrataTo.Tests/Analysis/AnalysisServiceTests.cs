/*
 * Tests drive the analysis services end to end against one server instance shared by the class.
 * Each test opens a session from requirement texts with StartAsync and disposes it at the end. The
 * tests cover a full analysis and its results, reanalysis of one requirement, and a pipeline
 * rebuild after a configuration change. They also check that similarity fails on too-short input,
 * that a report HTML file is written, and that a snapshot payload is built and posted. Sessions
 * hand out office ids a, b, c, d in the order the texts are given.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using BrataTo.Analysis;
using BrataTo.Common.Analysis;
using BrataTo.Common.Analysis.AnalysisReport;
using BrataTo.Common.Analysis.Snapshots;
using BrataTo.Common.Utils;
using BrataTo.Analysis.AnalysisArtifacts;
using BrataTo.Tests.Session;
using Microsoft.Office.Core;
using Xunit;
using static BrataTo.Tests.Analysis.AnalysisSession;

namespace BrataTo.Tests.Analysis
{
    /// <summary>
    /// 012's analysis services behind the licence: QwlService on the engine stand-in, the
    /// background worker, AnalysisResultManager, the report and the snapshot payload.
    /// </summary>
    [Collection("Server")]
    public class AnalysisServiceTests
    {
        private readonly StandInServer _server;

        /// <summary>
        /// xUnit supplies the server through the constructor. Every test starts its session on it,
        /// and the snapshot test also opens an HTTP manager against its CloudUrl.
        /// </summary>
        public AnalysisServiceTests(StandInServer server) => _server = server;

        [Fact]
        public async Task FullAnalysisFillsQualityConsistencyAndSimilarityResults()
        {
            using var session = await StartAsync(_server, R1, R2, R3);
            var results = await session.AnalyseAsync();

            // Comparing one tuple checks all three statuses in a single assert and shows the whole
            // tuple when it fails.
            Assert.Equal((ProgressStatus.Complete, ProgressStatus.Complete, ProgressStatus.Complete),
                (results.QualityProgressStatus, results.ConsistencyProgressStatus, results.SimilarityProgressStatus));
            Assert.Equal(new[] { "a", "b", "c" }, results.AnalyzedRequirements.Select(r => r.Requirement.OfficeId));
            var b = results.AnalyzedRequirements[1];
            // Each trigger word is read back through its span over R2. This pins both which words
            // fired and where their spans fall, in problem order and then trigger-word order.
            Assert.Equal(new[] { "quickly", "all", "are logged" }, b.Problems.SelectMany(p => p.TriggerWords).Select(t => t.Span.GetText(R2)));
            Assert.Equal((5, 2), (results.AnalyzedRequirements[0].Score, b.Score));
            Assert.Equal((1, 1, "4.0"), (results.WarningCount, results.AlertCount, results.OverallScoreDisplay));

            var unit = Assert.Single(results.FoundUnits);
            // Distinct is used because one requirement can hold several matches for the unit. Only
            // a and c must appear, and b must not.
            Assert.Equal(new[] { "a", "c" }, unit.RequirementUnitMatches.Select(m => m.OfficeId).Distinct());
            // Single fails if the lemma is missing or found twice.
            var pumpStarts = results.Terms.Single(t => t.Lemma == "pump starts");
            Assert.Equal(new[] { "a", "c" }, pumpStarts.PhraseInstancesPerRequirement.Keys);
            Assert.Equal(new[] { "a", "c" }, pumpStarts.PhraseInstances.Select(p => p.RequirementId));
            Assert.Contains(pumpStarts, results.AnalyzedRequirements[0].TermList);

            // The pair is kept under both requirements, each pointing at the other.
            var ac = Assert.Single(results.RequirementsSimilairities["a"]);
            var ca = Assert.Single(results.RequirementsSimilairities["c"]);
            Assert.Equal(("a", "c", "c", "a"), (ac.FirstRequirementId, ac.SecondRequirementId, ca.FirstRequirementId, ca.SecondRequirementId));
            // The score is compared to six decimal places.
            Assert.Equal(10.0 / 12, ac.SimilarityScore, 6);
            Assert.Equal(session.Configurations.SelectedConfiguration.ExclusionPrefixes, results.ExclusionPrefixesUsed);
        }

        [Fact]
        public async Task ReanalysingOneRequirementReplacesOnlyItsEntry()
        {
            using var session = await StartAsync(_server, R1, R2, R3);
            var results = await session.AnalyseAsync();
            // ToList copies the entry references, so Same and NotSame can later tell replaced
            // entries from kept ones.
            var before = results.AnalyzedRequirements.ToList();

            session["b"].Requirement.FullText = "The controller shall open the valve.";
            // The text of c changes too but is not reanalysed. Its entry stays the same object
            // with no problems, which shows the update touched only b.
            session["c"].Requirement.FullText = "The valve should be opened quickly.";
            await session.Manager.UpdateAnalyzeResultAsync("b");

            // With the same texts, the full run in the first test gives b a score of 2. The new
            // text of b now scores 5.
            Assert.Equal(5, results.AnalyzedRequirements[1].Score);
            Assert.NotSame(before[1], results.AnalyzedRequirements[1]);
            Assert.Same(before[0], results.AnalyzedRequirements[0]);
            Assert.Same(before[2], results.AnalyzedRequirements[2]);
            Assert.Empty(results.AnalyzedRequirements[2].Problems);
        }

        [Fact]
        public async Task ConfigurationChangeRebuildsThePipelineWithTheDocumentsRequirements()
        {
            using var session = await StartAsync(_server, R1, R2);
            var modified = session.Configurations.SelectedConfiguration.CreateModified();
            // The code walks the configuration JSON to data.analysisEntityList, picks the single
            // entry named VagueWords and disables it. Single throws if that entity is absent or
            // listed twice.
            modified.ConfigData["data"]["analysisEntityList"].AsArray().Single(e => (string)e["entityName"] == "VagueWords")["enabled"] = false;
            // Selecting the modified configuration is what makes QwlService rebuild its pipeline.
            // The next quality run then covers the document's two requirements.
            session.Configurations.SetSelectedConfiguration(modified);

            var quality = await session.Qwl.QualityAnalysisAsync(default);

            Assert.Equal(2, quality.Requirements.Count);
            // With VagueWords off, b reports only these two problem types. In the full run, b also
            // fired on "quickly".
            Assert.Equal(new[] { "UniversalQuantifiers", "PassiveVoice" },
                quality.Requirements.Values.Single(r => r.Requirement.OfficeId == "b").Problems.Select(p => p.Type.ToString()));

            // An analysis still running when the service is disposed ends with a result or as
            // disposed, never on a released or missing pipeline. Dispose races the pool thread, so
            // it is tried several times.
            for (int i = 0; i < 20; i++)
            {
                var qwl = new QwlService(session.Model, null, session.Configurations);
                var running = qwl.QualityAnalysisAsync(default);
                qwl.Dispose();
                // Record.ExceptionAsync returns null when the task completes, so both a finished
                // run and an ObjectDisposedException pass.
                var ex = await Record.ExceptionAsync(() => running);
                Assert.True(ex is null or ObjectDisposedException, ex?.ToString());
            }
        }

        [Fact]
        public async Task TooShortRequirementsEndTheSimilarityRunUnsuccessful()
        {
            // The session gets two very short texts, one padded with spaces.
            using var session = await StartAsync(_server, "ab", " x ");
            // The worker is built directly from the manager, the included requirements and the
            // selected configuration, without going through AnalyseAsync.
            var worker = new AnalysisBackgroundWorker(session.Manager, session.Included(), session.Configurations.SelectedConfiguration);

            var ex = await Assert.ThrowsAnyAsync<Exception>(() => worker.RunSimilarityAnalysisAsync());
            // The exception type is matched by name only.
            Assert.Equal("RequirementsTooShortException", ex.GetType().Name);
            // The status can still be read after the throw and has been set to Unsuccessful.
            Assert.Equal(ProgressStatus.Unsuccessful, worker.GetAnalysisResults().SimilarityProgressStatus);
        }

        [Fact]
        public async Task ReportWritesAnHtmlFileHoldingTheRequirements()
        {
            using var session = await StartAsync(_server, R1, R2);
            var results = await session.AnalyseAsync();
            // CallInternal builds the report metadata through ReportDialog's CreateMetaData from
            // the document, the results and the report configuration.
            string meta = (string)CallInternal(typeof(ReportDialog), "CreateMetaData", session.Doc, results, ReportConfig.Instance);
            // GetTempFileName creates an empty file. The output is a unique .html path in the temp
            // folder.
            string temp = Path.GetTempFileName(), output = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");
            try
            {
                await session.Qwl.Report(temp, output, meta, results.AnalyzedRequirements.Count, false);

                string html = File.ReadAllText(output);
                Assert.Contains("<title>Spec.docx</title>", html);
                Assert.Contains(R1, html);
                Assert.Contains("quickly", html);
                // The report run removes the temp input file.
                Assert.False(File.Exists(temp));

                // Without PDF only an .html output is accepted.
                var ex = await Assert.ThrowsAsync<QwlService.PdfGenerationException>(() => session.Qwl.Report(temp, output + ".txt", meta, 2, false));
                // The cause sits in the inner exception; the outer one is QwlService's
                // PdfGenerationException.
                Assert.Equal("Unexpected file extension", ex.InnerException.Message);
            }
            finally
            {
                // File.Delete does not throw for a file that is already gone, so cleanup is
                // harmless after a successful report.
                File.Delete(temp);
                File.Delete(output);
            }
        }

        [Fact]
        public async Task SnapshotPayloadFromTheResultsPostsToTheServer()
        {
            using var session = await StartAsync(_server, R1, R2, R3, "The display shall show the status.");
            session["b"].Requirement.DisplayId = "R2";
            session["c"].Requirement.DisplayId = "R3";
            var results = await session.AnalyseAsync();
            // This value is set before the payload is built and is expected back as
            // TermConsistencyStrength.Min.
            results.CurrentTermMatchingStrength = 80;
            var properties = new DocumentProperties();
            // The id made on these fresh properties is expected both in the payload source and in
            // the timeline URL.
            string documentId = DocumentId.GetOrMake(properties);

            // a and d have no display id: allowed, and they are not duplicates of each other; a's unit keeps its text.
            var payload = (SnapshotRequestPayload)CallInternal(typeof(SnapshotStatusDialog).Assembly.GetType("BrataTo.Common.Analysis.Snapshots.SnapshotPayloadFactory"),
                "CreateSnapshotPayload", session.Manager, session.Doc, session.Configurations, properties);
            Assert.Equal((80, 4, documentId), (payload.Data.TermConsistencyStrength.Min, payload.SummaryData.RequirementCount, payload.Source.DocumentId));
            // The words are joined with a bar, so both their order and their count are checked.
            Assert.Equal("ms|ms", string.Join("|", payload.Data.Units.SelectMany(u => u.RequirementUnitMatches).SelectMany(m => m.UnitMatches).Select(w => w.Word)));
            // The payload units must keep the requirement order of FoundUnits.
            Assert.Equal(results.FoundUnits.SelectMany(u => u.RequirementUnitMatches).Select(m => m.RequirementId),
                payload.Data.Units.SelectMany(u => u.RequirementUnitMatches).Select(m => m.RequirementId));

            using var http = _server.NewManager(_server.CloudUrl);
            var response = await new SnapshotClient(http).PostSnapshotAsync(payload);
            // The server answers with the cloud URL, the portal timeline path and the document id.
            Assert.Equal(_server.CloudUrl + "/portal/timeline/" + documentId, response.TimelineUrl);

            // Now d shares R3 with c, so building the payload again throws, listing R3 once.
            session["d"].Requirement.DisplayId = "R3";
            var ex = Assert.Throws<DuplicateRequirementIdException>(() => CallInternal(typeof(SnapshotStatusDialog).Assembly.GetType("BrataTo.Common.Analysis.Snapshots.SnapshotPayloadFactory"),
                "CreateSnapshotPayload", session.Manager, session.Doc, session.Configurations, properties));
            Assert.Equal(new[] { "R3" }, ex.DuplicateIds);
        }
    }
}
