/*
 * A result row for one requirement listed under a parent row. It holds the requirement's
 * similarity score against that parent and passes the id and requirement to the base row.
 */
namespace BrataTo.Common.Analysis.SimilarityAnalysis
{
    internal class RequirementSimilarityChildRow : RequirementSimilarityResultRow
    {
        public const int COLOR = 15258874;

        /// <summary>
        /// Assigned only in the constructor, so a child row keeps the parent it was created with.
        /// </summary>
        public RequirementSimilarityParentRow Parent { get; private set; }

        public double SimilarityScore { get; set; }

        public RequirementSimilarityChildRow(string requirementId, double similarityScore, RequirementSimilarityParentRow parent, BrataTo.Analysis.Requirement requirement)
            : base(requirementId, requirement)
        {
            SimilarityScore = similarityScore;
            Parent = parent;
        }
    }
}
