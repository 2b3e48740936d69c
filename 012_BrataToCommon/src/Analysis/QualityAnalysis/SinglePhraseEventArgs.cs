using BrataTo.Analysis;
using System.Windows;

namespace BrataTo.Common.Analysis.QualityAnalysis
{
    /// <summary>
    /// One phrase of a requirement (an EARS part or a glossary term) was selected; a null Span
    /// means there is nothing to highlight.
    /// </summary>
    public class SinglePhraseEventArgs : RoutedEventArgs
    {
        public SinglePhraseEventArgs(string requirementId, Span span)
        {
            RequirementId = requirementId;
            Span = span;
        }

        public string RequirementId { get; }

        public Span Span { get; }
    }
}
