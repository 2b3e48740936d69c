/*
 * Kinds of analysis; AnalysisCancelledControl shows their ToString names in its message.
 */
namespace BrataTo.Common.Analysis
{
    public enum AnalysisType
    {
        Quality,
        Consistency,
        Similarity
    }
}
