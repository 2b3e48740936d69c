/*
 * Snapshot of one analysis run. Callers fill the problem and warning counts keyed by problem type,
 * plus the ordered score bins, then call ComputeSummaryDicts to build string-keyed and score-keyed
 * copies of them. ConfigurationId, ConfigurationVersion and RequirementCount store nothing. They
 * read BrataToConfig and AnalyzedRequirements on every access.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BrataTo.Analysis.AnalysisArtifacts
{
    public class AnalysisSnapshotData : AnalysisArtifactData
    {
        public string Client = "BrataTo";
        public string QwlVersion;
        public Dictionary<string, int> ProblemSummary;
        public Dictionary<string, int> WarningSummary;
        public Dictionary<int, int> ScoreSummary;
        public List<Quality.ScoreBin> ScoreBins;
        public Dictionary<Quality.ProblemTypeIdentifier, int> QwlProblemSummary;
        public Dictionary<Quality.ProblemTypeIdentifier, int> QwlWarningSummary;
        public string OverallScoreDisplay;
        public bool IsEarsEnabled;
        public string DocumentId;

        public string ConfigurationId { get => BrataToConfig.ConfigurationId; }
        public int ConfigurationVersion { get => BrataToConfig.Summary.ConfigurationVersion; }
        public int RequirementCount { get => AnalyzedRequirements.Count; }

        /// <summary>
        /// Call this only after QwlProblemSummary, QwlWarningSummary and ScoreBins are set. Each
        /// call replaces all three derived dictionaries.
        /// </summary>
        public void ComputeSummaryDicts()
        {
            ProblemSummary = ToStringKeyedSummary(QwlProblemSummary);
            WarningSummary = ToStringKeyedSummary(QwlWarningSummary);
            ComputeScoreSummary();
        }

        private static Dictionary<string, int> ToStringKeyedSummary(Dictionary<Quality.ProblemTypeIdentifier, int> summary)
        {
            // A null summary gives an empty dictionary, not an exception. Each key becomes the
            // enum member name, for example VagueWords.
            return (summary ?? new()).ToDictionary(entry => entry.Key.ToString(), entry => entry.Value);
        }

        private void ComputeScoreSummary()
        {
            // A bin's score is its 1-based position in the list. For example, bins with counts 4,
            // 0 and 7 give {1: 4, 2: 0, 3: 7}. A null ScoreBins gives an empty dictionary.
            ScoreSummary = (ScoreBins ?? Enumerable.Empty<Quality.ScoreBin>())
                .Select((bin, index) => new { Score = index + 1, Count = bin.Count })
                .ToDictionary(entry => entry.Score, entry => entry.Count);
        }
    }
}
