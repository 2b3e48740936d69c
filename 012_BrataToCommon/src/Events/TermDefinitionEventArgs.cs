/*
 * Event data pairing a term with its definition; neither string is checked for null.
 */
using System;

namespace BrataTo.Common.Events
{
    public sealed class TermDefinitionEventArgs : EventArgs
    {
        public string Term { get; }
        public string Definition { get; }

        public TermDefinitionEventArgs(string term, string definition)
        {
            Term = term;
            Definition = definition;
        }
    }
}
