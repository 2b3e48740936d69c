using BrataTo.IdentityManagement;

namespace BrataTo.Rewriter
{
    /// <summary>
    /// Wrapper matching the settings response, in which the thresholds sit under a Rewrite member.
    /// </summary>
    public class RewriteSettingsResponse
    {
        /// <summary>
        /// Gets or sets the rewrite settings.
        /// </summary>
        public RewriteSettings Rewrite { get; set; }
    }

    /// <summary>
    /// Both thresholds are 0 when the response omits them.
    /// </summary>
    public class RewriteSettings
    {
        /// <summary>
        /// Gets or sets the manual rewrite threshold.
        /// </summary>
        public int ManualRewriteThreshold { get; set; }

        /// <summary>
        /// Gets or sets the automatic rewrite threshold.
        /// </summary>
        public int AutomaticRewriteThreshold{ get; set; }
    }
}
