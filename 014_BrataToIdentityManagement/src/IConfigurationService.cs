/*
 * Configuration listing, retrieval, deletion and saving, where each call is passed a JWT license
 * token alongside its arguments.
 */
namespace BrataTo.IdentityManagement
{
    using BrataTo.Analysis;

    using System.Collections.Generic;
    using System.IdentityModel.Tokens.Jwt;
    using System.Threading.Tasks;

    public interface IConfigurationService
    {
        Task<List<BrataToConfigurationSummary>> GetConfigurationSummaries(JwtSecurityToken licenseToken);
        Task<BrataToConfiguration> GetConfiguration(string configurationId, JwtSecurityToken licenseToken);
        Task<bool> DeleteConfiguration(string configurationId, JwtSecurityToken licenseToken);
        Task<BrataToConfiguration> SaveConfiguration(BrataToConfiguration configuration, JwtSecurityToken licenseToken);
    }
}
