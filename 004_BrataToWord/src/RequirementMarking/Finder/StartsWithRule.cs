/*
 * Matches paragraphs whose prepared text begins with a prepared prefix, comparing ordinally after
 * both sides pass through NumericPreparer.
 */
using log4net;
using BrataTo.Common.Extensions;
using System;

namespace BrataTo.Word.RequirementMarking.Finder
{
    internal class StartsWithRule
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(StartsWithRule));

        public string PreparedStartsWithSubstring { get; }
        public StartsWithRule(string prefix)
        {
            // Only the rule prefix is trimmed; StartsWith prepares candidate text untrimmed, so
            // leading spaces in a paragraph prevent a match.
            PreparedStartsWithSubstring = NumericPreparer.PreparePrefix(prefix.Trim());
        }

        public bool AppliesTo(string requirementText)
        {
            var output = StartsWith(requirementText);
            string applies = output ? "applies" : "DOES NOT apply";
            _logger.Debug("StartsWith substring '" + PreparedStartsWithSubstring + "' " + applies + " to candidate paragraph '" + requirementText + "'.");
            return output;
        }

        private bool StartsWith(string requirementText)
        {
            return NumericPreparer.PrepareText(requirementText).StartsWith(PreparedStartsWithSubstring, StringComparison.Ordinal);
        }

        public override string ToString()
        {
            return typeof(StartsWithRule).ToString() + ":" + PreparedStartsWithSubstring;
        }

        /// <summary>
        /// A rule subsumes another when its prepared prefix starts the other's, e.g. "REQ" subsumes
        /// "REQ-#"; null gives false.
        /// </summary>
        public bool Subsumes(StartsWithRule anotherRule)
        {
            if (anotherRule == null) return false;
            return anotherRule.PreparedStartsWithSubstring.StartsWith(PreparedStartsWithSubstring, StringComparison.Ordinal);
        }
    }
}
