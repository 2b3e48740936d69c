/*
 * Immutable matched word plus its Span. JsonConstructor lets System.Text.Json fill the get-only
 * properties through the constructor parameters.
 */
using System.Text.Json.Serialization;

namespace BrataTo.Analysis.Quality
{
    public class TriggerWord
    {
        public string Word { get; }
        public Span Span { get; }

        [JsonConstructor]
        public TriggerWord(string word, Span span)
        {
            Word = word;
            Span = span;
        }
    }
}
