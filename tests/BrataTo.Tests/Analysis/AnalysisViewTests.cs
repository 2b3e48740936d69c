/*
 * Runs a full analysis of R1, R2 and R3 through AnalysisSession and feeds the results to the
 * WinForms consistency, term-detail and similarity views, then checks what they show. The views'
 * private trees and labels are read by reflection, and clicks are sent through AdvTree's
 * non-public click handler. Highlighting and Selector record what the views ask of the host, so
 * the tests can assert on the requirement ids they select and the text they highlight. All tests
 * share the server from the "Server" collection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrataTo.Analysis;
using BrataTo.Common.Analysis;
using BrataTo.Common.Analysis.SimilarityAnalysis;
using BrataTo.Common.Analysis.TermAnalysis;
using BrataTo.Common.Main;
using BrataTo.Common.RequirementMarking;
using BrataTo.Core;
using BrataTo.Tests.Session;
using DevComponents.AdvTree;
using Xunit;
using static BrataTo.Tests.Analysis.AnalysisSession;

namespace BrataTo.Tests.Analysis
{
    /// <summary>
    /// The WinForms result views (consistency, term detail, similarity) filled from a full analysis.
    /// </summary>
    [Collection("Server")]
    public class AnalysisViewTests
    {
        private readonly StandInServer _server;

        public AnalysisViewTests(StandInServer server) => _server = server;

        private sealed class Highlighting : IHighlightingService
        {
            /// <summary>
            /// Each highlight call is recorded as the requirement id and the text of every span,
            /// cut from Text, so Text must be the requirement the spans point into;
            /// ClearHighlighting records "clear". The overload with secondary spans records only
            /// the primary ones.
            /// </summary>
            public readonly List<string> Seen = new List<string>();
            public string Text;
            public void ClearHighlighting() => Seen.Add("clear");
            public void HighlightTriggerWordsAndPhraseInstances(string requirementId, IReadOnlyDictionary<Color, IReadOnlyList<Span>> spans) =>
                Seen.Add(requirementId + ": " + string.Join(",", spans.Values.SelectMany(s => s).Select(s => s.GetText(Text))));
            public void HighlightTriggerWordsAndPhraseInstances(string requirementId, IReadOnlyDictionary<Color, IReadOnlyList<Span>> primary, IReadOnlyDictionary<Color, IReadOnlyList<Span>> secondary) =>
                HighlightTriggerWordsAndPhraseInstances(requirementId, primary);
        }

        private sealed class Selector : IRequirementSelectionProvider
        {
            /// <summary>
            /// Records every id a view asks to select; Selection and LastSelection are always null,
            /// and SelectionChanged drops subscribers, so it is never raised.
            /// </summary>
            public readonly List<string> Selected = new List<string>();
            public Requirement Selection => null;
            public Requirement LastSelection => null;
            public event EventHandler<Requirement> SelectionChanged { add { } remove { } }
            public void SelectRequirement(string id) => Selected.Add(id);
            public void FlushCurrentEdit() { }
        }

        /// <summary>
        /// Reads a private instance field by name; an unknown name makes GetField return null and
        /// GetValue throw NullReferenceException, and a wrong T throws InvalidCastException.
        /// </summary>
        private static T Field<T>(object control, string name) =>
            (T)control.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);

        /// <summary>
        /// Flattens two levels only: each top node followed by its direct children, each row its
        /// cell texts joined by " | ", so cells "pump", "2" and "" give "pump | 2 | ".
        /// </summary>
        private static string[] Rows(AdvTree tree) =>
            tree.Nodes.Cast<Node>().SelectMany(n => new[] { n }.Concat(n.Nodes.Cast<Node>()))
                .Select(n => string.Join(" | ", n.Cells.Cast<Cell>().Select(c => c.Text))).ToArray();

        /// <summary>
        /// Sends a left-button click for the node through AdvTree's non-public handler, as no mouse
        /// is involved.
        /// </summary>
        private static void Click(AdvTree tree, Node node) =>
            typeof(AdvTree).GetMethod("InvokeNodeClick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(tree, new object[] { new TreeNodeMouseEventArgs(node, MouseButtons.Left, 1, 0, 0) });

        [Fact]
        public async Task ConsistencyAndTermDetailControlsShowUnitsAndTerms()
        {
            // The texts get ids a, b and c, so R3 is requirement "c".
            using var session = await StartAsync(_server, R1, R2, R3);
            var results = await session.AnalyseAsync();
            // Text is R3 because the highlighting checked below is for requirement c, whose spans
            // index into R3.
            var highlighting = new Highlighting { Text = R3 };
            var selection = new Selector();

            using var consistency = new ConsistencyControl();
            consistency.Setup(highlighting, () => { }, session.Model, selection);
            // The context is saved here and restored in finally so that the UI context Init
            // installs does not stay on this thread after the call.
            var context = SynchronizationContext.Current;
            try
            {
                // The add-in's start sets the UI context, which the unit view reinstalls.
                GlobalSyncContext.Init();
                consistency.ShowAnalysisResults(results);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
            // The views report their counts through Tag: one unit, and one row per analysed term.
            Assert.Equal("Viewing 1 units", consistency.unitConsistencyControl.Tag);
            Assert.Equal($"Viewing {results.Terms.Count} terms", consistency.termConsistencyControl.Tag);

            var requirements = results.AnalyzedRequirements.ToDictionary(r => r.Requirement.OfficeId);
            var terms = results.Terms.ToDictionary(t => t.Lemma);
            using var detail = new TermConsistencyDetailControl();
            detail.Setup(highlighting, session.Model, selection);
            // A similarity threshold of 0.5 keeps the term "pump starts", which is at 50.00 %.
            detail.SetTermResultParentRow(new TermResultTermRow(terms["pump"], terms, 0.5, requirements));
            var tree = Field<AdvTree>(detail, "detailsAdvTree");
            var rows = Rows(tree);
            // The first row is the term with its count, the fourth is the similar term with its
            // percentage, and six rows appear in all.
            Assert.Equal(("pump | 2 | ", "pump starts | 2 | 50.00 %", 6), (rows[0], rows[3], rows.Length));
            Assert.EndsWith(R3, rows[2]);

            // Clicking the second child of the first top node selects requirement c and highlights
            // "pump" in R3.
            Click(tree, tree.Nodes[0].Nodes[1]);
            Assert.Equal(new[] { "c" }, selection.Selected);
            Assert.Equal("c: pump", highlighting.Seen.Last());

            // Below 50 % the similar term goes; the term itself stays.
            var row = new TermResultTermRow(terms["pump"], terms, 0.6, requirements);
            detail.SetTermResultParentRow(row);
            // At 0.6 the rows drop from six to three.
            Assert.Equal(3, Rows(tree).Length);
        }

        [Fact]
        public async Task SimilarityControlListsPairsAtOrAboveTheMatchingStrength()
        {
            using var session = await StartAsync(_server, R1, R2, R3);
            var results = await session.AnalyseAsync();
            var selection = new Selector();

            using var form = new Form();
            var similarity = new RequirementSimilarityControl();
            // The control sits on a shown form because a WinForms control reports Visible as false
            // while its parent is not shown.
            form.Controls.Add(similarity);
            form.Show();
            similarity.Setup(session.Doc, () => { }, session.Model, selection);
            similarity.ShowAnalysisResults(results);
            var tree = Field<AdvTree>(similarity, "similarityAdvTree");
            Assert.True(tree.Visible);
            Assert.Equal("Viewing 2 requirements", similarity.Tag);
            // Each row is cut after its first " | ", so only the later cells are compared: four
            // rows at 83 %, two of them with a count of 1.
            Assert.Equal(new[] { "1 | 83 %", " | 83 %", "1 | 83 %", " | 83 %" }, Rows(tree).Select(r => r.Substring(r.IndexOf(" | ") + 3)));

            // The second top node belongs to requirement c.
            Click(tree, tree.Nodes[1]);
            Assert.Equal(new[] { "c" }, selection.Selected);

            // Raising the strength to 90, above every pair's 83 %, empties the tree and the count
            // in Tag.
            Field<MatchingStrengthControl>(similarity, "similarityMatchingStrengthControl").Value = 90;
            Assert.Equal((90, "Viewing 0 requirements", 0), (similarity.GetMatchingStrengthPercentThreshold(), (string)similarity.Tag, tree.Nodes.Count));

            // An unsuccessful similarity run makes the view show its message label instead of the
            // tree.
            results.SimilarityProgressStatus = ProgressStatus.Unsuccessful;
            similarity.ShowAnalysisResults(results);
            Assert.True(Field<Label>(similarity, "lblSimilarityMessage").Visible);
            Assert.False(tree.Visible);
        }
    }
}
