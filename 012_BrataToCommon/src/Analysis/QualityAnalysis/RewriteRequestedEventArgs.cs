/*
 * Defines WPF routed-event arguments and a matching handler signature for a rewrite request,
 * passing along the analyzed requirement the user asked to rewrite.
 */
using BrataTo.Analysis;
using System.Windows;

namespace BrataTo.Common.Analysis.QualityAnalysis
{
    /// <summary>
    /// Carries the requirement a user asked to have rewritten.
    /// </summary>
    public class RewriteRequestedEventArgs : RoutedEventArgs
    {
        public RewriteRequestedEventArgs(RoutedEvent routedEvent, AnalyzedRequirement analyzedRequirement) : base(routedEvent)
        {
            // The requirement is stored once and the property is get-only, so every handler on the
            // route reads the same requirement.
            AnalyzedRequirement = analyzedRequirement;
        }

        public AnalyzedRequirement AnalyzedRequirement { get; }
    }


    public delegate void RewriteRequestedEventHandler(
        object sender,
        RewriteRequestedEventArgs e);
}
