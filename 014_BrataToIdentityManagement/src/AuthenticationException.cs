/*
 * Exception for failed authentication; QtsClient throws it for 400 and 401 replies, and the
 * wrapping constructor reuses the inner exception's message.
 */
using System;

namespace BrataTo.IdentityManagement
{
    public class AuthenticationException : Exception
    {
        public AuthenticationException(Exception e) : base(e.Message, e) { }

        public AuthenticationException(string message)
            : base(message) { }

        internal AuthenticationException(string message, Exception inner)
            : base(message, inner) { }
    }
}
