/*
 * Carries the details of a native duplicate trigger word error. The native `Details` JSON object
 * is read with a camelCase policy, so its `phrase` and `categories` keys fill `Phrase` and
 * `Categories`, and the message comes from the native error.
 */
namespace SELDENO.QwlAnalyzer;

using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

public class DuplicateTriggerException : Exception
{
    public string Phrase { get; }
    public List<string> Categories { get; }

    internal DuplicateTriggerException(QwlError qwlError) : base(qwlError.Message)
    {
        var details = qwlError.Details.Deserialize<DuplicateErrorDetails>(_jsonSerializationOptions);
        Phrase = details.Phrase;
        Categories = details.Categories;
    }

    private static readonly JsonSerializerOptions _jsonSerializationOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    internal class DuplicateErrorDetails
    {
        public string Phrase { get; set; }

        public List<string> Categories { get; set; }
    }
}
