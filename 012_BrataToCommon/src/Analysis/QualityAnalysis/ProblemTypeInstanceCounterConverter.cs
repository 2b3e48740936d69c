/*
 * Turns a problem-type counter into a display label for WPF bindings: a counter with no type reads
 * "All", and a typed one shows its matching details entry's text.
 */
using BrataTo.Analysis.Quality;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace BrataTo.Common.Analysis.QualityAnalysis
{
    class ProblemTypeInstanceCounterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other value, including null, gets an empty label.
            if (value is ProblemTypeInstanceCounter counter)
            {
                if (!counter.Type.HasValue)
                {
                    return "All";
                }
                // Finds the details entry whose identifier equals the counter's type and uses its
                // string form.
                return ProblemTypeDetails.Values
                    .FirstOrDefault(v => v.TypeIdentifer == counter.Type.Value).ToString();
            }
            return string.Empty;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The label is never parsed back into a counter.
            return null;
        }
    }
}
