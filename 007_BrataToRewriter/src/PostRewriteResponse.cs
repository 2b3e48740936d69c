using BrataTo.Analysis;
using System.Collections.Generic;

namespace BrataTo.Rewriter
{
    /// <summary>
    /// Response envelope for a rewrite request; Value holds the rewrite result and IsSuccess
    /// reports whether the call itself succeeded.
    /// </summary>
    public class PostRewriteResponse
    {
        /// <summary>
        /// Gets or sets the value returned by the BrataTo API
        /// </summary>
        public RewriteResponseValue Value { get; set; }

        /// <summary>
        /// Gets or sets whether the operation succeeded.
        /// </summary>
        public bool IsSuccess { get; set; }
    }

    /// <summary>
    /// RewriteSuccessful can be false even when IsSuccess is true. SuggestedRequirements starts as
    /// an empty list, so it is not null unless the deserialized data sets it to null.
    /// </summary>
    public class RewriteResponseValue
    {
        /// <summary>
        /// Gets or sets the initial input.
        /// </summary>
        public string InitialInput { get; set; }

        /// <summary>
        /// The suggested requirements.
        /// </summary>
        public List<SuggestedRequirement> SuggestedRequirements { get; set; } = new List<SuggestedRequirement>();

        /// <summary>
        /// Gets or sets whether a suggestion could be created.
        /// </summary>
        public bool RewriteSuccessful { get; set; }

        /// <summary>
        /// Gets or sets the rewrite operation Id.
        /// </summary>
        public string RewriteOperationId { get; set; }
    }
}
