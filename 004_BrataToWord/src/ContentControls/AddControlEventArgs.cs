/*
 * Carries the rich-text content controls that entered the document together with the reason they
 * were added. The constructor rejects a null list, and the list is exposed read-only.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Tools.Word;

namespace BrataTo.Word.ContentControls
{
    /// <summary>
    /// Content controls that came into the document, and why.
    /// </summary>
    internal sealed class AddControlEventArgs : EventArgs
    {
        public AddControlEventArgs(List<RichTextContentControl> controls, AddEventReason reason)
        {
            Controls = controls ?? throw new ArgumentNullException(nameof(controls));
            Reason = reason;
        }

        public IReadOnlyList<RichTextContentControl> Controls { get; }

        public AddEventReason Reason { get; }
    }
}
