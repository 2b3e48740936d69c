/*
 * Event data listing document requirements, plus a flag that defaults to false and marks an undo
 * or redo.
 */
using System;
using System.Collections.Generic;

using BrataTo.Common.Model;

namespace BrataTo.Common.Events
{
    public sealed class DocumentRequirementEventArgs : EventArgs
    {
        public IReadOnlyList<DocumentRequirement> DocumentRequirements { get; }
        public bool IsUndoRedo { get; }

        public DocumentRequirementEventArgs(IEnumerable<DocumentRequirement> docRequirement, bool isUndoRedo = false)
        {
            // The sequence is copied into a new list, so later changes to the caller's collection
            // do not show here; a null sequence makes the List constructor throw.
            DocumentRequirements = new List<DocumentRequirement>(docRequirement);
            IsUndoRedo = isUndoRedo;
        }
    }
}
