using BrataTo.Analysis.Quality;
using System.Windows;

namespace BrataTo.Common.Analysis.QualityAnalysis
{
    /// <summary>
    /// A problem of one requirement was selected in the quality list.
    /// </summary>
    public class ProblemSelectedEventArgs : RoutedEventArgs
    {
        public ProblemSelectedEventArgs(string requirementId, Problem problem)
        {
            RequirementId = requirementId;
            Problem = problem;
        }

        public string RequirementId { get; }

        public Problem Problem { get; }
    }
}
