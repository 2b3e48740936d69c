/*
 * Small string helpers for formatting, casing, cutting at a match, escaping control characters and
 * length limits.
 */
using System.Text;

namespace BrataTo.Common.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// string.Format throws FormatException when a placeholder index has no matching argument.
        /// </summary>
        public static string FormatWith(this string str, params object[] formatArgs) => string.Format(str, formatArgs);


        /// <summary>
        /// Only the first character is lowercased, so "HelloWorld" becomes "helloWorld"; an empty
        /// string throws on str[0].
        /// </summary>
        public static string ToCamelCase(this string str)
        {
            char lower = char.ToLower(str[0]);
            str = lower + str.Substring(1);
            return str;
        }

        public static string SubstringBeforeLast(this string str, string match)
        {
            int lastOccurance = str.LastIndexOf(match);
            if (lastOccurance == -1) { return str; }

            // This reduces to lastOccurance: for "a.b.c" with ".", the last index is 3, 5-(5-3)=3,
            // and the result is "a.b".
            int charsToSubstring = str.Length - (str.Length - lastOccurance);
            return str.Substring(0, charsToSubstring);
        }

        /// <summary>
        /// Takes a multi-line string and converts all newline characters to literal strings, making single-line output.
        /// </summary>
        public static string MakeOneLine(this string str)
        {
            // Each of the five control characters becomes a backslash and a letter, so "a\r\nb"
            // turns into a six-character single line.
            StringBuilder sb = new StringBuilder(str.Length);
            foreach (char c in str)
            {
                switch (c)
                {
                    case '\n':
                        sb.Append(@"\n");
                        break;
                    case '\f':
                        sb.Append(@"\f");
                        break;
                    case '\r':
                        sb.Append(@"\r");
                        break;
                    case '\t':
                        sb.Append(@"\t");
                        break;
                    case '\v':
                        sb.Append(@"\v");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }

        public static string Truncate(this string str, int maxLength)
        {
            // Null and empty input are returned unchanged; a negative maxLength on any other
            // string makes Substring throw.
            if (string.IsNullOrEmpty(str)) { return str; }

            if (str.Length > maxLength)
            {
                return str.Substring(0, maxLength);
            }

            return str;
        }
    }
}
