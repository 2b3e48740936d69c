using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace BrataTo.Common.Analysis.QualityAnalysis
{
    /// <summary>
    /// The quality tab's WPF content: overall score, alert and warning counts, problem counts and
    /// the list of analysed requirements. The host sets the figures after each analysis.
    /// </summary>
    public partial class QualityAnalysisResultView : UserControl
    {
        private float _overallScore;
        private int _overallScoreBinIndex = -1;
        private string _overallScoreDisplay;
        private int _warningCount;
        private int _alertCount;
        private bool _analysisIsCurrent;

        public QualityAnalysisResultView()
        {
            InitializeComponent();
        }

        public AnalysisListView AnalysisListView => analysisListView;

        /// <summary>
        /// False once requirements were removed after the analysis; the view then says so.
        /// </summary>
        public bool AnalysisIsCurrent
        {
            get => _analysisIsCurrent;
            set
            {
                _analysisIsCurrent = value;
                notCurrentText.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public float OverallScore
        {
            get => _overallScore;
            set
            {
                _overallScore = value;
                scoreView.Score = value;
            }
        }

        /// <summary>
        /// -1 means no bin, as after a removal.
        /// </summary>
        public int OverallScoreBinIndex
        {
            get => _overallScoreBinIndex;
            set
            {
                _overallScoreBinIndex = value;
                scoreView.ScoreBinIndex = value;
            }
        }

        public string OverallScoreDisplay
        {
            get => _overallScoreDisplay;
            set
            {
                _overallScoreDisplay = value;
                scoreText.Text = "Score: " + value;
            }
        }

        public int WarningCount
        {
            get => _warningCount;
            set
            {
                _warningCount = value;
                warningText.Text = "Warnings: " + value.ToString(CultureInfo.CurrentCulture);
            }
        }

        public int AlertCount
        {
            get => _alertCount;
            set
            {
                _alertCount = value;
                alertText.Text = "Alerts: " + value.ToString(CultureInfo.CurrentCulture);
            }
        }
    }
}
