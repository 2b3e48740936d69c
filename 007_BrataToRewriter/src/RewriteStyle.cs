namespace BrataTo.Rewriter
{
    /// <summary>
    /// The style of rewrite to perform.
    /// </summary>
    public enum RewriteStyle
    {
        /// <summary>
        /// The numeric values are part of the sent payload, so keep them stable.
        /// </summary>
        Default = 0,
        EARS = 1
    }

    /// <summary>
    /// Represents a rewrite style option.
    /// </summary>
    public class RewriteStyleOption
    {
        /// <summary>
        /// Gets or sets the rewrite style.
        /// </summary>
        public RewriteStyle RewriteStyle { get; set; }

        /// <summary>
        /// Gets the display name for the UI.
        /// </summary>
        public string DisplayName => GetDisplayName();

        /// <summary>
        /// Gets the description for tooltip and help text.
        /// </summary>
        public string Description => GetDescription();

        /// <summary>
        /// Values outside the enum, such as a cast from an integer, fall to "Unknown" rather than
        /// throwing.
        /// </summary>
        public string GetDisplayName()
        {
            switch (RewriteStyle)
            {
                case RewriteStyle.Default:
                   return "Standard";
                case RewriteStyle.EARS:
                    return "EARS";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Same mapping as GetDisplayName; add a case to both methods when adding a style.
        /// </summary>
        public string GetDescription()
        {
            switch (RewriteStyle)
            {
                case RewriteStyle.Default:
                    return "Improve clarity, testability, and consistency.";
                case RewriteStyle.EARS:
                    return "Apply Easy Approach to Requirements Syntax while improving quality.";
                default:
                    return "Unknown";
            }
        }
    }
}
