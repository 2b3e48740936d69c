/*
 * Detects and strips the add-in's data from the document of a Word window: a document-ID custom
 * property, the requirement ID counter data, and content controls that ContentControlType reports
 * as used. HasData stops at the first hit. CleanData raises BeforeClean with the document ID
 * before those properties are removed.
 */
using BrataTo.Common.Utils;
using BrataTo.Word.ContentControls;
using BrataTo.Common.Main;
using System;
using System.Linq;

namespace BrataTo.Word.Main
{
    using Word = Microsoft.Office.Interop.Word;

    internal class WordDataCleaningService : IDataCleaningService
    {
        public bool HasData(object context)
        {
            var doc = ((Word.Window)context).Document;
            var docIDProp = DocumentId.Get(doc.CustomDocumentProperties);
            if (docIDProp != null)
            {
                return true;
            }

            foreach (Word.ContentControl cc in doc.ContentControls)
            {
                if (ContentControlType.IsUsedControl(cc))
                    return true;
            }

            return false;
        }

        public void CleanData(object context)
        {
            var doc = ((Word.Window)context).Document;
            var docIDProp = DocumentId.Get(doc.CustomDocumentProperties);
            if (docIDProp != null)
            {
                BeforeClean?.Invoke(this, docIDProp);
                DocumentId.CleanDocIdData(doc.CustomDocumentProperties);
                RequirementIdCounter.CleanReqIdCounterData(doc.CustomDocumentProperties);
            }

            // The controls are copied into a list first because deleting them changes the live
            // ContentControls collection. Delete(false) removes each control but keeps its text.
            foreach (Word.ContentControl cc in doc.ContentControls.Cast<Word.ContentControl>().ToList())
            {
                if (ContentControlType.IsUsedControl(cc))
                    cc.Delete(false);
            }


            // Workaround for MSBUG https://github.com/dotnet/Open-XML-SDK/issues/528
            doc.UndoClear();
        }

        public event EventHandler<string> BeforeClean;
    }
}
