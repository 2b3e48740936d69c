/*
 * Tracks a document's save state separately from Word's Saved flag. Before each save, if the
 * tracked state says unsaved while Word reports saved, the Saved flag is set back to false.
 * Callers update the tracked state through ActualSaveState.
 */
using BrataTo.Common.Utils;
using Microsoft.Office.Tools.Word;
using System;

namespace BrataTo.Word.Utils
{
    partial class WordSaveStateService : IDocumentSaveStateService
    {
        public WordSaveStateService(Document doc)
        {
            _document = doc ?? throw new ArgumentNullException(nameof(doc));
            // The tracked state starts from Word's flag when the service is created.
            _actualSaveState = doc.Saved;
            _document.BeforeSave += Document_BeforeSave;
        }

        public bool IsDocumentSaved()
        {
            return _document.Saved;
        }

        private void Document_BeforeSave(object sender, SaveEventArgs e)
        {
            if (!_actualSaveState && _document.Saved) 
            {
                _document.Saved = _actualSaveState;
            }
        }

        public bool ActualSaveState 
        {
            get
            {
                return _actualSaveState;
            }
            set
            {
                _actualSaveState = value;
            }
        }

        private bool _actualSaveState;

    }
}
