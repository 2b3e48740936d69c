/*
 * Pairs suggested text with a score. ScoreBinIndex is left out of JSON and maps score 1 to bin 0.
 */
using System.Text.Json.Serialization;

namespace BrataTo.Analysis
{
    public class SuggestedRequirement
    {
        public string Requirement { get; set; } = string.Empty;
        public int Score { get; set; } = 0;

        [JsonIgnore]
        public int ScoreBinIndex => Score -1;
    }
}
