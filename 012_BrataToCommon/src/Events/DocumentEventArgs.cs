/*
 * Event data naming a document by its ID, with an optional window object that defaults to null.
 */
using System;
using System.Diagnostics;


namespace BrataTo.Common.Events
{
    [DebuggerDisplay("ID: [{DocId}]")]
    public sealed class DocumentEventArgs : EventArgs
    {
        public string DocId { get; }
        public object Window { get; }

        public DocumentEventArgs(string docId, object window = null)
        {
            // A null ID throws ArgumentNullException, but an empty string is accepted.
            DocId = docId ?? throw new ArgumentNullException(nameof(docId));
            Window = window;
        }
    }
}
