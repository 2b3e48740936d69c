/*
 * Data shapes for a finished quality analysis: results per requirement keyed by Guid, and one
 * aggregate summary. There is no logic and there are no defaults, so every collection stays null
 * until a producer assigns it.
 */
using System;
using System.Collections.Generic;
using BrataTo.Analysis.Quality;

namespace BrataTo.Analysis.Quality
{
    public class QualityAnalysisResult
    {
        public Dictionary<Guid, AnalyzedRequirement> Requirements { get; set; }
        public QualitySummary Summary { get; set; }
    }

    public class QualitySummary
    {
        public float OverallScore { get; set; }
        public string OverallScoreDisplay { get; set; }
        public int OverallScoreBinIndex { get; set; }
        public int WarningCount { get; set; }
        public int AlertCount { get; set; }
        /// <summary>
        /// Per-type counts, with warnings counted separately from problems in WarningSummary.
        /// </summary>
        public Dictionary<ProblemTypeIdentifier, int> ProblemSummary { get; set; }
        public Dictionary<ProblemTypeIdentifier, int> WarningSummary { get; set; }
        public List<ProblemTypeIdentifier> EnabledProblemTypes { get; set; }
        public List<ScoreBin> ScoreBins { get; set; }
    }

    public class ScoreBin
    {
        public string Description { get; set; }
        public int Count { get; set; }
    }
}
