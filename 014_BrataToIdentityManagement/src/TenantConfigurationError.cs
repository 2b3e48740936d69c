/*
 * Exception carrying a message about an invalid tenant configuration.
 */
using System;

namespace BrataTo.IdentityManagement
{
    public class TenantConfigurationError : Exception
    {
        public TenantConfigurationError(string message)
            : base(message)
        {
        }
    }
}
