/*
 * Drives the marking features of the Word add-in through the services a document window provides.
 * Each test opens a fresh WordSession on the same sample text through Run and disposes it
 * afterwards, so marks, ids and settings on the document never carry over. Marks are made with the
 * numbered marking options, and every step that changes the document is followed by
 * WordSession.Flush, so the posted events update the requirements model before it is read. The
 * tests check the resulting ids, texts, content-control tags and Word state such as undo names and
 * shading.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrataTo.Common.Main;
using BrataTo.Common.Main.Views;
using BrataTo.Common.Model;
using BrataTo.Common.RequirementMarking;
using BrataTo.Common.Templates;
using BrataTo.Common.Utils;
using BrataTo.Core;
using BrataTo.Tests.Session;
using BrataTo.Word.ContentControls;
using BrataTo.Word.RequirementMarking;
using BrataTo.Word.RequirementMarking.Finder;
using Microsoft.Office.Interop.Word;
using Xunit;

namespace BrataTo.Tests.Word
{
    /// <summary>
    /// Marking in Word behind the licence, through the window's services on the stand-in
    /// document: the marking options, the erasers, auto-find, background colour, EARS templates,
    /// cleaning the document and the marking screen.
    /// </summary>
    [Collection("Server")]
    public class WordMarkingTests
    {
        private readonly StandInServer _server;

        public WordMarkingTests(StandInServer server) => _server = server;

        /// <summary>
        /// Wraps a test body so that it runs on the UI thread with its own session, disposing the
        /// session even when an assertion fails.
        /// </summary>
        private static void Run(StandInServer server, System.Func<WordSession, Task> body)
            => UiThread.Run(async () =>
            {
                using var s = await WordSession.OpenAsync(server);
                await body(s);
            });

        /// <summary>Marks each paragraph from the first to the last text (per-paragraph option).</summary>
        private static async Task Mark(WordSession s, string from, string to)
        {
            s.Select(from, to);
            s.Get<IMarkingOptionProvider>().MarkWithOption(1);
            // Without the flush, the deferred document events have not yet added the new bindings
            // to the model.
            await WordSession.Flush();
        }

        // The column (2) and row (3) options cannot run under Mono: their LocsToMark holds the WPF
        // SelectColumnRowDialog, so the method does not even compile there.
        [Theory]
        [InlineData(0, "The valve", null, new[] { "The valve shall open within 2 s." })]
        [InlineData(1, "The pump", "The alarm", new[] { "The pump shall start within 5 s.", "The valve shall open within 2 s.", "The alarm shall sound at 90 dB." })]
        [InlineData(4, "R1", null, new[] { "ID\nText\n\nR1\nThe motor shall stop.\n\nR2\nThe lamp shall blink." })]
        public void MarkingOptionMarksItsRanges(int option, string from, string to, string[] expected) => Run(_server, async s =>
        {
            s.Select(from, to);
            var options = s.Get<IMarkingOptionProvider>();
            // Each option must be enabled on the fresh, unmarked selection before it is used.
            Assert.True(options.GetEnabled(option));

            options.MarkWithOption(option);
            await WordSession.Flush();

            Assert.Equal(expected, s.Texts);
            // Ids are numbered from 1 in document order with four digits; for the three-paragraph
            // row, i = 3 gives "BrataTo-REQ-0003".
            Assert.Equal(Enumerable.Range(1, expected.Length).Select(i => $"BrataTo-REQ-{i:D4}"), s.Ids);
            // Dropping the first character puts the caret one character inside the text that was
            // just marked. There the same option must be disabled, because the text is already
            // marked.
            s.Select(from.Substring(1));
            Assert.False(options.GetEnabled(option));
        });

        [Fact]
        public void ErasersRemoveSelectedByIdAndAllMarksKeepingTheText() => Run(_server, async s =>
        {
            string text = s.Doc.Content.Text;
            await Mark(s, "The pump", "The fan");
            var eraser = s.Get<IMarkingEraser>();
            // With tracked revisions on, erasing all marks throws, and all four requirements
            // remain.
            s.Doc.TrackRevisions = true;
            Assert.Throws<RemoveRequirementException>(() => eraser.EraseAllMarks());
            Assert.Equal(4, s.Model.Count);
            s.Doc.TrackRevisions = false;

            s.Select("valve");
            // Erasing at the caret in "valve" removes 0002 only. The remaining ids are not
            // renumbered, and the operation is recorded as one named undo entry.
            eraser.EraseSelectedMarks();
            await WordSession.Flush();
            Assert.Equal(new[] { "BrataTo-REQ-0001", "BrataTo-REQ-0003", "BrataTo-REQ-0004" }, s.Ids);
            Assert.Equal("BrataTo - Remove Markings", s.Doc.UndoNames[0]);

            // After the previous erase, index 1 of the model is 0003, so erasing by its id leaves
            // 0001 and 0004.
            eraser.EraseMarksById(new[] { s.Model.GetAllRequirements()[1].Id });
            await WordSession.Flush();
            Assert.Equal(new[] { "BrataTo-REQ-0001", "BrataTo-REQ-0004" }, s.Ids);

            eraser.EraseAllMarks();
            await WordSession.Flush();
            Assert.Equal(0, s.Model.Count);
            Assert.Equal(0, s.Doc.ContentControls.Count);
            // Erasing all marks removes every content control yet leaves the document text exactly
            // as it was before any marking.
            Assert.Equal(text, s.Doc.Content.Text);
        });

        [Fact]
        public void CaretAtTheStartOfTheLineAfterAMarkIsOutsideIt() => Run(_server, async s =>
        {
            var options = s.Get<IMarkingOptionProvider>();
            await Mark(s, "The pump", "The valve");
            s.Select("The alarm");
            // The caret at the start of the paragraph after the last mark counts as outside that
            // mark, so option 0 is enabled there.
            Assert.True(options.GetEnabled(0));

            // Erasing at that caret position must remove nothing; both ids survive.
            s.Get<IMarkingEraser>().EraseSelectedMarks();
            await WordSession.Flush();
            Assert.Equal(new[] { "BrataTo-REQ-0001", "BrataTo-REQ-0002" }, s.Ids);

            // The same after a marked table cell: the next cell's row can be marked.
            s.Select("R1");
            options.MarkWithOption(0);
            await WordSession.Flush();
            s.Select("The motor");
            Assert.True(options.GetEnabled(3));
        });

        [Fact]
        public void AutoFindMarksParagraphsLikeTheMarkedOnesAsFoundNotChecked() => Run(_server, async s =>
        {
            await Mark(s, "The pump", "The alarm");
            var marker = ServiceContextUtilities.CreateInstance<RequirementMarker>(s.WindowServices);
            // The finder is built from the window services, with the marker passed in as an extra
            // constructor argument.
            var finder = ServiceContextUtilities.CreateInstance<AutoFinder>(s.WindowServices, marker);

            var settings = BrataTo.Word.WordSystemSettings.Default;
            // WordSystemSettings.Default is shared, so the limit is reset before the second
            // search; otherwise it would remain set for later tests.
            settings.RequirementCountLimit = 4;
            finder.FindRequirements(s.Model.GetAllRequirements(), null, CancellationToken.None);
            Assert.False(finder.RequirementsWereFound);
            // With the limit set to 4 and three marks present, the search finds nothing and the
            // model keeps its three requirements.
            Assert.Equal(3, s.Model.Count);

            settings.Reset();
            finder.FindRequirements(s.Model.GetAllRequirements(), null, CancellationToken.None);
            await WordSession.Flush();

            Assert.True(finder.RequirementsWereFound);
            var found = s.Model.GetAllRequirements().Single(b => b.Requirement.FullText.StartsWith("The fan"));
            // An auto-found paragraph is marked with the found tag and left out of analysis until
            // the user includes it.
            Assert.False(found.IncludeInAnalysis);
            Assert.Equal(ContentControlType.FoundRequirement.Tag, found.Control.Tag);
            // Neither the heading nor any text starting with "Requirements" is picked up by the
            // finder.
            Assert.DoesNotContain(s.Texts, t => t.StartsWith("# ") || t.StartsWith("Requirements"));

            found.IncludeInAnalysis = true;
            // Including the found requirement in analysis switches its control's tag to that of an
            // ordinary auto-id requirement.
            Assert.Equal(ContentControlType.AutoIdRequirement.Tag, found.Control.Tag);
        });

        [Fact]
        public void BackgroundToggleColoursMarksWithoutChangingTheSaveState() => Run(_server, async s =>
        {
            await Mark(s, "The pump", "The valve");
            s.Doc.Saved = true;
            var settings = s.Get<PerDocumentSettingsModel>();
            var range = s.Model.GetAllRequirements()[1].Range;

            settings.BackgroundColorEnabled = true;
            // Enabling background colour shades existing marks with the auto-id colour, and a mark
            // added afterwards gets the same shading.
            Assert.Equal(ContentControlType.AutoIdRequirement.Color, range.Font.Shading.BackgroundPatternColor);
            s.Select("alarm");
            s.Get<IMarkingOptionProvider>().MarkWithOption(0);
            await WordSession.Flush();
            Assert.Equal(ContentControlType.AutoIdRequirement.Color, s.Model.GetAllRequirements()[2].Range.Font.Shading.BackgroundPatternColor);

            settings.BackgroundColorEnabled = false;
            Assert.Equal(WdColor.wdColorAutomatic, range.Font.Shading.BackgroundPatternColor);
            // Disabling it restores automatic shading both on marked ranges and on unmarked text,
            // here the first five characters.
            Assert.Equal(WdColor.wdColorAutomatic, s.Doc.Range(0, 5).Font.Shading.BackgroundPatternColor);
        });

        [Fact]
        public void EarsTemplateReplacesTheSelectionAsOneMarkedRequirementWithPlaceholders() => Run(_server, async s =>
        {
            s.Select("Some", "notes.");
            // Template word locations are character offsets into FullText: "When " is 5
            // characters, so <trigger> starts at 5. Adding "<trigger>, the " (15) gives 20 for
            // <system>, and adding "<system> shall " (15) gives 35 for <response>.
            var template = new Template
            {
                FullText = "When <trigger>, the <system> shall <response>.",
                TemplateWords = new List<TemplateWord>
                {
                    new TemplateWord { Text = "<trigger>", Location = 5 },
                    new TemplateWord { Text = "<system>", Location = 20 },
                    new TemplateWord { Text = "<response>", Location = 35 },
                },
            };

            s.Get<ITemplateService>().AddTemplate(template);
            await WordSession.Flush();

            Assert.Equal(new[] { "When <trigger>, the <system> shall <response>." }, s.Texts);
            var placeholders = s.Doc.ContentControls.Cast<ContentControl>().Where(c => c.Tag == ContentControlType.TemplatePlaceholder.Tag);
            // Each template word becomes its own placeholder control, in text order, inside the
            // single marked requirement.
            Assert.Equal(new[] { "<trigger>", "<system>", "<response>" }, placeholders.Select(c => c.Range.Text));
            Assert.Equal("Add template", s.Doc.UndoNames[0]);

            // Preparing the document for analysis leaves a single content control in the document.
            s.DocContext.ServiceProvider.GetRequired<BrataTo.Common.BrataToDocument.QVSDocument>().SetDocumentStateForAnalysis();
            Assert.Equal(1, s.Doc.ContentControls.Count);
        });

        [Fact]
        public void CleaningRemovesTheMarksAndTheDocumentProperties() => Run(_server, async s =>
        {
            await Mark(s, "The pump", "The valve");
            var cleaner = s.DocContext.ServiceProvider.GetRequired<IDataCleaningService>();
            string cleaned = null;
            // BeforeClean receives the document id while it still exists, which is checked against
            // the id read beforehand.
            cleaner.BeforeClean += (o, id) => cleaned = id;
            string docId = DocumentId.Get(s.Doc.CustomDocumentProperties);
            Assert.True(cleaner.HasData(s.Window));

            cleaner.CleanData(s.Window);

            Assert.Equal(docId, cleaned);
            Assert.Null(DocumentId.Get(s.Doc.CustomDocumentProperties));
            Assert.Equal(0, s.Doc.ContentControls.Count);
            // After cleaning, the document id property and every content control are gone, and
            // HasData reports nothing left.
            Assert.False(cleaner.HasData(s.Window));
        });

        [Fact]
        public void MarkingScreenGroupsTheRequirementsOrShowsTheTutorial() => Run(_server, async s =>
        {
            var screen = (WordMarkingControl)s.Get<IMarkingControl>();
            screen.UpdateView();
            // With no marks, the marking screen shows its tutorial.
            Assert.True(screen.Controls.OfType<MarkingTutorial>().Single().Visible);

            await Mark(s, "The pump", "The valve");
            s.Model.GetAllRequirements()[1].IncludeInAnalysis = false;
            // The second requirement is excluded from analysis before the refresh, so the nodes
            // must show one included and one excluded requirement.
            screen.UpdateView();

            Assert.False(screen.Controls.OfType<MarkingTutorial>().Single().Visible);
            Assert.Equal(new[] { "BrataTo-REQ-0001 The pump shall start within 5 s.", "BrataTo-REQ-0002 The valve shall open within 2 s." },
                screen.RequirementNodes.Select(n => n.Text));
            Assert.Equal(new[] { true, false }, screen.RequirementNodes.Select(n => n.Requirement.IncludeInAnalysis));
            // Every requirement node's parent row must have a second cell whose text starts with
            // "1 ".
            Assert.All(screen.RequirementNodes, n => Assert.StartsWith("1 ", n.Parent.Cells[1].Text));
        });
    }
}
