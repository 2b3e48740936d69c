/*
 * LicensePermissions compares these role names, ignoring case, against the token's roles claims to
 * decide which configuration permissions a user gets.
 */
using System.Collections.Generic;

namespace BrataTo.Licensing
{
    public static class KnownRoles
    {
        public const string TENANT_ADMIN = "TenantAdmin";
        public const string CONFIG_AUTHOR = "ConfigAuthor";
        public const string AUTHOR = "Author";

        public static readonly IReadOnlyCollection<string> AllRoles = new List<string> { TENANT_ADMIN, CONFIG_AUTHOR, AUTHOR };
    }
}
