namespace BrataTo.Analysis
{
    // Closed list of failure reasons specific to the rewrite subsystem.
    public enum RewriteFailureReason
    {
        /// <summary>
        /// Listed first so it is value zero, the default when no failure is set.
        /// </summary>
        None,
        Timeout,
        NetworkError,
        ServerError,
        Unauthorized,
        Unknown
    }
}
