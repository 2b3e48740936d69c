/*
 * Pairs a required text range with an optional id range. Both constructors throw
 * ArgumentNullException on a null text range, and the one-argument form leaves IdRange null.
 */
using System;
using Microsoft.Office.Interop.Word;

namespace BrataTo.Word.RequirementMarking.Options
{
    public struct RequirementRanges
    {
        public readonly Range IdRange;
        public readonly Range TextRange;

        public RequirementRanges(Range id, Range text)
        {
            IdRange = id;
            TextRange = text ?? throw new ArgumentNullException(nameof(text));
        }
        public RequirementRanges(Range text)
        {
            IdRange = null;
            TextRange = text ?? throw new ArgumentNullException(nameof(text));
        }
    }
}
