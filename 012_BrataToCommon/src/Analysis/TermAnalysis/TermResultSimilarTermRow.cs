/*
 * Wraps one similar term for display, looking up its full Term by lemma and building its
 * requirement rows lazily on first use.
 */
using BrataTo.Analysis;
using BrataTo.Analysis.Terms;
using System.Collections.Generic;

namespace BrataTo.Common.Analysis.TermAnalysis
{
    public class TermResultSimilarTermRow
    {
        List<TermResultRequirementRow> requirementRows;

        /// <summary>
        /// Built on first read and then cached. Every requirement id must exist in the requirements
        /// dictionary, as a missing one throws KeyNotFoundException from the indexer.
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
                        RequirementRows.Add(new TermResultRequirementRow(i.Key, i.Value, _requirements[i.Key])
                        );
                    }
                }
                return requirementRows;
            }          
        }
        /// <summary>
        /// Read directly from the term's dictionary, so it is available without building
        /// RequirementRows.
        /// </summary>
        public int NumberOfRequirements => Term.PhraseInstancesPerRequirement.Count;

        Term Term { get; set; }
        public double SimilarityScore { get; set; }
        public string Lemma { get; set; }

        Dictionary<string, AnalyzedRequirement> _requirements { get; }

        public TermResultSimilarTermRow(SimilarTerm similarTerm, Dictionary<string, Term> allTerms, Dictionary<string, AnalyzedRequirement> requirements)
        {
            Lemma = similarTerm.Lemma;
            SimilarityScore = similarTerm.SimilarityScore;
            // Throws KeyNotFoundException if allTerms lacks this similar term's lemma.
            Term = allTerms[Lemma];
            _requirements = requirements;
        }

        public static readonly int Color = 0xE8D4FA;
    }
}
