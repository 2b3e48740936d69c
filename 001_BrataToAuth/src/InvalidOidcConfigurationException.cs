/*
 * Falls back to a default message for null or empty input; the builder throws it when no browser
 * is configured.
 */
using System;

namespace BrataTo.Auth
{
    public class InvalidOidcConfigurationException : Exception
    {
        public InvalidOidcConfigurationException(string message = null)
            : base(string.IsNullOrEmpty(message) ? @"Invalid oidc configuration" : message)
        {

        }
    }
}
