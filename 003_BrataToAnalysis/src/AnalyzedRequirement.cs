using BrataTo.Analysis.Quality;
using BrataTo.Analysis.Terms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace BrataTo.Analysis
{
    /// <summary>
    /// The quality result of one requirement as the engine returns it, with the state the
    /// result view and the rewriter keep on it.
    /// </summary>
    public class AnalyzedRequirement : INotifyPropertyChanged
    {
        int _score;
        List<Problem> _problems = new List<Problem>();
        List<GlossaryTerm> _glossaryTerms = new List<GlossaryTerm>();
        TemplateAnalysisResult _templateAnalysisResult;
        string _requirementText;
        bool _isExpanded;
        bool _isSelected;
        List<SuggestedRequirement> _suggestedRewrites = new List<SuggestedRequirement>();
        RewriteOutcome _rewriteOutcome;
        RewriteRequestFailureReason _rewriteRequestFailureReason;
        bool _isRewriteInProgress;

        public int Score { get => _score; set => Set(ref _score, value); }
        public List<Problem> Problems { get => _problems; set => Set(ref _problems, value); }
        public List<GlossaryTerm> GlossaryTerms { get => _glossaryTerms; set => Set(ref _glossaryTerms, value); }
        public TemplateAnalysisResult TemplateAnalysisResult { get => _templateAnalysisResult; set => Set(ref _templateAnalysisResult, value); }
        public string RequirementText { get => _requirementText; set => Set(ref _requirementText, value); }

        [JsonIgnore]
        public Requirement Requirement { get; set; }

        [JsonIgnore]
        public List<Term> TermList { get; set; }

        [JsonIgnore]
        public bool IsExpanded { get => _isExpanded; set => Set(ref _isExpanded, value); }

        [JsonIgnore]
        public bool IsSelected { get => _isSelected; set => Set(ref _isSelected, value); }

        [JsonIgnore]
        public IReadOnlyList<SuggestedRequirement> SuggestedRewrites => _suggestedRewrites;

        [JsonIgnore]
        public RewriteOutcome RewriteOutcome { get => _rewriteOutcome; set => Set(ref _rewriteOutcome, value); }

        [JsonIgnore]
        public RewriteRequestFailureReason RewriteRequestFailureReason { get => _rewriteRequestFailureReason; set => Set(ref _rewriteRequestFailureReason, value); }

        [JsonIgnore]
        public bool IsRewriteInProgress { get => _isRewriteInProgress; set => Set(ref _isRewriteInProgress, value); }

        [JsonIgnore]
        public string RewriteOperationId { get; set; }

        [JsonIgnore]
        public string RewriteElapsedTime { get; set; }

        [JsonIgnore]
        public bool RewriteAutoTriggered { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes over the engine's fields of a newer result, so that views bound to this instance
        /// show the new result.
        /// </summary>
        public void AssignSerialized(AnalyzedRequirement other)
        {
            Score = other.Score;
            Problems = other.Problems;
            GlossaryTerms = other.GlossaryTerms;
            TemplateAnalysisResult = other.TemplateAnalysisResult;
            RequirementText = other.RequirementText;
        }

        public void SetSuggestedRewrites(List<SuggestedRequirement> suggestions)
        {
            _suggestedRewrites = suggestions ?? new List<SuggestedRequirement>();
            NotifyPropertyChanged(nameof(SuggestedRewrites));
        }

        public void ClearSuggestedRewrites() => SetSuggestedRewrites(null);

        void Set<T>(ref T field, T value, [CallerMemberName] string property = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            NotifyPropertyChanged(property);
        }

        void NotifyPropertyChanged(string property) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }
}
