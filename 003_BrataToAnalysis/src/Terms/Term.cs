/*
 * A term, identified by its lemma, with the phrase occurrences where it appears and its similar
 * terms. The constructor also groups those occurrences by requirement id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace BrataTo.Analysis.Terms
{
    [DebuggerDisplay("Lemma={Lemma}")]
    public class Term
    {
        public string Lemma { get; set; }
        public IList<PhraseInstance> PhraseInstances { get; set; }
        public IList<SimilarTerm> SimilarTerms { get; set; }
        public IDictionary<string, List<PhraseInstance>> PhraseInstancesPerRequirement { get; set; }
        

        /// <summary>
        /// System.Text.Json calls this constructor when deserializing, so the grouping by
        /// requirement is rebuilt from PhraseInstances and is never read from the JSON.
        /// </summary>
        [JsonConstructor]
        public Term(string lemma, IList<PhraseInstance> phraseInstances, IList<SimilarTerm> similarTerms)
        {
            // A null lemma throws here. A lemma made only of whitespace leaves Lemma null.
            var lemmaTrimmed = lemma.Trim();
            if (lemmaTrimmed.Length > 0)
                Lemma = lemmaTrimmed;
            PhraseInstances = phraseInstances;

            Dictionary<string, List<PhraseInstance>> req2phrases = new();
            // For occurrences p1(R1), p2(R2), p3(R1), the result is {R1: [p1, p3], R2: [p2]}, and
            // each list keeps the input order. A null list throws.
            foreach (var phrase in PhraseInstances)
            {
                if (req2phrases.ContainsKey(phrase.RequirementId))
                {
                    req2phrases[phrase.RequirementId].Add(phrase);
                }
                else
                {
                    req2phrases.Add(phrase.RequirementId, new() { phrase });
                }
            }
            PhraseInstancesPerRequirement = req2phrases;
            
            
            SimilarTerms = similarTerms;
        }

    }
}
