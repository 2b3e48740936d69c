/*
 * Turns a Word content control into plain requirement text, or returns null when the text is blank
 * or reading it throws. The paragraphs of the control's range are joined, with the list number put
 * before the first one. The range's own text is used instead when the joined text is longer.
 */
using System;
using System.Text;
using log4net;
using Microsoft.Office.Interop.Word;

namespace BrataTo.Word.Exporter {
    internal static class RequirementControlTextExtractor {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(RequirementControlTextExtractor));

        public static string Extract(ContentControl contentControl) {
            try {
                var requirementText = GetContentIncludedText(contentControl.Range);
                return string.IsNullOrWhiteSpace(requirementText) ? null : requirementText;
            } catch (Exception e) {
                _logger.Error("An error occurred while creating requirement text from content control. ", e);
                return null;
            }
        }

        private static string GetContentIncludedText(Microsoft.Office.Interop.Word.Range reqRange) {
            var requirementTextFromParas = new StringBuilder();
            var firstIteration = true;

            foreach (Paragraph paragraph in reqRange.Paragraphs) {
                // Character code 7 becomes a carriage return (13), so these breaks appear as '\r',
                // which DoorsExporter uses to cut names.
                var paraText = paragraph.Range.Text.Replace(Convert.ToChar(7), Convert.ToChar(13));

                if (firstIteration) {
                    // Only the first paragraph gets its list string and a tab; later list items
                    // keep their bare text.
                    if (paragraph.Range.ListFormat.ListString.Length > 0)
                        paraText = paragraph.Range.ListFormat.ListString + "\t" + paraText;
                    firstIteration = false;
                }

                requirementTextFromParas.Append(paraText);
            }

            return TrimRequirementTextToContainOnlyWhatIsWithInRange(requirementTextFromParas.ToString(), reqRange);
        }

        private static string TrimRequirementTextToContainOnlyWhatIsWithInRange(string requirementText, Microsoft.Office.Interop.Word.Range reqRange) {
            var requirementMatchingRangeText = reqRange.Text;

            if (reqRange.ListFormat.ListString.Length > 0)
                requirementMatchingRangeText = reqRange.ListFormat.ListString + "\t" + requirementMatchingRangeText;

            // If a control covers 15 characters of a 40-character paragraph, 40 > 15, so the range
            // text (with any list prefix) is returned. Joined text that is no longer than the
            // range text is kept, with its replaced characters.
            if (requirementText.Length <= requirementMatchingRangeText.Length)
                return requirementText;

            return requirementMatchingRangeText;
        }
    }
}
