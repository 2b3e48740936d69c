/*
 * CloudClient implements this, routing updates through its access-group save and version deletes
 * through its disable request.
 */
namespace BrataTo.IdentityManagement
{
    using BrataTo.Analysis;
    using System.Threading.Tasks;

    public interface IConfigurationUpdateService
    {
        Task<BrataToConfiguration> UpdateConfigurationAsync(BrataToConfiguration configuration);
        Task<bool> DeleteConfigurationVersionAsync(string configurationId, int versionNumber);
    }
}
