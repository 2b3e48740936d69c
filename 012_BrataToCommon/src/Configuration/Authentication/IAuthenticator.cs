using System.Threading.Tasks;

namespace BrataTo.Common.Configuration.Authentication
{
    /// <summary>
    /// Signs the user in to the server and hands back the licence token it grants.
    /// </summary>
    public interface IAuthenticator
    {
        /// <summary>
        /// The licence JWT, or null when the server grants no licence.
        /// </summary>
        Task<string> RefreshTokenAsync();
    }
}
