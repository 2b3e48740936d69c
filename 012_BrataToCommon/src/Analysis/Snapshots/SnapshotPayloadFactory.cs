/*
 * Gathers the current analysis results, document name and ID, selected configuration and EARS
 * setting into an AnalysisSnapshotData, then maps that into the four sections of a
 * SnapshotRequestPayload: metadata, source, summary and analysis data. The public method is the
 * only one that reads host state, and the private method works from the gathered data alone.
 * Before building the analysis section, the private method rejects input where two requirements
 * share a non-empty display ID by throwing DuplicateRequirementIdException. Nothing is serialized
 * or sent here.
 */
using DocumentProperties = Microsoft.Office.Core.DocumentProperties;
using System;
using System.Linq;
using BrataTo.Common.Analysis;
using BrataTo.Common.Utils;
using BrataTo.Common.Configuration.Permissions;
using BrataTo.Common.BrataToDocument;
using BrataTo.Analysis.AnalysisArtifacts;
using BrataTo.Snapshots.Model;

namespace BrataTo.Common.Analysis.Snapshots
{
    /// <summary>
    /// Translates current analysis state into the BrataTo.Analysis snapshot payload.
    ///
    /// Separated from ISnapshotService because it depends on host-local types
    /// (AnalysisResultManager, QVSDocument, ConfigurationManager) that cannot live in the
    /// shared snapshot transport library. The split keeps BrataTo.Snapshots framework-free
    /// for Chrome/other shared consumers.
    /// </summary>
    internal static class SnapshotPayloadFactory
    {
        /// <summary>
        /// Builds the snapshot payload from the current analysis state. Must be called after
        /// a successful analysis; downstream callers (ISnapshotService.send) are responsible for
        /// serialization, logging, and transport.
        /// </summary>
        public static SnapshotRequestPayload CreateSnapshotPayload(
            AnalysisResultManager analysisResultMgr, 
            QVSDocument qvsDoc, 
            ConfigurationManager configMgr, 
            DocumentProperties documentProperties)
        {
            // AnalysisDate is converted to UTC here so that the Unix timestamp computed later has
            // a zero offset. ToList puts the requirements into a new list, so the count, the
            // duplicate check and the text lookup all read the same sequence.
            var analysisSnapshotData = new AnalysisSnapshotData
            {
                OverallScore = analysisResultMgr.AnalysisResults.OverallScore,
                DocumentName = qvsDoc.DocumentName,
                AnalysisDate = analysisResultMgr.AnalysisResults.TimeOfAnalysis.ToUniversalTime(),
                AnalyzedRequirements = analysisResultMgr.AnalysisResults.AnalyzedRequirements.ToList(),
                WarningCount = analysisResultMgr.AnalysisResults.WarningCount,
                CurrentTermMatchingStrength = analysisResultMgr.AnalysisResults.CurrentTermMatchingStrength,
                ReportClient = qvsDoc.ReportClientName,
                FoundUnits = analysisResultMgr.AnalysisResults.FoundUnits,
                FoundTerms = analysisResultMgr.AnalysisResults.Terms,
                BrataToConfig = configMgr.SelectedConfiguration,
                ConfigName = configMgr.SelectedConfiguration.ConfigurationName,
                QwlVersion = BrataTo.Common.Analysis.QwlService.QwlVersion(),
                Client = "BrataTo",
                OverallScoreDisplay = analysisResultMgr.AnalysisResults.OverallScoreDisplay,
                ScoreBins = analysisResultMgr.AnalysisResults.ScoreBins,
                QwlProblemSummary = analysisResultMgr.AnalysisResults.ProblemSummary,
                QwlWarningSummary = analysisResultMgr.AnalysisResults.WarningSummary,
                IsEarsEnabled = SystemSettings.Default.EarsEnabled,
                DocumentId = DocumentId.Get(documentProperties)
            };

            // This runs before the mapping, which reads ProblemSummary, WarningSummary and
            // ScoreSummary; the initializer above sets none of these.
            analysisSnapshotData.ComputeSummaryDicts();

            return CreateSnapshotPayloadInternal(analysisSnapshotData);
        }

        private static SnapshotRequestPayload CreateSnapshotPayloadInternal(AnalysisSnapshotData snapshotData)
        {
            var metadata = new SnapshotMetadata
            {
                ConfigurationId = snapshotData.ConfigurationId,
                ConfigurationVersion = snapshotData.ConfigurationVersion,
                ConfigurationName = snapshotData.ConfigName,
                QwlVersion = snapshotData.QwlVersion
            };

            // After ToUniversalTime, AnalysisDate has DateTimeKind.Utc, so the offset is zero and
            // ToUnixTimeSeconds drops any fraction; for example, 1970-01-01 00:01:30.9 UTC gives
            // 90.
            var source = new SnapshotSourceData
            {
                Client = snapshotData.Client,
                RmTool = snapshotData.ReportClient,
                DocumentName = snapshotData.DocumentName,
                DocumentId = snapshotData.DocumentId,
                LastSyncedAt = new DateTimeOffset(snapshotData.AnalysisDate).ToUnixTimeSeconds()
            };

            // RequirementCount counts every analyzed requirement, including those with an empty
            // display ID that the duplicate check skips.
            var summaryData = new SnapshotSummaryData
            {
                OverallScore = snapshotData.OverallScore,
                OverallScoreDisplay = snapshotData.OverallScoreDisplay,
                RequirementCount = snapshotData.AnalyzedRequirements.Count,
                WarningCount = snapshotData.WarningCount,
                ProblemSummary = snapshotData.ProblemSummary,
                WarningSummary = snapshotData.WarningSummary,
                ScoreSummary = snapshotData.ScoreSummary
            };

            // Guard the service's payload-level uniqueness requirement: a different requirement
            // may not reuse another requirement's display ID. Fail early with the offending list.
            var duplicateIds = snapshotData.AnalyzedRequirements
                .Where(ar => !string.IsNullOrEmpty(ar.Requirement.DisplayId))
                .GroupBy(ar => ar.Requirement.DisplayId, StringComparer.Ordinal)
                .Where(group => group.Count() > 1)
                .Select(group => group.Key)
                .ToList();
            // Groups keep first-occurrence order and compare ordinally. For example, display IDs
            // R1, R2, R1, r1 and an empty one yield only [R1], because r1 differs in case and
            // empty IDs are skipped.
            if (duplicateIds.Count > 0)
            {
                throw new DuplicateRequirementIdException(duplicateIds);
            }

            // Sidecar for FoundUnit.RequirementText fill-up: built before the FoundUnit map so
            // the factory closure can look up the requirement's dequoted text by its OfficeId.
            var requirementTextLookup = snapshotData.AnalyzedRequirements
                .ToDictionary(ar => ar.Requirement.OfficeId, ar => ar.RequirementText);

            // Units stays null when FoundUnits is null, and an OfficeId that is missing from the
            // lookup gives an empty requirement text. The lookup built above needs unique
            // OfficeIds, because ToDictionary throws on a repeated key.
            var data = new SnapshotAnalysisData
            {
                Quality = snapshotData.AnalyzedRequirements,
                Terms = snapshotData.FoundTerms,
                Units = snapshotData.FoundUnits?
                    .Select(foundUnit => foundUnit.ToSnapshotModel(officeId =>
                        requirementTextLookup.TryGetValue(officeId, out var text) ? text : string.Empty))
                    .ToList(),
                TermConsistencyStrength = new TermConsistencyStrengthRange
                {
                    Min = snapshotData.CurrentTermMatchingStrength
                },
                EarsAnalysisEnabled = snapshotData.IsEarsEnabled
            };

            // The sections are combined only after the duplicate check has passed, so a thrown
            // exception leaves no partial payload.
            return new SnapshotRequestPayload
            {
                Metadata = metadata,
                Source = source,
                SummaryData = summaryData,
                Data = data
            };
        }
    }
}
