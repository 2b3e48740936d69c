/*
 * Thrown by refresh when no refresh token exists or the provider rejects it.
 */
using System;

namespace BrataTo.Auth
{
    public class UiLoginRequiredException : Exception
    {
        public UiLoginRequiredException()
        {
        }
    }
}
