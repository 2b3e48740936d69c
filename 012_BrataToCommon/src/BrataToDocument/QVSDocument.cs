using System;
using System.Collections.Generic;
using BrataTo.Common.Model;

namespace BrataTo.Common.BrataToDocument
{
    /// <summary>
    /// An open document or workbook as the shared code sees it. The add-ins report the marks they
    /// add and remove through it.
    /// </summary>
    public abstract class QVSDocument
    {
        /// <summary>Marks were added; the flag is true for a replay of the document's own undo/redo.</summary>
        public event Action<IReadOnlyList<DocumentRequirement>, bool> ContentAdded;

        /// <summary>Marks with these office ids were removed; the flag as for ContentAdded.</summary>
        public event Action<IReadOnlyList<string>, bool> ContentRemoved;

        public abstract string DocumentName { get; }

        /// <summary>The client name written into reports ("WORD", "EXCEL").</summary>
        public abstract string ReportClientName { get; }

        public abstract IRequirementContent GetRequirementContent(string contentId);

        /// <summary>Brings the document into the state analysis reads, e.g. without template placeholders.</summary>
        public virtual void SetDocumentStateForAnalysis()
        {
        }

        protected void NotifyContentAdded(IReadOnlyList<DocumentRequirement> requirements, bool affectsCorpus)
        {
            if (requirements == null || requirements.Count == 0) return;
            ContentAdded?.Invoke(requirements, affectsCorpus);
        }

        protected void NotifyContentRemoved(IReadOnlyList<string> officeIds, bool affectsCorpus)
        {
            if (officeIds == null || officeIds.Count == 0) return;
            ContentRemoved?.Invoke(officeIds, affectsCorpus);
        }
    }
}
