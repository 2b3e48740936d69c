namespace BrataTo.Common.Analysis.QualityAnalysis
{
    /// <summary>
    /// Signature for handlers raised when a user asks for an AI rewrite.
    /// </summary>
    public delegate void RewriteRequestedEventHandler(
        object sender,
        RewriteRequestedEventArgs e);
}
