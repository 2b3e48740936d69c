/*
 * Draws a fractional score as a rectangle over a row of pips. Setting Score fires OnScoreChanged,
 * which raises PropertyChanged for the computed ScoreRect so that bindings read it again.
 * ScoreRect is worked out from the current Score on every get, and ScoreBinIndex is a separate int
 * property that defaults to -1.
 */
using System.ComponentModel;
using System.Runtime.Remoting.Contexts;
using System.Windows;
using System.Windows.Controls;

namespace BrataTo.Common.Analysis.QualityAnalysis
{
    public partial class FractionalScoreView : UserControl, INotifyPropertyChanged
    {
        const float MAX_SCORE = 5f;
        const int PIP_WIDTH = 25;
        const int BORDER_WIDTH = 2;

        public static readonly DependencyProperty ScoreProperty =
            DependencyProperty.Register(
                nameof(Score), typeof(float), typeof(FractionalScoreView),
                new PropertyMetadata(0f, OnScoreChanged));

        public FractionalScoreView()
        {
            InitializeComponent();
        }

        public float Score
        {
            get => (float)GetValue(ScoreProperty);
            set => SetValue(ScoreProperty, value);
        }

        /// <summary>
        /// Registered as the change callback for Score; ScoreRect has no dependency property behind
        /// it, so this notification is the only signal that it changed.
        /// </summary>
        private static void OnScoreChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FractionalScoreView)d).OnPropertyChanged(nameof(ScoreRect));
        }

        /// <summary>
        /// The width covers each pip plus one border for every whole pip, and the rectangle is
        /// shifted right by one border. For Score 3.5 the width is 3.5*25 + 3*2 = 93.5, giving a
        /// rectangle at x 2 that is 93.5 wide and 50 high.
        /// </summary>
        public Rect ScoreRect
        {
            get{
                double width = Score * PIP_WIDTH + System.Math.Floor(Score) * BORDER_WIDTH;
                return new Rect(BORDER_WIDTH, 0, width, 50);
            }
        }

        public static readonly System.Windows.DependencyProperty ScoreBinIndexProperty =
            System.Windows.DependencyProperty.Register(
                nameof(ScoreBinIndex), typeof(int), typeof(FractionalScoreView),
                new System.Windows.PropertyMetadata(-1));


        public int ScoreBinIndex
        {
            get => (int)GetValue(ScoreBinIndexProperty);
            set => SetValue(ScoreBinIndexProperty, value);
        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
