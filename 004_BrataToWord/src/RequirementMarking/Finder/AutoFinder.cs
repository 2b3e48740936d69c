/*
 * Uses the requirements already bound to find similar paragraphs and marks the results as
 * FoundRequirement controls. The paragraphs holding the start of each current requirement seed a
 * RequirementMatcher. Every paragraph it rates LikelyYes that holds no requirement control yet
 * goes to the RequirementMarker, which returns the requirements to mark. These are added without
 * warnings, so reaching the requirement limit yields nothing found rather than a dialog, while an
 * add exception reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using Microsoft.Office.Interop.Word;
using BrataTo.Word.ContentControls;
using BrataTo.Word.Extensions;
using BrataTo.Word.RequirementMarking.Options;

namespace BrataTo.Word.RequirementMarking.Finder
{
    /// <summary>
    /// Finds requirements like the ones already marked: paragraphs whose opening matches the
    /// openings of the marked ones start a requirement, which the marker extends over the
    /// following paragraphs. What it finds is marked as found but not checked.
    /// </summary>
    internal sealed class AutoFinder
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(AutoFinder));

        private readonly RequirementMarker _marker;
        private readonly Microsoft.Office.Tools.Word.Document _document;
        private readonly RequirementBindingManager _bindingManager;

        public AutoFinder(RequirementMarker marker, Microsoft.Office.Tools.Word.Document document, RequirementBindingManager bindingManager)
        {
            _marker = marker ?? throw new ArgumentNullException(nameof(marker));
            _document = document ?? throw new ArgumentNullException(nameof(document));
            _bindingManager = bindingManager ?? throw new ArgumentNullException(nameof(bindingManager));
        }

        public bool RequirementsWereFound { get; private set; }

        /// <summary>Throws OperationCanceledException when cancelled.</summary>
        public void FindRequirements(IReadOnlyList<WordRequirementBinding> currentRequirements, ProgressCallback progress, CancellationToken cancellationToken)
        {
            // Reset first, so an empty or cancelled run reports nothing found.
            RequirementsWereFound = false;

            var allParagraphs = _document.Paragraphs.Cast<Paragraph>().Select(p => new CandidateParagraph(p.Range)).ToList();
            // Each requirement maps to the paragraph whose range holds its start position.
            // Distinct relies on CandidateParagraph equality by start and end, so two requirements
            // in one paragraph seed it only once.
            var markedParagraphs = currentRequirements
                .Select(r => r.Range.Start)
                .Select(start => allParagraphs.FirstOrDefault(p => p.Range.Start <= start && start < p.Range.End))
                .Where(p => p != null)
                .Distinct()
                .ToList();
            // With no seed paragraphs, there is nothing to match against.
            if (markedParagraphs.Count == 0)
                return;

            var matcher = new RequirementMatcher(markedParagraphs);
            // Paragraphs that already contain any requirement control are skipped, so existing
            // marks are not found again.
            var matched = allParagraphs
                .Where(p => matcher.IsARequirement(p) == RequirementMatchProbability.LikelyYes && !p.Range.GetContentControls().Any(c => ContentControlType.IsRequirement(c)))
                .ToList();
            cancellationToken.ThrowIfCancellationRequested();

            // The marker receives all paragraphs as well as the matches, so it can extend a match
            // over the paragraphs that follow.
            var found = _marker.AutoFindRequirements(matched, allParagraphs, progress, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            _logger.DebugFormat("Auto-find found {0} requirements.", found.Count);

            var added = _bindingManager.AddRequirements(found.Select(r => new RequirementRanges(r)).ToList(), warnIfIffy: false, ContentControlType.FoundRequirement);
            // True only when at least one binding was created; reaching the limit returns an empty
            // list and so leaves this false.
            RequirementsWereFound = added.Count > 0;
        }
    }
}
