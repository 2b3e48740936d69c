using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrataTo.Analysis;
using BrataTo.Common.Main;
using BrataTo.Common.RequirementMarking;
using BrataTo.Core;
using BrataTo.Tests.Session;
using BrataTo.Word.ContentControls;
using BrataTo.Word.Exporter;
using Microsoft.Office.Interop.Word;
using Xunit;

namespace BrataTo.Tests.Word
{
    /// <summary>
    /// The marked Word document behind the licence: saving and reopening, Word's own delete and
    /// undo, selection in both directions, highlighting and the CSV exports.
    /// </summary>
    [Collection("Server")]
    public class WordDocumentTests
    {
        private readonly StandInServer _server;

        public WordDocumentTests(StandInServer server) => _server = server;

        /// <summary>
        /// Selects from the start of from to the end of to and applies option 1, which marks each
        /// paragraph in the selection; the Flush lets the new bindings reach the model before the
        /// caller asserts.
        /// </summary>
        private static async Task Mark(WordSession s, string from, string to)
        {
            s.Select(from, to);
            s.Get<IMarkingOptionProvider>().MarkWithOption(1);
            await WordSession.Flush();
        }

        [Fact]
        public void SavedDocumentReopensWithItsMarksBoundAndItsIdCounter() => UiThread.Run(async () =>
        {
            // A GUID in the name keeps parallel or repeated runs from sharing a file. The file is
            // never deleted, because sessions opened on a given path do not own it.
            string path = Path.Combine(Path.GetTempPath(), "bratato-word-" + Guid.NewGuid().ToString("N") + ".docx");
            using (var s = await WordSession.OpenAsync(_server))
            {
                await Mark(s, "The pump", "The valve");
                s.Doc.SaveAs2(path);
            }

            // The first session is disposed before this one opens the saved file, so the bindings
            // must be rebuilt from what was stored in the document itself.
            using (var s = await WordSession.OpenAsync(_server, path))
            {
                await WordSession.Flush();
                Assert.Equal(new[] { "BrataTo-REQ-0001", "BrataTo-REQ-0002" }, s.Ids);
                Assert.Equal(new[] { "The pump shall start within 5 s.", "The valve shall open within 2 s." }, s.Texts);

                s.Select("alarm");
                s.Get<IMarkingOptionProvider>().MarkWithOption(0);
                await WordSession.Flush();
                // With two marks reloaded, the next mark continues at 0003 rather than restarting
                // at 0001, showing that the id counter was read back from the saved document.
                Assert.Equal("BrataTo-REQ-0003", s.Ids.Last());
            }
        });

        [Fact]
        public void WordDeleteRemovesTheRequirementAndUndoBringsItBack() => UiThread.Run(async () =>
        {
            using var s = await WordSession.OpenAsync(_server);
            await Mark(s, "The pump", "The valve");
            var reasons = new List<DeleteEventReason>();
            // Records every deletion reason so the test can check that a single Word delete raises
            // exactly one event, and that it is classed as a user delete.
            s.DocContext.ServiceProvider.GetRequired<RequirementBindingManager>().RequirementBindingAfterDelete += (r, reason) => reasons.Add(reason);

            string text = s.Doc.Content.Text;
            int start = text.IndexOf("The valve", StringComparison.Ordinal);
            // The range starts three characters before "The valve" and ends three after the start
            // of "The alarm". It cuts into the marked first paragraph and the unmarked third, but
            // covers the whole second requirement, which is the only one removed.
            s.Doc.Range(start - 3, text.IndexOf("The alarm", StringComparison.Ordinal) + 3).Delete();
            await WordSession.Flush();

            Assert.Equal(new[] { "BrataTo-REQ-0001" }, s.Ids);
            Assert.Equal(DeleteEventReason.UserDelete, Assert.Single(reasons));

            // Word's own undo must restore the binding with its old id and text, not mint a new
            // id.
            s.Doc.Undo();
            await WordSession.Flush();
            Assert.Equal(new[] { "BrataTo-REQ-0001", "BrataTo-REQ-0002" }, s.Ids);
            Assert.Equal("The valve shall open within 2 s.", s.Texts[1]);
        });

        [Fact]
        public void SelectionFollowsTheDocumentAndThePaneSelectsInTheDocument() => UiThread.Run(async () =>
        {
            using var s = await WordSession.OpenAsync(_server);
            await Mark(s, "The pump", "The alarm");
            var selection = s.Get<IRequirementSelectionProvider>();
            var changes = new List<Requirement>();
            selection.SelectionChanged += (o, r) => changes.Add(r);
            var bindings = s.Model.GetAllRequirements();

            s.Select("valve");
            // Placing the caret inside the second requirement raises SelectionChanged exactly
            // once, with that requirement.
            Assert.Same(bindings[1].Requirement, changes.Single());
            Assert.Same(bindings[1].Requirement, selection.Selection);
            s.Select("Some notes");
            // On unmarked text the current selection becomes null, while LastSelection keeps the
            // requirement last selected.
            Assert.Null(selection.Selection);
            Assert.Same(bindings[1].Requirement, selection.LastSelection);

            // The reverse direction: selecting by id moves Word's selection and scroll position to
            // the start of that requirement's range.
            selection.SelectRequirement(bindings[2].Id);
            Assert.Equal(bindings[2].Range.Start, s.Window.Selection.Start);
            Assert.Equal(bindings[2].Range.Start, s.Window.ScrolledTo);
            Assert.Same(bindings[2].Requirement, selection.Selection);
        });

        [Fact]
        public void HighlightingShadesTheSpansAndClearingRestoresThemKeepingTheSaveState() => UiThread.Run(async () =>
        {
            using var s = await WordSession.OpenAsync(_server);
            await Mark(s, "The pump", "The valve");
            // Marking the document as saved first lets the final assertion show that highlighting
            // and clearing do not dirty it.
            s.Doc.Saved = true;
            var binding = s.Model.GetAllRequirements()[1];
            var highlighting = s.DocContext.ServiceProvider.GetRequired<IHighlightingService>();

            // Span offsets are relative to the requirement's start. For "The valve shall open
            // within 2 s.", "The valve " is 10 characters, so Span(10, 15) covers "shall", which
            // lands at document positions start+10 to start+15.
            highlighting.HighlightTriggerWordsAndPhraseInstances(binding.Id,
                new Dictionary<Color, IReadOnlyList<Span>> { [Color.Yellow] = new[] { new Span(10, 15) } });
            int start = binding.Range.Start;
            Assert.NotEqual(WdColor.wdColorAutomatic, s.Doc.Range(start + 10, start + 15).Shading.ForegroundPatternColor);
            Assert.Equal(WdColor.wdColorAutomatic, s.Doc.Range(start, start + 9).Shading.ForegroundPatternColor);

            highlighting.ClearHighlighting();
            Assert.Equal(WdColor.wdColorAutomatic, s.Doc.Range(start + 10, start + 15).Shading.ForegroundPatternColor);
            Assert.True(s.Doc.Saved);
        });

        [Fact]
        public void MarkedRequirementsExportToExcelAndDoorsCsv() => UiThread.Run(async () =>
        {
            using var s = await WordSession.OpenAsync(_server);
            await Mark(s, "The pump", "The valve");
            // What ExportWindow exports: the text of every marked requirement control.
            var texts = s.Doc.ContentControls.Cast<ContentControl>().Where(c => ContentControlType.IsMarkedRequirement(c.Tag))
                .Select(RequirementControlTextExtractor.Extract).Where(t => t != null).ToList();
            string excel = Path.GetTempFileName(), doors = Path.GetTempFileName();

            new ExcelExporter().ExportRequirementsToFile(texts, excel);
            new DoorsExporter().ExportRequirementsToFile(texts, doors);

            // Each Excel row is the quoted requirement text, with its trailing paragraph mark kept
            // inside the quotes. The DOORS file starts with a byte order mark, which is trimmed
            // before checking the header and the first numbered row.
            Assert.Equal(new[] { "\"The pump shall start within 5 s.\r\"", "\"The valve shall open within 2 s.\r\"" },
                File.ReadAllText(excel).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
            Assert.StartsWith("Identifier,Artifact Type,Name,Primary Text\r\n1,Requirement,The pump shall start within 5 s.,", File.ReadAllText(doors).TrimStart('\uFEFF'));
        });
    }
}
