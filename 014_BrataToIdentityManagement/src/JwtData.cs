/*
 * Login reply from the token endpoint, holding the access token, refresh token and username,
 * mapped from snake_case JSON keys.
 */
using System.Text.Json.Serialization;

namespace BrataTo.IdentityManagement
{
    public class JwtData
    {
        [JsonPropertyName("token")]
        public string Token { get; set; }

        [JsonPropertyName("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonPropertyName("username")]
        public string Username { get; set; }
    }
}
