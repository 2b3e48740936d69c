/*
 * Records how similar two requirements are, identified by their ids, as a score. Two records are
 * equal only when they have the same two ids in the same order and their scores differ by no more
 * than a very small tolerance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;

namespace BrataTo.Analysis.Similarity
{
    public class RequirementsPairSimilarity
    {
        public RequirementsPairSimilarity(string firstRequirementId, string secondRequirementId, double similarityScore)
        {
            FirstRequirementId = firstRequirementId;
            SecondRequirementId = secondRequirementId;
            SimilarityScore = similarityScore;
        }
        public string FirstRequirementId { get; set; }
        public string SecondRequirementId { get; set; }
        public double SimilarityScore { get; set; }

        /// <summary>
        /// Tolerance that Equals allows between two scores.
        /// </summary>
        const double _similarityPrecision = 0.0000000000000001;
        /// <summary>
        /// The comparison depends on order: a pair (A, B) is not equal to (B, A), even when the two
        /// scores match.
        /// </summary>
        public override bool Equals(object? obj)
        {
            var obj2 = obj as RequirementsPairSimilarity;
            // A null or a different type returns false before any id is compared.
            if (obj2 == null || Math.Abs(SimilarityScore - obj2.SimilarityScore) > _similarityPrecision)
                return false;
            var ids1 = new List<string>();
            ids1.Add(FirstRequirementId);
            ids1.Add(SecondRequirementId);
            var ids2 = new List<string>();
            ids2.Add(obj2.FirstRequirementId);
            ids2.Add(obj2.SecondRequirementId);

            // SequenceEqual compares the two ids one position at a time, and null ids count as
            // equal to each other.
            return ids1.SequenceEqual(ids2);
        }

        public override int GetHashCode()
        {
            // https://learn.microsoft.com/en-us/dotnet/api/system.object.gethashcode?view=net-7.0
            int hashCode = 1;
            // Each field is combined with a factor of 13, so swapping the two ids usually changes
            // the hash. A null id adds 0.
            hashCode = hashCode * 13 + (FirstRequirementId == null ? 0 : FirstRequirementId.GetHashCode());
            hashCode = hashCode * 13 + (SecondRequirementId == null ? 0 : SecondRequirementId.GetHashCode());
            hashCode = hashCode * 13 + SimilarityScore.GetHashCode();
            return hashCode;
        }
    }
}
