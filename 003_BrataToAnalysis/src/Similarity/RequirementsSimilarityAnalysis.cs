using BrataTo.Analysis.Extraction;
using System.Collections.Generic;
using static BrataTo.Analysis.Terms.PhraseInstanceFeatures;

namespace BrataTo.Analysis.Similarity
{
    public class RequirementsSimilarityAnalysis
    {
        /// <summary>
        /// One entry per compared requirement pair, with its score.
        /// </summary>
        public List<RequirementsPairSimilarity> RequirementsSimilarities { get; set; }
    }
}
