using System;

namespace BrataTo.Common
{
    /// <summary>The document item to change is protected; ItemName names it for the user.</summary>
    public class ProtectedItemException : Exception
    {
        public ProtectedItemException(string itemName) : base($"The {itemName} is protected.")
        {
            ItemName = itemName;
        }

        public string ItemName { get; }
    }
}
