/*
 * Internal settings group holding two JWT strings, each declared with an empty default; Default
 * comes once from the settings repository at type initialization.
 */
using System.ComponentModel;
using BrataTo.Core;

namespace BrataTo.Common
{
    internal sealed class TokenSettings : UserSettingsGroup
    {
        private static readonly TokenSettings _default = UserSettingsRepository.Instance.GetSettingGroup<TokenSettings>();
        public static TokenSettings Default => _default;

        [DefaultValue("")]
        public string ResetJwt { get; set; }

        [DefaultValue("")]
        public string LicenseJwt { get; set; }
    }
}
