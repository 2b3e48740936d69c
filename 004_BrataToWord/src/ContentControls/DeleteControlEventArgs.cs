using System;
using System.Collections.Generic;

namespace BrataTo.Word.ContentControls
{
    /// <summary>
    /// IDs of content controls that left the document, and why.
    /// </summary>
    internal sealed class DeleteControlEventArgs : EventArgs
    {
        public DeleteControlEventArgs(List<string> ids, DeleteEventReason reason)
        {
            Ids = ids ?? throw new ArgumentNullException(nameof(ids));
            Reason = reason;
        }

        public IReadOnlyList<string> Ids { get; }

        public DeleteEventReason Reason { get; }
    }
}
