/*
 * Exception for authorization failures, built the same three ways as AuthenticationException; the
 * wrapping constructor takes the inner exception's message as its own.
 */
using System;

namespace BrataTo.IdentityManagement
{
    public class AuthorizationException : Exception
    {
        public AuthorizationException(Exception e) : base(e.Message, e) { }

        public AuthorizationException(string message)
            : base(message) { }

        internal AuthorizationException(string message, Exception inner)
            : base(message, inner) { }
    }
}
