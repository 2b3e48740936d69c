/*
 * Event data listing requirement IDs, plus a flag that defaults to false and marks an undo or
 * redo.
 */
using System;
using System.Collections.Generic;


namespace BrataTo.Common.Events
{
    public sealed class RequirementEventArgs : EventArgs
    {
        public IReadOnlyList<string> Ids { get; }
        public bool IsUndoRedo { get; }

        public RequirementEventArgs(IReadOnlyList<string> ids, bool isUndoRedo = false)
        {
            if (ids == null) { throw new ArgumentNullException(nameof(ids)); }
            // The copy taken after the null check keeps later changes to the caller's list out of
            // this event.
            Ids = new List<string>(ids);
            IsUndoRedo = isUndoRedo;
        }
    }
}
