using BrataTo.Analysis;
using System.Windows;

namespace BrataTo.Common.Analysis.QualityAnalysis
{
    /// <summary>
    /// A requirement of the quality list was selected or asked to be removed.
    /// </summary>
    public class AnalyzedRequirementEventArgs : RoutedEventArgs
    {
        public AnalyzedRequirementEventArgs(AnalyzedRequirement analyzedRequirement)
        {
            AnalyzedRequirement = analyzedRequirement;
        }

        public AnalyzedRequirement AnalyzedRequirement { get; }
    }
}
