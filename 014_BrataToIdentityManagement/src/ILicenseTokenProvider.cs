/*
 * Supplies a JWT license token asynchronously.
 */
namespace BrataTo.IdentityManagement
{
    using System.IdentityModel.Tokens.Jwt;
    using System.Threading.Tasks;

    public interface ILicenseTokenProvider
    {
        Task<JwtSecurityToken> GetLicenseTokenAsync();
    }
}
