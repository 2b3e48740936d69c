using System.Collections.Generic;

namespace BrataTo.Analysis.Units
{
    /// <summary>
    /// Units found during analysis. The list is null until assigned.
    /// </summary>
    public class UnitAnalysisResult
    {
        /// <summary>
        /// A collection of units that were found in a requirement.
        /// </summary>
        public List<FoundUnit> FoundUnits { get; set; }
    }
}
