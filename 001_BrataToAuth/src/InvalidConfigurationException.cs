/*
 * Exception that passes its caller-supplied message straight to the base exception.
 */
using System;

namespace BrataTo.Auth
{
    public class InvalidConfigurationException : Exception
    {
        public InvalidConfigurationException(string message) : base(message)
        {
        }
    }
}
