using System.Collections.Generic;
using System.Drawing;
using BrataTo.Analysis;

namespace BrataTo.Common.Main
{
    /// <summary>Colours parts of a requirement's text in the document.</summary>
    public interface IHighlightingService
    {
        void ClearHighlighting();

        void HighlightTriggerWordsAndPhraseInstances(string requirementId, IReadOnlyDictionary<Color, IReadOnlyList<Span>> colorToSpansDictionary);

        /// <summary>Primary spans are coloured, secondary spans are marked in the second way of the host.</summary>
        void HighlightTriggerWordsAndPhraseInstances(string requirementId, IReadOnlyDictionary<Color, IReadOnlyList<Span>> primary, IReadOnlyDictionary<Color, IReadOnlyList<Span>> secondary);
    }
}
