/*
 * Defines WPF routed-event arguments and a matching handler signature that report what a user did
 * with one requirement's rewrite suggestions. The action kind and the analyzed requirement are
 * always supplied. The suggestion, its index and any copied text are optional and stay null when
 * the raising code leaves them out.
 */
using BrataTo.Analysis;
using System.Windows;

namespace BrataTo.Common.Analysis.QualityAnalysis
{
    /// <summary>
    /// Carries what a user did with the rewrite suggestions of one requirement.
    /// </summary>
    public class SuggestionUserActionEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The optional parameters let one constructor cover actions that have no chosen suggestion
        /// or copied text.
        /// </summary>
        public SuggestionUserActionEventArgs(RoutedEvent routedEvent, SuggestionUserActionType suggestionUserAction, AnalyzedRequirement analyzedRequirement,
            SuggestedRequirement suggestedRequirement = null, int? selectedSuggestionIndex = null, string copiedText = null) : base(routedEvent)
        {
            SuggestionUserAction = suggestionUserAction;
            AnalyzedRequirement = analyzedRequirement;
            SuggestedRequirement = suggestedRequirement;
            SelectedSuggestionIndex = selectedSuggestionIndex;
            CopiedText = copiedText;
        }

        public SuggestionUserActionType SuggestionUserAction { get; }

        public AnalyzedRequirement AnalyzedRequirement { get; }

        public SuggestedRequirement SuggestedRequirement { get; }

        /// <summary>
        /// This is nullable so that an action without a selected suggestion can leave it unset.
        /// </summary>
        public int? SelectedSuggestionIndex { get; }

        public string CopiedText { get; }
    }


    public delegate void SuggestionUserActionEventHandler(
        object sender,
        SuggestionUserActionEventArgs e);
}
