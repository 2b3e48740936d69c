namespace SELDENO.QwlAnalyzer;

using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Nodes;

/// <summary>
/// Codes are read by name, so each member must match the engine's spelling. Renaming one breaks the
/// error mapping.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<EErrorCode>))]
internal enum EErrorCode
{
    Other,
    JsonError,
    CmdError,
    UnknownHandle,
    UnknownEntity,
    DuplicateTriggerWord,
    Locked,
}

/// <summary>
/// Error payload the engine sends on failure. Details may be null, as for the errors built in
/// Unlock.
/// </summary>
internal class QwlError
{
    public EErrorCode Code { get; set; }
    public string Message { get; set; }
    /// <summary>
    /// Native json object for future extensibility, such that we don't have to go back
    /// and change the C# code if we add more in the future.
    /// </summary>
    public JsonObject Details { get; set; }
}
