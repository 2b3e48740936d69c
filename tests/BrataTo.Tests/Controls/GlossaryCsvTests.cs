/*
 * Tests glossary CSV import and export through GlossaryCsvReaderWriter, along with
 * GlossaryEntityModel's handling of terms that differ only in letter case. Each test gets its own
 * temporary directory: the constructor creates it, WriteFile puts fixture text in it, and Dispose
 * deletes it with everything inside. Imported terms go to PopulateDuplicates. Setting their
 * IsRetained flags decides AllDuplicatesResolved, and the retained terms are then passed to
 * OverWriteGlossary.
 */
using System;
using System.IO;
using System.Linq;
using BrataTo.Controls.Config;
using BrataTo.Controls.Config.ViewModels;
using CsvHelper;
using Xunit;

namespace BrataTo.Tests.Controls
{
    /// <summary>
    /// Glossary import, duplicate resolution, export and template of the configuration editor
    /// (005), through the classes the glossary view drives.
    /// </summary>
    public class GlossaryCsvTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so no two tests share this directory.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "brata-glossary-" + Guid.NewGuid().ToString("N"));

        public GlossaryCsvTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        private string WriteFile(string name, string text)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void Import_WithDuplicates_IsResolvedByKeepingOneEntryPerTerm()
        {
            // Headers match in any case; the blank row is skipped; "Help"/"help" collide.
            string path = WriteFile("g.csv", "PHRASE,definition\nHelp,first\nvalue,  b  \n  ,skipped\nhelp,second\nHZ,c\n");
            var terms = GlossaryCsvReaderWriter.ReadGlossaryCsv(path).ToList();
            // The row with a blank phrase is dropped, and the other four rows keep the order they
            // have in the file.
            Assert.Equal(new[] { "Help", "value", "help", "HZ" }, terms.Select(t => t.Phrase));

            var model = new GlossaryEntityModel(Guid.NewGuid());
            // The return value is true because "Help" and "help" collide. Those two, in file
            // order, are the only duplicates listed.
            Assert.True(model.PopulateDuplicates(terms));
            Assert.Equal(new[] { "Help", "help" }, model.Duplicates.Select(t => t.Phrase));
            // The initial state counts as resolved: the first duplicate is retained and the second
            // is not. The steps below go both, second only, neither, and then second again.
            Assert.True(model.AllDuplicatesResolved);

            // Keeping both, then neither, leaves the import blocked; keeping only the second frees it.
            model.Duplicates[1].IsRetained = true;
            Assert.False(model.AllDuplicatesResolved);
            model.Duplicates[0].IsRetained = false;
            Assert.True(model.AllDuplicatesResolved);
            model.Duplicates[1].IsRetained = false;
            Assert.False(model.AllDuplicatesResolved);
            model.Duplicates[1].IsRetained = true;

            // "value" and "HZ" are not duplicates and stay retained, so only "Help" is left out of
            // the new glossary.
            model.OverWriteGlossary(terms.Where(t => t.IsRetained).ToList());
            Assert.Equal(new[] { "value", "help", "HZ" }, model.GlossaryEntries.Select(t => t.Phrase));
            Assert.Equal(3, model.ImportCount);
            // With only one spelling of each term left, nothing collides and the call returns
            // false.
            Assert.False(model.PopulateDuplicates(model.GlossaryEntries.ToList()));
        }

        [Fact]
        public void Import_MissingHeader_NamesTheMissingColumn()
        {
            string path = WriteFile("g.csv", "Term,Definition\nx,y\n");
            var ex = Assert.Throws<HeaderValidationException>(() => GlossaryCsvReaderWriter.ReadGlossaryCsv(path));
            // The file has "Term" in place of "Phrase", so Phrase is the only missing header
            // reported. Distinct folds any repeated reports of it into one.
            Assert.Equal(new[] { "Phrase" }, ex.InvalidHeaders.Select(h => h.Names[0]).Distinct());
        }

        [Fact]
        public void Import_BadFile_IsRejected()
        {
            // WindowsBase's FileFormatException, the type the glossary view maps to "not a CSV file".
            var notCsv = Assert.ThrowsAny<FormatException>(() => GlossaryCsvReaderWriter.ReadGlossaryCsv(WriteFile("g.txt", "Phrase,Definition\nx,y\n")));
            // The type is checked by its full name, because the assertion above only requires some
            // FormatException, and this is the type that marks a file as not being CSV.
            Assert.Equal("System.IO.FileFormatException", notCsv.GetType().FullName);
            // A stray quote inside an unquoted field makes the CSV parser throw.
            Assert.ThrowsAny<CsvHelperException>(() => GlossaryCsvReaderWriter.ReadGlossaryCsv(WriteFile("bad.csv", "Phrase,Definition\nab\"c,d\n")));
        }

        [Fact]
        public void Export_WritesPhraseAndDefinitionThatImportAgain()
        {
            var model = new GlossaryEntityModel(Guid.NewGuid());
            // The comma, the run of spaces and the quotes check that export quotes and escapes
            // fields so they survive a round trip.
            model.Add(new GlossaryResourceModel(Guid.NewGuid(), "rate,  limit", "max \"calls\", per second"));
            model.Add(new GlossaryResourceModel(Guid.NewGuid(), "user", "a person"));
            string path = Path.Combine(_dir, "out.csv");

            Assert.True(GlossaryCsvReaderWriter.TryWriteGlossaryCsv(path, model.GlossaryEntries));
            Assert.Equal("Phrase,Definition", File.ReadLines(path).First());
            var back = GlossaryCsvReaderWriter.ReadGlossaryCsv(path).ToList();
            // The phrase comes back with its two spaces reduced to one, while the quoted
            // definition is unchanged.
            Assert.Equal(new[] { "rate, limit", "user" }, back.Select(t => t.Phrase));
            Assert.Equal(new[] { "max \"calls\", per second", "a person" }, back.Select(t => t.Definition));

            // A path in a directory that does not exist makes the write return false instead of
            // throwing.
            Assert.False(GlossaryCsvReaderWriter.TryWriteGlossaryCsv(Path.Combine(_dir, "missing", "out.csv"), model.GlossaryEntries));
        }

        [Fact]
        public void Template_IsAnImportableGlossary()
        {
            string path = Path.Combine(_dir, "glossary_template.csv");
            GlossaryCsvReaderWriter.WriteGlossaryTemplate(path);
            var terms = GlossaryCsvReaderWriter.ReadGlossaryCsv(path).ToList();
            // The template is valid import input: three example terms, each with "Definition" as
            // its definition.
            Assert.Equal(new[] { "Example Term", "Another Example Term", "Third Example Term" }, terms.Select(t => t.Phrase));
            Assert.All(terms, t => Assert.Equal("Definition", t.Definition));
        }
    }
}
