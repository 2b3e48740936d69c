using System;
using BrataTo.Analysis;

namespace BrataTo.Common.Model
{
    /// <summary>
    /// A requirement marked in the document, bound to the add-in's own mark (a Word content
    /// control, an Excel name). The add-ins derive their bindings from it.
    /// </summary>
    public abstract class DocumentRequirement : IComparable<DocumentRequirement>
    {
        /// <summary>
        /// The id is the office id of the mark; inline marks sit inside a paragraph or cell.
        /// </summary>
        protected DocumentRequirement(string id, bool inline)
        {
            Id = id;
            Inline = inline;
            AnalysisId = Guid.NewGuid();
            Requirement = new Requirement(id);
        }

        public string Id { get; }

        public bool Inline { get; }

        /// <summary>The key under which the analysis pipeline knows this requirement.</summary>
        public Guid AnalysisId { get; }

        public Requirement Requirement { get; }

        public bool IncludeInAnalysis
        {
            get => Requirement.IncludeInAnalysis;
            set => Requirement.IncludeInAnalysis = value;
        }

        public virtual long SortPriority => Requirement.SortPriority;

        /// <summary>Recomputes the position key from the mark's place in the document.</summary>
        public virtual void UpdateSortPriority()
        {
        }

        public virtual int CompareTo(DocumentRequirement other)
        {
            if (other == null) return 1;
            return SortPriority.CompareTo(other.SortPriority);
        }
    }
}
