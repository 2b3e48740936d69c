/*
 * Judges whether a paragraph is likely a requirement, using starts-with rules learned from
 * paragraphs the user already marked. The constructor adds marked paragraphs to a basis list one
 * at a time, rebuilding the rules after each, then drops rules subsumed by others. IsARequirement
 * answers LikelyYes for basis paragraphs and otherwise checks text length and the rules.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Office.Interop.Word;
using log4net;

namespace BrataTo.Word.RequirementMarking.Finder
{
    internal class RequirementMatcher
    {
        private const double LIKELY_YES_THRESHOLD = 0.9;

        private const double LIKELY_NO_THRESHOLD = 0.00;

        private readonly List<StartsWithRule> _rules = new();
        

        private readonly List<CandidateParagraph> _basisRequirementParagraphs = new();

        /// <summary>
        /// At least one marked paragraph is needed, because index 0 of the copy is read unguarded.
        /// With exactly one, the loop never runs and _rules stays empty.
        /// </summary>
        public RequirementMatcher(IReadOnlyList<CandidateParagraph> markedParagraphs)
        {
            // Does not iteratively prune the candidate paragraphs that no longer apply to the newly created rules.
            // Keep this in mind when considering that the markedParagraphs may contain irrelevant outliers especially early on in the sequence.

            var markedParagraphsCopy = new List<CandidateParagraph>(markedParagraphs ?? throw new ArgumentNullException(nameof(markedParagraphs)));
            
            // consume first marked paragraph to set a bias of yes
            _basisRequirementParagraphs.Add(markedParagraphsCopy[0]);
            markedParagraphsCopy.RemoveAt(0);
            
            // Add rule for the remaining marked requirements
            while (markedParagraphsCopy.Count > 0)
            {
                _basisRequirementParagraphs.Add(markedParagraphsCopy[0]);
                markedParagraphsCopy.RemoveAt(0);

                // Each pass rebuilds the rules from every basis paragraph, so the final set
                // reflects all paragraphs that survived.
                _rules.Clear();
                AddStartsWithRules();

                // Rule out marked paragraphs that are likely not requirements.
                int i = 0;
                // The text-only check answers LikelyNo just for null, empty or
                // under-five-character text, so only those are dropped; i advances only when
                // nothing was removed.
                while (i < markedParagraphsCopy.Count)
                    if (CalculateRequirementMatchProbability(markedParagraphsCopy[i].Text) is
                        RequirementMatchProbability.LikelyNo)
                        markedParagraphsCopy.RemoveAt(i);
                    else i++;
            }

            PruneExtraRules();
        }

        /// <summary>
        /// Each rule removes every other rule it subsumes. Example: with rules [A, B, C], i = 2 and
        /// C subsumes A at j = 0. A is removed, i becomes 1 so it still points at C, and j becomes
        /// -1 so the new index 0 (B) is checked next.
        /// </summary>
        private void PruneExtraRules()
        {
            // Prune intermediate rules
            for (int i = 0; i < _rules.Count; i++)
            {
                var rule = _rules[i];
                for (int j = 0; j < _rules.Count; j++)
                {
                    if (i == j) continue;
                    var other = _rules[j];
                    if (rule.Subsumes(other))
                    {
                        _rules.RemoveAt(j);
                        if (j < i) i--;
                        j--;
                    }
                }
            }
        }

        private void AddStartsWithRules()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            // One StartsWithRule per substring the finder returns for all basis texts.
            foreach (var substring in 
                StartsWithSubstringFinder.FindSubstrings(_basisRequirementParagraphs.Select(p => p.Text)))
            {
                var rule = new StartsWithRule(substring);
                _rules.Add(rule);
            }
            stopwatch.Stop();
            _logger.DebugFormat("AddDocumentRules took {0} ms", stopwatch.Elapsed.TotalMilliseconds);
        }

        /// <summary>
        /// Basis paragraphs short-circuit to LikelyYes through the list's equality check, even if
        /// no rule matches them.
        /// </summary>
        public RequirementMatchProbability IsARequirement(CandidateParagraph candidateParagraph)
        {
            // Fast track if the paragraph was marked.
            if (_basisRequirementParagraphs.Contains(candidateParagraph)) 
                return RequirementMatchProbability.LikelyYes;

            return CalculateRequirementMatchProbability(candidateParagraph.Text);
        }

        private RequirementMatchProbability CalculateRequirementMatchProbability(string candidateParagraphText)
        {
            // Example: "Req" has length 3 and gets LikelyNo before any rule is tried. Longer text
            // is LikelyYes at the first rule that applies, otherwise NotSure.
            if (string.IsNullOrEmpty(candidateParagraphText)) return RequirementMatchProbability.LikelyNo;
            if (candidateParagraphText.Length < 5) return RequirementMatchProbability.LikelyNo;

            foreach (var rule in _rules)
            {
                if (rule.AppliesTo(candidateParagraphText))
                {
                    return RequirementMatchProbability.LikelyYes;
                }
            }
            return RequirementMatchProbability.NotSure;
        }

        private static readonly ILog _logger = LogManager.GetLogger(typeof(RequirementMatcher));
    }
}
