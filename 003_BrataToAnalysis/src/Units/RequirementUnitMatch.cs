using BrataTo.Analysis.Quality;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;


namespace BrataTo.Analysis.Units
{
    /// <summary>
    /// Represents a match of a Unit within a requirement.
    /// </summary>
    /// <remarks>
    /// This is not the textual match of the unit name or abbreviation. It is the calculated requirement text spans that match the unit name or abbreviation.
    /// </remarks>
    public class RequirementUnitMatch
    {
        /// <summary>
        /// The Requirement ID where the matches are found.
        /// </summary>
        public string RequirementId { get; set; }

        /// <summary>
        /// The OfficeId of the requirement. This is used for selection, hyperlinking, and find and replace.
        /// </summary>
        [JsonIgnore]
        public string OfficeId { get; set; }

        /// <summary>
        /// The display ID of the requirement. This is used for user identification and reporting.
        /// </summary>
        [JsonIgnore]
        public string DisplayId { get; set; }

        /// <summary>
        /// The list of Trigger Word objects within a requirement.
        /// </summary>
        public List<TriggerWord> UnitMatches { get; set; }

        /// <summary>
        /// Converts this RequirementUnitMatch to a snapshot model with requirement text and spans.
        /// </summary>
        /// <returns>A new RequirementUnitMatch instance with details of the unit.</returns>
        public RequirementUnitMatch ToSnapshotModel(System.Func<string, string> getRequirementText)
        {
            // The snapshot copies RequirementId and UnitMatches, so OfficeId and DisplayId stay
            // null in it.
            return new RequirementUnitMatch()
            {
                RequirementId = this.RequirementId,
                UnitMatches = this.UnitMatches.Select(triggerWord =>
                    {
                        // Text is looked up by OfficeId, which every requirement has, once per
                        // trigger word. A span outside that text throws ArgumentOutOfRangeException
                        // from Span.GetText.
                        var span = triggerWord.Span;
                        return new TriggerWord(span.GetText(getRequirementText(OfficeId)), span);
                    }).ToList()
            };
        }
    }
}
