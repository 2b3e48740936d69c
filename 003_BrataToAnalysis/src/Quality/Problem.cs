using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace BrataTo.Analysis.Quality
{
    /// <summary>
    /// One problem the engine found in a requirement, with the words that triggered it.
    /// </summary>
    public class Problem
    {
        public ProblemTypeIdentifier Type { get; set; }
        public IEnumerable<TriggerWord> TriggerWords { get; set; } = new List<TriggerWord>();

        [JsonIgnore]
        public ProblemTypeDetails ProblemData => ProblemTypeDetails.GetDetailsForProblemType(Type);

        [JsonIgnore]
        public bool IsSelected { get; set; }
    }
}
