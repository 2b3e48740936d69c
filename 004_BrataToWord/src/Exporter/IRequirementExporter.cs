using System.Collections.Generic;

namespace BrataTo.Word.Exporter
{
    /// <summary>
    /// Abstraction for exporting requirements to a file.
    /// </summary>
    public interface IRequirementExporter
    {
        /// <summary>
        /// Exports the specified requirements to the specified file.
        /// </summary>
        /// <param name="requirements">Enumerable of requirements to export.</param>
        /// <param name="fileName">Absolute path to the output file.</param>
        void ExportRequirementsToFile(IEnumerable<string> requirements, string fileName);
    }
}
