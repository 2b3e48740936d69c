using BrataTo.Core;
using System.ComponentModel;

namespace BrataTo.Word
{
    sealed class WordSystemSettings : UserSettingsGroup
    {
        public WordSystemSettings() { }

        public static WordSystemSettings Default { get { return _default; } }

        /// <summary>
        /// Fetched once from the shared repository when the type is first used, so every caller of
        /// Default gets the same instance.
        /// </summary>
        static readonly WordSystemSettings _default = UserSettingsRepository
            .Instance
            .GetSettingGroup<WordSystemSettings>();

        /// <summary>
        /// Show a message dialog after the Autofind operation completes. This 
        /// message provides details on how many Requirements were successfully 
        /// located and information about what to do next. 
        /// </summary>
        [DefaultValue(true)]
        public bool ShowAfterAutofindMsgDialog { get; set; }

        [DefaultValue(3000)]
        public int RequirementCountLimit { get; set; }
    }
}
