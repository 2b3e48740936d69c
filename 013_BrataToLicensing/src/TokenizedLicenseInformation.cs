/*
 * Wraps a license JWT and derives the license state and permissions from it. Assigning the
 * JwtSecurityToken property recomputes CurrentState from the token's validity window, and builds
 * Permissions from the token only when the license is active. The remaining members read display
 * values from the token: group, user name, access groups, time remaining and expiry date. A token
 * counts as a cloud token when it has an idp_access_token claim. CreateHash lets the debug log
 * record a SHA-256 of the user name instead of the name itself.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using log4net;

namespace BrataTo.Licensing
{
    [Serializable]
    public class TokenizedLicenseInformation
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(TokenizedLicenseInformation));

        /// <summary>
        /// Excluded from binary serialization, so after deserialization the token-derived
        /// properties see no token.
        /// </summary>
        [NonSerialized]
        private JwtSecurityToken _jwtSecurityToken;

        public JwtSecurityToken JwtSecurityToken
        {
            get => _jwtSecurityToken;
            // Every assignment, including null, recomputes the state and permissions.
            private set
            {
                _jwtSecurityToken = value;
                UpdatePermissions();
            }
        }
        public LicensePermissions Permissions { get; set; }
        /// <summary>
        /// MinValue stands for no token. UpdatePermissions treats it as expired, and
        /// MakeExpirationDateString treats it as having no date.
        /// </summary>
        public DateTime LicenseExpirationUtcTime => JwtSecurityToken?.ValidTo ?? DateTime.MinValue;
        public LicenseState CurrentState { get; set; }
        public string ErrorMessage { get; }

        /// <summary>
        /// Construct an new license information with the specified state and error message.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="errorMessage"></param>
        public TokenizedLicenseInformation(LicenseState state, string errorMessage = null)
        {
            CurrentState = state;
            // Passing null gives permissions where both read and write are false.
            Permissions = new LicensePermissions(null);
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// There is a JWT.
        /// </summary>
        /// <param name="jwt">the tokenised license</param>
        public TokenizedLicenseInformation(string jwt, string errorMessage = null)
        {
            // An empty jwt never calls the setter, so CurrentState keeps its default of 0, which
            // is UNLICENSED.
            Permissions = new LicensePermissions(null);
            if (!string.IsNullOrEmpty(jwt))
            {
                try
                {
                    // A parse failure caught as ArgumentException is logged, and the token is set
                    // to null, which marks the license UNLICENSED.
                    JwtSecurityToken = new JwtSecurityToken(jwt);
                }
                catch (ArgumentException x)
                {
                    _logger.Error("Error parsing JWT", x);
                    JwtSecurityToken = null;
                }
            }

            // The error message is kept only when the result is inactive; for an active token it
            // stays null.
            if (!IsLicenseActive)
            {
                ErrorMessage = errorMessage;
            }
        }

        public static TokenizedLicenseInformation GetInvalidLicenseInformation(string errorMessage = null)
        {
            return new TokenizedLicenseInformation(LicenseState.UNLICENSED, errorMessage);
        }

        public string Group
        {
            get
            {
                if (JwtSecurityToken == null || JwtSecurityToken.Audiences == null)
                {
                    return null;
                }

                // Cloud tokens report an empty group instead of their audiences.
                if (IsCloudToken())
                {
                    return string.Empty;
                }

                IEnumerable<string> groups = JwtSecurityToken.Audiences;

                const int GroupTruncateLength = 3;
                // Example: audiences a, b, c, d give "a, b, c, ..."; no audiences give "None".
                if (groups.Count() > GroupTruncateLength)
                {
                    groups = groups.Take(GroupTruncateLength).Concat(new[] { "..." });
                }
                else if (!groups.Any())
                {
                    groups = new[] { "None" };
                }
                return string.Join(", ", groups);
            }
        }

        public string Username
        {
            get
            {
                if (IsCloudToken())
                {
                    // Cloud tokens take the user name from the name claim and other tokens from
                    // the subject. With no token, this returns null.
                    Claim usernameClaim = JwtSecurityToken.Claims.FirstOrDefault(c => c.Type == "name");
                    return usernameClaim?.Value;
                }

                return JwtSecurityToken?.Subject;
            }
        }

        bool IsCloudToken()
        {
	        return JwtSecurityToken?.Claims.FirstOrDefault(c => c.Type == "idp_access_token") != null;
        }

        public IReadOnlyCollection<string> AccessGroups
        {
            get
            {
                if (JwtSecurityToken == null)
                {
                    return Array.Empty<string>();
                }

                return JwtSecurityToken.Claims.Where(c => c.Type == "accessGroups").Select(c => c.Value).ToList();
            }
        }

        /// <summary>
        /// Only ACTIVE (2) is above UNLICENSED (0); every negative state is inactive.
        /// </summary>
        public bool IsLicenseActive => CurrentState > LicenseState.UNLICENSED;

        private void UpdatePermissions()
        {
            if (JwtSecurityToken == null)
            {
                CurrentState = LicenseState.UNLICENSED;
            }
            else
            {
                DateTime now = DateTime.UtcNow;

                // A start time up to 10 seconds ahead of local UTC is still accepted. Example:
                // ValidFrom at now + 5 s does not mark the license UNLICENSED.
                if (JwtSecurityToken.ValidFrom > now.AddSeconds(10))
                {
                    CurrentState = LicenseState.UNLICENSED;
                }
                else if (LicenseExpirationUtcTime == DateTime.MinValue || LicenseExpirationUtcTime <= now)
                {
                    CurrentState = LicenseState.EXPIRED;
                }
                else
                {
                    CurrentState = LicenseState.ACTIVE;
                }
            }

            // An inactive license passes null, so both permissions are false.
            Permissions = new LicensePermissions(IsLicenseActive ? JwtSecurityToken : null);
            // The user name is hashed before logging.
            _logger.DebugFormat("License updated: Valid={0}, Permissions={1}, User={2}, Group={3}",
                IsLicenseActive, Permissions, CreateHash(Username), Group);
        }

        public override string ToString()
        {
            return JsonSerializer.Serialize(this);
        }

        public string MakeTimeRemainingString()
        {
            // An inactive license prints 0h 0m 0s. The h specifier prints only the hours
            // component, so 26 h 3 m 4 s remaining shows as 2h 3m 4s.
            TimeSpan timeRemaining = IsLicenseActive
               ? LicenseExpirationUtcTime - DateTime.UtcNow
               : TimeSpan.Zero;

            return timeRemaining.ToString(@"h\h\ m\m\ s\s");
        }

        public string MakeExpirationDateString()
        {
            DateTime expirationTime = LicenseExpirationUtcTime;

            if (expirationTime == DateTime.MinValue)
                return null;

            // Converted to local time and formatted as a long date in the current culture.
            return expirationTime.ToLocalTime().Date.ToLongDateString();
        }

        public static string CreateHash(string input, string salt = null)
        {
            if (input == null)
            {
                // A null input returns the literal text "null" rather than a hash.
                return "null";
            }

            using (var sha256 = SHA256.Create())
            {
                byte[] bytes = Encoding.ASCII.GetBytes(input);
                if (!string.IsNullOrEmpty(salt))
                {
                    // The salt bytes are placed in front of the input bytes before hashing.
                    bytes = Encoding.ASCII.GetBytes(salt).Concat(bytes).ToArray();
                }

                byte[] sha256Bytes = sha256.ComputeHash(bytes);
                var str = new StringBuilder();

                for (int i = 0; i < sha256Bytes.Length; i++)
                {
                    // Each byte becomes two uppercase hex digits, so the 32-byte digest yields a
                    // 64-character string.
                    str.Append(sha256Bytes[i].ToString("X2"));
                }
                return str.ToString();
            }
        }
    }
}
