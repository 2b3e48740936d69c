/*
 * Code-behind of a WPF control that turns its buttons into two bubbling routed events, so one
 * handler on an ancestor can serve every list entry. The rewrite button sends the
 * AnalyzedRequirement taken from DataContext. The use, copy and decline buttons raise
 * SuggestionUserAction with the action, the requirement, the clicked suggestion and its position
 * among SuggestedRewrites; copy also sends the copied text.
 */
using BrataTo.Analysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrataTo.Common.Analysis.QualityAnalysis
{
    /// <summary>
    /// Rewrite part of one requirement in the quality list; its DataContext is the
    /// AnalyzedRequirement. It only raises routed events: the view host does the rewriting and
    /// acts on the user's choice.
    /// </summary>
    public partial class RewriteControl : UserControl
    {
        public static readonly RoutedEvent RewriteRequestedEvent = EventManager.RegisterRoutedEvent(
            "RewriteRequested", RoutingStrategy.Bubble, typeof(RewriteRequestedEventHandler), typeof(RewriteControl));

        public static readonly RoutedEvent SuggestionUserActionEvent = EventManager.RegisterRoutedEvent(
            "SuggestionUserAction", RoutingStrategy.Bubble, typeof(SuggestionUserActionEventHandler), typeof(RewriteControl));

        public RewriteControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The as-cast yields null when DataContext is not an AnalyzedRequirement, and the events
        /// then carry null.
        /// </summary>
        private AnalyzedRequirement AnalyzedRequirement => DataContext as AnalyzedRequirement;

        private void RewriteButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RewriteRequestedEventArgs(RewriteRequestedEvent, AnalyzedRequirement));
        }

        private void UseButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseSuggestionUserAction(SuggestionUserActionType.UseSuggestion, (SuggestedRequirement)((FrameworkElement)sender).DataContext);
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            var suggestion = (SuggestedRequirement)((FrameworkElement)sender).DataContext;
            // The text is on the clipboard before the event is raised, so handlers see it already
            // copied.
            Clipboard.SetText(suggestion.Requirement);
            RaiseSuggestionUserAction(SuggestionUserActionType.CopySingle, suggestion, suggestion.Requirement);
        }

        private void DeclineButton_Click(object sender, RoutedEventArgs e)
        {
            // Decline concerns the whole rewrite, so no suggestion and no index are sent.
            RaiseSuggestionUserAction(SuggestionUserActionType.DeclineRewrite, null);
        }

        private void RaiseSuggestionUserAction(SuggestionUserActionType action, SuggestedRequirement suggestion, string copiedText = null)
        {
            var analyzedRequirement = AnalyzedRequirement;
            // IndexOf compares with the list's own equality, e.g. the third suggestion gives 2 and
            // one no longer in the list gives -1. The index is null without a suggestion, a
            // requirement or a rewrites list.
            int? index = suggestion == null ? null : analyzedRequirement?.SuggestedRewrites?.ToList().IndexOf(suggestion);
            RaiseEvent(new SuggestionUserActionEventArgs(SuggestionUserActionEvent, action, analyzedRequirement, suggestion, index, copiedText));
        }
    }
}
