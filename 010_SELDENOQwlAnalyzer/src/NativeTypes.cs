/*
 * Declares the value types passed to or returned from the native library. The numeric values of
 * the `IOMode`, `Features` and `Status` members cross the boundary as plain integers, so they must
 * match what the native side expects.
 */
namespace SELDENO.QwlAnalyzer;

using System;
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

[StructLayout(LayoutKind.Sequential)]
internal struct DocHandle
{
    public int Id;
}

/// <summary>
/// Flags combine bitwise. For example, `EarsTemplates | LegacyScoring` is 5.
/// </summary>
[Flags]
public enum Features
{
    None = 0,
    EarsTemplates = 1,
    KestrelTemplates = 2,
    LegacyScoring = 4
}

public enum IOMode : int
{
    Utf8 = 1,
    Office = 2,
    Html = 3,
    Markdown = 4
}

internal enum Status
{
    Ok = 1,
    Error = 2
}

/// <summary>
/// Serialized as member names such as "VagueWords", not numbers.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ProblemTypeIdentifier
{
    ExcessiveContinuances,
    NoDirectives,
    MultipleImperatives,
    NoImperatives,
    NegativeImperatives,
    OptionalEscape,
    VagueWords,
    UniversalQuantifiers,
    IncompleteSentences,
    PassiveVoice,
    Justification,
    OptionalOpen,
    Superfluous,
    CrossReferencing,
    Immeasurable,
    NonSpecific
}
