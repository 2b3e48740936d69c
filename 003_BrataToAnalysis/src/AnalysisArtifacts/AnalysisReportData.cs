/*
 * Report data that adds a similarity matching strength and lists of requirement pair similarities
 * grouped under string keys.
 */
using BrataTo.Analysis.Similarity;
using System.Collections.Generic;

namespace BrataTo.Analysis.AnalysisArtifacts
{
    public class AnalysisReportData : AnalysisArtifactData
    {
        public int SimilarityMatchingStrength { get; set; }
        public Dictionary<string, List<RequirementsPairSimilarity>> RequirementSimilarities { get; set; }
    }
}
