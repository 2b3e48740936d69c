/*
 * Report options held in one shared instance. The first read of Instance creates it and applies
 * the defaults. Later reads return the same object, so any setter change is seen by every later
 * reader.
 */
using System.Collections.Generic;

namespace BrataTo.Analysis.AnalysisArtifacts
{
    public class ReportConfig
    {
        private static ReportConfig _instance;

        public static ReportConfig Instance
        {
            get
            {
                // Defaults are applied only on first creation, so callers that need defaults again
                // must reset each property themselves.
                if (_instance == null)
                {
                    _instance = new ReportConfig();
                    _instance.SetupDefaultConfig();
                }
                return _instance;
            }
        }

        public string Name { get; set; }
        public bool ViewReport { get; set; }
        public bool IncludeIndividualRequirements { get; set; }
        public bool IncludeScoring { get; set; }
        /// <summary>
        /// Set of score values chosen for the report. Because it is a HashSet, a score listed twice
        /// is stored once.
        /// </summary>
        public HashSet<int> ScoringRange { get; set; }
        public int RequirementSortOrder { get; set; }
        public bool IncludeScoreSummary { get; set; }
        public bool IncludeAnalysisBreakdown { get; set; }
        public bool IncludeUnitTermConsistency { get; set; }
        public bool IncludeRequirementSimilarity { get; set; }
        public bool IncludeConfigurationAppendix { get; set; }
        public bool IncludeEarsConformance { get; set; }
        public bool SaveAsPdf { get; set; }

        /// <summary>
        /// Every include flag defaults to true except IncludeEarsConformance, which is never set
        /// here and so stays at the bool default of false. The report is shown but not saved as
        /// PDF. Requirement sort order is 0.
        /// </summary>
        private void SetupDefaultConfig()
        {
            Name = "";
            ViewReport = true;
            RequirementSortOrder = 0;
            // By default all five scores, 1 through 5, are selected.
            ScoringRange = new() { 1, 2, 3, 4, 5 };
            IncludeIndividualRequirements = true;
            IncludeScoring = true;
            IncludeScoreSummary = true;
            IncludeAnalysisBreakdown = true;
            IncludeUnitTermConsistency = true;
            IncludeRequirementSimilarity = true;
            IncludeConfigurationAppendix = true;
            SaveAsPdf = false;
        }
    }
}
