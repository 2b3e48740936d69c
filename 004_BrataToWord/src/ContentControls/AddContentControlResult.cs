namespace BrataTo.Word.ContentControls
{
    /// <summary>
    /// Wraps information about a failed content control addition.
    /// </summary>
    sealed class AddContentControlResult
    {
        private AddContentControlResult(string errorMessage)
        {
            Message = errorMessage;
        }

        /// <summary>
        /// Message shown to the user explaining why no requirement was added.
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Used when the range lies in a header, footer, comment or note.
        /// </summary>
        public static AddContentControlResult NotInMainTextBody { get; }
            = new AddContentControlResult("Requirements can only be marked in the main text of the document.");
    }
}
