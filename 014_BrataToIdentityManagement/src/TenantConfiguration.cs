using System;

namespace BrataTo.IdentityManagement
{
    /// <summary>
    /// Holds a tenant's configuration, with value equality that runs down through the nested
    /// properties, API, auth, VSTO and hint objects. Only IEquatable&lt;T&gt;.Equals is
    /// implemented, so object.Equals, GetHashCode and == still compare references.
    /// </summary>
    public class TenantConfiguration : IEquatable<TenantConfiguration>
    {
        public string TenantId { get; set; }

        public string Alias { get; set; }

        public TenantProperties Properties { get; set; }

        /// <summary>
        /// Compares the ID and the token exchange flag, then calls Equals on the other side's
        /// Properties with this side's Properties as the argument.
        /// </summary>
        public bool Equals(TenantConfiguration other)
        {
            // Note: don't compare Alias, since that is just some user-facing label.
            return this.TenantId == other.TenantId && this.TokenExchangeEnabled == other.TokenExchangeEnabled && other.Properties.Equals(this.Properties);
        }

        /// <summary>
        /// Declared after Equals but still part of the comparison.
        /// </summary>
        public bool TokenExchangeEnabled { get; set; }
    }

    public class TenantProperties : IEquatable<TenantProperties>
    {
        public Api Api { get; set; }

        public Auth Auth { get; set; }

        public bool Equals(TenantProperties other)
        {
            // Compares Api first, then Auth; each is called on this instance's object.
            return this.Api.Equals(other.Api) && this.Auth.Equals(other.Auth);
        }
    }

    public class Api : IEquatable<Api>
    {
        public string AnalysisPathPattern { get; set; }

        /// <summary>
        /// Example: ["1","2","2"] and ["2","1"] count as equal in Api.Equals, because both reduce
        /// to the set {1,2}.
        /// </summary>
        public System.Collections.Generic.List<string> ConfigurationSchemaVersion { get; set; }

        public string SessionPathPattern { get; set; }

        public bool Equals(Api other)
        {
            // Schema versions compare as sets: order and duplicates are ignored.
            return this.AnalysisPathPattern == other.AnalysisPathPattern && new System.Collections.Generic.HashSet<string>(this.ConfigurationSchemaVersion).SetEquals(other.ConfigurationSchemaVersion) && this.SessionPathPattern == other.SessionPathPattern;
        }
    }

    public class Auth : IEquatable<Auth>
    {
        public string AuthorizationEndpointPattern { get; set; }

        public string DesktopClientId { get; set; }

        public string DesktopRedirectUri { get; set; }

        public string Domain { get; set; }

        public string EndSessionEndpointPattern { get; set; }

        /// <summary>
        /// Not compared in Auth.Equals, so changing it alone does not make two configurations
        /// differ.
        /// </summary>
        [Obsolete("Use Authority instead.")]
        public string MsalAuthorityPattern { get; set; }

        public string Policy { get; set; }

        public string Tenant { get; set; }

        public string TokenEndpointPattern { get; set; }

        public string Authority { get; set; }

        public TenantHint Hint { get; set; }

        public VstoAuthProperties Vsto { get; set; }

        /// <summary>
        /// Tenant and MsalAuthorityPattern are left out, so two Auth objects that differ only in
        /// those still count as equal.
        /// </summary>
        public bool Equals(Auth other)
        {
            // Vsto and Hint compare by value through their IEquatable implementations; null equals only null.
            return this.Domain == other.Domain && this.AuthorizationEndpointPattern == other.AuthorizationEndpointPattern && this.EndSessionEndpointPattern == other.EndSessionEndpointPattern && this.DesktopClientId == other.DesktopClientId && this.DesktopRedirectUri == other.DesktopRedirectUri && this.TokenEndpointPattern == other.TokenEndpointPattern && this.Policy == other.Policy && this.Authority == other.Authority && System.Collections.Generic.EqualityComparer<VstoAuthProperties>.Default.Equals(this.Vsto, other.Vsto) && System.Collections.Generic.EqualityComparer<TenantHint>.Default.Equals(this.Hint, other.Hint);
        }
    }

    public class VstoAuthProperties : IEquatable<VstoAuthProperties>
    {
        public string Scope { get; set; }

        public string ClientId { get; set; }

        public bool Equals(VstoAuthProperties other)
        {
            // String == is ordinal and case-sensitive.
            return this.Scope == other.Scope && this.ClientId == other.ClientId;
        }
    }

    public class TenantHint : IEquatable<TenantHint>
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public bool Equals(TenantHint other)
        {
            // Both Name and Value must match exactly, case included.
            return this.Name == other.Name && this.Value == other.Value;
        }
    }
}
