/*
 * Wraps a Word document as the shared document model for the add-in. The constructor checks its
 * dependencies and subscribes to the binding manager's add and delete events. Those handlers
 * forward changes to the base class notification methods and mark whether Word undo or redo caused
 * them. Dispose unsubscribes, so a disposed wrapper stops receiving binding events.
 */
using log4net;
using BrataTo.Common.Model;
using BrataTo.Common.BrataToDocument;
using BrataTo.Word.ContentControls;
using BrataTo.Word.RequirementMarking;
using System;
using System.Collections.Generic;
using System.Linq;
using WordInterop = Microsoft.Office.Interop.Word;
using WordTools = Microsoft.Office.Tools.Word;

namespace BrataTo.Word.BrataToDocument
{
    partial class WordDocument : QVSDocument
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(WordDocument));

        private readonly RequirementBindingManager _ctrlMgr;
        private readonly WordInterop.UndoRecord _undoRecord;
        private readonly PerDocumentSettingsModel _documentSettings;
        private bool _disposedValue;

        public WordDocument(WordTools.Document doc, RequirementBindingManager ctrlMgr, PerDocumentSettingsModel settings)
        {
            // All three arguments are required; a null one throws ArgumentNullException before any
            // event is subscribed.
            _ctrlMgr = ctrlMgr ?? throw new ArgumentNullException(nameof(ctrlMgr));
            Document = doc ?? throw new ArgumentNullException(nameof(doc));
            _documentSettings = settings ?? throw new ArgumentNullException(nameof(settings));

            WordInterop.Application application = doc.Application;
            _undoRecord = application.UndoRecord;

            // These subscriptions keep this instance reachable from the manager until Dispose
            // removes them.
            _ctrlMgr.RequirementBindingAfterDelete += ContentControl_AfterDelete;
            _ctrlMgr.RequirementBindingAfterAdd += ContentControl_AfterAdd;
        }

        private void ContentControl_AfterAdd(IReadOnlyList<WordRequirementBinding> requirements, AddEventReason reason)
        {
            // Only the UndoRedoInWord reason sets the flag; any other reason is reported as an
            // ordinary add.
            NotifyContentAdded(requirements, reason == AddEventReason.UndoRedoInWord);
        }

        private void ContentControl_AfterDelete(IReadOnlyList<WordRequirementBinding> requirements, DeleteEventReason reason)
        {
            var isUndoRedo = reason == DeleteEventReason.UndoRedoInWord;
            // Deletions are passed on only as requirement Ids, copied into an array.
            NotifyContentRemoved(requirements.Select(r => r.Id).ToArray(), isUndoRedo);
        }

        public override string DocumentName => Document.Name;

        public override string ReportClientName => "WORD";

        private WordInterop.ContentControl GetContentControlById(string id)
        {
            // This does a linear scan of every content control in the document, and FirstOrDefault
            // gives null when no ID matches.
            return Document.ContentControls
                .Cast<WordInterop.ContentControl>()
                .FirstOrDefault(c => c.ID.Equals(id));
        }

        public override IRequirementContent GetRequirementContent(string contentId)
        {
            // Whatever the lookup finds, including null for an unknown id, is wrapped without a
            // check here.
            return new WordRequirementContent(GetContentControlById(contentId));
        }

        public override void SetDocumentStateForAnalysis()
        {
            _ctrlMgr.ClearTemplateContentControls();
        }

        public void Dispose()
        {
            // The flag makes repeated Dispose calls harmless, since the handlers are removed only
            // once.
            if (!_disposedValue)
            {
                _ctrlMgr.RequirementBindingAfterDelete -= ContentControl_AfterDelete;
                _ctrlMgr.RequirementBindingAfterAdd -= ContentControl_AfterAdd;
                _disposedValue = true;
            }
        }
    }
}
