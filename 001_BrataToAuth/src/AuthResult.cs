using System;

namespace BrataTo.Auth
{
    /// <summary>
    /// Represents the result of an authentication attempt.
    /// </summary>
    public class AuthResult
    {
        /// <summary>
        /// Gets the access token issued on successful authentication.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// Gets the refresh token (if available) for renewal.
        /// </summary>
        public string RefreshToken { get; set; }

        /// <summary>
        /// Gets the ID token containing user identity claims.
        /// </summary>
        public string IdToken { get; set; }

        /// <summary>
        /// Gets the expiration time of the access token.
        /// </summary>
        public DateTimeOffset ExpiresIn { get; set; }
    }
}
