/*
 * Writes requirement texts to a UTF-8 CSV file, created or overwritten, with a header row and one
 * row per requirement. Each row holds a running number, the fixed type "Requirement", a short name
 * cut from the text, and the full text.
 */
using CsvHelper;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BrataTo.Word.Exporter
{
    public class DoorsExporter : IRequirementExporter
    {
        /// <summary>
        /// Length of the name when the text has no carriage return after its first character.
        /// </summary>
        private static readonly int SUMMARY_SIZE = 100;

        public void ExportRequirementsToFile(IEnumerable<string> requirements, string fileName) {
            using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.UTF8)) {
                CsvWriter csvFile = new CsvWriter(sw, System.Globalization.CultureInfo.CurrentCulture, false);
                csvFile.WriteField("Identifier");
                csvFile.WriteField("Artifact Type");
                csvFile.WriteField("Name");
                csvFile.WriteField("Primary Text");
                csvFile.NextRecord();

                // Identifiers start at 1 and follow the enumeration order of requirements.
                int i = 1;
                foreach (var req in requirements) {
                    csvFile.WriteField(i++);
                    csvFile.WriteField("Requirement");
                    csvFile.WriteField(CreateNameForRequirement(req));
                    csvFile.WriteField(req);
                    csvFile.NextRecord();
                }
            }
        }

        private string CreateNameForRequirement(string requirement) {
            var firstBreakIndex = requirement.IndexOf('\r');

            // Index 0 and -1 (no '\r') both fall back to SUMMARY_SIZE. "Log errors\rDetails" gives
            // index 10 and the name "Log errors". A 250-character text without '\r' is cut to its
            // first 100 characters. A 30-character text fails the length check and is returned
            // whole, trimmed.
            var nameLength = firstBreakIndex > 0 ? firstBreakIndex : SUMMARY_SIZE;

            if (nameLength < requirement.Length)
                return requirement.Substring(0, nameLength).Trim();

            return requirement.Trim();
        }
    }
}
