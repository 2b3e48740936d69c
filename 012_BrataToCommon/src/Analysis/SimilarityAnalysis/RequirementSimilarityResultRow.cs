/*
 * Base row for similarity results that holds a requirement id and a display summary; the summary
 * text is produced once in the constructor, and Summary returns it unchanged afterwards.
 */
using BrataTo.Common.Utils;

namespace BrataTo.Common.Analysis.SimilarityAnalysis
{
    internal class RequirementSimilarityResultRow
    {
        private readonly string summaryCache;

        public RequirementSimilarityResultRow(string requirementId, BrataTo.Analysis.Requirement requirement)
        {
            RequirementId = requirementId;
            summaryCache = ResultTextProcessor.GetRequirementNodeDisplayText(requirement);
        }

        public string RequirementId { get; private set; }

        public string Summary => summaryCache;
    }
}
