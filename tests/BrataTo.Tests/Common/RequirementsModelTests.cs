/*
 * Checks that RequirementsModel<Mark> follows what a document reports and what changes on each
 * requirement it tracks. The nested Document pushes marks in and takes them out through the base
 * class's add and remove notifications. The test writes each raised event into a list, in order,
 * and then checks the list against the model's lookups and counts. The last steps check that a
 * requirement stops raising events once it has been removed.
 */
using System.Collections.Generic;
using System.Linq;
using BrataTo.Common.BrataToDocument;
using BrataTo.Common.Events;
using BrataTo.Common.Model;
using Xunit;

namespace BrataTo.Tests.Common
{
    public class RequirementsModelTests
    {
        private sealed class Mark : DocumentRequirement
        {
            /// <summary>
            /// SortPriority orders the requirements: "b" is added first with 20 and "a" second with
            /// 10, and GetAllRequirements is still expected to return a, b.
            /// </summary>
            public Mark(string id, long position) : base(id, inline: true) { Requirement.SortPriority = position; }
        }

        // A document as the add-ins report it: marks added and removed by office id.
        private sealed class Document : QVSDocument
        {
            public override string DocumentName => "doc";
            public override string ReportClientName => "WORD";
            public override IRequirementContent GetRequirementContent(string contentId) => null;
            /// <summary>
            /// The undo flag is passed on unchanged and comes back as IsUndoRedo on the Added
            /// event.
            /// </summary>
            public void Add(bool undo, params DocumentRequirement[] marks) => NotifyContentAdded(marks, undo);
            public void Remove(params string[] ids) => NotifyContentRemoved(ids, false);
        }

        [Fact]
        public void FollowsTheDocumentsMarksAndRequirementChanges()
        {
            var document = new Document();
            var model = new RequirementsModel<Mark>(document);
            var raised = new List<string>();
            model.Added += (s, e) => raised.Add("Added " + Ids(e) + (e.IsUndoRedo ? " undo" : ""));
            model.Removed += (s, e) => raised.Add("Removed " + Ids(e));
            model.Updated += (s, e) => raised.Add("Updated " + Ids(e));
            model.Edited += (s, e) => raised.Add("Edited " + Ids(e));

            var b = new Mark("b", 20);
            var a = new Mark("a", 10);
            document.Add(false, b, a);
            // "a" is already in the model, so the only event expected from this call is "Added c
            // undo".
            document.Add(true, new Mark("c", 30), a);
            // A text change raises Updated and then Edited, while the IncludeInAnalysis change on
            // the next line raises Updated only.
            a.Requirement.FullText = "The system shall start.";
            b.IncludeInAnalysis = false;
            // An id the model does not hold is ignored, so only "Removed c" is raised.
            document.Remove("c", "unknown");

            Assert.Equal(new[] { "Added b,a", "Added c undo", "Updated a", "Edited a", "Updated b", "Removed c" }, raised);
            Assert.Equal(new[] { "a", "b" }, model.GetAllRequirements().Select(r => r.Id));
            // Both marks are counted, but only "a" is included, because "b" was taken out of
            // analysis.
            Assert.Equal((2, 1), (model.Count, model.IncludedCount));
            Assert.Same(a, model.GetRequirement("a"));
            Assert.Same(a.Requirement, model.GetRequirementByGuid(a.AnalysisId));
            Assert.Equal(new[] { "a" }, ((IRequirementsModel)model).GetRequirementsOfType(r => r.IncludeInAnalysis).Select(r => r.Id));

            // A removed requirement no longer reports its changes.
            var c = new Mark("d", 40);
            document.Add(false, c);
            document.Remove("d");
            raised.Clear();
            c.Requirement.FullText = "changed";
            Assert.Empty(raised);
        }

        /// <summary>
        /// Joins the ids with commas, so an event for b and a reads "b,a".
        /// </summary>
        private static string Ids(DocumentRequirementEventArgs e) => string.Join(",", e.DocumentRequirements.Select(r => r.Id));
    }
}
