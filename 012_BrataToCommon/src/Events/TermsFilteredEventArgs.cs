/*
 * Event data carrying a count of filtered terms, with no range check.
 */
using System;

namespace BrataTo.Common.Events
{
    public sealed class TermsFilteredEventArgs : EventArgs
    {
        public int Count { get; }

        public TermsFilteredEventArgs(int count)
        {
            Count = count;
        }
    }
}
