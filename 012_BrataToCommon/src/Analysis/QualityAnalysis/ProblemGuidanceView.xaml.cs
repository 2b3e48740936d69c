/*
 * Fills three text blocks from a Problem's type details when the control's data context changes:
 * the tooltip becomes the recommendation text, and the positive and negative examples become
 * colored text. Both formatting helpers treat "**" as a toggle marker, splitting the string on it
 * and switching between plain and emphasized runs, and they clear the target inlines first.
 */
using BrataTo.Analysis.Quality;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace BrataTo.Common.Analysis.QualityAnalysis
{
    public partial class ProblemGuidanceView : UserControl
    {
        enum ExampleType
        {
            Positive,
            Negative
        };

        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ProblemGuidanceView));

        public ProblemGuidanceView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast assumes the data context is a Problem; a null context returns early and leaves
        /// the inlines that were shown for the previous problem.
        /// </summary>
        private void QualityAlert_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Problem problem = (Problem)e.NewValue;
            if (problem == null) { return; }
            ProblemTypeDetails problemDetail = problem.ProblemData;

            BoldRecommendationText(problemDetail.Tooltip, RecoText.Inlines);
            ColorExampleText(problemDetail.PositiveExample, ExampleType.Positive, CorrectExText.Inlines);
            ColorExampleText(problemDetail.NegativeExample, ExampleType.Negative, IncorrectExText.Inlines);
        }

        private static void ColorExampleText(string text, ExampleType type, InlineCollection target)
        {
            target.Clear();

            Color color;
            switch (type)
            {
                case ExampleType.Positive:
                    color = Color.FromRgb(92, 215, 0); // A bright green
                    break;
                case ExampleType.Negative:
                    color = Color.FromRgb(251, 64, 0); // A bright orange
                    break;
                default:
                    color = Color.FromRgb(0, 0, 0);  // black
                    break;
            }

            // Splitting drops empty pieces, so the starting toggle state depends on whether the
            // text opens with the marker. For "Use **shall** now" the parts are "Use ", "shall"
            // and " now", and only "shall" gets the color and bold weight.
            var parts = text.Split(new[] { "**" }, System.StringSplitOptions.RemoveEmptyEntries);
            bool bold = text.StartsWith("**");


            foreach (var part in parts)
            {
                var run = new Run(part);

                if (bold)
                {
                    run.Foreground = new SolidColorBrush(color);
                    run.FontWeight = FontWeights.Bold;
                }

                target.Add(run);
                bold = !bold;
            }
        }

        /// <summary>
        /// Uses the same toggling as ColorExampleText, but emphasized runs are only made bold and
        /// keep the inherited color.
        /// </summary>
        public static void BoldRecommendationText(string text, InlineCollection target)
        {
            target.Clear();

            var parts = text.Split(new[] { "**" }, System.StringSplitOptions.RemoveEmptyEntries);
            bool isBold = text.StartsWith("**");

            foreach (var part in parts)
            {
                var run = new Run(part);

                if (isBold)
                {
                    run.FontWeight = FontWeights.Bold;
                }

                target.Add(run);
                isBold = !isBold;
            }
        }
    }
}
