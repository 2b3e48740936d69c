/*
 * Stores identifying metadata for a configuration. It is built either from a JSON object read key
 * by key, or by System.Text.Json through the attributed constructor. Both paths compute the
 * display name once, during construction. All properties are get-only, so a summary cannot change
 * after it is built. Two static arrays expose the identifier and name lists that ConfigurationUtil
 * returns.
 */
using System.Collections.Immutable;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace BrataTo.Analysis
{
    public sealed class BrataToConfigurationSummary
    {
        public string ConfigurationId { get; }
        public string ConfigurationName { get; }
        public int ConfigurationVersion { get; }
        public string ConfigurationSchemaVersion { get; }
        public long ModifiedDate { get; }
        public string MinClientVersion { get; }
        public string PublishedBy { get; }
        /// <summary>
        /// These two properties are excluded from serialization, so a deserialized summary gets
        /// IsModifiedCopy only from the JSON constructor, which sets it to false.
        /// </summary>
        [JsonIgnore]
        public bool IsModifiedCopy { get; }

        [JsonIgnore]
        public string ConfigurationDisplayName { get; }

        /// <summary>
        /// A missing key gives a null string or version 0. ModifiedDate and PublishedBy keep their
        /// defaults on this path.
        /// </summary>
        internal BrataToConfigurationSummary(JsonObject configData, bool isModifiedCopy = false)
        {
            ConfigurationId = configData["configurationId"]?.GetValue<string>();
            ConfigurationName = configData["configurationName"]?.GetValue<string>();
            ConfigurationVersion = configData["configurationVersion"]?.GetValue<int>() ?? 0;
            ConfigurationSchemaVersion = configData["configurationSchemaVersion"]?.GetValue<string>();
            MinClientVersion = null;
            IsModifiedCopy = isModifiedCopy;
            ConfigurationDisplayName = BuildDisplayName(IsModifiedCopy, ConfigurationName, ConfigurationVersion);
        }

        /// <summary>
        /// System.Text.Json matches these parameters to the same-named properties. The modified
        /// flag is not a parameter, so it is always false here.
        /// </summary>
        [JsonConstructor]
        public BrataToConfigurationSummary(
            string configurationId,
            string configurationName,
            int configurationVersion,
            string configurationSchemaVersion,
            long modifiedDate,
            string minClientVersion,
            string publishedBy)
        {
            ConfigurationId = configurationId;
            ConfigurationName = configurationName;
            ConfigurationVersion = configurationVersion;
            ConfigurationSchemaVersion = configurationSchemaVersion;
            ModifiedDate = modifiedDate;
            MinClientVersion = minClientVersion;
            PublishedBy = publishedBy;
            IsModifiedCopy = false;
            ConfigurationDisplayName = BuildDisplayName(IsModifiedCopy, ConfigurationName, ConfigurationVersion);
        }

        /// <summary>
        /// Example: name "Base", version 3 and modified gives "Base(3)*". A version of 0 or less
        /// drops the parentheses, giving "Base" or "Base*".
        /// </summary>
        private static string BuildDisplayName(bool isModified, string name, int version) =>
            name + (version > 0 ? $"({version})" : "") + (isModified ? "*" : "");

        internal static readonly ImmutableArray<System.Guid> DefaultConfigIds =
            [.. ConfigurationUtil.GetSeldenoConfigIds()];

        internal static readonly ImmutableArray<string> DefaultConfigNames =
            [.. ConfigurationUtil.GetSeldenoConfigNames()];
    }
}
