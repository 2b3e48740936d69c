namespace BrataTo.Common.Analysis
{
    /// <summary>
    /// Exception thrown when requirements are too short for analysis.
    /// </summary>
    internal class RequirementsTooShortException : System.Exception
    {
        /// <summary>
        /// The message is passed unchanged to the base exception, so callers see it as Message.
        /// </summary>
        public RequirementsTooShortException(string message) : base(message) { }
    }
}
