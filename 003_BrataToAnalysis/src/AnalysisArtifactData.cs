/*
 * Gathers the results of one document analysis as settable properties with no logic: the analyzed
 * requirements, found units and terms, the score and warning count, and the report and
 * configuration settings.
 */
using BrataTo.Analysis.AnalysisArtifacts;
using BrataTo.Analysis.Units;
using System;
using System.Collections.Generic;

namespace BrataTo.Analysis
{
    public class AnalysisArtifactData
    {
        public string DocumentName { get; set; }
        public DateTime AnalysisDate { get; set; }
        /// <summary>
        /// Nothing initializes these lists, so each stays null until a caller assigns it.
        /// </summary>
        public List<AnalyzedRequirement> AnalyzedRequirements { get; set; }
        public List<FoundUnit> FoundUnits { get; set; }
        public List<Terms.Term> FoundTerms { get; set; }
        public float OverallScore { get; set; }
        public int WarningCount { get; set; }
        public string ReportClient { get; set; }
        public int CurrentTermMatchingStrength { get; set; }
        public ReportConfig ReportConfig {get; set;}
        public BrataToConfiguration BrataToConfig { get; set; }
        public string ConfigName { get; set; }
    }
}
