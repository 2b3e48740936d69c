using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace BrataTo.Analysis
{
    /// <summary>
    /// One analysis configuration: its raw JSON and the summary read from it. A modified copy is
    /// the user's local edit of a configuration that has not been saved to the server.
    /// </summary>
    public class BrataToConfiguration
    {
        public BrataToConfiguration(JsonObject configData, bool isModifiedCopy = false)
        {
            ConfigData = configData;
            IsModifiedCopy = isModifiedCopy;
        }

        /// <summary>
        /// The first built-in configuration of the engine's latest schema.
        /// </summary>
        public static BrataToConfiguration Default { get; } = ConfigurationUtil.GetSeldenoConfigs().First();

        public JsonObject ConfigData { get; }

        public bool IsModifiedCopy { get; }

        public BrataToConfigurationSummary Summary => new BrataToConfigurationSummary(ConfigData, IsModifiedCopy);

        public string ConfigurationId => Summary.ConfigurationId;

        public string ConfigurationName => Summary.ConfigurationName;

        public string ConfigurationDisplayName => Summary.ConfigurationDisplayName;

        /// <summary>
        /// The list of the ListPattern entity's first resource; empty when there is none.
        /// </summary>
        public List<string> ExclusionPrefixes
        {
            get
            {
                var data = ConfigData["data"];
                var entity = data?["analysisEntityList"]?.AsArray()
                    .FirstOrDefault(e => (string)e?["detectionEngine"] == "ListPattern");
                var resourceId = (string)entity?["resources"]?.AsArray().FirstOrDefault();
                var resource = data?["resourceList"]?.AsArray()
                    .FirstOrDefault(r => resourceId != null && (string)r?["id"] == resourceId);
                return resource?["list"]?.AsArray().Select(p => (string)p).ToList() ?? new List<string>();
            }
        }

        /// <summary>
        /// A modified copy with its own deep copy of the configuration data.
        /// </summary>
        public BrataToConfiguration CreateModified() =>
            new BrataToConfiguration(JsonNode.Parse(ConfigData.ToJsonString()).AsObject(), true);

        public bool HasEqualConfigData(JsonObject other) => JsonNode.DeepEquals(ConfigData, other);

        public static async Task<BrataToConfiguration> ReadConfigAsync(Stream stream)
        {
            var node = await JsonNode.ParseAsync(stream).ConfigureAwait(false);
            return new BrataToConfiguration(node?.AsObject() ?? throw new JsonException("Empty configuration."));
        }
    }
}
