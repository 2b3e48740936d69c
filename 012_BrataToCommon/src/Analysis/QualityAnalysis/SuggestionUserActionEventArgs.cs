namespace BrataTo.Common.Analysis.QualityAnalysis
{
    /// <summary>
    /// Signature for handlers told which suggestion action a user took.
    /// </summary>
    public delegate void SuggestionUserActionEventHandler(
        object sender,
        SuggestionUserActionEventArgs e);
}
