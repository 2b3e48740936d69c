using log4net;
using Microsoft.Office.Interop.Word;
using BrataTo.Common;
using BrataTo.Common.Extensions;
using BrataTo.Common.Utils;
using BrataTo.Word.ContentControls;
using BrataTo.Word.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BrataTo.Word.RequirementMarking.Finder
{
    internal sealed partial class RequirementMarker
    {
        /// <summary>
        /// Used only outside tables. A requirement grows until its span reaches 1000 characters and
        /// then stops.
        /// </summary>
        private static readonly int NON_TABLE_FOUND_REQUIREMENT_MAXIMUM_LENGTH = 1000;
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(RequirementMarker));
        private int _lastProgress;

        public RequirementMarker(Microsoft.Office.Tools.Word.Document document)
        {
            _doc = document ?? throw new ArgumentNullException(nameof(document));
            _lastProgress = 0;
        }

        public List<Range> AutoFindRequirements(
            List<CandidateParagraph> matchedParagraphs,
            List<CandidateParagraph> documentParagraphs,
            ProgressCallback progress,
            CancellationToken cancellationToken)
        {
            // The set gives fast lookups that decide whether a paragraph starts a requirement.
            var requirementFirstParagraphs = new HashSet<CandidateParagraph>(matchedParagraphs);
            var requirements = FindAllRequirementsInDocument(
                documentParagraphs,
                requirementFirstParagraphs,
                progress,
                cancellationToken);

            // Mark progress as complete.
            progress?.Invoke(100, null);
            return requirements;
        }

        private bool EnclosedInTable(CandidateParagraph reqParagraph)
        {
            return reqParagraph.Range.Tables.Count > 0;
        }

        private List<Range> FindAllRequirementsInDocument(
            IReadOnlyList<CandidateParagraph> paragraphsToCheck,
            HashSet<CandidateParagraph> foundRequirementFirstParagraphs,
            ProgressCallback progressCallback,
            CancellationToken cancellationToken)
        {
            try
            {
                List<Range> foundRequirements = new List<Range>();
                AutoFindState currentState = AutoFindState.FindingStartOfRequirment;

                int? reqStart = null;
                int? reqEnd = null;

                bool currRequirementEnclosedInTable = false;

                int foundRequirementCount = 0;

                // The first paragraph found, which is also the marked requirement paragraph.
                CandidateParagraph firstParagraph = null;
                 
                // Paragraph styles of the first paragraph of a requirement.
                int firstParagraphOutlineLevel = -1;
                int firstParagraphListLevel = -1;

                // The size and boldness of the first character of a requirement.
                float firstCharacterFontSize = 0;
                bool firstCharacterIsBold = false;

                Range foundRequirement = null;

                // A simple state machine: it finds a marked first paragraph, then extends over the
                // following paragraphs until a stop rule fires.
                for (int paragraphIndex = 0; paragraphIndex < paragraphsToCheck.Count; paragraphIndex++)
                {
                    var currentParagraph = paragraphsToCheck[paragraphIndex];

                    try
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // Searching the top of the requirement
                        if (currentState == AutoFindState.FindingStartOfRequirment)
                        {
                            if (foundRequirementFirstParagraphs.Contains(currentParagraph))
                            {
                                firstParagraph = currentParagraph;

                                GetOutlineAndListLevels(firstParagraph.Range, out firstParagraphOutlineLevel, out firstParagraphListLevel);
                                GetFirstCharacterFontProperties(firstParagraph.Range, out firstCharacterFontSize, out firstCharacterIsBold);

                                reqStart = currentParagraph.Range.Start;
                                reqEnd = currentParagraph.Range.End;
                                if (EnclosedInTable(currentParagraph))
                                {
                                    currRequirementEnclosedInTable = true;
                                }
                                currentState = AutoFindState.FindingEndOfRequirement;
                                /* BEGIN EDGE CASE PATCH */
                                if (paragraphIndex == paragraphsToCheck.Count - 1)
                                {
                                    // When the start is the final paragraph, this steps back so
                                    // the next pass handles it in the end state and the
                                    // requirement still gets closed.
                                    paragraphIndex--; // inner loop continues with for loop
                                }
                                /* END EDGE CASE PATCH */
                            }
                        }
                        // Expanding the range until the end
                        else if (currentState == AutoFindState.FindingEndOfRequirement)
                        {
                            // If we should not be in a table, determine whether we should stop at this paragraph.
                            if (!currRequirementEnclosedInTable)
                            {
                                var requirementExceededMaximumLength = ShouldStopAtCurrentRequirementParagraph(
                                    currentParagraph,
                                    foundRequirementFirstParagraphs,
                                    firstParagraphOutlineLevel,
                                    firstParagraphListLevel,
                                    firstCharacterFontSize,
                                    firstCharacterIsBold,
                                    reqEnd.Value - reqStart.Value);

                                /* BEGIN EDGE CASE PATCH */
                                if (!requirementExceededMaximumLength && paragraphIndex == paragraphsToCheck.Count - 1)
                                {
                                    reqEnd = currentParagraph.Range.End;
                                    // At the last paragraph the requirement is closed, with the
                                    // paragraph included.
                                    requirementExceededMaximumLength = true;
                                    /* END EDGE CASE PATCH */
                                }

                                if (requirementExceededMaximumLength)
                                {
                                    if (!reqStart.HasValue || !reqEnd.HasValue || reqStart >= reqEnd)
                                    {
                                        _logger.Debug("Invalid requirement range start and/or end");
                                    }
                                    object rangeStart = reqStart.Value;
                                    object rangeEnd = reqEnd.Value;
                                    foundRequirement = _doc.Range(ref rangeStart, ref rangeEnd);
                                    if (currentParagraph.Text.Trim().Trim('\u0001') != string.Empty) // if current is not the last paragraph inside a requirement table cell
                                    {
                                        if (paragraphIndex > 0 && !currentParagraph.Equals(firstParagraph))
                                        {
                                            // Steps back so the stopping paragraph is checked
                                            // again in the start state, since it may begin the
                                            // next requirement.
                                            paragraphIndex--;
                                        }
                                    }
                                    currentParagraph = paragraphsToCheck[paragraphIndex];
                                }
                                else
                                {
                                    bool enclosedInTable = EnclosedInTable(currentParagraph);
                                    if (enclosedInTable)
                                    {
                                        currentParagraph.Range.Expand(WdUnits.wdTable);
                                    }
                                    reqEnd = currentParagraph.Range.End;
                                    // Skips the paragraphs that lie within the table just
                                    // included.
                                    while (enclosedInTable && paragraphIndex < paragraphsToCheck.Count &&
                                        paragraphsToCheck[paragraphIndex].Range.Start < reqEnd)
                                    {
                                        paragraphIndex++;
                                    }
                                }
                            }
                            else
                            {
                                // A requirement in a table is its first paragraph; this paragraph may start the next one.
                                object rangeStart = reqStart.Value;
                                object rangeEnd = reqEnd.Value;
                                foundRequirement = _doc.Range(ref rangeStart, ref rangeEnd);
                                currRequirementEnclosedInTable = false;
                                if (!currentParagraph.Equals(firstParagraph))
                                    paragraphIndex--;
                            }

                            // Expand the requirement range to the beginning of the next paragraph, and reset auto-finder.
                            if (foundRequirement != null)
                            {
                                // Extends the found range to whole paragraphs before it is
                                // recorded.
                                foundRequirement.Expand(WdUnits.wdParagraph);
                                foundRequirements.Add(foundRequirement);

                                foundRequirementCount++;
                                currentState = AutoFindState.FindingStartOfRequirment;
                                foundRequirement = null;
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // An error on one paragraph is logged and the scan goes on; cancellation
                        // alone ends the loop.
                        _logger.DebugFormat("Error processing paragraph {0}", ex, currentParagraph.Text.Truncate(20));
                    }

                    FireProgressEvent(progressCallback, paragraphIndex, paragraphsToCheck.Count);
                }

                return foundRequirements;
            }
            catch (Exception ex)
            {
                _logger.Debug("Error finding requirement: ", ex);
                throw;
            }
        }
        private void GetOutlineAndListLevels(Range range, out int outlineLevel, out int listLevel)
        {
            Paragraphs paragraphs = null;
            Paragraph paragraph = null;
            ListParagraphs rangeListParagraphs = null;
            ListFormat listFormat = null;
            try
            {
                paragraphs = range.Paragraphs;
                paragraph = paragraphs.First;
                listFormat = range.ListFormat;

                // The list level is 1 for plain text too, so in that case the level becomes 0
                // unless list paragraphs exist.
                outlineLevel = (int)paragraph.OutlineLevel;
                listLevel = listFormat.ListLevelNumber;
                if (listLevel == 1) // listLevel of 1 will be reported for any normal text, so examine ListParagraphs collection to determine whether any numbering or bullets are present.
                {
                    rangeListParagraphs = range.ListParagraphs;
                    listLevel = rangeListParagraphs.Count > 0 ? 1 : 0;
                }
            }
            finally
            {
                // Releases the COM objects even when a property read throws.
                ComUtils.ReleaseComObjects(paragraphs, paragraph, rangeListParagraphs, listFormat);
            }
        }

        private void GetFirstCharacterFontProperties(Range range, out float fontSize, out bool fontIsBold)
        {
            // Use a .Find operation to get the first character in the range, since this handles variability
            // of things like any leading text in fields or numbers/bullets.
            object missingValue = System.Reflection.Missing.Value;
            var findObject = range.Find;
            object findText = "<*>"; // wildcard pattern for any word
            object matchCase = false;
            object matchWholeWordOnly = true;
            object matchWildcards = true;
            object matchSoundsLike = missingValue;
            object matchAllWordForms = missingValue;
            object forward = missingValue;
            object wrap = missingValue;
            object format = missingValue;
            object replaceWith = missingValue;
            object replace = missingValue;
            object matchKashida = missingValue;
            object matchDiacritics = missingValue;
            object matchAlefHamza = missingValue;
            object matchControl = false;
            // A successful Find moves the range to the found word, so the font is read from that
            // word rather than from list numbering.
            object execFind = findObject.Execute(
                ref findText,
                ref matchCase,
                ref matchWholeWordOnly,
                ref matchWildcards,
                ref matchSoundsLike,
                ref matchAllWordForms,
                ref forward,
                ref wrap,
                ref format,
                ref replaceWith,
                ref replace,
                ref matchKashida,
                ref matchDiacritics,
                ref matchAlefHamza,
                ref matchControl);
            if ((bool)execFind == true)
            {
                fontSize = range.Characters.First.Font.Size;
                fontIsBold = range.Characters.First.Font.Bold != 0;
            }
            else
            {
                // With no word found the size is 0, so any later paragraph with a larger font
                // stops the requirement.
                fontSize = 0;
                fontIsBold = false;
            }
        }

        private bool ShouldStopAtCurrentRequirementParagraph(CandidateParagraph currentParagraph,
            HashSet<CandidateParagraph> foundRequirementFirstParagraphs,
            int firstOutlineLevel, int firstListLevel, float firstFontSize, bool firstFontIsBold, 
            int currentRequirementLength)
        {
            // End searching the range if the requirement search has gone over the max number of characters.
            if (currentRequirementLength >= NON_TABLE_FOUND_REQUIREMENT_MAXIMUM_LENGTH)
            {
                return true;
            }
            // End searching the range if this paragraph is also the start of a requirement.
            if (foundRequirementFirstParagraphs.Contains(currentParagraph))
            {
                return true;
            }
            int currOutlineLevel, currListLevel;
            GetOutlineAndListLevels(currentParagraph.Range, out currOutlineLevel, out currListLevel);
            // End searching the range if the outline level is less than the start of the requirement.
            if (currOutlineLevel < firstOutlineLevel)
            {
                return true;
            }
            // End searching the range if the current list level is less than the start of the requirement.
            if (currOutlineLevel == firstOutlineLevel && currListLevel > 0 && currListLevel <= firstListLevel)
            {
                return true;
            }
            float currFontSize;
            bool currFontIsBold;
            GetFirstCharacterFontProperties(currentParagraph.Range, out currFontSize, out currFontIsBold);
            // End searching the range if the font size is increasing beyond what it was at the start of the requirement.
            if (currFontSize > firstFontSize)
            {
                return true;
            }
            // End searching the range if the font boldness is increasing beyond what it was at the start of the requirement.
            if (!firstFontIsBold && currFontIsBold)
            {
                return true;
            }

            // End search if paragraph is inside another requirement.
            if (currentParagraph.Range.GetContentControls().Any(c => ContentControlType.IsMarkedRequirement(c.Tag)))
            {
                _logger.Debug("Curr para is inside another marked req");
                return true;
            }

            // End search if this paragraph is inside a table.
            if (EnclosedInTable(currentParagraph))
            {
                _logger.Debug("Curr para is inside a table");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fire a progress event if the progress has advanced by at least 1 percentage point.
        /// </summary>
        private void FireProgressEvent(ProgressCallback progressCallback, int currentIndex, int indexCount)
        {
            try
            {
                // Fire a progress event
                if (progressCallback != null)
                {
                    // If we're using an extra paragraph index at the end (to check dangling reqs)
                    // ignore it for progress purposes.
                    if (currentIndex >= indexCount)
                    {
                        currentIndex = indexCount;
                    }

                    // For example, index 49 of 200 gives 25. The +1 lets the last index reach 100.
                    int currentProgress = (int)((currentIndex + 1d) * 100 / indexCount);
                    // Fires only when the whole percent changes, so large documents do not flood
                    // the dialog.
                    if (currentProgress != _lastProgress)
                    {
                        _logger.DebugFormat("Progress = {0}/100 ({1}/{2})", currentProgress, currentIndex, indexCount);
                        progressCallback.Invoke(currentProgress, null);

                        _lastProgress = currentProgress;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("Error in requirement progress: ", ex);
            }
        }

        private enum AutoFindState
        {
            FindingStartOfRequirment = 0,
            FindingEndOfRequirement
        }
    }
}
