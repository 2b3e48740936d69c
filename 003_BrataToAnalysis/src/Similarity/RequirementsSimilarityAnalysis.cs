/*
 * Holds the list of pairwise similarity records for a set of requirements.
 */
using System.Collections.Generic;

namespace BrataTo.Analysis.Similarity
{
    public class RequirementsSimilarityAnalysis
    {
        public List<RequirementsPairSimilarity> RequirementsSimilarities { get; set; }
    }
}
