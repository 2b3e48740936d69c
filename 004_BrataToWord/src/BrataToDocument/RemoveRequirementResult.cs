namespace BrataTo.Word.BrataToDocument
{
    /// <summary>
    /// Wraps information about RemoveRequirement() call
    /// </summary>
    sealed class RemoveRequirementResult
    {
        /// <summary>
        /// Private so that results come only from the predefined static instances.
        /// </summary>
        private RemoveRequirementResult(string errorMessage)
        {
            Message = errorMessage;
        }

        /// <summary>
        /// Message type description that should be shown to user explaining why this plugin did not
        /// remove any Requirements
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Used when Track Changes is on, because removal is refused in that mode.
        /// </summary>
        public static RemoveRequirementResult TrackChanges { get; }
            = new RemoveRequirementResult("Requirements cannot be removed while Track Changes is enabled. Please disable Track Changes and try again.");
    }
}
