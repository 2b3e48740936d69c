using log4net;
using Microsoft.Office.Interop.Word;
using BrataTo.Analysis;
using BrataTo.Common.Utils;
using System;
using System.Collections.Generic;

namespace BrataTo.Word.Main
{
    using Word = Microsoft.Office.Interop.Word;

    /// <summary>
    /// This snapshots the shading of one span of a requirement range, so the span can be put back
    /// the way it was after it has been shaded over.
    /// </summary>
    internal class WordRangeFormat : IComparable<WordRangeFormat>, IDisposable
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(WordRangeFormat));

        private readonly Word.Document _document;
        private readonly Word.Range _range;
        private readonly Span _span;

        public Word.Range Range => _range;
        public Span Span => _span;
        public List<ColorTexture> colorTextureList = new List<ColorTexture>();

        /// <summary>
        /// Constructs a WordRangeFormat and snapshots character formatting. 
        /// It assumes that the two objects return values that are not null, as that must be verified by the caller.
        /// </summary>
        internal WordRangeFormat(Word.Document doc, Word.Range range, Span span)
        {
            try
            {
                this._range = range;
                this._span = span;
                this._document = doc;

                if (doc is null)
                {
                    _logger.Error("Document is null in WordRangeFormat constructor.");
                    throw new ArgumentException("doc");
                }

                if (range is null)
                {
                    _logger.Error("Cannot create WordRangeFormat with null range");
                    throw new ArgumentNullException(nameof(range));
                }

                // A span of zero length keeps no runs, so restoring it does nothing.
                if (span.End <= span.Start) // length of zero or less
                    return;

                // Snapshot character formatting in the given span
                Word.Range highlightRange = null;
                try
                {
                    highlightRange = doc.Range(range.Start + span.Start, range.Start + span.End);

                    // Aggregate contiguous runs with identical shading into single ranges.
                    // This avoids one COM round-trip per character while preserving formatting boundaries.
                    bool hasRun = false;
                    int runStart = 0;
                    int runEnd = 0;
                    WdColor runColor = WdColor.wdColorAutomatic;
                    WdTextureIndex runTexture = WdTextureIndex.wdTextureNone;

                    foreach (Word.Range chr in highlightRange.Characters)
                    {
                        Word.Shading cs = null;
                        try
                        {
                            cs = chr.Shading;
                            WdColor fg = cs.ForegroundPatternColor;
                            WdTextureIndex tx = cs.Texture;
                            int chStart = chr.Start;
                            int chEnd = chr.End;

                            if (!hasRun)
                            {
                                hasRun = true;
                                runStart = chStart;
                                runEnd = chEnd;
                                runColor = fg;
                                runTexture = tx;
                                continue;
                            }

                            bool sameFormat = fg == runColor && tx == runTexture;
                            if (sameFormat)
                            {
                                runEnd = chEnd;
                            }
                            else
                            {
                                // Flush the current run and start a new one
                                AddRun(doc, runStart, runEnd);
                                runStart = chStart;
                                runEnd = chEnd;
                                runColor = fg;
                                runTexture = tx;
                            }
                        }
                        catch (Exception e)
                        {
                            // A character whose shading cannot be read is skipped and does not end
                            // the current run, so it joins whichever run it falls in.
                            _logger.Warn("WordRangeFormat: failed to read character formatting: " + e.Message);
                        }
                        finally
                        {
                            ComUtils.ReleaseComObjects(cs, chr);
                        }
                    }

                    // Flush the final run
                    if (hasRun)
                    {
                        AddRun(doc, runStart, runEnd);
                    }
                }
                finally
                {
                    ComUtils.ReleaseComObjects(highlightRange);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to construct WordRangeFormat: " + ex.Message, ex);
                // On failure the partly built runs are dropped before the exception is rethrown;
                // their ranges are not released here.
                colorTextureList.Clear();
                throw;
            }
        }

        public void RestoreFormatting()
        {
            // Runs are restored in document order and do not overlap, so the order of writing does
            // not matter.
            foreach (ColorTexture colorTexture in colorTextureList)
            {
                colorTexture.RestoreFormatting();
            }
        }

        /// <summary>
        /// Adds a formatting run for the document range [start, end) to colorTextureList.
        /// </summary>
        private void AddRun(Word.Document doc, int start, int end)
        {
            // A run must have a positive length; if its range cannot be created, that run is
            // skipped with a warning.
            if (end <= start)
                return;

            try
            {
                Word.Range rng = doc.Range(start, end);
                colorTextureList.Add(new ColorTexture(rng));
            }
            catch (Exception e)
            {
                _logger.Warn($"WordRangeFormat: failed to create run range [{start},{end}]: {e.Message}");
            }
        }

        #region Dispose Pattern
        public void Dispose()
        {
            foreach (ColorTexture colorTexture in colorTextureList)
            {
                colorTexture.Dispose();
            }
            colorTextureList.Clear();
        }
        #endregion

        #region Math Methods
        /// <summary>
        /// Determines whether the specified range and span overlap this object's range and span.
        /// </summary>
        /// <param name="range">The document range to compare with this object's range. Must not be null.</param>
        /// <param name="span">The span of text within the document range to evaluate for overlap.</param>
        /// <returns>true if the ranges are equal and the specified span overlaps with this object's span; otherwise, false.</returns>
        public bool OverlapsSpanInRange(Word.Range range, Span span)
        {
            // Overlap is only tested between records on the same requirement range object; records
            // on other ranges never merge.
            if (!Range.Equals(range))
                return false;

            return Span.DoesOverlap(span);
        }

        /// <summary>
        /// Records sort by their spans only; the range is ignored.
        /// </summary>
        int IComparable<WordRangeFormat>.CompareTo(WordRangeFormat other)
        {
            return Span.CompareTo(other.Span);
        }
        #endregion
    }
}
