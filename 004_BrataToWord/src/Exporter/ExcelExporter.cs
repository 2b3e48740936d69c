/*
 * Writes each requirement text as a one-field record, with no header row and in enumeration order,
 * to a UTF-8 CSV file that is created or overwritten.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using CsvHelper;

namespace BrataTo.Word.Exporter {
    public class ExcelExporter : IRequirementExporter {
        public void ExportRequirementsToFile(IEnumerable<string> requirements, string fileName) {
            using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.UTF8)) {
                CsvWriter csvFile = new CsvWriter(sw, System.Globalization.CultureInfo.CurrentCulture, false);

                foreach (var req in requirements) {
                    csvFile.WriteField(req);
                    csvFile.NextRecord();
                }
            }
        }
    }
}
