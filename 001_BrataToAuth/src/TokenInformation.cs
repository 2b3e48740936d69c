/*
 * JSON shape saved to token storage, where ExpiresIn holds the access-token expiry in Unix
 * seconds.
 */
namespace BrataTo.Auth
{
    public class TokenInformation
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public string IdToken { get; set; }

        public long ExpiresIn { get; set; }

    }
}
