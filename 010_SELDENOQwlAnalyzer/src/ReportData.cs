/*
 * Objects deserialized from native JSON with camelCase keys, for example `allowedImperatives` and
 * `enabledProblemTypes`.
 */
namespace SELDENO.QwlAnalyzer;

using System.Collections.Generic;
using System.Text.Json.Serialization;

public class RewriterData
{
    public string Requirement { get; set; }

    public string Exclusions { get; set; }
}

public class RewriterConfigData
{
    public List<string> AllowedImperatives { get; set; }

    public List<ProblemTypeIdentifier> EnabledProblemTypes { get; set; }
}
