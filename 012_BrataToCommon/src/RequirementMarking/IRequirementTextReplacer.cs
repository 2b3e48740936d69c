namespace BrataTo.Common.RequirementMarking
{
    /// <summary>
    /// Lets callers change a requirement's text by ID without knowing how the document stores it;
    /// the text replaces the whole cell content.
    /// </summary>
    public interface IRequirementTextReplacer
    {
        /// <summary>
        /// Replaces the specified text in the requirements table cell.
        /// </summary>
        /// <param name="id">The ID of the requirement to update.</param>
        /// <param name="text">The text that will replace the existing cell contents.</param>
        void ReplaceText(string id, string text);
    }
}
