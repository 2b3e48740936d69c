using System.ComponentModel;
using log4net;
using BrataTo.Core;
using BrataTo.IdentityManagement;

namespace BrataTo.Telemetry
{
    internal sealed class TelemetrySettings : UserSettingsGroup
    {
        private static readonly TelemetrySettings _default =
            ((TelemetrySettings)(UserSettingsRepository.Instance.GetSettingGroup<TelemetrySettings>()));

        public static TelemetrySettings Default
        {
            get
            {
                return _default;
            }
        }
        
        [global::System.ComponentModel.DefaultValue(true)]
        public bool TelemetryEnabled {
            get;set;
        }
        
        [global::System.ComponentModel.DefaultValue("some valid json serialized")]
        public string SystemDetails {
            get;set;
        }
    }
}
