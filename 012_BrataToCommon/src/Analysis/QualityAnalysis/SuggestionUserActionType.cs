/*
 * Enumerates the actions a user can take on rewrite suggestions, including copying.
 */
namespace BrataTo.Common.Analysis.QualityAnalysis
{
    public enum SuggestionUserActionType
    {
        UseSuggestion,
        DeclineRewrite,
        CopySingle,
        CopyAll,
        CopyPartial
    }
}
