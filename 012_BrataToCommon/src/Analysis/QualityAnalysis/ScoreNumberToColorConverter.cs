/*
 * Maps a numeric score to one of six fixed brushes for WPF binding. Convert takes an int as is, or
 * floors a float or double, and uses the result directly as an index into the shared static array.
 * Any other value type yields null. ConvertBack always returns null.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;
using System.Windows.Media;

namespace BrataTo.Common.Analysis.QualityAnalysis
{
    public class ScoreNumberToColorConverter : IValueConverter
    {
        /// <summary>
        /// Parses a hex colour string with WPF's BrushConverter and casts the result to
        /// SolidColorBrush.
        /// </summary>
        private static SolidColorBrush BrushConverter(string colorHex)
        {
            BrushConverter converter = new BrushConverter();
            return (SolidColorBrush)converter.ConvertFromString(colorHex);
        }

        /// <summary>
        /// The position in this array is the score: 0 is the grey "ignored" colour, and 1 to 5 run
        /// from red to green.
        /// </summary>
        public static readonly SolidColorBrush[] scoreColors = new SolidColorBrush[]
        {
            BrushConverter("#D8D8D8"), // Ignored
            BrushConverter("#FB4000"), // Red
            BrushConverter("#EFA31F"), // Orange
            BrushConverter("#D6C705"), // Yellow
            BrushConverter("#9AC403"), // Yellow-green
            BrushConverter("#65BC04"), // Green
        };

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int index = 0;
            if (value is Int32)
            {
                index = (Int32)value;
            }
            else if (value is float)
            {
                // Flooring rounds fractional scores down, so 3.7 selects index 3, the yellow
                // brush.
                index = (int)Math.Floor((Single)value);
            }
            else if (value is double)
            {
                index = (int)Math.Floor((Double)value);
            }
            else
            {
                // Unknown data type.
                return null;
            }
            return scoreColors[index];
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
