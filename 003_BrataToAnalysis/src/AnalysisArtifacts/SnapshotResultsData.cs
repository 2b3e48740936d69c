/*
 * Groups one analysis result: the analyzed requirements, the terms and units found, the term
 * consistency strength range and whether EARS analysis was on.
 */
using BrataTo.Analysis.Terms;
using BrataTo.Analysis.Units;
using System.Collections.Generic;

namespace BrataTo.Analysis.AnalysisArtifacts
{
    public class SnapshotAnalysisData
    {
        public List<AnalyzedRequirement> Quality { get; set; }
        public List<Term> Terms { get; set; }
        public List<FoundUnit> Units { get; set; }
        public TermConsistencyStrengthRange TermConsistencyStrength { get; set; }
        public bool EarsAnalysisEnabled { get; set; }
    }
    public class TermConsistencyStrengthRange
    {
        /// <summary>
        /// If the caller sets neither bound, the range runs from 0 to 100.
        /// </summary>
        public int Min { get; set; } = 0;
        public int Max { get; set; } = 100;
    }
}
