/*
 * Code-behind of a WPF list whose items are AnalyzedRequirement objects. It turns selection
 * changes and button clicks inside the item templates into events, leaving all document work to
 * subscribers. A button inside an entry finds its requirement by walking from the button to its
 * list container and reading that DataContext. Problem, glossary term and EARS buttons read their
 * own DataContext for the item they show. Phrase events carry the requirement's OfficeId and the
 * item's Span.
 */
using BrataTo.Analysis;
using BrataTo.Analysis.Quality;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrataTo.Common.Analysis.QualityAnalysis
{
    /// <summary>
    /// The list of analysed requirements in the quality view. It tells the host what the user
    /// picked; the host highlights, selects and removes.
    /// </summary>
    public partial class AnalysisListView : UserControl
    {
        public event EventHandler<AnalyzedRequirementEventArgs> RequirementSelected;
        public event EventHandler<AnalyzedRequirementEventArgs> RequirementRemoved;
        public event EventHandler<ProblemSelectedEventArgs> ProblemSelected;
        public event RoutedEventHandler TemplateResultSelected;
        public event EventHandler<SinglePhraseEventArgs> EarsComponentSelected;
        public event EventHandler<SinglePhraseEventArgs> GlossaryTermSelected;

        public AnalysisListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selects and shows the entry of the requirement; null or an unanalysed one clears the
        /// selection.
        /// </summary>
        public void SelectedRequirement(Requirement requirement)
        {
            // Entries are matched by OfficeId rather than by reference, so a separate Requirement
            // object for the same item still matches. A null requirement matches nothing.
            var entry = requirementList.Items.Cast<AnalyzedRequirement>()
                .FirstOrDefault(ar => requirement != null && ar.Requirement?.OfficeId == requirement.OfficeId);
            // A selection change made here raises SelectionChanged, so a found entry is reported
            // through RequirementSelected just like a user click.
            requirementList.SelectedItem = entry;
            if (entry != null)
            {
                requirementList.ScrollIntoView(entry);
            }
        }

        private void RequirementList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection (null) raises no event.
            if (requirementList.SelectedItem is AnalyzedRequirement analyzedRequirement)
            {
                RequirementSelected?.Invoke(this, new AnalyzedRequirementEventArgs(analyzedRequirement));
            }
        }

        /// <summary>
        /// The requirement whose list entry holds the clicked button.
        /// </summary>
        private AnalyzedRequirement OwnerOf(object sender) =>
            (AnalyzedRequirement)((FrameworkElement)ItemsControl.ContainerFromElement(requirementList, (DependencyObject)sender)).DataContext;

        /// <summary>
        /// Only reports the request; the entry stays in the list until the host removes it.
        /// </summary>
        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            RequirementRemoved?.Invoke(this, new AnalyzedRequirementEventArgs(OwnerOf(sender)));
        }

        private void ProblemButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the Problem it shows, while OwnerOf supplies the
            // requirement that holds it.
            var problem = (Problem)((FrameworkElement)sender).DataContext;
            ProblemSelected?.Invoke(this, new ProblemSelectedEventArgs(OwnerOf(sender).Requirement.OfficeId, problem));
        }

        private void GlossaryTermButton_Click(object sender, RoutedEventArgs e)
        {
            var term = (GlossaryTerm)((FrameworkElement)sender).DataContext;
            GlossaryTermSelected?.Invoke(this, new SinglePhraseEventArgs(OwnerOf(sender).Requirement.OfficeId, term.Span));
        }

        private void EarsComponentButton_Click(object sender, RoutedEventArgs e)
        {
            var section = (TemplateSection)((FrameworkElement)sender).DataContext;
            EarsComponentSelected?.Invoke(this, new SinglePhraseEventArgs(OwnerOf(sender).Requirement.OfficeId, section.Span));
        }

        /// <summary>
        /// Forwards the original routed arguments, so subscribers get no requirement or span from
        /// this event.
        /// </summary>
        private void TemplateButton_Click(object sender, RoutedEventArgs e)
        {
            TemplateResultSelected?.Invoke(this, e);
        }
    }
}
