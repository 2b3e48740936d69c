using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using log4net;
using BrataTo.Analysis;
using BrataTo.Common.Main;
using BrataTo.Common.Utils;
using BrataTo.Excel.NamedRanges;
using Microsoft.Office.Tools.Excel;
using Microsoft.Office.Interop.Excel;

namespace BrataTo.Excel.Main
{
    /// <summary>
    /// Excel implementation of <see cref="IHighlightingService"/>. Uses the clicked cell's named range as
    /// the target rather than a substring scan: dialogs (e.g. renaming an element) can rewrite a cell's
    /// text before a highlight is requested, so the analyzer's element-ID spans index a string that is no
    /// longer what the user sees. Each requirement's text lives in a named range (see <see cref="NameBindingManager"/>),
    /// which always reflects the current cell content.
    /// </summary>
    internal sealed class ExcelHighlightingService : IHighlightingService, IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ExcelHighlightingService));
        /// <summary>
        /// Font.Color reads back as an OLE BGR double, so black is kept in the same integer form
        /// that ReadColor and ReadFormat return.
        /// </summary>
        private static readonly int OLE_BLACK = ColorTranslator.ToOle(Color.Black);
        private readonly Microsoft.Office.Interop.Excel.Workbook _workbook;
        private readonly NameBindingManager _bindingManager;
        private ExcelBusyScopeProvider _busyScopeProvider;

        /// <summary>
        /// Office ID of the requirement whose range currently carries a highlight; null means no
        /// highlight is active and the restore state is empty.
        /// </summary>
        private string _highlightedID = null;

        /// <summary>
        /// Fingerprint of the currently applied highlight: what was highlighted and in which colors.
        /// Re-applying identical content is a no-op instead of a clear-then-repaint, so revisiting the
        /// clicked requirement (tab back and forth) and side-pane open/close activations don't repaint.
        /// </summary>
        private string _highlightKey = null;

        /// <summary>
        /// Truth table for restoring: the pre-highlight character formatting of the range,
        /// captured once as highlights are applied,
        /// keyed by 0-based character position. Dictionary (not array) keeps clearing safe when text edits
        /// shifted or shrank the range after the snapshot.
        /// </summary>
        private readonly Dictionary<int, CharFormat> _originalByPosition =
            new Dictionary<int, CharFormat>();

        /// <summary>
        /// Colors this service has applied to the range, as OLE BGR values. Any character still
        /// carrying one of these at restore time is a highlight we own; colors we never applied
        /// (user constructs like squiggles) are never reset.
        /// </summary>
        private readonly HashSet<int> _appliedColors = new HashSet<int>();

        // Workbook text at snapshot time; lets restore take the fast truth-table path without diffing.
        private string _snapshotText = null;

        // True between BeginEdit and commit for the highlighted range; commit then restores.
        private bool _editingHighlighted = false;

        public ExcelHighlightingService(Microsoft.Office.Tools.Excel.Workbook workbook, NameBindingManager bindingManager, ExcelBusyScopeProvider busyScopeProvider)
        {
            // The Tools workbook is unwrapped to its interop object, so a null wrapper and a
            // wrapper with no inner object both fail as a null workbook argument.
            Microsoft.Office.Interop.Excel.Workbook excelWorkbook = workbook?.InnerObject;
            if (excelWorkbook is null) throw new ArgumentNullException(nameof(workbook));
            _workbook = excelWorkbook;
            _bindingManager = bindingManager ?? throw new ArgumentNullException(nameof(bindingManager));
            // Subscribed for the service's lifetime and removed in Dispose, so a removed
            // requirement never leaves a highlight pointing at a deleted name.
            _bindingManager.RequirementsRemoved += BindingManager_RequirementsRemoved;
            _busyScopeProvider = busyScopeProvider ?? throw new ArgumentNullException(nameof(busyScopeProvider));
        }

        /// <summary>
        /// Drops the active highlight when the named range it refers to is removed, e.g. when the last
        /// reference to a requirement is deleted. Leaving the stale highlight would try to restore
        /// formatting on a range that no longer exists.
        /// </summary>
        private void BindingManager_RequirementsRemoved(object sender, IReadOnlyList<Analysis.Requirement> e)
        {
            // Ordinal comparison against each removed requirement's OfficeId; only the active
            // highlight's requirement triggers a clear.
            if (_highlightedID != null && e.Any(r => string.Equals(_highlightedID, r.OfficeId)))
                ClearHighlighting();
        }

        /// <summary>
        /// Restores the cell text color by character index tracking across:
        /// - Undo/redo from previous highlighting
        /// - Formatting changes made since highlighting
        /// - Text deletions and insertions
        /// </summary>
        public void ClearHighlighting()
        {
            // With nothing highlighted, or nothing captured or applied, there is nothing to
            // restore, but the flags and key are still reset so the next highlight starts fresh.
            if (_highlightedID == null || (_originalByPosition.Count == 0 && _appliedColors.Count == 0))
            {
                ReleaseSnapshot();
                return;
            }

            // Formatting changes mark the workbook dirty, so the saved flag is captured first and
            // put back in the finally block, even after a failed restore.
            bool workbookSaveState = _workbook.Saved;

            Microsoft.Office.Interop.Excel.Range requirementRange = null;

            try
            {
                requirementRange = GetRequirementByOfficeId(_highlightedID);
                // Redraw is suspended while characters are styled one by one, which avoids a
                // visible repaint per character.
                using (_busyScopeProvider.CreateRedrawScope(false))
                    ClearHighlightState(requirementRange);
            }
            catch (Exception e)
            {
                _logger.Error("ClearHighlighting failed.", e);
            }
            finally
            {
                ComUtils.ReleaseComObjects(requirementRange);
                // The snapshot is released whether or not the restore succeeded; a failed restore
                // is not retried on the next clear.
                ReleaseSnapshot();

                // Resetting Saved can throw once the workbook is closing; that failure is
                // swallowed so it cannot mask the outcome of the restore.
                try { _workbook.Saved = workbookSaveState; } catch (Exception) { }
            }
        }

        #region Edit-aware restore

        /// <summary>
        /// Marks the start of an edit to a cell that intersects the highlighted range, so that the
        /// following commit restores the range to its pre-highlight appearance.
        /// </summary>
        public void HandleCellEditStart(Microsoft.Office.Interop.Excel.Range editedCell)
        {
            // Reset first, so an edit that does not touch the highlight, or an early return, never
            // leaves a stale flag from an earlier edit.
            _editingHighlighted = false;
            if (_highlightedID == null || editedCell is null || _originalByPosition.Count == 0)
                return;
            Microsoft.Office.Interop.Excel.Range requirementRange = null;
            try
            {
                requirementRange = GetRequirementByOfficeId(_highlightedID);
                // A missing named range or an edited cell outside the highlighted range leaves the
                // flag false, so the following commit does nothing.
                if (requirementRange is null || !RangesIntersect(editedCell, requirementRange))
                    return;

                _editingHighlighted = true;
            }
            catch (Exception e)
            {
                _logger.Error("HandleCellEditStart failed.", e);
            }
            finally
            {
                ComUtils.ReleaseComObjects(requirementRange);
            }
        }

        /// <summary>
        /// After a committed edit to the highlighted range, restores the range surface from the cleared
        /// snapshot. Full restore while the text is unchanged (plain selection-type edits); diff-based when
        /// the text changed, carrying formatting forward by suffix alignment so the whole phrase (not just
        /// its first chars) survives.
        /// </summary>
        public void HandleCellEditCommit()
        {
            // Only commits that follow a matching HandleCellEditStart restore; any other commit
            // keeps the highlight in place.
            if (!_editingHighlighted || _highlightedID == null)
                return;

            // Cleared before any COM work, so an exception cannot cause a second restore on a
            // later commit.
            _editingHighlighted = false;
            bool workbookSaveState = _workbook.Saved;
            Microsoft.Office.Interop.Excel.Range requirementRange = null;
            try
            {
                requirementRange = GetRequirementByOfficeId(_highlightedID);
                if (requirementRange != null)
                    using (_busyScopeProvider.CreateRedrawScope(false))
                        ClearHighlightState(requirementRange);
            }
            catch (Exception e)
            {
                _logger.Error("HandleCellEditCommit failed.", e);
            }
            finally
            {
                ComUtils.ReleaseComObjects(requirementRange);
                ReleaseSnapshot();

                try { _workbook.Saved = workbookSaveState; } catch (Exception) { }
            }
        }

        /// <summary>
        /// Clears the highlight and restores original formatting. If the cell text still matches the
        /// snapshot, each snapshotted character is put back to its captured format (no color scan, so
        /// surviving highlight spans are left alone). Otherwise falls back to the word-level restore
        /// for external edits such as spell-check on blur.
        /// </summary>
        private void ClearHighlightState(Microsoft.Office.Interop.Excel.Range range)
        {
            // The diff path runs only when the fast path returns false, which happens on changed
            // text, an empty snapshot or an unreadable character count.
            if (!RestoreSnapshot(range))
                RestoreAfterEdit(range);
        }

        /// <summary>
        /// Fast path: restores snapshotted characters to their captured formatting when the text is
        /// unchanged since the snapshot. Naturally skips chars deleted since (out of bounds). Returns
        /// false if the text changed; the caller falls back to diff restore, which can migrate a starved
        /// snapshot onto surviving characters. Leaves snapshot intact for that; callers release it.
        /// </summary>
        private bool RestoreSnapshot(Microsoft.Office.Interop.Excel.Range range)
        {
            if (range is null || _originalByPosition.Count == 0)
                return false;
            // Ordinal equality is required because snapshot positions are only valid on identical
            // text; any change, even one of the same length, takes the diff path.
            if (!string.Equals(GetCellText(range), _snapshotText, StringComparison.Ordinal))
                return false;

            int currentCount;
            try { currentCount = CharacterCount(range); }
            catch (Exception e)
            {
                _logger.Warn("RestoreSnapshot: could not read character count: " + e.Message);
                return false;
            }

            foreach (var kvp in _originalByPosition)
            {
                int position = kvp.Key; // 0-based, as in Span.Start
                // Positions are 0-based while Characters is 1-based, so position p needs at least
                // p + 1 characters; out-of-range entries are skipped.
                if (position + 1 > currentCount)
                    continue;
                // A failure on one character is logged and the loop goes on, so a single locked
                // character does not stop the rest of the restore.
                try { ApplyFormat(range, position, kvp.Value); }
                catch (Exception e)
                {
                    _logger.Warn($"RestoreSnapshot: could not restore character {position}: {e.Message}");
                }
            }
            return true;
        }

        /// <summary>
        /// Diff path for changed cell text: finds the contiguous edited region as common prefix and suffix
        /// lengths against the snapshot, resets only characters still carrying an applied highlight color,
        /// then carries the same color+bold+italic+underline formatting forward by suffix alignment, so the whole phrase
        /// keeps its style when the end survived (insert/delete behind it) rather than only the first
        /// chars via position alignment. A replacement reaching the phrase end still loses it, which
        /// is accepted.
        /// </summary>
        private void RestoreAfterEdit(Microsoft.Office.Interop.Excel.Range range)
        {
            // Without any applied color there is nothing to identify as owned highlight, so the
            // range is left untouched.
            if (range is null || _appliedColors.Count == 0)
                return;

            // The base format is computed before step 1 changes any characters, so
            // FirstNonHighlightedFormat still sees the current highlight colors.
            var baseFormat = GetBaseFormat(range);

            int currentCount;
            try { currentCount = CharacterCount(range); }
            catch (Exception e)
            {
                _logger.Warn("RestoreAfterEdit: could not read character count: " + e.Message);
                return;
            }

            // 1) Reset any character still carrying an applied highlight color (bold and/or underline
            //    from our own bold-underline highlight), to the captured base format.
            for (int i1 = 1; i1 <= currentCount; i1++)
            {
                try
                {
                    // Indices here are 1-based Characters indices, which is why the log message
                    // reports i1 - 1 to match the 0-based positions used elsewhere.
                    WithCharFont(range, i1, font =>
                    {
                        var colorInt = ReadColor(font);

                        // Only colors this service applied are reset, so user colors on other
                        // characters survive even where they share bold or underline.
                        if (_appliedColors.Contains(colorInt))
                        {
                            font.Color     = baseFormat.Color;
                            font.Bold      = baseFormat.Bold;
                            font.Italic    = baseFormat.Italic;
                            font.Underline = baseFormat.Underline;
                        }
                    });
                }
                catch (Exception e)
                {
                    _logger.Warn($"RestoreAfterEdit: could not reset character {i1 - 1}: {e.Message}");
                }
            }

            // 2) Carry formatting forward by suffix alignment across the edit. Common prefix + suffix
            //    bound the edited region; sections fully outside carry to the same position,
            //    suffix-sections shift by the length delta, so the tail of the highlighted phrase
            //    keeps its bold-underline.
            var currentText = GetCellText(range);
            // With no readable text or no snapshot, step 1's reset is the whole restore.
            if (currentText is null || _snapshotText is null || _originalByPosition.Count == 0)
                return;

            int oldLength = _snapshotText.Length;
            int lengthDelta = currentText.Length - oldLength;
            int commonPrefix = CommonPrefixLength(_snapshotText, currentText);
            // The suffix length is capped so it cannot overlap the prefix. For example, "abXcd"
            // against "abYYcd" gives a prefix of 2, a suffix of 2 and a delta of +1.
            int commonSuffix = CommonSuffixLength(_snapshotText, currentText, commonPrefix);

            foreach (var kvp in _originalByPosition)
            {
                int oldPos = kvp.Key;

                int n;
                // Continuing that example, old position 3 ('c') falls in the suffix section (3 >=
                // 5 - 2) and maps to new position 4; old position 2 ('X') is in the edited region
                // and is skipped.
                if (oldPos < commonPrefix)
                    n = oldPos; // unchanged prefix section
                else if (oldPos >= oldLength - commonSuffix)
                    n = oldPos + lengthDelta; // unchanged suffix section (tail of highlighted phrase)
                else
                    continue; // part of edited region; leave locked

                // A negative target can come from the length delta; targets past the current end
                // come from trailing deletions. Both are skipped.
                if (n < 0 || n + 1 > currentCount)
                    continue;

                try { ApplyFormat(range, n, kvp.Value); }
                catch (Exception e)
                {
                    _logger.Warn($"RestoreAfterEdit: could not restore surviving character {oldPos}->{n}: {e.Message}");
                }
            }
        }

        /// <summary>
        /// Applies a captured format (color, bold, italic, underline) to the character at a 0-based
        /// position.
        /// </summary>
        private static void ApplyFormat(Microsoft.Office.Interop.Excel.Range range, int position, CharFormat format)
        {
            // Converts the 0-based position to the 1-based Characters index.
            WithCharFont(range, position + 1, font =>
            {
                font.Color     = format.Color;
                font.Bold      = format.Bold;
                font.Italic    = format.Italic;
                font.Underline = format.Underline;
            });
        }

        /// <summary>
        /// Executes a font action against character at 1-based index and releases the per-character COM
        /// objects. Nothing holds a Font or Characters object across edits.
        /// </summary>
        private static void WithCharFont(Microsoft.Office.Interop.Excel.Range range, int index1, Action<Microsoft.Office.Interop.Excel.Font> use)
        {
            Microsoft.Office.Interop.Excel.Characters chars = null;
            Microsoft.Office.Interop.Excel.Font font = null;
            try
            {
                // A Characters object of length 1 limits the font change to this one character.
                chars = range.Characters[index1, 1];
                font = chars.Font;
                use(font);
            }
            finally
            {
                // Released in the finally block even when the action throws, so no per-character
                // COM reference outlives the call.
                ComUtils.ReleaseComObjects(font, chars);
            }
        }

        /// <summary>
        /// Gets current character count via the Characters collection.
        /// </summary>
        private static int CharacterCount(Microsoft.Office.Interop.Excel.Range range)
        {
            Microsoft.Office.Interop.Excel.Characters chars = null;
            try
            {
                chars = range.Characters;
                return chars.Count;
            }
            finally
            {
                ComUtils.ReleaseComObjects(chars);
            }
        }

        /// <summary>
        /// Reads a character color as an OLE BGR double from a Font. The color property round-trips as a
        /// double; a DBNull result (mixed colors across the range) maps to OLE_BLACK, the same default
        /// ReadFormat uses.
        /// </summary>
        private static int ReadColor(Microsoft.Office.Interop.Excel.Font font)
        {
            object colorValue = font.Color;
            if (DBNull.Value.Equals(colorValue))
                return OLE_BLACK;
            // Font.Color comes back as a boxed double, and a direct cast to int would throw, so it
            // is unboxed to double first.
            return (int)(double)colorValue;
        }

        /// <summary>
        /// Reads a character's color, bold, italic, and underline off a Font. DBNull (mixed
        /// values inside the captured range) falls back to black, non-bold, non-italic, no underline, so
        /// restoring yields plain text.
        /// </summary>
        private static CharFormat ReadFormat(Microsoft.Office.Interop.Excel.Font font)
        {
            object colorValue = font.Color;
            object boldValue = font.Bold;
            object italicValue = font.Italic;
            object underlineValue = font.Underline;

            return new CharFormat
            {
                Color =
                    !DBNull.Value.Equals(colorValue)
                        ? (int)(double)colorValue
                        : OLE_BLACK,

                Bold =
                    !DBNull.Value.Equals(boldValue)
                    && (bool)boldValue,

                Italic =
                    !DBNull.Value.Equals(italicValue)
                    && (bool)italicValue, 

                Underline =
                    !DBNull.Value.Equals(underlineValue)
                        ? (int)underlineValue
                        : -4142
            };
        }

        /// <summary>
        /// Length of the shared leading substring of a and b, used to locate an edit.
        /// </summary>
        private static int CommonPrefixLength(string a, string b)
        {
            int maximumLength = Math.Min(a.Length, b.Length);
            int i = 0;
            while (i < maximumLength && a[i] == b[i])
                i++;
            return i;
        }

        /// <summary>
        /// Length of the shared trailing substring after the given shared prefix.
        /// </summary>
        private static int CommonSuffixLength(string a, string b, int prefix)
        {
            // Subtracting the prefix keeps the suffix from reusing characters already counted in
            // the prefix, which matters when one string is a prefix of the other.
            int maximumLength = Math.Min(a.Length, b.Length) - prefix;
            int i = 0;
            while (i < maximumLength && a[a.Length - 1 - i] == b[b.Length - 1 - i])
                i++;
            return i;
        }

        /// <summary>
        /// The non-highlight base formatting for restores. When every snapshotted (pre-highlight)
        /// character shares one format, that format is used; otherwise the format of the first character
        /// not carrying an applied highlight color, then plain black non-bold non-underline.
        /// </summary>
        private CharFormat GetBaseFormat(Microsoft.Office.Interop.Excel.Range range)
        {
            // Null when the snapshot is empty; in that case allSame stays true but first has no
            // value, so the range scan decides.
            CharFormat? first = null;
            bool allSame = true;
            foreach (var format in _originalByPosition.Values)
            {
                if (first is null)
                {
                    first = format;
                    continue;
                }
                if (first.Value.Color != format.Color || first.Value.Bold != format.Bold
                    || first.Value.Italic != format.Italic || first.Value.Underline != format.Underline)
                {
                    allSame = false;
                    break;
                }
            }
            // A uniform pre-highlight format is taken directly, which avoids reading every
            // character through COM.
            if (allSame && first.HasValue)
                return first.Value;

            // Pre-highlight base is not uniform; a non-highlighted character still carries it.
            return FirstNonHighlightedFormat(range) ?? DefaultBaseFormat();
        }

        /// <summary>
        /// Format of the first character that does NOT carry an applied highlight color, used as the
        /// restore base. Null when there is none.
        /// </summary>
        private CharFormat? FirstNonHighlightedFormat(Microsoft.Office.Interop.Excel.Range range)
        {
            if (range is null)
                return null;

            int charCount;
            try { charCount = CharacterCount(range); }
            catch (Exception e)
            {
                _logger.Warn("FirstNonHighlightedFormat: could not read character count: " + e.Message);
                return null;
            }

            for (int i = 1; i <= charCount; i++)
            {
                // Get color/style from character (discarding the Font object)
                CharFormat? candidate = null;

                try
                {
                    WithCharFont(range, i, font => candidate = ReadFormat(font));
                }

                catch (Exception e)
                {
                    _logger.Warn($"FirstNonHighlightedFormat: could not read character {i - 1}: {e.Message}");
                    continue;
                }

                if (candidate is null)
                    continue;

                // A character whose color was applied by this service is treated as highlight and
                // passed over, even if the user had that color before.
                if (!_appliedColors.Contains(candidate.Value.Color))
                    return candidate;
            }
            return null;
        }

        private static CharFormat DefaultBaseFormat()
            => new CharFormat
            {
                Color = OLE_BLACK,
                Bold = false,
                Italic = false,
                Underline = -4142
            };

        private void ReleaseSnapshot()
        {
            _originalByPosition.Clear();
            _appliedColors.Clear();
            _snapshotText = null;
            // Clearing the ID and key together means the next highlight request is never skipped
            // as a repeat of the one that was cleared.
            _highlightedID = null;
            _highlightKey = null;
            _editingHighlighted = false;
        }

        /// <summary>
        /// Captured color, bold, italic and underline of a character.
        /// </summary>
        private struct CharFormat
        {
            public int Color;
            public bool Bold;
            public bool Italic;
            public int Underline;
        }

        /// <summary>
        /// The key covers the requirement ID and every color and span pair, so any change in spans
        /// or colors forces a repaint.
        /// </summary>
        private static string BuildHighlightKey(string requirementId, params IReadOnlyDictionary<Color, IReadOnlyList<Span>>[] dictionaries)
        {
            var spans = new List<string>();
            foreach (var dictionary in dictionaries)
            {
                if (dictionary is null)
                    continue;
                foreach (var kvp in dictionary)
                {
                    int colorValue = ColorTranslator.ToOle(kvp.Key);
                    foreach (var span in kvp.Value)
                        spans.Add($"{colorValue}:{span.Start}+{span.Length}");
                }
            }
            // Dictionary enumeration order is not fixed, so the entries are sorted to make equal
            // content always produce the same key.
            spans.Sort(StringComparer.Ordinal); // unordered inputs, e.g. color-to-spans dictionaries
            return requirementId + "|" + string.Join(",", spans);
        }

        /// <summary>
        /// Arms restore-state capture for a highlight batch: clear the previous batch's state, then
        /// snapshot the range's pre-highlight formatting as the highlights are applied.
        /// </summary>
        private void BeginHighlightSnapshot(Microsoft.Office.Interop.Excel.Range range)
        {
            // Only cleared at the start of a batch; within a batch, SnapshotOriginalFormatting
            // keeps the first capture of each character.
            _originalByPosition.Clear();
            _appliedColors.Clear();
            // The text is taken before any styling is applied; RestoreSnapshot compares against it
            // to choose the fast path.
            _snapshotText = GetCellText(range);
        }

        #endregion

        #region Styling dialog paths (spans are into the clicked cell's own text)

        /// <inheritdoc/>
        public void HighlightPhrases(string requirementId,
            IReadOnlyList<Span> phraseInstanceSpans, Color color)
        {
            // No-op if the same spans and color are already highlighted on this requirement
            var highlightKey = BuildHighlightKey(requirementId,
                new Dictionary<Color, IReadOnlyList<Span>> { [color] = phraseInstanceSpans });
            if (_highlightKey != null && string.Equals(_highlightKey, highlightKey, StringComparison.Ordinal))
                return;

            // Clear existing highlighting
            ClearHighlighting();

            Microsoft.Office.Interop.Excel.Range requirementRange = GetRequirementByOfficeId(requirementId);
            int ole = ColorTranslator.ToOle(color);

            // Phrase highlights are underlined; template phrases below are not.
            HighlightPhrases(requirementRange, phraseInstanceSpans, ole, true);
            _highlightedID = requirementId;
            _highlightKey = highlightKey;
        }

        /// <inheritdoc/>
        public void HighlightTemplatePhrases(string requirementId,
            IReadOnlyList<Span> phraseInstanceSpans, Color color)
        {
            // Always reapplied, not skipped on repeat.

            // Clear existing highlighting
            ClearHighlighting();

            Microsoft.Office.Interop.Excel.Range requirementRange = GetRequirementByOfficeId(requirementId);
            int ole = ColorTranslator.ToOle(color);

            // Passes underline false, so template phrases are only bolded and colored.
            HighlightPhrases(requirementRange, phraseInstanceSpans, ole, false);
            _highlightedID = requirementId;
        }

        /// <summary>
        /// Common highlighting method for phrases.
        /// </summary>
        private void HighlightPhrases(Microsoft.Office.Interop.Excel.Range requirementRange, IReadOnlyList<Span> PhraseInstanceSpans, int color, bool underline)
        {
            // Captured before the snapshot, so the styling applied below does not leave the
            // workbook looking modified.
            bool workbookSaveState = _workbook.Saved;

            if (requirementRange != null)
            {
                BeginHighlightSnapshot(requirementRange);
                using (_busyScopeProvider.CreateRedrawScope(false))
                    foreach (var instanceSpan in PhraseInstanceSpans)
                        HighlightCharsBySpan(requirementRange, instanceSpan, color, underline);
            }

            // Style changed do not change saved state
            _workbook.Saved = workbookSaveState;
        }

        /// <summary>
        /// Highlights each phrase instance occurrence (first word of each phrase) by:
        /// - Locating requirement by Office ID
        /// - Applying formatting via <see cref="HighlightCharsBySpan"/>
        /// </summary>
        /// <param name="requirementId">Unique ID for the requirement.</param>
        /// <param name="colorToSpanDictionary">Key is the color, Value is a collection of spans to color with that color.</param>
        public void HighlightTriggerWordsAndPhraseInstances(string requirementId,
            IReadOnlyDictionary<Color, IReadOnlyList<Span>> colorToSpanDictionary)
        {
            var highlightKey = BuildHighlightKey(requirementId, colorToSpanDictionary);
            // The key is checked before clearing, so an identical request keeps the existing
            // highlight and its snapshot in place.
            if (_highlightKey != null && string.Equals(_highlightKey, highlightKey, StringComparison.Ordinal))
                return; // Same spans and colors already applied; skip the clear-then-repaint pass.

            // Clear existing highlighting
            ClearHighlighting();
            bool workbookSaveState = _workbook.Saved;

            Microsoft.Office.Interop.Excel.Range requirementRange = GetRequirementByOfficeId(requirementId);
            if (requirementRange == null)
                return;

            BeginHighlightSnapshot(requirementRange);
            using (_busyScopeProvider.CreateRedrawScope(false))
                foreach (var kvp in colorToSpanDictionary)
                {
                    IReadOnlyList<Span> wordSpans = kvp.Value;
                    if (wordSpans.Any())
                        foreach (var span in wordSpans)
                            HighlightCharsBySpan(requirementRange, span, ColorTranslator.ToOle(kvp.Key), true);
                }

            _highlightedID = requirementId;
            _highlightKey = highlightKey;

            // Style changed do not change saved state
            _workbook.Saved = workbookSaveState;
        }

        /// <summary>
        /// Highlights each phrase instance occurrence (first word of each phrase) by:
        /// - Locating requirement by Office ID
        /// - Applying formatting via <see cref="HighlightCharsBySpan"/>
        /// </summary>
        /// <param name="requirementId">Unique ID for the requirement.</param>
        /// <param name="colorToWordsDictionary">Key is the color, Value is a collection of spans containing words found in the requirement to color with that color.</param>
        /// <param name="colorToPhrasesDictionary">Key is the color, Value is a collection of spans containing phrases found in the requirement to color with that color.</param>
        public void HighlightTriggerWordsAndPhraseInstances(string requirementId,
            IReadOnlyDictionary<Color, IReadOnlyList<Span>> colorToWordsDictionary,
            IReadOnlyDictionary<Color, IReadOnlyList<Span>> colorToPhrasesDictionary)
        {
            var highlightKey = BuildHighlightKey(requirementId, colorToWordsDictionary, colorToPhrasesDictionary);
            if (_highlightKey != null && string.Equals(_highlightKey, highlightKey, StringComparison.Ordinal))
                return; // Same spans and colors already applied; skip the clear-then-repaint pass.

            ClearHighlighting();

            Microsoft.Office.Interop.Excel.Range requirementRange = GetRequirementByOfficeId(requirementId);
            if (requirementRange is null)
                return;

            BeginHighlightSnapshot(requirementRange);
            using (_busyScopeProvider.CreateRedrawScope(false))
            {
                foreach (var kvp in colorToWordsDictionary)
                {
                    // Duplicate word spans are removed; the snapshot code skips positions it has
                    // already captured, but repainting them would be wasted COM calls.
                    IEnumerable<Span> wordSpans = kvp.Value.Distinct();
                    if (wordSpans.Any())
                        foreach (var span in wordSpans)
                            HighlightCharsBySpan(requirementRange, span, ColorTranslator.ToOle(kvp.Key), true);
                }
                // Phrases are painted after words, so where a phrase overlaps a word the phrase
                // color is the one left showing.
                foreach (var kvp in colorToPhrasesDictionary)
                {
                    int oleColor = ColorTranslator.ToOle(kvp.Key);
                    foreach (var span in kvp.Value)
                        HighlightCharsBySpan(requirementRange, span, oleColor, true);
                }
            }
            // Unlike the one-dictionary overload, this one does not capture or put back the
            // workbook's saved state around the painting.
            _highlightedID = requirementId;
            _highlightKey = highlightKey;
        }
        #endregion

        #region Excel range utilities

        /// <summary>
        /// Resolves a requirement's text range from its named range. The name IS the requirement's OfficeId
        /// and RefersToRange is always the exact cell span (see <see cref="NameBindingManager"/>), so lookup
        /// avoids substring-scanning live cell text that dialogs may have just rewritten.
        /// </summary>
        /// <param name="requirementId">Unique OfficeId of named range.</param>
        /// <returns>Matching named range, null if missing.</returns>
        private Microsoft.Office.Interop.Excel.Range GetRequirementByOfficeId(string requirementId)
        {
            Microsoft.Office.Interop.Excel.Names workbookNames = null;
            Microsoft.Office.Interop.Excel.Name requirementName = null;
            try
            {
                workbookNames = _workbook.Names;
                // Names.Item looks the name up by its text; a name that is not present is reported
                // as an exception rather than a null result.
                requirementName = workbookNames.Item(requirementId);
                // The returned range is owned by the caller, which releases it; the Name and Names
                // objects are released here.
                return requirementName?.RefersToRange;
            }
            finally
            {
                ComUtils.ReleaseComObjects(requirementName, workbookNames);
            }
        }

        /// <summary>
        /// The cell's Value2 coerced to a full string, or null if the cell is empty or cannot be read.
        /// Value2 rather than Value: Value formats through VBA CStr and can transcode the
        /// text (e.g. a fraction cell comes back as its vulgar-fraction glyph).
        /// </summary>
        private static string GetCellText(Microsoft.Office.Interop.Excel.Range range)
        {
            // Null stands for an empty cell; two null texts compare equal, so an emptied cell
            // still matches a null snapshot.
            try { return range?.Value2?.ToString(); }
            catch (Exception){ return null; }
        }

        private bool RangesIntersect(Microsoft.Office.Interop.Excel.Range a, Microsoft.Office.Interop.Excel.Range b)
        {
            Microsoft.Office.Interop.Excel.Application excelApp = null;
            Microsoft.Office.Interop.Excel.Range intersection = null;
            try
            {
                excelApp = _workbook.Application;
                intersection = excelApp.Intersect(a, b);
                // Intersect returns null for disjoint ranges; any COM failure is also treated as
                // no intersection.
                return intersection != null;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                ComUtils.ReleaseComObjects(intersection, excelApp);
            }
        }

        /// <summary>
        /// Applies bold-underline highlighting to a character span in an Excel range.
        /// Uses Excel's Characters collection to select the exact span and apply:
        /// - OLE-based highlight color
        /// - Bold formatting and an underline as the bright highlight
        /// Includes extensive error handling and guard clauses for robustness.
        /// </summary>
        /// <param name="requirementRange">The target Excel range containing the text.</param>
        /// <param name="span">The start position and character length of the span to highlight.</param>
        /// <param name="color">The OLE color to apply.</param>
        /// <param name="underline">Whether the span is underlined.</param>
        private void HighlightCharsBySpan(Microsoft.Office.Interop.Excel.Range requirementRange, Span span, int color, bool underline)
        {
            try
            {
                bool workbookSaveState = _workbook.Saved;

                // Validate parameters
                if (requirementRange == null)
                {
                    _logger.Error($"HighlightCharsBySpan: requirementRange is null" );
                    return;
                }

                if (span.Length <= 0)
                {
                    _logger.Warn($"HighlightCharsBySpan: Invalid span length {span.Length}");
                    return;
                }

                try
                {
                    int startPosition = span.Start;
                    int spanLength = span.Length;

                    // Verify that the requirement range has enough characters
                    int charCount;

                    try
                    {
                        charCount = CharacterCount(requirementRange);

                        // Start is 0-based, so a span is valid only when start + 1 <= count and
                        // start + length <= count. For example, start 8 and length 5 in a
                        // 10-character cell is trimmed to length 2.
                        if (startPosition + 1 > charCount || (startPosition + spanLength) > charCount)
                        {
                            _logger.Warn($"HighlightCharsBySpan: Span (start={startPosition}, length={spanLength}) exceeds range bounds (count={charCount})");
                            if (startPosition + 1 > charCount)
                                return;
                            // Trim span to available characters
                            spanLength = Math.Min(spanLength, charCount - startPosition);
                        }
                    }

                    catch (Exception e)
                    {
                        _logger.Error("HighlightCharsBySpan: Failed to get character count.", e);
                        return;
                    }

                    // Record the pre-highlight format of each character before it is styled.
                    SnapshotOriginalFormatting(requirementRange, startPosition, spanLength);
                    // The color is recorded even if applying it fails below, so restores still
                    // treat that color as owned.
                    _appliedColors.Add(color);

                    Microsoft.Office.Interop.Excel.Characters foundChars = null;
                    Microsoft.Office.Interop.Excel.Font foundFont = null;

                    try
                    {
                        foundChars = requirementRange.Characters[startPosition + 1, spanLength];
                        foundFont = foundChars.Font;
                        foundFont.Bold = true;

                        // The bool is sent to COM, where Excel maps true to a single underline and
                        // false to none.
                        foundFont.Underline = underline;
                        foundFont.Color = color;
                    }
                    catch (Exception e)
                    {
                        _logger.Error($"HighlightCharsBySpan: Failed to apply formatting at position {startPosition + 1} with length {spanLength}.", e);
                    }
                    finally
                    {
                        ComUtils.ReleaseComObjects(foundFont, foundChars);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("HighlightCharsBySpan: Unexpected error while applying highlighting.", e);
                }

                _workbook.Saved = workbookSaveState;
            }
            catch(Exception e)
            {
                _logger.Error("HighlightCharsBySpan: Unhandled exception.", e);
            }
        }

        /// <summary>
        /// Records the original formatting of each character in a span into
        /// <see cref="_originalByPosition"/>, keyed by 0-based character position, the first time that
        /// character is styled. Characters formatted by an earlier highlight are not re-recorded, so the
        /// original pre-highlight truth table is preserved across repeated highlight calls. Each character
        /// is read in its own pass and its COM objects are released immediately.
        /// </summary>
        private void SnapshotOriginalFormatting(Microsoft.Office.Interop.Excel.Range requirementRange, int start, int length)
        {
            for (int i = 0; i < length; i++)
            {
                int position = start + i;

                // Only the first capture of a position is kept, so overlapping spans in one batch
                // never record one highlight as another's original.
                if (!_originalByPosition.ContainsKey(position))
                {
                    try
                    {
                        WithCharFont(requirementRange, position + 1, font =>
                            _originalByPosition[position] = ReadFormat(font));
                    }
                    catch (Exception e)
                    {
                        _logger.Warn($"SnapshotOriginalFormatting: could not capture character {position}: {e.Message}");
                    }
                }
            }
        }
        #endregion

        public void Dispose()
        {
            // Unsubscribed before clearing, so a removal event cannot re-enter a service that is
            // being disposed.
            _bindingManager.RequirementsRemoved -= BindingManager_RequirementsRemoved;
            ClearHighlighting();
        }
    }
}
