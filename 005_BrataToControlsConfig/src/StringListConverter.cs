/*
 * Turns a bound string list into text for display: an IList of "a" and "b" gives "a, b", and any
 * other value, including null, gives an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace BrataTo.Controls.Config
{
    /// <summary>
    /// Consumes an IList and outputs a comma-separated string of all elements
    /// </summary>
    class StringListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IList<string> stringList)
            {
                return String.Join(", ", stringList);
            }
            else
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion back is not supported and always yields null.
            return null;
        }
    }
}
