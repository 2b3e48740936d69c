/*
 * Declares user-settings defaults through DefaultValue attributes, covering task pane sizes, a
 * similarity threshold, dialog prompts, a server timeout, telemetry timing and dismissed
 * notifications. Default is fetched once from the settings repository when the type initializes,
 * and all callers share that same instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using BrataTo.Core;

namespace BrataTo.Common
{
    public sealed class SystemSettings : UserSettingsGroup
    {
        private static readonly SystemSettings _default = UserSettingsRepository.Instance.GetSettingGroup<SystemSettings>();
        public static SystemSettings Default => _default;

        [DefaultValue(700)]
        public int TaskPaneWidth { get; set; }

        /// <summary>
        /// The threshold is kept as the text "0.5", so readers must parse it before use.
        /// </summary>
        [DefaultValue("0.5")]
        public string MinSimilarityScore { get; set; }

        [DefaultValue(true)]
        public bool ShowRemoveReqMsgDialog { get; set; }

        [DefaultValue(true)]
        public bool ShowReanalyzeReqMsgDialog { get; set; }

        /// <summary>
        /// The value is in milliseconds, so 60000 is 60 seconds.
        /// </summary>
        [DefaultValue(60000)]
        public int ServerTimeoutMS { get; set; }

        [DefaultValue(false)]
        public bool PopulateTag { get; set; }

        [DefaultValue(700)]
        public int TaskpaneUndockedHeight { get; set; }

        [DefaultValue(650)]
        public int TaskpaneUndockedWidth { get; set; }

        /// <summary>
        /// The DateTime default comes from text that the type converter parses.
        /// </summary>
        [DefaultValue(typeof(DateTime), "1970-1-1")]
        public DateTime TelemetryRequestDate { get; set; }

        /// <summary>
        /// The interval is counted in days, with 21 as the default.
        /// </summary>
        [DefaultValue(21)]
        public int TelemetryRequestIntervalDays { get; set; }

        [DefaultValue(true)]
        public bool EarsEnabled { get; set; }

        [DefaultValue("")]
        public string NotificationsDismissedVersion { get; set; }

        /// <summary>
        /// This property has no DefaultValue attribute and no initializer.
        /// </summary>
        public List<string> NotificationsDismissedIds { get; set; }
    }
}
