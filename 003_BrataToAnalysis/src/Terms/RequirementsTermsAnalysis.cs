/*
 * Holds a settable list of Term results, which is null until assigned.
 */
using System.Collections.Generic;

namespace BrataTo.Analysis.Terms
{
    public class RequirementsTermsAnalysis
    {
        public List<Term> Terms { get; set; }
    }
}
