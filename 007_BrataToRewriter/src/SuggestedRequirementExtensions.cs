/*
 * Filters suggested requirements down to those scoring above an original score, returning them as
 * a new list.
 */
using BrataTo.Analysis;
using System.Collections.Generic;
using System.Linq;

namespace BrataTo.Rewriter
{
    public static class SuggestedRequirementExtensions
    {
        public static List<SuggestedRequirement> FilterByScore(this IEnumerable<SuggestedRequirement> suggestions, int originalScore)
        {
            // The comparison is strict: with originalScore 5, a score of 5 is dropped and 6 is
            // kept, in input order.
            return suggestions.Where(s => s.Score > originalScore).ToList();
        }
    }
}
