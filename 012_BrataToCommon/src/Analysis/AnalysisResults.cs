using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BrataTo.Analysis.Quality;
using BrataTo.Analysis.Units;
using BrataTo.Analysis.Terms;
using BrataTo.Analysis.Similarity;
using BrataTo.Analysis;

namespace BrataTo.Common.Analysis
{
    /// <summary>
    /// Holds all aggregated results of analyzing requirements
    /// </summary>
    public class AnalysisResults
    {
        /// <summary>
        /// The time the analysis results were generated
        /// </summary>
        public DateTime TimeOfAnalysis { get; set; }

        /// <summary>
        /// The Configuration name used to generate the analysis
        /// </summary>
        public string ConfigName { get; set; }

        /// <summary>
        /// The configuration information used to generate the analysis
        /// </summary>
        public BrataToConfiguration AnalysisConfig { get; set; }

        /// <summary>
        /// A collection of all requirements analyzed, keyed by Id
        /// </summary>
        public Dictionary<string, Requirement> Requirements { get; set; }


        /// <summary>
        /// The field is created once and only ever mutated in place, never replaced, so anything
        /// bound to AnalyzedRequirements keeps receiving change notifications for the life of this
        /// object.
        /// </summary>
        private ObservableCollection<AnalyzedRequirement> _analyzedRequirements = new ObservableCollection<AnalyzedRequirement>();

        /// <summary>
        /// A collection of all requirements that had quality issues found in them
        /// </summary>
        public ObservableCollection<AnalyzedRequirement> AnalyzedRequirements {
            // There is no setter, so callers add or remove items on the returned collection
            // instead of swapping it out.
            get
            {
                return _analyzedRequirements;
            }
        }

        /// <summary>
        /// Removes a requirement from the analysis results,
        /// including its content in AnalyzedRequirements
        /// </summary>
        /// <param name="requirementId"></param>
        public void RemoveRequirement(string requirementId)
        {
            // Dictionary.Remove returns false rather than throwing when the id is absent, so an
            // unknown id still goes on to clear any matching analyzed entries. Requirements has no
            // initializer, so this throws if it was never assigned.
            Requirements.Remove(requirementId);
            // ToList snapshots the matches before removal, since removing from the collection
            // while enumerating the live Where query would throw. Entries are matched on
            // Requirement.OfficeId, so the id passed in must be the same key used in the
            // Requirements dictionary for both removals to hit the same requirement.
            foreach (var ar in _analyzedRequirements.Where(ar => ar.Requirement.OfficeId == requirementId).ToList())
            {
                // Each removal raises a CollectionChanged notification, so listeners see one event
                // per removed entry rather than a single reset.
                _analyzedRequirements.Remove(ar);
            }
        }

        /// <summary>
        /// A string version of the score that is displayed to the user.
        /// </summary>
        /// <remarks>
        /// Depending on the user's preferences, the score may be displayed as a percentage,
        /// rounded to N decimal places, as a fail/pass label, or otherwise. The actual score
        /// is always stored in <see cref="OverallScore"/> as a float.
        /// </remarks>
        public string OverallScoreDisplay { get; set; } = "";
        /// <summary>
        /// The overall numerical score of all the requirements. The calculation is user configurable
        /// </summary>
        public float OverallScore { get; set; }
        /// <summary>
        /// The number of requirements flagged with A1 and A2 quality issues
        /// </summary>
        public int AlertCount { get; set; }
        /// <summary>
        /// The number of requirements with W1+ quality issues
        /// </summary>
        public int WarningCount { get; set; }

        /// <remarks>Support for future versions</remarks>
        public int OverallScoreBinIndex { get; set; } = -1;
        /// <remarks>Support for future versions</remarks>
        public List<ScoreBin> ScoreBins { get; set; } = new List<ScoreBin>();

        /// <summary>
        /// The total count of each type of problem found
        /// </summary>
        public Dictionary<ProblemTypeIdentifier, int> ProblemSummary { get; set; } 
            = new Dictionary<ProblemTypeIdentifier, int> ();
        /// <summary>
        /// The total count of each type of warning found
        /// </summary>
        public Dictionary<ProblemTypeIdentifier, int> WarningSummary { get; set; } 
            = new Dictionary<ProblemTypeIdentifier, int>();
        /// <summary>
        /// Units found in the requirements
        /// </summary>
        public List<FoundUnit> FoundUnits { get; set; } = new List<FoundUnit>();
        /// <summary>
        /// Terminology/glossary terms used in the requirements
        /// </summary>
        public List<Term> Terms { get; set; } = new List<Term>();
        /// <summary>
        /// Results from running requirement similarity analysis on the requirements set
        /// </summary>
        public Dictionary<string, List<RequirementsPairSimilarity>> RequirementsSimilairities { get; set; } 
            = new Dictionary<string, List<RequirementsPairSimilarity>>();
        /// <summary>
        /// Whether Term Analysis was used and what strength of term matching was used
        /// to generate these results
        /// </summary>
        /// <remarks>8 is the highest configuration; 0-8</remarks>
        public int CurrentTermMatchingStrength { get; set; }
        /// <summary>
        /// Whether Requirement Similarity was used and what strength of similarity matching was used
        /// to generate these results
        /// </summary>
        /// <remarks>16 is the highest configuration; 0-16</remarks>
        public int CurrentSimilarityMatchingStrength { get; set; }
        /// <summary>
        /// A collection of the prefixes used to exclude matches during Similarity Analysis
        /// </summary>
        public List<string> ExclusionPrefixesUsed { get; set; }
        /// <summary>
        /// Tracks whether analysis was permitted to proceed, and if not, why
        /// </summary>
        public ProgressStatus QualityProgressStatus { get; set; }
        /// <summary>
        /// Tracks whether consistency analysis (Term Matching) was permitted to proceed, and if not, why
        /// </summary>
        public ProgressStatus ConsistencyProgressStatus { get; set; }
        /// <summary>
        /// Tracks whether similarity analysis was permitted to proceed, and if not, why
        /// </summary>
        public ProgressStatus SimilarityProgressStatus { get; set; }
    }
}
