/*
 * Async store for the serialized token string that the auth service saves, loads and clears.
 */
using System.Threading.Tasks;

namespace BrataTo.Auth
{
    public interface ITokenStorage
    {
        Task Save(string tokenInfo);

        Task<string> Load();

        Task Clear();
    }
}
