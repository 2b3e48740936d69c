using System;

namespace BrataTo.Common.RequirementMarking
{
    /// <summary>A mark could not be removed; the message is shown to the user.</summary>
    public class RemoveRequirementException : Exception
    {
        public RemoveRequirementException(string message) : base(message)
        {
        }
    }
}
