using BrataTo.Analysis.Extraction;
using System.Collections.Generic;
using static BrataTo.Analysis.Terms.PhraseInstanceFeatures;

namespace BrataTo.Analysis.Terms
{
    public class TermAnalysisResult
    {
        /// <summary>
        /// Terms found by a term analysis.
        /// </summary>
        public List<Term> FoundTerms { get; set; }
    }
}
