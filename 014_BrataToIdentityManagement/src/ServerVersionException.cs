/*
 * Thrown when the server and this client are not compatible; the parameterless and
 * inner-exception-only constructors fall back to a fixed default message.
 */
using System;

namespace BrataTo.IdentityManagement
{
    public class ServerVersionException : Exception
    {
        public ServerVersionException()
            : base("The server version is not compatible with this client.")
        {
        }

        public ServerVersionException(string message)
            : base(message)
        {
        }

        public ServerVersionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public ServerVersionException(Exception innerException)
            : base("The server version is not compatible with this client.", innerException)
        {
        }
    }
}
