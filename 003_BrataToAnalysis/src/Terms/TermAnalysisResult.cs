/*
 * Holds the terms that a term analysis found.
 */
using System.Collections.Generic;

namespace BrataTo.Analysis.Terms
{
    public class TermAnalysisResult
    {
        public List<Term> FoundTerms { get; set; }
    }
}
