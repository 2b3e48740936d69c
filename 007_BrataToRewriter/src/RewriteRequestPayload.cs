namespace BrataTo.Rewriter
{
    /// <summary>
    /// Body sent to the rewrite endpoint. RewriteStyle defaults to Default (0) when not set.
    /// </summary>
    public class RewriteRequestPayload
    {
        /// <summary>
        /// Gets or sets the requirement to rewrite.
        /// </summary>
        public string Requirement { get; set; }

        /// <summary>
        /// Gets or sets the configuration to apply when rewriting the requirement.
        /// </summary>
        public string ConfigurationId { get; set; }

        /// <summary>
        /// Gets or sets the rewrite style.
        /// </summary>
        public RewriteStyle RewriteStyle { get; set; }
    }
}
