/*
 * Holds one AnalysisResults object and fills it from a quality-analysis service. A full run merges
 * fresh per-requirement results into the existing list, a single-requirement update swaps in one
 * refreshed entry, and separate calls load units, terms and similarities. AnalyzeRequirementsAsync
 * comes first, because it sets the configuration that glossary lookups read and builds the
 * analyzed list that term assignment walks. SetRequirementTerms depends on ExtractTermsAsync
 * having filled Terms.
 */
using log4net;
using BrataTo.Analysis;
using BrataTo.Analysis.Quality;
using BrataTo.Analysis.Similarity;
using BrataTo.Analysis.Terms;
using BrataTo.Analysis.Units;
using BrataTo.Common.Analysis.SimilarityAnalysis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace BrataTo.Common.Analysis
{
	public class AnalysisResultManager
	{
        private readonly SimilarityAnalysis.RequirementsSimilarityCalculator _requirementsSimilarityCalculator;
        private readonly QwlService _qwlService;

        private static readonly ILog _logger = LogManager.GetLogger(typeof(AnalysisResultManager));
		private static readonly JsonSerializerOptions SERIALIZER_OPTIONS = new JsonSerializerOptions()
		{
			PropertyNamingPolicy = JsonNamingPolicy.CamelCase
		};
		/// <summary>
		/// Minimum trimmed text length; at least one requirement must reach it, or the similarity
		/// calculation is refused.
		/// </summary>
		private const int MIN_CHARACTERS_FOR_SIMILARITY_ANALYSIS = 3;

        public AnalysisResults AnalysisResults { get; set; } = new AnalysisResults();

		/// <summary>
		/// A null service throws at once; the same service backs both quality analysis and the
		/// similarity calculator.
		/// </summary>
		public AnalysisResultManager(QwlService qwlService)
        {
            _qwlService = qwlService ?? throw new ArgumentNullException(nameof(qwlService));
            _requirementsSimilarityCalculator = new SimilarityAnalysis.RequirementsSimilarityCalculator(qwlService);
		}

        
        public async Task AnalyzeRequirementsAsync(IReadOnlyList<Requirement> requirements, BrataToConfiguration configuration, CancellationToken cancellationToken)
        {
            // ToDictionary throws on duplicate OfficeId values, so each requirement must carry a
            // distinct one.
            AnalysisResults.Requirements = requirements.ToDictionary(r => r.OfficeId);
            AnalysisResults.AnalysisConfig = configuration;

            QualityAnalysisResult newResult = await _qwlService.QualityAnalysisAsync(cancellationToken);

            AnalysisResults.OverallScore = newResult.Summary.OverallScore;
            AnalysisResults.OverallScoreDisplay = newResult.Summary.OverallScoreDisplay;
            AnalysisResults.OverallScoreBinIndex = newResult.Summary.OverallScoreBinIndex;
            AnalysisResults.ScoreBins = newResult.Summary.ScoreBins;
            AnalysisResults.ProblemSummary = newResult.Summary.ProblemSummary;
            AnalysisResults.WarningSummary = newResult.Summary.WarningSummary;
            AnalysisResults.WarningCount = newResult.Summary.WarningCount;
            AnalysisResults.AlertCount = newResult.Summary.AlertCount;

            // Create a set of remaining requirement ids.
            // Any ids left in this after the next loop will be deleted.
            var ids = new HashSet<string>(AnalysisResults.AnalyzedRequirements.Select(a => a.Requirement.OfficeId));

            // for each new requirement result, append it to the list.
            // if they already exists, assign them (keeping the same object).
            foreach(AnalyzedRequirement a in newResult.Requirements.Values)
            {
                // Glossary metadata is read from the configuration assigned above, so that
                // assignment must come before this loop.
                AddGlossaryMeta(a);

                string id = a.Requirement.OfficeId;
                AnalyzedRequirement existing = AnalysisResults.AnalyzedRequirements.FirstOrDefault(r => r.Requirement.OfficeId == id);

                if (existing != null)
                {
                    // if requirement already exists, simply assign
                    existing.AssignSerialized(a);
                    // Only ids matched here leave the pending-deletion set; newly added results
                    // were never in it, so the cleanup loop leaves them alone.
                    ids.Remove(id);
                }
                else
                {
                    // otherwise make a new one
                    AnalysisResults.AnalyzedRequirements.Add(a);
                }
            }

            // Delete requirements that weren't found in the new result
            for (int i = AnalysisResults.AnalyzedRequirements.Count - 1; i >= 0; i--)
            {
                // Walking backwards lets RemoveAt run without shifting entries still to be
                // visited; for example, removing index 2 of 4 leaves indices 0 and 1 unchanged.
                AnalyzedRequirement a = AnalysisResults.AnalyzedRequirements[i];
                string id = a.Requirement.OfficeId;

                if (ids.Contains(id))
                {
                    // Clear out requirement so it doesn't try to update
                    a.Requirement = null;
                    AnalysisResults.AnalyzedRequirements.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Fills each glossary term's phrase and definition by matching its Guid against the
        /// entries in the configuration's data.resourceList; when no entry matches, both become
        /// null.
        /// </summary>
        private void AddGlossaryMeta(AnalyzedRequirement requirementResult)
        {
            var glosary = AnalysisResults.AnalysisConfig.ConfigData["data"]["resourceList"];
            foreach (GlossaryTerm glossaryTerm in requirementResult.GlossaryTerms)
            {
                var gid = glossaryTerm.Id;
                var termMeta = glosary.AsArray()?.FirstOrDefault(r => r != null && r["id"]?.GetValue<Guid>() == gid);
                glossaryTerm.Term = termMeta?["phrase"]?.GetValue<string>();
                glossaryTerm.Definition = termMeta?["definition"]?.GetValue<string>();
            }
        }
        /// <summary>
        /// Updates a single requirement analysis after content changes (e.g. while extending).
        /// </summary>
        public async Task UpdateAnalyzeResultAsync(string officeId)
        {
            // The whole document is re-analyzed without cancellation, so every summary figure is
            // refreshed even though only one entry is replaced below.
            QualityAnalysisResult newResult = await _qwlService.QualityAnalysisAsync(CancellationToken.None);

            AnalysisResults.OverallScore = newResult.Summary.OverallScore;
            AnalysisResults.OverallScoreBinIndex = newResult.Summary.OverallScoreBinIndex;
            AnalysisResults.ScoreBins = newResult.Summary.ScoreBins;
            AnalysisResults.ProblemSummary = newResult.Summary.ProblemSummary;
            AnalysisResults.WarningSummary = newResult.Summary.WarningSummary;
            AnalysisResults.OverallScoreDisplay = newResult.Summary.OverallScoreDisplay;
            AnalysisResults.WarningCount = newResult.Summary.WarningCount;
            AnalysisResults.AlertCount = newResult.Summary.AlertCount;

            var arCount = AnalysisResults.AnalyzedRequirements.Count;
            for (int i = 0; i < arCount; i++)
            {
                AnalyzedRequirement r = AnalysisResults.AnalyzedRequirements[i];

                if (officeId == r.Requirement.OfficeId)
                {
                    // First throws if the fresh result has no entry for this id; if the list holds
                    // no such id, nothing is replaced and only the summary changes.
                    AnalyzedRequirement updated = newResult.Requirements.Values.First(x => x.Requirement.OfficeId == officeId);
                    AddGlossaryMeta(updated);

                    updated.IsExpanded = r.IsExpanded;
                    // The new entry keeps the old expansion state, and it counts as selected if
                    // the old requirement, its template result or any of its problems was
                    // selected.
                    updated.IsSelected = r.IsSelected || (r.TemplateAnalysisResult?.IsSelected ?? false) || r.Problems.Any(x => x.IsSelected);

                    // Replacing the entry at the same index keeps the list order.
                    AnalysisResults.AnalyzedRequirements.RemoveAt(i);
                    AnalysisResults.AnalyzedRequirements.Insert(i, updated);
                    break;
                }
            }
        }

        /// <summary>
        /// Replaces the found units with the service's current result; earlier units are discarded.
        /// </summary>
        public async Task ExtractUnitsAsync(CancellationToken cancellationToken)
        {
            List<FoundUnit> foundUnits = await _qwlService.UnitAnalysisAsync();
            AnalysisResults.FoundUnits = foundUnits;
        }

        /// <summary>
        /// Replaces the term list; SetRequirementTerms reads it afterwards.
        /// </summary>
        public async Task ExtractTermsAsync(CancellationToken cancellationToken)
        {
            List<Term> terms = await _qwlService.TermAnalysisAsync();
            AnalysisResults.Terms = terms;
        }

        /// <summary>
        /// Rebuilds every requirement's TermList from scratch, so terms from earlier runs never
        /// linger.
        /// </summary>
        public void SetRequirementTerms()
        {
            foreach (AnalyzedRequirement requirement in AnalysisResults.AnalyzedRequirements)
            {
                requirement.TermList = new List<Term>();
            }

            foreach (Term term in AnalysisResults.Terms)
            {
                foreach (var entry in term.PhraseInstancesPerRequirement)
                {
                    // A term is added to each requirement whose OfficeId equals, under ordinal
                    // comparison, a key of the term's per-requirement phrase map, so a term found
                    // in three requirements lands in three lists.
                    foreach (AnalyzedRequirement requirement in AnalysisResults.AnalyzedRequirements.Where(r => string.Equals(r.Requirement.OfficeId, entry.Key, StringComparison.Ordinal)))
                    {
                        requirement.TermList.Add(term);
                    }
                }
            }
        }

        /// <summary>
        /// The validity check either returns true or throws RequirementsTooShortException, so on
        /// too-short input the exception propagates and the previous similarities stay in place.
        /// </summary>
        public async Task CalculateSimilaritiesAsync(IReadOnlyList<Requirement> requirements, BrataToConfiguration configuration, CancellationToken cancellationToken)
        {
            if (ValidRequirementsForAnalysis(requirements))
            {
                AnalysisResults.RequirementsSimilairities = await _requirementsSimilarityCalculator.CalculateSimilarity(requirements, configuration, cancellationToken);
            }
        }

        public void ClearSimilarities()
        {
            AnalysisResults.RequirementsSimilairities = new Dictionary<string, List<RequirementsPairSimilarity>>();
        }
        /// <summary>
        /// Whitespace is trimmed first: with texts "ab " and " x" the lengths are 2 and 1, both
        /// under 3, so the check throws.
        /// </summary>
        private static bool ValidRequirementsForAnalysis(IReadOnlyList<Requirement> requirements)
        {
            if (!requirements.Any(requirement => requirement.FullText.Trim().Length >= MIN_CHARACTERS_FOR_SIMILARITY_ANALYSIS))
            {
                throw new RequirementsTooShortException($"No requirements with at least {MIN_CHARACTERS_FOR_SIMILARITY_ANALYSIS} characters");
            }
            return true;
        }
    }
}
