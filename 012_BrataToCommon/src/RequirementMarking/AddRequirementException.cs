using System;

namespace BrataTo.Common.RequirementMarking
{
    /// <summary>A mark could not be added; the message is shown to the user.</summary>
    public class AddRequirementException : Exception
    {
        public AddRequirementException(string message) : base(message)
        {
        }
    }
}
