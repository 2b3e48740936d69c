/*
 * Fetches requirement pair similarities from the injected service and groups them by requirement
 * id, recording each pair under both of its requirements. The result maps every id that appears in
 * any pair to a list in which that id is always first and the partner id second.
 */
using BrataTo.Analysis.Similarity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrataTo.Common.Analysis.SimilarityAnalysis
{
    public class RequirementsSimilarityCalculator
    {
        private readonly QwlService _qwlService;
        public RequirementsSimilarityCalculator(QwlService qwlService)
        {
            _qwlService = qwlService ?? throw new ArgumentNullException(nameof(QwlService));
        }

        public async Task<Dictionary<string, List<RequirementsPairSimilarity>>> CalculateSimilarity(
        IReadOnlyList<BrataTo.Analysis.Requirement> requirements,
        BrataTo.Analysis.BrataToConfiguration configuration,
        System.Threading.CancellationToken cancellationToken)
        {

            List<RequirementsPairSimilarity> similarities = await _qwlService.SimilarityAnalysisAsync();
            Dictionary<string, List<RequirementsPairSimilarity>> mirroredSimilarities = new Dictionary<string, List<RequirementsPairSimilarity>>();
            foreach (var similarity in similarities)
            {

                // A list is created the first time an id is seen; ids that appear in no pair get
                // no key, so callers must handle a missing entry.
                if (!mirroredSimilarities.TryGetValue(similarity.FirstRequirementId, out var firstList))
                {
                    firstList = new List<RequirementsPairSimilarity>();
                    mirroredSimilarities.Add(similarity.FirstRequirementId, firstList);
                }
                firstList.Add(new RequirementsPairSimilarity(similarity.FirstRequirementId, similarity.SecondRequirementId, similarity.SimilarityScore));


                if (!mirroredSimilarities.TryGetValue(similarity.SecondRequirementId, out var secondList))
                {
                    secondList = new List<RequirementsPairSimilarity>();
                    mirroredSimilarities.Add(similarity.SecondRequirementId, secondList);
                }
                // The mirrored copy swaps the ids but keeps the score: for example, (A, B, 0.8)
                // gives A -> [(A, B, 0.8)] and B -> [(B, A, 0.8)].
                secondList.Add(new RequirementsPairSimilarity(similarity.SecondRequirementId, similarity.FirstRequirementId, similarity.SimilarityScore));

            }
            return mirroredSimilarities;
        }
    }

}
