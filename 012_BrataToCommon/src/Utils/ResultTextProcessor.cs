using BrataTo.Analysis;
using System.Text.RegularExpressions;

namespace BrataTo.Common.Utils
{
    public static class ResultTextProcessor
    {
        static readonly Regex WHITE_SPACE_REGEX = new Regex(@"[\s]+"); // matches one or more whitespace character

        // Remove multiple whitespace characters with one space and remove leading/trailing whitespace
        public static string ReplaceMultipleWhiteSpacesWithOneSpace(string text)
        {
            // Any whitespace run, including tabs and line breaks, becomes one space. Null text
            // throws.
            return WHITE_SPACE_REGEX.Replace(text, " ").Trim();
        }

        // Remove multiple whitespace characters with one space and remove leading/trailing whitespace, replace bullets, replace carriage returns with spaces and remove BEL characters
        public static string ProcessTextForNodeDisplay(string fullText)
        {
            return ReplaceBullets(ReplaceMultipleWhiteSpacesWithOneSpace(fullText)).Replace("\r", " ").Replace("\u0007", "");
        }

        /// <summary>
        /// Word bullet characters from the private-use range are swapped for a standard bullet.
        /// </summary>
        public static string ReplaceBullets(string text)
        {
            return Regex.Replace(text, "[\\uF0B7]", "•");
        }

        public static string GetRequirementNodeDisplayText(Requirement requirement)
        {
            var displayId = "";
            // The space is added only with an ID, so an unnumbered requirement gets no leading
            // space. A null FullText concatenates as empty.
            if (!string.IsNullOrEmpty(requirement.DisplayId))
            {
                displayId = requirement.DisplayId + " ";
            }

            return ProcessTextForNodeDisplay(displayId + requirement.FullText);
        }
    }
}
