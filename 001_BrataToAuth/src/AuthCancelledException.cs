/*
 * Thrown by interactive login when the browser reports an unknown error, which is treated as
 * cancellation.
 */
using System;

namespace BrataTo.Auth
{
    public class AuthCancelledException : Exception
    {
        public AuthCancelledException()
        {
        }
    }
}
