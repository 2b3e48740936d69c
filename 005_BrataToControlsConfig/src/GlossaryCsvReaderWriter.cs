/*
 * Reads and writes glossary entries as CSV with CsvHelper, using separate class maps for reading
 * and for writing. Reading checks the file extension, matches headers regardless of case, skips
 * rows whose first field is blank, and loads everything into a list, logging and rethrowing any
 * failure. Writing reports failure through a boolean instead of an exception. A template writer
 * produces a sample file with three example terms. All errors go to one shared log4net logger.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using CsvHelper;
using System.IO;
using CsvHelper.Configuration;
using BrataTo.Controls.Config.ViewModels;
using System;
using log4net;
using CsvHelper.TypeConversion;
using System.Globalization;

namespace BrataTo.Controls.Config
{
    internal static class GlossaryCsvReaderWriter
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(GlossaryCsvReaderWriter));
        /// <summary>
        /// Used by reads only. Header names from the file and from the map are both lowercased
        /// before matching, so a header of PHRASE still maps to Phrase. A row whose first column is
        /// empty or whitespace is dropped before mapping.
        /// </summary>
        private static CsvConfiguration _csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture) {
            PrepareHeaderForMatch = args => args.Header.ToLower(),
            ShouldSkipRecord = row => string.IsNullOrWhiteSpace(row.Row.GetField(0))
        };
        public sealed class GlossaryResourceReadMap : ClassMap<GlossaryResourceModel>
        {
            public GlossaryResourceReadMap()
            {
                Map(m => m.Phrase, false)
                  .Name("Phrase");
                Map(m => m.Definition, false)
                  .Name("Definition");
                // Only Phrase and Definition come from the file. These members are ignored so that
                // the file needs no column for them.
                Map(m => m.PhraseFirstCharLower, false)
                  .Ignore();
                Map(m => m.Id, false)
                  .Ignore();
                Map(m => m.IsRetained, false)
                  .Ignore();
            }
        }
        public class FirstCharLowercaseConverter : ITypeConverter
        {
            public object ConvertFromString(string text, IReaderRow row, MemberMapData memberMapData)
            {
                if (string.IsNullOrEmpty(text))
                    return text;
                return char.ToLower(text[0]) + text.Substring(1);
            }

            public string ConvertToString(object value, IWriterRow row, MemberMapData memberMapData)
            {
                if (value == null)
                    return null;
                return value.ToString();
            }
        }
        public sealed class GlossaryResourceWriteMap : ClassMap<GlossaryResourceModel>
        {
            public GlossaryResourceWriteMap()
            {
                // Writes just two columns, Phrase and then Definition, in that order.
                Map(m => m.Phrase, true)
                  .Name("Phrase");
                Map(m => m.Definition, true)
                  .Name("Definition");
            }
        }

        /// <summary>
        /// Reads a glossary from a CSV file at the specified file location.
        /// </summary>
        internal static IEnumerable<GlossaryResourceModel> ReadGlossaryCsv(string filePath)
        {
            // The comparison is exact and case-sensitive, so a path ending in .CSV or having no
            // extension is rejected before the file is opened.
            if(Path.GetExtension(filePath) != ".csv")
            {
                _logger.ErrorFormat("Failed to read glossary from file: {0}. File is not a CSV file.", filePath);
                throw new FileFormatException("File is not a CSV file.");
            }
            IEnumerable<GlossaryResourceModel> terms = null;
            using (var reader = new StreamReader(filePath))
            using (var csvInput = new CsvReader(reader, _csvConfig))
            {
                csvInput.Context.RegisterClassMap<GlossaryResourceReadMap>();
                
                try
                {
                    // GetRecords is evaluated lazily, so ToList forces the whole file to be read
                    // while the reader and stream are still open. A bad row therefore surfaces
                    // here as an exception, which is logged and rethrown to the caller.
                    terms = csvInput.GetRecords<GlossaryResourceModel>().ToList<GlossaryResourceModel>();
                }
                catch (Exception ex)
                {
                    _logger.Error(string.Format("Failed to read glossary from file: {0}", filePath), ex);
                    throw;
                }
            }
            return terms;
        }

        /// <summary>
        /// Writes a glossary to a CSV file at the specified file location.
        /// </summary>
        internal static bool TryWriteGlossaryCsv(string filePath, IEnumerable<GlossaryResourceModel> glossary)
        {
            // Any failure, including one while opening the file, is logged and turned into a false
            // return instead of propagating.
            try
            {
                using (var writer = new StreamWriter(filePath))
                using (var csvOutput = new CsvWriter(writer, CultureInfo.InvariantCulture))
                {
                    csvOutput.Context.RegisterClassMap<GlossaryResourceWriteMap>();
                    csvOutput.WriteRecords(glossary);
                }
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(string.Format("Failed to write glossary to file: {0}", filePath), ex);
                return false;
            }
        }

        private static List<object> _exampleGlossary = new List<object>()
        {
            new {Phrase = "Example Term", Definition = "Definition"},
            new {Phrase = "Another Example Term", Definition = "Definition"},
            new {Phrase = "Third Example Term", Definition = "Definition"}
        };

        internal static void WriteGlossaryTemplate(string fileName)
        {
            using (var writer = new StreamWriter(fileName))
            using (var csvOutput = new CsvWriter(writer, CultureInfo.InvariantCulture))
            {
                csvOutput.Context.RegisterClassMap<GlossaryResourceReadMap>();
                // Only the record writing is inside the try. A failure while opening the file
                // propagates to the caller, while a failure while writing the rows is logged and
                // swallowed.
                try
                {
                    csvOutput.WriteRecords(_exampleGlossary);
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to write glossary template to file.", ex);
                }
            }

        }

    }
}
