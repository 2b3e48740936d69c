using System.IO;
using System.IO.Compression;

namespace BrataTo.Common.Telemetry
{
    /// <summary>Packs the telemetry log files (Telemetry_*.jsonl and their backups) into one zip file.</summary>
    public class TelemetryPackager
    {
        public const string TELEMETRY_FILE_PATTERN = "Telemetry_*.jsonl*";

        /// <summary>An existing destination file is replaced.</summary>
        public void Package(string logDirectory, string destinationPath)
        {
            if (File.Exists(destinationPath))
                File.Delete(destinationPath);

            using var zip = ZipFile.Open(destinationPath, ZipArchiveMode.Create);
            foreach (var file in Directory.GetFiles(logDirectory, TELEMETRY_FILE_PATTERN))
            {
                // The log may be open for writing, so it is read with sharing allowed.
                using var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                using var target = zip.CreateEntry(Path.GetFileName(file)).Open();
                source.CopyTo(target);
            }
        }
    }
}
