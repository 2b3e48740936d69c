/*
 * Holds the data a quality analysis results view binds to: the analyzed requirements taken from
 * the result manager, the server type from the connection data, the rewrite thresholds and insert
 * permission fixed at construction, and a choice between two rewrite styles. Only
 * SelectedRewriteStyle can be set, and it raises PropertyChanged; every other property is
 * read-only and returns the field captured in the constructor. The problem-type counters start as
 * an empty collection, which callers fill through the exposed instance.
 */
using BrataTo.Analysis;
using BrataTo.Common.Licensing;
using BrataTo.IdentityManagement;
using BrataTo.Rewriter;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Contexts;

namespace BrataTo.Common.Analysis.QualityAnalysis
{
    public class QualityAnalysisResultViewModel : INotifyPropertyChanged
    {
        private ServerType _serverType;

        private ObservableCollection<RewriteStyleOption> _rewriteStyleOptions;
        private RewriteStyleOption _selectedRewriteStyle;
        private readonly bool _allowRewriteInsert;

        private readonly int _manualRewriteThreshold;
        private readonly int _automaticRewriteThreshold;
        private ObservableCollection<ProblemTypeInstanceCounter> _problemTypeInstanceCounters = new ObservableCollection<ProblemTypeInstanceCounter>();
        private ObservableCollection<AnalyzedRequirement> _analyzedRequirements;

        /// <summary>
        /// When callers leave them out, the manual rewrite threshold defaults to 5 and the
        /// automatic one to 4; both values are stored without checks and are only exposed for
        /// binding.
        /// </summary>
        public QualityAnalysisResultViewModel(AnalysisResultManager analysisResultManager, ConnectionManager conectionManager, bool allowRewriteInsert, int manualRewriteThreshold = 5, int automaticRewriteThreshold = 4)
        {
            // Keeps the collection instance that the result manager exposes, so changes made to
            // that collection reach bindings on AnalyzedRequirements.
            _analyzedRequirements = analysisResultManager.AnalysisResults.AnalyzedRequirements;
            _serverType = conectionManager.ServerData.ServerType;
            _allowRewriteInsert = allowRewriteInsert;
            _manualRewriteThreshold = manualRewriteThreshold;
            _automaticRewriteThreshold = automaticRewriteThreshold;

            _rewriteStyleOptions = new ObservableCollection<RewriteStyleOption>()
            {
                new RewriteStyleOption(){ RewriteStyle= RewriteStyle.Default},
                new RewriteStyleOption(){RewriteStyle = RewriteStyle.EARS}
            };
            // The first option, Default, starts selected; going through the setter raises
            // PropertyChanged.
            SelectedRewriteStyle = _rewriteStyleOptions[0];
        }

        public ObservableCollection<ProblemTypeInstanceCounter> ProblemTypeInstanceCounters
        {
            get => _problemTypeInstanceCounters;
        }

        public ObservableCollection<AnalyzedRequirement> AnalyzedRequirements
        {
            get => _analyzedRequirements;
        }

        public ServerType ServerType
        {
            get => _serverType;
        }

        public int ManualRewriteThreshold
        {
            get => _manualRewriteThreshold;
        }

        public int AutomaticRewriteThreshold
        {
            get => _automaticRewriteThreshold;
        }

        public bool AllowRewriteInsert
        {
            get => _allowRewriteInsert;
        }

        public ObservableCollection<RewriteStyleOption>
            RewriteStyleOptions
        {
            get => _rewriteStyleOptions;
        }

        public RewriteStyleOption SelectedRewriteStyle
        {
            get => _selectedRewriteStyle;
            // Raises PropertyChanged only when the new value differs under !=, so assigning the
            // option that is already selected raises nothing.
            set
            {
                if (_selectedRewriteStyle != value)
                {
                    _selectedRewriteStyle = value;
                    OnPropertyChanged(nameof(SelectedRewriteStyle));
                }
            }
        }

#pragma warning disable CS8618 // Non-nullable field must contain a non-null value when exiting constructor. Consider declaring as nullable.
        /// <summary>
        /// Sets up only an empty requirements list; the rewrite options stay null, no style is
        /// selected and ServerType keeps its default value.
        /// </summary>
        public QualityAnalysisResultViewModel()
#pragma warning restore CS8618 // Non-nullable field must contain a non-null value when exiting constructor. Consider declaring as nullable.
        {
            _analyzedRequirements = new ObservableCollection<AnalyzedRequirement>();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the name when this is called from a property without an
        /// argument; SelectedRewriteStyle passes the name explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
