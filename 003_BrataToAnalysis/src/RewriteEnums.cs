namespace BrataTo.Analysis
{
    /// <summary>
    /// Reasons why a rewrite request failed.
    /// </summary>
    public enum RewriteRequestFailureReason
    {
        /// <summary>
        /// None is the default value and means the request did not fail.
        /// </summary>
        None = 0,
        Timeout,
        NetworkError,
        ServerError,
        Unauthorized,
        Unknown
    }

    /// <summary>
    /// Outcome of evaluating rewrites of a requirement.
    /// </summary>
    public enum RewriteOutcome
    {
        /// <summary>
        /// NotEvaluated is the default value, so an outcome that was never set reads as not
        /// evaluated.
        /// </summary>
        NotEvaluated = 0,
        Improved,
        NotImproved,
        RequestFailed,
        Cancelled
    }
}
