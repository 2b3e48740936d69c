/*
 * Sealed event data holding one AnalyzedRequirement that is set once in the constructor; null is
 * accepted without a check.
 */
using System;

using BrataTo.Analysis;


namespace BrataTo.Common.Events
{
    public sealed class AnalysisResultsMutatedEventArgs : EventArgs
    {
        public AnalyzedRequirement AnalyzedRequirement { get; }

        public AnalysisResultsMutatedEventArgs(AnalyzedRequirement analyzedRequirement)
        {
            AnalyzedRequirement = analyzedRequirement;
        }
    }
}
