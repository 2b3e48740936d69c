/*
 * A parent row for one requirement in the similarity results. It carries that requirement's pair
 * list and the map from id to requirement, and it builds one child row per pair the first time
 * RequirementSimilarityChildRows is read. The child list is cached, so later edits to the pair
 * list do not reach it, while NumberOfSimilarRequirements reads the pair count directly.
 */
using BrataTo.Analysis.Similarity;
using System.Collections.Generic;

namespace BrataTo.Common.Analysis.SimilarityAnalysis
{
    internal class RequirementSimilarityParentRow : RequirementSimilarityResultRow
    {
        private readonly List<RequirementsPairSimilarity> _requirementsPairSimilarities;
        private Dictionary<string, BrataTo.Analysis.Requirement> _requirements;
        private List<RequirementSimilarityChildRow> _requirementSimilarityChildRows = null;

        public List<RequirementSimilarityChildRow> RequirementSimilarityChildRows
        {
            get
            {
                if (_requirementSimilarityChildRows == null)
                {
                    _requirementSimilarityChildRows = new List<RequirementSimilarityChildRow>();
                    foreach (RequirementsPairSimilarity item in _requirementsPairSimilarities)
                    {
                        // The dictionary indexer throws KeyNotFoundException when a pair's second
                        // id is missing from the map; the base constructor does the same for the
                        // parent's own id.
                        BrataTo.Analysis.Requirement secondRequirement = _requirements[item.SecondRequirementId];
                        RequirementSimilarityChildRows.Add(new RequirementSimilarityChildRow(item.SecondRequirementId, item.SimilarityScore, this, secondRequirement));
                    }
                }

                return _requirementSimilarityChildRows;
            }
        }

        public int NumberOfSimilarRequirements
        {
            get { return _requirementsPairSimilarities.Count; }
        }

        public RequirementSimilarityParentRow(string requirementId, List<RequirementsPairSimilarity> requirementsPairSimilarities, Dictionary<string, BrataTo.Analysis.Requirement> requirements) : base(requirementId, requirements[requirementId])
        {
             _requirementsPairSimilarities = requirementsPairSimilarities;
            _requirements = requirements;
        }
    }
}
