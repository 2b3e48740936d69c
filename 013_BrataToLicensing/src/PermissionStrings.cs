/*
 * Claim names and scope values that LicensePermissions uses to find the permissions claim and to
 * match configuration read or write scopes.
 */
namespace BrataTo.Licensing
{
    public static class PermissionStrings
    {
        // more like a permission
        public static readonly string ConfigurationPermission = "configuration";

        public static readonly string PermissionsClaim = "permissions";
        public static readonly string RoleClaim = "role";
        public static readonly string Read = "read";
        public static readonly string Write = "write";
    }
}
