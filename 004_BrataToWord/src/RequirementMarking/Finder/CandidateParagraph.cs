using System;
using Microsoft.Office.Interop.Word;

namespace BrataTo.Word.RequirementMarking.Finder
{
    /// <summary>
    /// A paragraph of the document that auto-find looks at. Two are equal when they cover the
    /// same characters.
    /// </summary>
    internal sealed class CandidateParagraph : IEquatable<CandidateParagraph>
    {
        public CandidateParagraph(Range range)
        {
            Range = range ?? throw new ArgumentNullException(nameof(range));
            Text = range.Text ?? string.Empty;
        }

        public Range Range { get; }

        public string Text { get; }

        public bool Equals(CandidateParagraph other)
            => other != null && other.Range.Start == Range.Start && other.Range.End == Range.End;

        public override bool Equals(object obj) => Equals(obj as CandidateParagraph);

        public override int GetHashCode() => Range.Start * 397 ^ Range.End;
    }
}
