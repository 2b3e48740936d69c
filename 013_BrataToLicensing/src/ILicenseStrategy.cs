/*
 * Declares an asynchronous contract for fetching tokenized license information and deactivating
 * the license.
 */
using System.Threading.Tasks;

namespace BrataTo.Licensing
{
    public interface ILicenseStrategy
    {
        Task<TokenizedLicenseInformation> GetLicenseInformationAsync();
        Task<bool> DeactivateAsync();
    }
}
