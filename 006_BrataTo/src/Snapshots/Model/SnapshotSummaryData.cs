/*
 * Aggregate snapshot figures: problem and warning tallies keyed by string, score tallies keyed by
 * integer, plus totals and an overall score.
 */
using System.Collections.Generic;

namespace BrataTo.Snapshots.Model
{
    public class SnapshotSummaryData
    {
        public Dictionary<string, int> ProblemSummary { get; set; }
        public Dictionary<string, int> WarningSummary { get; set; }
        public int RequirementCount { get; set; }
        public Dictionary<int, int> ScoreSummary { get; set; }
        public float OverallScore { get; set; }
        /// <summary>
        /// Set independently of OverallScore; nothing here keeps the two consistent.
        /// </summary>
        public string OverallScoreDisplay { get; set; }
        public int WarningCount { get; set; }

    }
}
