using System;

namespace BrataTo.IdentityManagement
{
    public class TokenInvalidException : Exception
    {
        /// <summary>
        /// Constructors are internal, so only this assembly can raise it, though any caller can
        /// catch it.
        /// </summary>
        internal TokenInvalidException() { }
        internal TokenInvalidException(string message) : base(message) { }
        internal TokenInvalidException(string message, Exception inner) : base(message, inner) { }
    }
}
