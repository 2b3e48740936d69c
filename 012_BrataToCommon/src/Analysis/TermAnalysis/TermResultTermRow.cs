/*
 * Represents one term in the consistency list, deriving its requirement rows and the similar terms
 * that meet a minimum score on demand. Both results are cached. Changing MinimumSimilarityScore
 * discards the similar-term cache. The next read of SimilarTermRows or MaximumSimilarityScore then
 * rebuilds the list and the maximum together.
 */
using log4net;
using BrataTo.Analysis;
using BrataTo.Analysis.Terms;
using System.Collections.Generic;
using System.Linq;

namespace BrataTo.Common.Analysis.TermAnalysis
{
    public class TermResultTermRow
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TermResultTermRow));

        private Dictionary<string, Term> _allTerms { get; }
        private Dictionary<string, AnalyzedRequirement> _requirements { get; }

        List<TermResultRequirementRow> requirementRows;

        /// <summary>
        /// Built once on first read. Requirement ids missing from the requirements dictionary are
        /// logged and skipped, so the count may fall below the number of entries in
        /// PhraseInstancesPerRequirement.
        /// </summary>
        public List<TermResultRequirementRow> RequirementRows
        {
            get
            {
                if (requirementRows == null)
                {
                    requirementRows = new List<TermResultRequirementRow>();
                    foreach (var i in Term.PhraseInstancesPerRequirement)
                    {
                        try
                        {
                            RequirementRows.Add(new TermResultRequirementRow(i.Key, i.Value, _requirements[i.Key])
                            );
                        }
                        catch(KeyNotFoundException ex)
                        {
                            _logger.Error(ex.Message);
                        }                        
                    }
                }
                return requirementRows;
            }
        }

        Term Term { get; set; }

        public List<TermResultSimilarTermRow> SimilarTermRows
        {
            get
            {
                if (similarTermRows == null)
                {
                    CacheSimilarTermRowsAndCalculateMaximumSimilarityScore();
                }
                return similarTermRows;
            }
        }

        /// <summary>
        /// Keeps the similar terms scoring at or above the threshold and tracks the largest kept
        /// score. With threshold 0.7 and scores 0.65, 0.8 and 0.72, two rows are kept and the
        /// maximum is 0.8. If none pass, the maximum stays 0, and a null SimilarTerms counts as
        /// empty.
        /// </summary>
        void CacheSimilarTermRowsAndCalculateMaximumSimilarityScore()
        {
            similarTermRows = new List<TermResultSimilarTermRow>();
            maximumSimilarityScore = 0;
            foreach (var similarTerm in Term.SimilarTerms ?? Enumerable.Empty<SimilarTerm>())
            {
                if (similarTerm.SimilarityScore >= MinimumSimilarityScore)
                {
                    similarTermRows.Add(new TermResultSimilarTermRow(similarTerm, _allTerms, _requirements));
                    if (similarTerm.SimilarityScore > maximumSimilarityScore)
                    {
                        maximumSimilarityScore = similarTerm.SimilarityScore;
                    }
                }
            }
        }

        /// <summary>
        /// A null list marks both cached values stale; the maximum field keeps its old value until
        /// the next rebuild.
        /// </summary>
        void InvalidateCache()
        {
            similarTermRows = null;
        }

        List<TermResultSimilarTermRow> similarTermRows;
        double _minimumSimilarityScore;
        double maximumSimilarityScore;

        public string Lemma => Term.Lemma;
        public double MinimumSimilarityScore
        {
            get => _minimumSimilarityScore;
            set
            {
                _minimumSimilarityScore = value;
                InvalidateCache();
            }
        }

        public double MaximumSimilarityScore
        {
            get
            {
                // Checks the list rather than the maximum, because the two are only computed
                // together.
                if(similarTermRows == null)
                {
                    CacheSimilarTermRowsAndCalculateMaximumSimilarityScore();
                }
                return maximumSimilarityScore;
            }
        }

        public TermResultTermRow(Term term, Dictionary<string, Term> allTerms, double minimumSimilarityScore, Dictionary<string, AnalyzedRequirement> requirements)
        {
            Term = term;
            _allTerms = allTerms;
            _requirements = requirements;
            // Writes the field directly, bypassing the setter, since no cache exists yet to
            // invalidate.
            _minimumSimilarityScore = minimumSimilarityScore;
        }
    }
}
