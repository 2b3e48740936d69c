/*
 * Event data carrying one AnalyzedRequirement for a list update; the constructor stores it
 * unchecked, so null is kept.
 */
using System;
using BrataTo.Analysis;


namespace BrataTo.Common.Events
{
    public class AnalysisListUpdatedEventArgs : EventArgs
    {
        public AnalyzedRequirement AnalyzedRequirement { get; }

        public AnalysisListUpdatedEventArgs(AnalyzedRequirement analyzedRequirement)
        {
            AnalyzedRequirement = analyzedRequirement;
        }
    }
}
