/*
 * Derives start-of-paragraph substrings that tell the user-selected requirement paragraphs apart.
 * The paragraphs are prepared by NumericPreparer and deduplicated into a set. GetUniqueSubstrings
 * grows a prefix length from 3 and collects prefixes that single out paragraphs, and
 * FinalizeSubstrings shortens each result by one character. The bulk preparation also refreshes
 * NumericPreparer's shared positions, which later StartsWithRule matching relies on.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace BrataTo.Word.RequirementMarking.Finder
{
    internal static class StartsWithSubstringFinder
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(StartsWithSubstringFinder));

        public static List<string> FindSubstrings(IEnumerable<string> requirementParagraphs)
        {
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                // Paragraphs whose prepared text is identical collapse into one entry here.
                HashSet<string> allUserSelected = new HashSet<string>(NumericPreparer.PrepareText(requirementParagraphs));
                var uniqueSubstrings = GetUniqueSubstrings(allUserSelected);
                return FinalizeSubstrings(uniqueSubstrings, requirementParagraphs);
            }
            finally
            {
                sw.Stop();
                _logger.DebugFormat("GetSubstrings took {0} ms", sw.Elapsed.TotalMilliseconds);
            }
        }

        private static HashSet<string> GetUniqueSubstrings(HashSet<string> allUserSelected)
        {
            HashSet<string> shortestUniqueSubstrings = new HashSet<string>();
            HashSet<string> currentSubstrings = new HashSet<string>();

            // If paragraph is alone
            if (allUserSelected.Count == 1)
            {
                // A lone paragraph yields its whole prepared text; an empty set skips the loop
                // below and yields an empty set.
                currentSubstrings.Add(allUserSelected.ElementAt(0));
                return currentSubstrings;
            }

            int substringLength = 3;
            // The loop ends because every round raises the length and drops paragraphs shorter
            // than it, so eventually all entries are removed.
            while (allUserSelected.Count > 0)
            {
                _logger.DebugFormat("Looping through all user-selected paragraphs to find unique substrings of length {0}. (shortestUniqueSubstrings.Count = {1})", substringLength, shortestUniqueSubstrings.Count);
                // Number of distinct prefixes from the previous round; it is 0 in the first round,
                // which disables the decreasing-match branch there.
                int prevSubstringsCount = currentSubstrings.Count;

                currentSubstrings = new HashSet<string>();
                foreach (string para in allUserSelected.ToList())
                {
                    if (para.Length < substringLength)
                    {
                        allUserSelected.Remove(para);
                    }
                    else
                    {
                        string substringInProgress = para.Substring(0, substringLength);
                        if (currentSubstrings.Add(substringInProgress))
                        {
                            _logger.DebugFormat("Added substring '{0}' to currentSubstrings hashset.", substringInProgress);
                        }
                    }
                }
                _logger.DebugFormat("Looping through all currentSubstrings (count = {0}) to find smallest unique.", currentSubstrings.Count);
                foreach (string s in currentSubstrings)
                {
                    int matchCount = 0;
                    string matchingPara = null;
                    foreach (string para in allUserSelected)
                    {
                        _logger.DebugFormat("Checking if '{0}' starts with '{1}'...", para, s);
                        if (para.StartsWith(s, StringComparison.Ordinal))
                        {
                            matchCount++;
                            matchingPara = para;
                            _logger.Debug("Match!");
                        }
                    }

                    // A prefix matching exactly one remaining paragraph is recorded and that
                    // paragraph leaves the set. For example, "ABCD", "ABCE" and "XYZ" give "XYZ"
                    // at length 3 and "ABCD" and "ABCE" at length 4.
                    if (matchCount == 1)
                    {
                        allUserSelected.Remove(matchingPara);
                        _logger.DebugFormat("This is the only match, so adding '{0}' to shortestUniqueSubstrings.", s);
                        shortestUniqueSubstrings.Add(s);
                    }
                    else if (prevSubstringsCount > 0 && prevSubstringsCount < currentSubstrings.Count)
                    {
                        // When the prefix count grew since the last round, a still-shared prefix
                        // is kept if another prefix shares its first length-1 characters. For
                        // example, four paragraphs that split from "ABC" into "ABCD" and "ABCE" at
                        // length 4 keep both prefixes, although each matches two paragraphs.
                        foreach (string anotherSubstring in currentSubstrings)
                        {
                            if (s != anotherSubstring && s.Length >= substringLength - 1 && anotherSubstring.StartsWith(s.Substring(0, substringLength - 1)))
                            {
                                _logger.DebugFormat("This is the decreasing match, so adding '{0}' to shortestUniqueSubstrings.", s);
                                shortestUniqueSubstrings.Add(s);
                            }
                        }
                    }
                }

                substringLength++;
            }

            return shortestUniqueSubstrings;
        }

        private static List<string> FinalizeSubstrings(HashSet<string> uniqueSubstrings, IEnumerable<string> requirementParagraphs)
        {
            HashSet<string> finalizedSubstrings = new HashSet<string>();

            foreach (var substring in uniqueSubstrings)
            {
                // Drops the last character, e.g. "ABCD" becomes "ABC", while a one-character or
                // empty substring is kept as is. Whitespace-only results are discarded, and
                // duplicates merge in the set.
                int lastCharIndex = Math.Max(substring.Length - 1, 0);
                string substringMinusLastChar = substring.Substring(0, lastCharIndex);
                var substringMinusLastCharParaCount = requirementParagraphs.Any(pgph => pgph.StartsWith(substringMinusLastChar, StringComparison.Ordinal));

                string substringToKeep = (lastCharIndex == 0) ? substring : substringMinusLastChar;
                if (!string.IsNullOrWhiteSpace(substringToKeep))
                {
                    finalizedSubstrings.Add(substringToKeep);
                }
            }
            return finalizedSubstrings.ToList();
        }
    }
}
