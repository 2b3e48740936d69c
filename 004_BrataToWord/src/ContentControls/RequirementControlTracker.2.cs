/*
 * Holds the state of the tracker that pairs the document's content controls with VSTO rich-text
 * host controls: controls waiting to be reported together with their add reason, the tracked and
 * active controls, and the IDs already in use. The constructor seeds the used IDs from the titles
 * of requirement controls already in the document and subscribes to Word's after-add event.
 * Dispose unsubscribes and unbinds every tracked control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Tools.Word;
using ContentControl = Microsoft.Office.Interop.Word.ContentControl;

namespace BrataTo.Word.ContentControls
{
    internal sealed partial class RequirementControlTracker
    {
        private readonly ControlCollection _controls;
        /// <summary>
        /// Pairs each pending control with the reason it will be reported with.
        /// </summary>
        private readonly Dictionary<string, (RichTextContentControl, AddEventReason)> _toAdd;
        private readonly Dictionary<string, RichTextContentControl> _trackedControls;
        private readonly Dictionary<string, RichTextContentControl> _activeControls;
        private bool _disposedValue;

        /// <summary>
        /// Tracks the add-in's content controls of the host document. IDs already given to
        /// requirements in the document are never generated again.
        /// </summary>
        public RequirementControlTracker(Document hostDocument)
        {
            if (hostDocument == null) throw new ArgumentNullException(nameof(hostDocument));
            _document = hostDocument.InnerObject;
            _controls = hostDocument.Controls;
            // Only requirement controls with a non-empty title count; their titles are the IDs in
            // use, and a repeated title is kept once.
            _existingIds = new HashSet<string>(_document.ContentControls.Cast<ContentControl>()
                .Where(c => ContentControlType.IsRequirement(c.Tag) && !string.IsNullOrEmpty(c.Title))
                .Select(c => c.Title));
            _toRemove = new Dictionary<string, DeleteEventReason>();
            _toAdd = new Dictionary<string, (RichTextContentControl, AddEventReason)>();
            _trackedControls = new Dictionary<string, RichTextContentControl>();
            _activeControls = new Dictionary<string, RichTextContentControl>();

            _document.ContentControlAfterAdd += Document_ContentControlAfterAdd;
        }

        public void Dispose()
        {
            if (_disposedValue)
                return;
            _disposedValue = true;
            _document.ContentControlAfterAdd -= Document_ContentControlAfterAdd;
            // The values are copied first, so the dictionary can change while each control is
            // unbound.
            foreach (var hostControl in _trackedControls.Values.ToList())
                UnbindRichText(hostControl);
        }
    }
}
