using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using log4net;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Tools.Word;
using BrataTo.Common.Main;
using BrataTo.Common.Utils;
using BrataTo.Word.ContentControls;
using BrataTo.Word.RequirementMarking;
using BrataTo.Word.Utils;

namespace BrataTo.Word.Main
{
    using Analysis = BrataTo.Analysis;
    using Word = Microsoft.Office.Interop.Word;

    /// <summary>
    /// Provides an implementation of the IHighlightingService interface for highlighting content within a Word document.
    /// </summary>
    /// <remarks>The WordHighlightingService class enables highlighting of specific terms and phrases in a Word
    /// document by associating colors with matched spans and managing highlights tied to requirements. It interacts with
    /// the Word document's content controls and manages highlight state to support updating, clearing, and responding to
    /// document changes. All highlighting operations are performed using the native Word object model. This class must
    /// be instantiated with a valid Word document and a RequirementBindingManager. The class is not thread-safe and
    /// should be used on the main thread that owns the Word document.</remarks>
    internal sealed class WordHighlightingService : IHighlightingService, IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(WordHighlightingService));
        private readonly Word.Document _document;
        private readonly RequirementBindingManager _bindingManager;
        private string _highlightedID;
        private string _highlightedPhraseKey;
        private bool _disposedValue;
        private WordBusyScopeProvider _busyScopeProvider;
        private List<WordRangeFormat> _rangeFormatList = new List<WordRangeFormat>();

        /// <summary>
        /// Initializes a new instance of the WordHighlightingService class using the specified document and binding
        /// manager.
        /// </summary>
        /// <remarks>The WordHighlightingService class interacts with Word documents to manage text
        /// highlighting based on requirement bindings. All parameters must be non-null to ensure correct
        /// operation.</remarks>
        /// <param name="document">The Word document to be managed by the highlighting service. Cannot be null.</param>
        /// <param name="bindingManager">The binding manager responsible for handling data bindings between the Word document and the highlighting
        /// service. Cannot be null.</param>
        /// <param name="busyScopeProvider">The provider used to suspend screen redrawing while highlighting. Cannot be null.</param>
        /// <exception cref="ArgumentNullException">Thrown if document, bindingManager or busyScopeProvider is null.</exception>
        public WordHighlightingService(Microsoft.Office.Tools.Word.Document document, RequirementBindingManager bindingManager, WordBusyScopeProvider busyScopeProvider)
        {
            _document = document?.InnerObject ?? throw new ArgumentNullException(nameof(document));

            _bindingManager = bindingManager ?? throw new ArgumentNullException(nameof(bindingManager));
            _bindingManager.RequirementBindingAfterDelete += ContentControl_AfterDelete;

            _busyScopeProvider = busyScopeProvider ?? throw new ArgumentNullException(nameof(busyScopeProvider));
        }

        #region Public Methods

        /// <summary>
        /// Highlights all occurrences of specified words or phrases within the content control associated with the
        /// given requirement ID, applying the specified colors.
        /// </summary>
        /// <param name="requirementId">The unique identifier of the requirement whose content control will be searched for highlighting. Cannot be
        /// null.</param>
        /// <param name="colorToSpansDictionary">A dictionary that maps highlight colors to lists of spans to be highlighted within the specified
        /// requirement's content control. Each span identifies a word or phrase to highlight using the associated
        /// color.</param>
        public void HighlightTriggerWordsAndPhraseInstances(string requirementId, IReadOnlyDictionary<Color, IReadOnlyList<Analysis.Span>> colorToSpansDictionary)
        {
            // Only one requirement is highlighted at a time, so the previous one is cleared before
            // the new one is drawn.
            ClearHighlighting();
            Word.ContentControl contentControl = null;
            Word.Range contentControlRange = null;

            try
            {
                contentControl = this.GetContentControlByOfficeId(requirementId);
                contentControlRange = contentControl?.Range;
                if (contentControlRange is null)
                {
                    return;
                }

                // Redrawing is held off while many shading changes are made, so they appear
                // together once the scope is disposed.
                using (_busyScopeProvider.CreateRedrawScope(true))
                {
                    HighlightWordsInRange(contentControlRange, colorToSpansDictionary);
                }
                // The id is only recorded once drawing finished; an early return for a missing
                // content control leaves nothing recorded, so a later clear has nothing to undo.
                _highlightedID = requirementId;
            }
            finally {
                ComUtils.ReleaseComObjects(contentControl);
            }
        }

        public void HighlightPhrases(string Id, IReadOnlyList<Analysis.Span> phraseInstanceSpans, Color color)
        {
            // The key joins the id with the spans sorted by start then end, so the same spans
            // given in another order still match and the call returns early without clearing and
            // redrawing.
            string phraseKey = BuildPhraseKey(Id, phraseInstanceSpans);
            // Only an exact ordinal match skips work; any other id or span set clears the current
            // highlighting first.
            if (_highlightedPhraseKey is not null && string.Equals(_highlightedPhraseKey, phraseKey, StringComparison.Ordinal))
            {
                return;
            }

            ClearHighlighting();
            Word.ContentControl contentControl = null;
            Word.Range contentControlRange = null;

            try
            {
                contentControl = this.GetContentControlByOfficeId(Id);
                contentControlRange = contentControl?.Range;
                if (contentControlRange is null)
                {
                    return;
                }

                using (_busyScopeProvider.CreateRedrawScope(true))
                {
                    _bindingManager.AddPhraseInstanceContentControls(contentControlRange, phraseInstanceSpans, ColorToWordColor(color));
                }
                _highlightedID = Id;
                _highlightedPhraseKey = phraseKey;
            }
            finally
            {
                ComUtils.ReleaseComObjects(contentControl);
            }
        }

        private static string BuildPhraseKey(string id, IReadOnlyList<Analysis.Span> spans)
        {
            IEnumerable<string> ordered = spans
                .OrderBy(s => s.Start)
                .ThenBy(s => s.End)
                .Select(s => $"{s.Start}-{s.End}");

            return id + "|" + string.Join(",", ordered);
        }

        /// <summary>
        /// Highlights all encountered trigger words and phrase instances within the content control associated with
        /// the specified requirement ID, using the provided color mappings for highlighting.
        /// </summary>
        /// <param name="id">The unique identifier of the requirement whose content should be highlighted. Cannot be null or empty.</param>
        /// <param name="colorToWordsDictionary">A dictionary that maps highlight colors to collections of spans representing trigger words within the
        /// target content control. This dictionary determines which colors are used to highlight which words or
        /// phrases.</param>
        /// <param name="colorToPhrasesDictionary">A dictionary that maps highlight colors to collections of spans representing phrase instances within the
        /// target content control. Each entry specifies the color to use for highlighting the corresponding
        /// phrases.</param>
        public void HighlightTriggerWordsAndPhraseInstances(string id, IReadOnlyDictionary<Color, IReadOnlyList<Analysis.Span>> colorToWordsDictionary, IReadOnlyDictionary<Color, IReadOnlyList<Analysis.Span>> colorToPhrasesDictionary)
        {
            ClearHighlighting();
            Word.ContentControl contentControl = null;
            Word.Range contentControlRange = null;

            try
            {
                contentControl = this.GetContentControlByOfficeId(id);
                contentControlRange = contentControl?.Range;
                if(contentControlRange is null)
                {
                    return;
                }

                using (_busyScopeProvider.CreateRedrawScope(true))
                {
                    // Phrase instances get their own content controls before the words are shaded,
                    // so word shading is applied last.
                    foreach (KeyValuePair<Color, IReadOnlyList<Analysis.Span>> ktp in colorToPhrasesDictionary)
                    {
                        _bindingManager.AddPhraseInstanceContentControls(contentControlRange, ktp.Value.ToList(), ColorToWordColor(ktp.Key));
                    }
                    HighlightWordsInRange(contentControlRange, colorToWordsDictionary);
                }
                _highlightedID = id;
            }
            finally
            {
                ComUtils.ReleaseComObjects(contentControl);
            }
        }

        /// <summary>
        /// Removes all highlighting of terms and phrase instances.
        /// </summary>
        /// <remarks>This method restores the original formatting of highlighted terms and removes any
        /// highlight-specific content controls. If no terms are currently highlighted, the method has no
        /// effect.</remarks>
        public void ClearHighlighting()
        {
            if (_highlightedID is null)
                return;

            // Clearing changes shading, which would mark the document as modified; the saved flag
            // is read first and put back in the finally block.
            bool currentDocSavedState = _document.Saved;
            Word.ContentControl contentControl = null;

            try
            {
                // Phrase content controls are removed even when no shading was recorded.
                _bindingManager.RemoveHighlightedTermContentControls();
                contentControl = GetContentControlByOfficeId(_highlightedID);

                bool hasRangeFormats = _rangeFormatList.Any();

                if (hasRangeFormats)
                {
                    using (_busyScopeProvider.CreateRedrawScope(true))
                    {
                        // Any non-automatic shading left in the control is wiped first, then the
                        // recorded original shading is put back on top, so text that had its own
                        // shading before highlighting keeps it.
                        ClearHighlightForeground(contentControl);

                        foreach (WordRangeFormat rangeFormat in _rangeFormatList)
                        {
                            rangeFormat.RestoreFormatting();
                        }
                    }

                    // Records are disposed only after every restore has run, because each one
                    // holds the ranges its restore writes to.
                    foreach (WordRangeFormat rangeFormat in _rangeFormatList)
                    {
                        rangeFormat.Dispose();
                    }
                    _rangeFormatList.Clear();
                }

                // If a COMException is thrown above, these fields are not reset, so the highlight
                // stays recorded and a later clear tries again.
                _highlightedID = null;
                _highlightedPhraseKey = null;
            }
            catch (COMException ex)
            {
                _logger.Error("Could not clear highlighting", ex);
            }
            finally
            {
                ComUtils.ReleaseComObjects(contentControl);

                try {
                    _document.Saved = currentDocSavedState;
                }
                catch(COMException)
                {
                    // No action needed. This error can consistently be triggered if the user has an update prompt 
                    // open while clearing highlighting, but will not impact the experience for the user. Simply ignore. 
                }
            }
        }

        private static void ClearHighlightForeground(Word.ContentControl contentControl)
        {
            if (contentControl == null)
            {
                return;
            }

            Word.Range range = null;
            try
            {
                range = contentControl.Range;
                // This walks the range one character at a time with a COM call for each, so it
                // costs time in proportion to the length of the requirement.
                foreach (Word.Range cr in range.Characters)
                {
                    Word.Shading shading = null;
                    try
                    {
                        shading = cr.Shading;
                        if (shading.ForegroundPatternColor != Word.WdColor.wdColorAutomatic)
                        {
                            shading.Texture = Word.WdTextureIndex.wdTextureNone;
                            shading.ForegroundPatternColor = Word.WdColor.wdColorAutomatic;
                        }
                    }
                    finally
                    {
                        ComUtils.ReleaseComObjects(shading, cr);
                    }
                }
            }
            catch (COMException ex)
            {
                _logger.Warn("ClearHighlightForeground: could not reset shading: " + ex.Message);
            }
            finally
            {
                ComUtils.ReleaseComObjects(range);
            }
        }

        #endregion

        #region Dispose Pattern

        public void Dispose()
        {
            if (!_disposedValue)
            {
                // The handler is detached before clearing, so a delete event raised while clearing
                // cannot call back into this object.
                _bindingManager.RequirementBindingAfterDelete -= ContentControl_AfterDelete;
                this.ClearHighlighting();

                _disposedValue = true;
            }
        }
        #endregion

        #region Private Event Handlers

        private void ContentControl_AfterDelete(IReadOnlyList<WordRequirementBinding> requirements, DeleteEventReason reason)
        {
            // Only deletions that include the highlighted requirement matter; deletions of other
            // requirements leave the highlight alone.
            if (_highlightedID is not null
                && requirements.Any(req => string.Equals(req.Id, _highlightedID)))
            {
                switch (reason)
                {
                    // While the control still exists its shading can be restored, so a full clear
                    // is done.
                    case DeleteEventReason.ContentControlBeingDeleted:
                        this.ClearHighlighting();
                        break;
                    case DeleteEventReason.ContentControlRemoved:
                    // Once the control is gone or cut apart there is nothing to restore, so only
                    // the tracking is dropped; the recorded range formats stay in the list.
                    case DeleteEventReason.ContentControlCutBetween:
                        _highlightedID = null;
                        _highlightedPhraseKey = null;
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion

        #region Private Helper Methods
        private Word.ContentControl GetContentControlByOfficeId(string officeId)
        {
            Word.ContentControls contentControls = null;

            try
            {
                contentControls = _document.ContentControls;

                Word.ContentControl target = null;
                // Every control in the collection is a COM wrapper, so each one that is not
                // returned is released here; the caller must release the one returned.
                foreach (Word.ContentControl cc in contentControls)
                {
                    // Only the first control with a matching ID is kept; later duplicates are
                    // released.
                    if (target == null && cc.ID.Equals(officeId))
                    {
                        target = cc;
                    }
                    else
                    {
                        ComUtils.ReleaseComObjects(cc); // release everything that isn't the one we want
                    }
                }
                return target;
            }
            finally
            {
                ComUtils.ReleaseComObjects(contentControls);
            }
        }

        /// <summary>
        /// Highlights specific spans within a Word document range using the colors specified in the span dictionary.
        /// </summary>
        /// <remarks>If the highlighting operation for a span fails, the method continues processing the remaining
        /// spans. Highlighting is performed on a per-span basis; the original document range and its existing
        /// formatting are captured so that existing highlights are preserved around the newly applied ones.</remarks>
        /// <param name="range">The Word document range in which the highlighting should be performed. Cannot be null.</param>
        /// <param name="spanDict">A dictionary that maps each color to a collection of spans to highlight within the range. Cannot be null or
        /// empty.</param>
        private void HighlightWordsInRange(Word.Range range, IReadOnlyDictionary<Color, IReadOnlyList<Analysis.Span>> spanDict)
        {
            if (!spanDict.Any())
                return;

            // Analysis spans count the list marker text, and the Word range does not, so spans are
            // shifted back by the marker length. For example, with an offset of 3, span 5..9
            // becomes 2..6, and span 1..3 becomes 0..0 and is skipped.
            int listMarkerOffset = WordListFormatUtil.GetListMarkerOffset(range);

            foreach(KeyValuePair<Color, IReadOnlyList<Analysis.Span>> kvp in spanDict)
            {
                // Dedupe spans so that each unique span is highlighted only once, even when several
                // dictionaries fed the same span.
                foreach (Analysis.Span s in kvp.Value.Distinct())
                {

                    // Shift the span back by the list marker offset
                    Analysis.Span adjustedSpan = new Analysis.Span(
                        Math.Max(s.Start - listMarkerOffset, 0),
                        Math.Max(s.End - listMarkerOffset, 0)
                    );

                    // A span that falls entirely inside the list marker clamps to zero length and
                    // is logged instead of drawn.
                    if (adjustedSpan.End > adjustedSpan.Start)
                    {
                        HighlightByRange(_document, range, adjustedSpan, ColorToWordColor(kvp.Key));
                    }
                    else
                    {
                        _logger.Error("Highlighting: Provided span has length of 0 or less");
                    }
                }
            }
        }

        /// <summary>
        /// Highlights a specified span of text within a given requirement range in a Word document using a specified
        /// color.
        /// </summary>
        /// <remarks>If existing highlights or text formatting overlap with the specified span, they are
        /// saved and later restored. The method logs errors and returns false for null inputs or invalid span
        /// boundaries. A span that exceeds the requirement range is shortened to fit. This method is useful for
        /// overwriting previous highlights while preserving other text formatting.</remarks>
        /// <param name="doc">The Word document in which the highlight will be applied. Cannot be null.</param>
        /// <param name="requirementRange">The range of text to be highlighted. Must not be null.</param>
        /// <param name="span">The span of text within the requirement range to be highlighted. Must have a valid start and end position.
        /// Cannot be null.</param>
        /// <param name="highlightColor">The color to use for highlighting the specified span. Defaults to yellow if not specified.</param>
        private bool HighlightByRange(Word.Document doc, Word.Range requirementRange, Analysis.Span span, WdColor highlightColor = WdColor.wdColorYellow)
        {
            if (doc is null || requirementRange is null)
            {
                _logger.Error("HighlightByRange: Document or requirement range is null");
                return false;
            }

            if (span.End <= span.Start)
            {
                _logger.Error($"HighlightByRange: Invalid span with Start={span.Start}, End={span.End}");
                return false;
            }

            // Store the current saved state of the document so we can restore it when we're done
            bool currentDocSavedState = doc.Saved;

            try
            {
                int requirementStart;
                int requirementEnd;

                try
                {
                    requirementStart = requirementRange.Start;
                    requirementEnd = requirementRange.End;

                    // The span is relative to the requirement start. If the requirement is 40
                    // characters long, span 35..50 is cut to 35..40.
                    if (requirementStart + span.End > requirementEnd)
                    {
                        _logger.Warn("HighlightByRange: Span exceeds requirement range bounds. Adjusting end position.");
                        span = new Analysis.Span(span.Start, Math.Min(span.End, requirementEnd - requirementStart));
                    }
                }
                catch (COMException ex)
                {
                    _logger.Error($"HighlightByRange: Failed to access requirement range: {ex.Message}");
                    return false;
                }

                List<WordRangeFormat> previousFormattingList = null;
                try
                {
                    // Any tracked record that overlaps this span is merged into it, so the span
                    // passed back can be wider than the one passed in. The shading drawn next
                    // covers that merged span.
                    previousFormattingList = SaveFormatting(doc, requirementRange, span, out span);
                }
                catch (COMException ex)
                {
                    _logger.Error($"HighlightByRange: Failed to save formatting: {ex.Message}");
                    return false;
                }
                catch (Exception ex)
                {
                    _logger.Error($"HighlightByRange: Unexpected error saving formatting: {ex.Message}");
                    return false;
                }

                Word.Range highlightRange = null;
                try
                {
                    // Document positions are the requirement start plus the span offsets.
                    highlightRange = doc.Range(requirementRange.Start + span.Start, requirementRange.Start + span.End);
                }
                catch (COMException ex)
                {
                    _logger.Error($"HighlightByRange: Failed to create highlight range at positions {requirementRange.Start + span.Start} to {requirementRange.Start + span.End}: {ex.Message}");
                    return false;
                }

                bool highlightingSuccess = false;

                Word.Shading shading = null;
                try
                {
                    shading = highlightRange.Shading;
                    shading.Texture = WdTextureIndex.wdTextureNone;
                    shading.ForegroundPatternColor = highlightColor;
                    highlightingSuccess = true;
                }
                catch (COMException ex)
                {
                    _logger.Error($"HighlightByRange: COM error applying highlighting: {ex.Message}");
                }
                catch (Exception ex)
                {
                    _logger.Error($"HighlightByRange: Unexpected error applying highlighting: {ex.Message}");
                }
                finally
                {
                    ComUtils.ReleaseComObjects(shading, highlightRange);
                }

                // Other highlights that overlapped are drawn again over the new shading, so the
                // most recent highlight does not hide their colours. Their temporary snapshots are
                // always disposed.
                if (previousFormattingList is not null)
                {
                    try
                    {
                        foreach (WordRangeFormat previousFormatting in previousFormattingList)
                        {
                            previousFormatting.RestoreFormatting();
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn($"HighlightByRange: Failed to restore previous highlighting: {ex.Message}");
                    }
                    finally
                    {
                        foreach (WordRangeFormat previousFormatting in previousFormattingList)
                        {
                            previousFormatting.Dispose();
                        }
                    }
                }

                return highlightingSuccess;
            }
            catch (Exception ex)
            {
                _logger.Error($"HighlightByRange: Unhandled exception: {ex.Message}", ex);
                return false;
            }
            finally
            {
                // Restore the document to the state it was in before we started highlighting, 
                // so that we don't accidentally mark the doc as "unsaved" just because we did some highlighting.
                try
                {
                    // Each span write runs through this restore, so highlighting never leaves the
                    // document marked as modified.
                    doc.Saved = currentDocSavedState;
                }
                catch(COMException)
                {
                    // No action needed. This error can consistently be triggered if the user has an update prompt 
                    // open while highlighting, but will not impact the experience for the user. Simply ignore. 
                }
            }
        }

        /// <summary>
        /// Overwrites existing highlighting/colored text in the given range with the new span and returns the highlighting spans that were previously in the range.
        /// </summary>
        private List<WordRangeFormat> SaveFormatting(Word.Document doc, Word.Range range, Analysis.Span span, out Analysis.Span mergedSpan)
        {
            // Get the highlight as it exists in the requirement scope
            List<WordRangeFormat> previousFormattingList = _rangeFormatList.Where(rangeFormat => rangeFormat.OverlapsSpanInRange(range, span)).ToList();
            // When nothing overlaps, an empty list is returned, so the caller has nothing to
            // reapply.
            List<WordRangeFormat> hiddenFormatList = new List<WordRangeFormat>(previousFormattingList.Count);

            // If there is existing highlighting, get any previous highlighting in this scope out of the stored format list so that it can be restored if the user clears the highlighting
            if (previousFormattingList.Any())
            {
                // Sorting by span puts the overlapping records in document order before they are
                // merged.
                previousFormattingList.Sort();
                hiddenFormatList = new List<WordRangeFormat>(previousFormattingList.Count);

                foreach (WordRangeFormat preExistingFormatting in previousFormattingList)
                {
                    // Snapshot the current formatting of the existing record's span so it can be reapplied after the new
                    // highlight is drawn, then restore that record's original formatting.
                    WordRangeFormat hiddenFormat = new WordRangeFormat(doc, preExistingFormatting.Range, preExistingFormatting.Span);
                    hiddenFormatList.Add(hiddenFormat);
                    // The old record's original shading is written back before it is dropped, so
                    // the single new record snapshots the true original text and not earlier
                    // highlight colours.
                    preExistingFormatting.RestoreFormatting();

                    // Remove from the tracking list, merge its span into the new one and dispose it.
                    _rangeFormatList.Remove(preExistingFormatting);
                    // Merge widens the span to cover both. For example, 2..6 merged with 4..9
                    // gives 2..9, assuming Merge forms the union.
                    span = span.Merge(preExistingFormatting.Span);
                    preExistingFormatting.Dispose();
                }

                // Re-create the highlight format to prepare for the new highlighting
                WordRangeFormat rangeFormat = new WordRangeFormat(doc, range, span);
                _rangeFormatList.Add(rangeFormat);
            }
            else // There is no highlighting, so just store the range
            {
                WordRangeFormat rangeFormat = new WordRangeFormat(doc, range, span);
                _rangeFormatList.Add(rangeFormat);
            }
            mergedSpan = span;
            return hiddenFormatList;
        }

        /// <summary>
        /// Converts a System.Drawing.Color value to its closest corresponding Microsoft.Office.Interop.Word.WdColor
        /// value.
        /// </summary>
        /// <remarks>If the provided color is empty, the method returns wdColorAutomatic. This method does
        /// not support alpha values or colors outside the standard 24-bit RGB gamut.</remarks>
        /// <param name="color">The System.Drawing.Color value to convert. If the color is empty, wdColorAutomatic is returned.</param>
        /// <returns>A Microsoft.Office.Interop.Word.WdColor value that matches the input color, or wdColorAutomatic if the
        /// input color is empty.</returns>
        private static WdColor ColorToWordColor(Color color)
        {
            if (color.IsEmpty)
                return WdColor.wdColorAutomatic;

            // WdColor stores colours as a BGR integer: red in the low byte, then green, then blue.
            // For example, RGB(255,128,0) becomes 0x0080FF. The alpha channel is dropped.
            return (WdColor)(color.R | (color.G << 8) | (color.B << 16));
        }
        #endregion
    }
}
