using System;
using System.Linq;
using System.IdentityModel.Tokens.Jwt;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Security.Claims;

namespace BrataTo.Licensing
{
    /// <summary>
	/// Represents whether this license has configuration read or write permission given the JsonWebToken.
	/// For cloud licenses the "AccessToken" returned from the cloud is signed by our own server and issused
	/// for a wast survive of different scopes, giving BrataTo service a fine grained control over the user.
	/// 
	/// The Acesstoken returned is a Json Web Token.
	///
	/// The token consists out of  3 base 64 URL encoded strings separated by a ".".
	/// The First token is usually a meta data description including the algorithm that has been been used to sign it
	/// Second token must be urlbase64 decoded and is the payload. Its a utf8 json string.
	/// The last is the signature of if and is valid over the first 2 parst of our token.
	/// Essentially the payload comprises a list of claims or permissions.
	/// Example payload
	/// {
	///		"TenantCode":"abc123def4"
	///		"userId":"ad|Example-Org|testaccount",
	///		"email":"testaccount@example.com",
	///		"permissions":"licence:read,licence.configuration:*,groups: *,identity: *,configuration: *,users: *"
	/// }
	/// </summary>
    public class LicensePermissions : IEquatable<LicensePermissions>
    {
        /// <summary>
        /// Cloud authorisation claim. This claim resides in the license payload.
        /// The claim has a structure of "resource:scope" for example "licence:read" is the read
        /// scope over the license resource. Scope * gives access to all Scopes.
        /// </summary>
        public bool HasConfigurationReadPermission { get; }

        /// <summary>
        /// Cloud authorisation claim. This claim resides in the license payload.
        /// The claim has a structure of "resource:scope" for example "licence:read" is the read
        /// scope over the license resource. Scope * gives access to all Scopes.
        /// </summary>
        public bool HasConfigurationWritePermission { get; }

        /// <summary>
        /// Constructs a new instance with permission information based off the type of license
        /// </summary>
        /// <param name="jwtSecurityToken">if null, both permissions will be false</param>
        public LicensePermissions(JwtSecurityToken jwtSecurityToken)
        {
            // A null token leaves both flags false.
            if (jwtSecurityToken != null)
            {
	            string permissionsString;
	            // A cloud token carries a nested idp_access_token whose roles decide the
	            // permissions; other tokens supply a permissions claim directly.
	            Claim idpAccessTokenClaim = jwtSecurityToken.Claims.FirstOrDefault(c => c.Type == "idp_access_token");
	            if (idpAccessTokenClaim != null)
	            {
		            string idpAccessToken = idpAccessTokenClaim.Value;
		            // ReadJwtToken throws on a malformed nested token, and that exception leaves
		            // this constructor.
		            IEnumerable<Claim> rolesClaims = new JwtSecurityTokenHandler().ReadJwtToken(idpAccessToken).Claims.Where(c => c.Type == "roles");
		            if (rolesClaims.Any())
		            {
			            string[] roles = rolesClaims.Select(c => c.Value).ToArray();
			            // Config author or tenant admin outranks author. The synthesized string
			            // holds "configuration: *", so both read and write match.
			            if (roles.Contains(KnownRoles.CONFIG_AUTHOR, StringComparer.OrdinalIgnoreCase) || roles.Contains(KnownRoles.TENANT_ADMIN, StringComparer.OrdinalIgnoreCase))
			            {
				            permissionsString = "licence:read,identity: *,licence.configuration:*,users: *,metrics: *,groups: *,configuration: *,licence.seats:*,ears_template";
			            }
			            else if (roles.Contains(KnownRoles.AUTHOR, StringComparer.OrdinalIgnoreCase))
			            {
				            // Author gets "configuration:read" only, so read is true and write is
				            // false.
				            permissionsString = "project:read,configuration:read,ears_template";
			            }
			            else
			            {
				            // Only unrecognised roles: an empty string, so both flags are false.
				            permissionsString = string.Empty;
			            }
		            }
		            else
		            {
			            permissionsString = string.Empty;
		            }
	            }
	            else
	            {
		            // A missing permissions claim gives an empty string rather than null, which
		            // Regex.IsMatch would reject.
		            permissionsString = jwtSecurityToken.Claims.FirstOrDefault(x => x.Type == PermissionStrings.PermissionsClaim)?.Value ?? string.Empty;
	            }
	            HasConfigurationReadPermission = HasPermissionValue(permissionsString, PermissionStrings.ConfigurationPermission, PermissionStrings.Read);
                HasConfigurationWritePermission = HasPermissionValue(permissionsString, PermissionStrings.ConfigurationPermission, PermissionStrings.Write);
            }
        }

        /// <summary>
        /// Will set both permissions to false
        /// </summary>
        public LicensePermissions()
        {
        }

        /// <summary>
        /// Private since this is very hacky at parsing the jwt.
        /// </summary>
        /// <returns>The permission value.</returns>
        ///
        private static bool HasPermissionValue(string permissionsString, string permission, string permissionValue)
        {
            string escapedPermission = Regex.Escape(permission);
            string escapedPermissionValue = Regex.Escape(permissionValue);
            // Pattern: word boundary, the permission, a colon, one optional space, then the value
            // or *. For example, "configuration: *" matches read and write, and
            // "configuration:read" matches read only.
            string permissionPattern = @"\b" + escapedPermission + @"\:[ ]?(" + escapedPermissionValue + "|" + @"\*" + ")";

            return Regex.IsMatch(permissionsString, permissionPattern);
        }

        /// <summary>
        /// Equality compares only the two flags.
        /// </summary>
        public bool Equals(LicensePermissions other)
        {
            if (other == null)
            {
                return false;
            }

            return other.HasConfigurationReadPermission == HasConfigurationReadPermission
                   && other.HasConfigurationWritePermission == HasConfigurationWritePermission;
        }

        public override string ToString()
        {
            return $"Permissions: [read={HasConfigurationReadPermission},write={HasConfigurationWritePermission}]";
        }
    }
}
