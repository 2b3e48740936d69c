/*
 * Tests how TokenizedLicenseInformation turns a licence JWT into a state, user, group, access
 * groups and configuration permissions. Each case uses the Jwt helper to pick the validity window
 * and claims. The second constructor argument is an error message, which the tests expect reported
 * only when the token is not active.
 */
using System;
using BrataTo.Licensing;
using Xunit;

namespace BrataTo.Tests.Infra;

public class LicensingTests
{
    [Fact]
    public void ActiveTokenGivesStateUserGroupsAndPermissionsClaim()
    {
        // Four aud claims are expected to show as the first three joined by ", " plus "...", i.e.
        // "g1, g2, g3, ...".
        var jwt = Jwt.Active(("sub", "ann"), ("aud", "g1"), ("aud", "g2"), ("aud", "g3"), ("aud", "g4"),
            ("accessGroups", "{\"name\":\"A\",\"uuid\":\"1\"}"), ("permissions", "licence:read,configuration: read"));
        var licence = new TokenizedLicenseInformation(jwt, "unused");

        Assert.Equal((LicenseState.ACTIVE, true, null, "ann", "g1, g2, g3, ...", 1), (licence.CurrentState, licence.IsLicenseActive, licence.ErrorMessage, licence.Username, licence.Group, licence.AccessGroups.Count));
        // "configuration: read" grants read but not write; "configuration: *" on the next line
        // grants write.
        Assert.Equal((true, false), (licence.Permissions.HasConfigurationReadPermission, licence.Permissions.HasConfigurationWritePermission));
        Assert.True(new TokenizedLicenseInformation(Jwt.Active(("permissions", "configuration: *"))).Permissions.HasConfigurationWritePermission);
    }

    [Theory]
    [InlineData(-120, -60, LicenseState.EXPIRED)]
    [InlineData(60, 120, LicenseState.UNLICENSED)]
    [InlineData(-1, null, LicenseState.EXPIRED)]
    public void InactiveTokensKeepTheErrorAndGrantNothing(int nbfMinutes, int? expMinutes, LicenseState expected)
    {
        var now = DateTime.UtcNow;
        var jwt = Jwt.Make(now.AddMinutes(nbfMinutes), expMinutes.HasValue ? now.AddMinutes(expMinutes.Value) : null,
            ("permissions", "configuration: *"));
        var licence = new TokenizedLicenseInformation(jwt, "offline");

        Assert.Equal(expected, licence.CurrentState);
        Assert.False(licence.IsLicenseActive);
        Assert.Equal("offline", licence.ErrorMessage);
        // Even "configuration: *" grants nothing while the token is not active.
        Assert.False(licence.Permissions.HasConfigurationReadPermission || licence.Permissions.HasConfigurationWritePermission);
    }

    [Theory]
    [InlineData("")]
    [InlineData(null)]
    [InlineData("not-a-jwt")]
    public void MissingOrUnreadableTokenIsUnlicensed(string jwt)
    {
        var licence = new TokenizedLicenseInformation(jwt, "offline");
        // Empty, null and malformed tokens all give UNLICENSED, no permissions, no user, no groups
        // and no expiration string, while keeping the message.
        Assert.Equal((LicenseState.UNLICENSED, false, null, 0, null, "offline"), (licence.CurrentState, licence.Permissions.HasConfigurationReadPermission, licence.Username, licence.AccessGroups.Count, licence.MakeExpirationDateString(), licence.ErrorMessage));
    }

    [Theory]
    [InlineData("TenantAdmin", true, true)]
    [InlineData("configauthor", true, true)]
    [InlineData("Author", true, false)]
    [InlineData("Reader", false, false)]
    public void CloudRolesDecidePermissions(string role, bool read, bool write)
    {
        // The roles claim sits in an inner token carried as idp_access_token; the expected
        // permissions follow those roles, whatever the outer permissions claim says.
        var inner = Jwt.Active(("roles", role));
        var licence = new TokenizedLicenseInformation(Jwt.Active(("sub", "session"), ("name", "Ann Cloud"),
            ("idp_access_token", inner), ("permissions", "configuration: *")));

        // TenantAdmin and configauthor are expected to read and write, Author only to read, and
        // Reader neither.
        Assert.Equal((read, write), (licence.Permissions.HasConfigurationReadPermission, licence.Permissions.HasConfigurationWritePermission));
        Assert.Equal("Ann Cloud", licence.Username);
        // Here the user name is expected from the name claim, and the group is expected to be
        // empty.
        Assert.Equal("", licence.Group);
    }

    [Fact]
    public void TokenWithoutRolesOrPermissionsGrantsNothing()
    {
        var noClaims = new TokenizedLicenseInformation(Jwt.Active(("sub", "ann")));
        // A token with no permissions claim is still active but grants no configuration read.
        Assert.True(noClaims.IsLicenseActive);
        Assert.False(noClaims.Permissions.HasConfigurationReadPermission);

        // When an inner token is present but carries no roles, the outer "configuration: *" is
        // expected to grant nothing.
        var noRoles = new TokenizedLicenseInformation(Jwt.Active(("idp_access_token", Jwt.Active(("sub", "x"))), ("permissions", "configuration: *")));
        Assert.False(noRoles.Permissions.HasConfigurationReadPermission);
    }
}
