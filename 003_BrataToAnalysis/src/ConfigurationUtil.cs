using SELDENO.QwlAnalyzer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace BrataTo.Analysis
{
    /// <summary>
    /// Schema and built-in configuration queries, answered by the analysis engine.
    /// </summary>
    public static class ConfigurationUtil
    {
        public static Version CurrentShemaVersion => Version.Parse(QwlConfig.GetLatestSchemaVersion());

        /// <summary>
        /// Brings a configuration to the engine's latest schema; throws for an unsupported one.
        /// </summary>
        public static JsonNode MigrateConfiguration(string configJson)
        {
            if (!QwlConfig.IsSupportedSchema(configJson))
                throw new NotSupportedException("The configuration's schema version is not supported.");
            return JsonNode.Parse(QwlConfig.IsLatestSchema(configJson) ? configJson : QwlConfig.ConvertToLatest(configJson));
        }

        public static IEnumerable<Guid> GetSeldenoConfigIds() =>
            GetSeldenoConfigs().Select(c => Guid.Parse((string)c.ConfigData["configurationId"]));

        public static IEnumerable<string> GetSeldenoConfigNames() =>
            GetSeldenoConfigs().Select(c => (string)c.ConfigData["configurationName"]);

        /// <summary>
        /// The engine's built-in configurations of its latest schema.
        /// </summary>
        public static IEnumerable<BrataToConfiguration> GetSeldenoConfigs() =>
            QwlConfig.GetSeldenoConfigsForVersion(QwlConfig.GetLatestSchemaVersion())
                .Select(c => new BrataToConfiguration(JsonNode.Parse(c).AsObject()));
    }
}
