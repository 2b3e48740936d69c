/*
 * Event data carrying a single selection string, stored as given with null allowed.
 */
using System;

namespace BrataTo.Common.Events
{
    public sealed class SelectionEventArgs : EventArgs
    {
        public string SelectionValue { get; }

        public SelectionEventArgs(string selectionValue)
        {
            SelectionValue = selectionValue;
        }
    }
}
