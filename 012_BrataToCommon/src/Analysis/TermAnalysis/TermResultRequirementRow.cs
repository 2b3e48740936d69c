/*
 * Holds one requirement in which a term appears, the phrase instances found there, and a display
 * summary computed once at construction.
 */
using BrataTo.Analysis;
using BrataTo.Analysis.Terms;
using BrataTo.Common.Utils;
using BrataTo.Controls;
using System.Collections.Generic;
using System.Drawing;

namespace BrataTo.Common.Analysis.TermAnalysis
{
    public sealed class TermResultRequirementRow
    {
        public string RequirementId { get; set; }

        public string Summary { get; }
        public AnalyzedRequirement AnalyzedRequirement { get; set; }

        public IReadOnlyList<PhraseInstance> PhraseInstances { get; set; }

        public TermResultRequirementRow(string requirementId, IReadOnlyList<PhraseInstance> phraseInstances, AnalyzedRequirement analyzedRequirement)
        {
            PhraseInstances = phraseInstances;
            RequirementId = requirementId;

            // Computed only here, so later changes to AnalyzedRequirement do not refresh it;
            // analyzedRequirement must not be null.
            Summary = ResultTextProcessor.GetRequirementNodeDisplayText(analyzedRequirement.Requirement);
            AnalyzedRequirement = analyzedRequirement;
        }

        /// <summary>
        /// One highlight colour shared by all requirement rows.
        /// </summary>
        public static readonly Color Color = ColorUtils.TERM_HIGHLIGHT;
    }
}
