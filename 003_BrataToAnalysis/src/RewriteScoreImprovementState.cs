namespace BrataTo.Analysis
{
    // The three-state result of the score-improvement check.
    // NotEvaluated is the default state.
    public enum RewriteScoreImprovementState
    {
        /// <summary>
        /// Keep first, because reordering would change the default of unset fields.
        /// </summary>
        NotEvaluated,
        Improved,
        NotImproved
    }
}
