using System.Collections.Generic;
using System.Linq;

namespace BrataTo.Analysis.Units
{
    /// <summary>
    /// Represents a unit that was found in requirement text during analysis.
    /// </summary>
    public class FoundUnit
    {
        /// <summary>
        /// Gets or sets the unit that was found.
        /// </summary>
        public Unit Unit { get; set; }

        /// <summary>
        /// Gets or sets the list of Requirement-unit matches.
        /// </summary>
        public List<RequirementUnitMatch> RequirementUnitMatches { get; set; } = new();

        /// <summary>
        /// Gets the total number of matches across all Requirement-unit matches.
        /// </summary>
        public int Count => RequirementUnitMatches.Sum(requirementUnitMatch => requirementUnitMatch.UnitMatches.Count);

        /// <summary>
        /// Converts the FoundUnit to a snapshot model with requirement text and spans.
        /// </summary>
        /// <returns>A new FoundUnit instance with details of the units.</returns>
        public FoundUnit ToSnapshotModel(System.Func<string, string> getRequirementText)
        {
            // The snapshot shares the same Unit instance and rebuilds every match through
            // getRequirementText. RequirementUnitMatches must not be null.
            return new FoundUnit()
            {
                Unit = this.Unit,
                RequirementUnitMatches = this.RequirementUnitMatches.Select(rum => rum.ToSnapshotModel(getRequirementText)).ToList()
            };
        }
    }
}
