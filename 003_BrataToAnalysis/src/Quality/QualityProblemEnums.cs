/*
 * Enums for problem types, trigger word categories and severities. Each is written to and read
 * from JSON as its member name rather than its number, through JsonStringEnumConverter.
 */
using System.Text.Json.Serialization;

namespace BrataTo.Analysis.Quality{
    /// <summary>
    /// Identifies problem types keyed to search words from configuration.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter<ProblemTypeIdentifier>))]
    public enum ProblemTypeIdentifier
    {
        /// <summary>
        /// These names become JSON text and also the string keys of the AnalysisSnapshotData
        /// summaries, so renaming a member changes saved output.
        /// </summary>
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
        NonSpecific,
        TemplateSection,
        TemplateError
    }

    /// <summary>
    /// Identifies problem types corresponding to word categories from configuration.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter<TriggerWordCategoryIdentifier>))]
    public enum TriggerWordCategoryIdentifier
    {
        Continuances,
        Directives,
        Imperatives,
        Negatives,
        OptionalEscape,
        Vagues,
        UniversalQuantifiers,
        Justification,
        /// <summary>
        /// These two categories are separate here, while ProblemTypeIdentifier has only the single
        /// IncompleteSentences member.
        /// </summary>
        IncompleteFirstSentence,
        IncompleteSentence,
        PassiveVoice,
        OptionalOpen,
        Superfluous,
        CrossReferencing,
        Immeasurable,
        NonSpecific
    }
    /// <summary>
    /// The implicit values run from Warning = 0 to Critical = 3. JSON stores the name, so
    /// reordering changes only integer casts and comparisons.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter<ProblemSeverity>))]
    public enum ProblemSeverity
    {
        Warning,
        Minor,
        Major,
        Critical
    }

    [JsonConverter(typeof(JsonStringEnumConverter<ETemplateProblemSeverity>))]
    public enum ETemplateProblemSeverity
    {
        Required,
        Recommended
    }
}
