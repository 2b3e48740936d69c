/*
 * Drives the Excel add-in's services through the ExcelBook helper and asserts on the names, cell
 * values, formatting, events and workbook state they leave. Each test opens its own workbook with
 * a header row and two requirement rows, marks cells with Mark, and reads the marks back through
 * the NameBindingManager, whose bindings pair a named range with a requirement. All tests share
 * the one Excel application and session held by ExcelHost. Joining the "Server" collection gives
 * the class the shared server fixture, and xUnit runs the tests of one collection one at a time.
 * Disposing each book closes its workbook.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrataTo.Analysis;
using BrataTo.Common.Analysis.Snapshots;
using BrataTo.Common.BrataToDocument;
using BrataTo.Common.Main;
using BrataTo.Common.Model;
using BrataTo.Common.RequirementMarking;
using BrataTo.Common.Templates;
using BrataTo.Core;
using BrataTo.Excel;
using BrataTo.Excel.Main;
using BrataTo.Excel.NamedRanges;
using BrataTo.Excel.RequirementMarking;
using BrataTo.Excel.Utils;
using BrataTo.IdentityManagement;
using BrataTo.Tests.Session;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace BrataTo.Tests.Excel
{
    /// <summary>
    /// The Excel add-in (011) on the stand-in workbook: its start, and behind the licence the
    /// marking, ID column, erasers, background, templates, clean-up, selection, text replace,
    /// highlighting, save/reopen, snapshot gate and the marking screen.
    /// </summary>
    [Collection("Server")]
    public class ExcelAddInTests
    {
        /// <summary>
        /// R1 and R2 fill B2 and B3. Several tests compare requirement text and character positions
        /// against them, so editing these strings moves the spans the highlighting test expects.
        /// </summary>
        private const string R1 = "The pump shall start within 5 s.";
        private const string R2 = "The valve shall close when the pump stops.";
        /// <summary>
        /// Shared server fixture from the "Server" collection; it is passed to every workbook the
        /// class opens.
        /// </summary>
        private readonly StandInServer _server;

        public ExcelAddInTests(StandInServer server) => _server = server;

        /// <summary>
        /// Rows are written from A1 down: the header in row 1, "R-1" and R1 in row 2, and "R-2", R2
        /// and "see R-1" in row 3. The null leaves C2 empty, which is why marking B2:C3 later gives
        /// three names instead of four.
        /// </summary>
        private Task<ExcelBook> OpenAsync() => ExcelBook.OpenAsync(_server,
            new[] { "ID", "Requirement", "Note" },
            new[] { "R-1", R1, null },
            new[] { "R-2", R2, "see R-1" });

        /// <summary>
        /// Sorts the bindings by SortPriority and returns each named range's relative local
        /// address. The false/false arguments give "B2" rather than "$B$2", so the expected lists
        /// can be written plainly.
        /// </summary>
        private static IReadOnlyList<string> Marked(ExcelBook book) =>
            book.Names.GetAllItems().OrderBy(b => b.SortPriority).Select(b => b.NamedRange.RefersToRange.get_AddressLocal(false, false)).ToList();

        [Fact]
        public void AddInStartsAsOfficeStartsItAndGivesTheRibbon()
        {
            // Reading ExcelHost.Ribbon starts the add-in lazily on first use, so this test works
            // whether or not it runs first; the type check confirms that ThisAddIn hands back a
            // MainRibbon as its ribbon service.
            var ribbon = Assert.IsType<MainRibbon>(ExcelHost.Ribbon);
            Assert.Contains("ribbon", ExcelHost.Ribbon.GetCustomUI("Microsoft.Excel.Workbook"));
            Assert.Same(ExcelHost.App, Globals.ThisAddIn.Application);
            Assert.NotNull(Globals.ThisAddIn.CustomTaskPanes);
            // The add-in's start must have created its log directory, and that directory must sit
            // under Excel's local user folder.
            Assert.True(Directory.Exists(BrataTo.Common.Debugging.LoggingConfig.LogFileDirectory));
            Assert.StartsWith(BrataTo.Common.Controls.OfficeApp.EXCEL.LocalUserFolderPath, BrataTo.Common.Debugging.LoggingConfig.LogFileDirectory);
        }

        [Fact]
        public async Task MarkingSelectedCellsNamesEachFilledUnmarkedCellOnce()
        {
            using var book = await OpenAsync();
            // Marking B2 alone gives one name. Marking B2:C3 afterwards adds only B3 and C3,
            // because B2 already has a mark and C2 is empty, so the total is three rather than
            // four or five.
            book.Mark("B2");
            Assert.Equal(new[] { "B2" }, Marked(book));
            book.Mark("B2:C3");
            Assert.Equal(new[] { "B2", "B3", "C3" }, Marked(book));
            // The requirements model holds one requirement per binding, so its count matches the
            // three names.
            Assert.Equal(3, book.Context.GetRequired<RequirementsModel<NameBinding>>().Count);
            // The row-2 binding carries B2's text as its requirement.
            Assert.Equal(R1, book.Names.GetAllItems().Single(b => b.NamedRange.RefersToRange.Row == 2).Requirement.FullText);

            // Nothing left to mark in the same cells: the option is off and marking does nothing.
            var options = book.Get<IMarkingOptionProvider>();
            // Index 0 is the only option ExcelBook registers (selected-cell marking). Every filled
            // cell in B2:C3 is already marked, so GetEnabled reports false, and MarkWithOption
            // still leaves exactly three names.
            book["B2:C3"].Select();
            Assert.False(options.GetEnabled(0));
            options.MarkWithOption(0);
            Assert.Equal(3, book.Names.GetAllItems().Count);
        }

        [Fact]
        public async Task IdColumnIsTakenFromTheHeaderAndGivesEachRequirementItsId()
        {
            using var book = await OpenAsync();
            book.Mark("B2:B3");
            var control = (ExcelMarkingControl)book.Get<IMarkingControl>();
            // A1 reads "ID", so column A is taken as the ID column, and each requirement's
            // DisplayId comes from column A of its own row.
            Assert.Equal("A", book.Names.GetIdColumnName(book.Sheet));
            Assert.True(control.HasIdColumn);
            Assert.Equal(new[] { "R-1", "R-2" }, book.Names.GetAllItems().OrderBy(b => b.SortPriority).Select(b => b.Requirement.DisplayId));

            // Editing an id cell updates its requirement; a selection touching the ID column cannot be marked.
            book["A3"].Value2 = "R-9";
            // The row-3 binding is looked up again by Id through Names.Item, so the check reads
            // the stored requirement after the cell edit.
            Assert.Equal("R-9", book.Names.Item(book.Names.GetAllItems().Single(b => b.NamedRange.RefersToRange.Row == 3).Id).Requirement.DisplayId);
            // A2:C2 includes the ID-column cell A2, so the marking option is disabled for the
            // whole selection.
            book["A2:C2"].Select();
            Assert.False(book.Get<IMarkingOptionProvider>().GetEnabled(0));

            // Clearing the ID column clears the ids.
            book.Names.SetWorksheetIDColumn(book.Sheet, "");
            // An empty column name removes the ID column, so every DisplayId becomes "" and the
            // control reports no ID column.
            Assert.All(book.Names.GetAllItems(), b => Assert.Equal("", b.Requirement.DisplayId));
            Assert.False(control.HasIdColumn);
        }

        [Theory]
        [InlineData("No.", "A")]
        [InlineData("Nos", null)]
        [InlineData("Identifier", "A")]
        public async Task HeaderDecidesTheIdColumn(string header, string expected)
        {
            // The sheet has only a header row. Per the cases, "No." and "Identifier" both yield
            // column A while "Nos" yields null, so a header merely starting with "No" is not
            // enough.
            using var book = await ExcelBook.OpenAsync(_server, new[] { header, "Requirement" });
            Assert.Equal(expected, NameBindingManager.DeduceIDColumnFromFirstRowText(book.Sheet));
        }

        [Fact]
        public async Task ErasersRemoveTheSelectedMarksThenAll()
        {
            using var book = await OpenAsync();
            // B2, B3 and C3 are marked; erasing B3:C3 should leave only B2.
            book.Mark("B2:C3");
            var eraser = book.Get<IMarkingEraser>();
            book["B3:C3"].Select();
            // Saved is set to true first, so the later false shows that erasing a selection marks
            // the workbook as changed.
            book.Book.Saved = true;
            eraser.EraseSelectedMarks();
            Assert.Equal(new[] { "B2" }, Marked(book));
            Assert.False(book.Book.Saved);
            // Erasing all marks clears the bindings and also every Excel Name in the workbook;
            // this workbook had no other names.
            eraser.EraseAllMarks();
            Assert.Empty(book.Names.GetAllItems());
            Assert.Empty(book.Book.Names.Cast<Name>());
        }

        [Fact]
        public async Task BackgroundToggleColoursMarksAndGivesCellsTheirOwnFillBack()
        {
            using var book = await OpenAsync();
            // B3 gets its own fill before it is marked; B2 has none. Restoring each cell's own
            // fill is checked once the toggle is switched off.
            book["B3"].Interior.Color = 65535d; // the user's yellow
            book.Mark("B2:B3");
            book.Book.Saved = true;
            var settings = book.Context.GetRequired<PerDocumentSettingsModel>();

            // Turning the background on fills both marked cells with the requirement colour
            // converted to an OLE colour. The workbook stays Saved, so colouring does not count as
            // an edit.
            settings.BackgroundColorEnabled = true;
            double marked = ColorTranslator.ToOle(NamedRangeType.Requirement.Color);
            Assert.Equal((marked, marked), ((double)book["B2"].Interior.Color, (double)book["B3"].Interior.Color));
            Assert.True(book.Book.Saved);

            // Turning the background off gives each cell its earlier fill back: B2 returns to no
            // fill (xlNone), and B3 returns to the value set before marking.
            settings.BackgroundColorEnabled = false;
            Assert.Equal((int)Constants.xlNone, (int)book["B2"].Interior.ColorIndex);
            Assert.Equal(65535d, (double)book["B3"].Interior.Color);
        }

        [Fact]
        public async Task TemplateGoesIntoTheActiveCellMarkedWithItsWordsHighlighted()
        {
            using var book = await OpenAsync();
            // D5 lies outside the filled cells. The template text goes into the active cell, and
            // that cell is then marked.
            book["D5"].Select();
            book.Get<ITemplateService>().AddTemplate(new Template
            {
                FullText = "When <trigger>, the <system> shall <response>.",
                TemplateWords = new List<TemplateWord> { new TemplateWord { Text = "When", Location = 0 }, new TemplateWord { Text = "shall", Location = 30 } },
            });
            Assert.Equal("When <trigger>, the <system> shall <response>.", (string)book["D5"].Value2);
            Assert.Equal(new[] { "D5" }, Marked(book));
            var chars = book["D5"].Characters;
            // Characters is 1-based while TemplateWord.Location is 0-based, so Location 0 maps to
            // chars[1, 4] and Location 30 maps to start 31. chars[6, 9] covers "<trigger>", which
            // must stay unbold.
            Assert.Equal((true, true, false), ((bool)chars[1, 4].Font.Bold, (bool)chars[31, 5].Font.Bold, (bool)chars[6, 9].Font.Bold));

            // In the ID column the template is written but not marked.
            book["A7"].Select();
            // A7 is in ID column A. The template text is written there, but no mark is added, so
            // the list stays at D5.
            book.Get<ITemplateService>().AddTemplate(new Template { FullText = "The <system> shall.", TemplateWords = new List<TemplateWord>() });
            Assert.Equal(new[] { "D5" }, Marked(book));
        }

        [Fact]
        public async Task CleaningRemovesEveryTraceOfTheAddIn()
        {
            using var book = await OpenAsync();
            book.Mark("B2:B3");
            // A workbook name the add-in did not create, plus a save to a fresh temporary file,
            // let the assertions show that cleaning keeps foreign names and removes every custom
            // XML part.
            book.Book.Names.Add("Total", "=Sheet1!$C$9");
            book.Book.SaveAs(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx"));
            var cleaner = book.Context.GetRequired<IDataCleaningService>();
            string cleanedId = null;
            // Records the id passed to BeforeClean, to show that the event fires with a non-null
            // id before the data goes.
            cleaner.BeforeClean += (s, id) => cleanedId = id;
            Assert.True(cleaner.HasData(book.Window));

            cleaner.CleanData(book.Window);
            Assert.False(cleaner.HasData(book.Window));
            Assert.NotNull(cleanedId);
            Assert.Equal(new[] { "Total" }, book.Book.Names.Cast<Name>().Select(n => n.Name));
            Assert.Empty(book.Book.CustomXMLParts.Cast<Microsoft.Office.Core.CustomXMLPart>());
        }

        [Fact]
        public async Task SelectionFollowsExcelAndJumpsToARequirement()
        {
            using var book = await OpenAsync();
            book.Mark("B2:B3");
            var selection = book.Get<IRequirementSelectionProvider>();
            var seen = new List<Requirement>();
            selection.SelectionChanged += (s, r) => seen.Add(r);

            // A3:C3 covers the marked B3, so SelectionChanged fires with the row-3 requirement.
            // Selecting D9 touches no mark, and seen still holds that one entry while Selection
            // stays on it.
            book["A3:C3"].Select();
            book["D9"].Select();
            var second = book.Names.GetAllItems().Single(b => b.NamedRange.RefersToRange.Row == 3).Requirement;
            Assert.Equal(new[] { second }, seen);
            Assert.Same(second, selection.Selection);

            var first = book.Names.GetAllItems().Single(b => b.NamedRange.RefersToRange.Row == 2);
            // SelectRequirement moves Excel's selection to the bound cell, which is read back as
            // an absolute address.
            selection.SelectRequirement(first.Id);
            Assert.Equal("$B$2", book.Window.RangeSelection.get_AddressLocal());
        }

        [Fact]
        public async Task ReplacingTextWritesTheCellAndCommitsTheEdit()
        {
            using var book = await OpenAsync();
            book.Mark("B2");
            var binding = book.Names.GetAllItems().Single();
            // ReplaceText updates both the cell and the bound requirement's text. It then sends
            // "^{ENTER}", which is Ctrl+Enter in SendKeys notation, and that keystroke is the last
            // one recorded.
            book.Get<IRequirementTextReplacer>().ReplaceText(binding.Id, "The pump shall start within 2 s.");
            Assert.Equal("The pump shall start within 2 s.", (string)book["B2"].Value2);
            Assert.Equal("The pump shall start within 2 s.", binding.Requirement.FullText);
            Assert.Equal("^{ENTER}", ExcelHost.App.SentKeys.Last());
        }

        [Fact]
        public async Task SnapshotContentIsTheCellTextWithItsRtf()
        {
            using var book = await OpenAsync();
            book.Mark("B2");
            var document = book.Context.GetRequired<QVSDocument>();
            // The document reports "EXCEL" as its client name and the workbook's own name as the
            // document name.
            Assert.Equal(("EXCEL", book.Book.Name), (document.ReportClientName, document.DocumentName));
            IRequirementContent content = null;
            // GetRequirementContent is called on the UI thread through UiThread.Run.
            UiThread.Run(() => { content = document.GetRequirementContent(book.Names.GetAllItems().Single().Id); return Task.CompletedTask; });
            Assert.Equal(R1, content.Text);
            // FormattedText is RTF (it starts with "{\rtf") and contains the cell text, while Text
            // is the plain cell text.
            Assert.StartsWith(@"{\rtf", content.FormattedText);
            Assert.Contains(R1, content.FormattedText);
        }

        [Fact]
        public async Task HighlightingIsUndoneToTheCellsOwnFormat()
        {
            using var book = await OpenAsync();
            // The italic is set before marking, so it is part of the cell's own format that
            // clearing must keep.
            book["B2"].Characters[5, 4].Font.Italic = true; // "pump"
            book.Mark("B2");
            book.Book.Saved = true;
            var id = book.Names.GetAllItems().Single().Id;
            var highlighting = book.Context.GetRequired<ExcelHighlightingService>();

            // Span(4, 14) is 0-based with an exclusive end, so it covers Characters[5, 10]. The
            // characters just after it (chars[16, 3]) stay unbold, and the earlier italic survives
            // under the highlight.
            highlighting.HighlightPhrases(id, new[] { new Span(4, 14) }, Color.Red);
            var chars = book["B2"].Characters;
            Assert.Equal((true, true, false), ((bool)chars[5, 10].Font.Bold, (bool)chars[5, 4].Font.Italic, (bool)chars[16, 3].Font.Bold));
            Assert.Equal((double)ColorTranslator.ToOle(Color.Red), (double)chars[5, 10].Font.Color);

            // Another phrase of the same requirement replaces the first highlight.
            highlighting.HighlightPhrases(id, new[] { new Span(15, 20) }, Color.Blue);
            Assert.Equal((false, true), ((bool)chars[5, 10].Font.Bold, (bool)chars[16, 5].Font.Bold));

            // Clearing removes all bold and colour (0) and keeps italic only where it was set
            // before (chars 5 to 8, not 9 to 14). The workbook is still Saved, so highlighting did
            // not count as an edit.
            highlighting.ClearHighlighting();
            Assert.False((bool)chars[1, R1.Length].Font.Bold);
            Assert.Equal((true, false), ((bool)chars[5, 4].Font.Italic, (bool)chars[9, 6].Font.Italic));
            Assert.Equal(0d, (double)chars[1, R1.Length].Font.Color);
            Assert.True(book.Book.Saved);
        }

        [Fact]
        public async Task SavedMarksAndIdColumnComeBackWhenReopened()
        {
            // A GUID in "N" format gives a unique file name in the temp folder, so runs do not
            // collide.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
            string[] ids;
            using (var book = await OpenAsync())
            {
                book.Context.GetRequired<PerDocumentSettingsModel>().BackgroundColorEnabled = true;
                book.Mark("B2:B3");
                ids = book.Names.GetAllItems().Select(b => b.Id).OrderBy(i => i).ToArray();
                book.Book.SaveAs(path);
                bool ended = false;
                // Closing the workbook disposes its context right away, before ExcelBook.Dispose
                // runs; Dispose's loop then no longer finds the book open and does not close it
                // again.
                book.Context.Disposed += () => ended = true;
                book.Book.Close();
                Assert.True(ended); // the context ends with the workbook
            }

            using var reopened = new ExcelBook();
            // Attaches to the reopened file. DocumentId is read from the saved custom properties,
            // and the asserts check that binding ids, display ids, text and the model count all
            // come back from the file.
            await reopened.AttachAsync(_server, ExcelHost.App.Workbooks.Open(path));
            Assert.Equal(ids, reopened.Names.GetAllItems().Select(b => b.Id).OrderBy(i => i));
            Assert.Equal(new[] { "R-1", "R-2" }, reopened.Names.GetAllItems().OrderBy(b => b.SortPriority).Select(b => b.Requirement.DisplayId));
            Assert.Equal(R2, reopened.Names.GetAllItems().Single(b => b.Requirement.DisplayId == "R-2").Requirement.FullText);
            Assert.Equal(2, reopened.Context.GetRequired<RequirementsModel<NameBinding>>().Count);
        }

        [Fact]
        public async Task SnapshotsWaitForAnIdColumnAndAnIdOnEveryRequirement()
        {
            // "Key" in A1 is not taken as an ID column, which the first message confirms, and A3
            // is left empty.
            using var book = await ExcelBook.OpenAsync(_server, new[] { "Key", "Requirement" }, new[] { "K1", R1 }, new[] { null, R2 });
            book.Mark("B2:B3");
            book.Book.Saved = true;
            // As a cloud session gives it (the QTS stand-in offers no snapshots).
            var gate = book.Services.CreateInstance<ExcelSnapshotEnabledStateService>(ServerFeatures.CreateServerFeatures(ServerType.Cloud));
            Assert.False(gate.CanCreateSnapshot());
            Assert.Equal("Please select an ID column on the marking screen to enable snapshots.", gate.GetSnapshotInfoMessage());

            book.Names.SetWorksheetIDColumn(book.Sheet, "A");
            book.Book.Saved = true;
            // With column A set, the message changes to the missing-id case, because row 3 has no
            // id until "K2" is written into A3.
            Assert.Equal("All marked requirements must have an ID to enable snapshots.", gate.GetSnapshotInfoMessage());
            book["A3"].Value2 = "K2";
            book.Book.Saved = true;
            Assert.True(gate.CanCreateSnapshot());
        }

        [Fact]
        public async Task MarkingScreenListsRequirementsInSheetOrder()
        {
            using var book = await OpenAsync();
            var control = (ExcelMarkingControl)book.Get<IMarkingControl>();
            // The marking screen lists nothing before anything is marked.
            Assert.Empty(control.RequirementNodes);

            // The far row is marked first and B2 second, yet the nodes come out in sheet order.
            // Each node's cells hold the sheet name, the display id ("" where column A is empty)
            // and the text.
            book["B65537"].Value2 = "The log shall keep 30 days.";
            book.Mark("B65537");
            book.Mark("B2");
            Assert.Equal(new[] { new[] { "Sheet1", "R-1", R1 }, new[] { "Sheet1", "", "The log shall keep 30 days." } },
                control.RequirementNodes.Select(n => n.Cells.Cast<DevComponents.AdvTree.Cell>().Select(c => c.Text).ToArray()));
        }
    }
}
