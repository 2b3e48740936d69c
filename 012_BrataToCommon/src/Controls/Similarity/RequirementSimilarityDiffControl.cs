/*
 * Shows two requirements side by side in read-only rich text boxes, shading the text that a
 * diff-match-patch comparison marks as shared or differing, with a matching-strength label below.
 * SetText stores the pair and a height cap, then DisplayDiff loads each requirement's RTF and
 * diffs their plain text, cut at an exclusion prefix. It then colors the ranges and gives both
 * boxes the same height. During loading, ContentsResized handlers size each box to its content up
 * to the cap, and they are detached afterwards so later content changes leave the heights alone.
 */
using DiffMatchPatch;
using BrataTo.Controls;
using BrataTo.Controls.Labels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BrataTo.Common.Controls.Similarity
{

    public partial class RequirementSimilarityDiffControl : UserControl
    {
        /// <summary>
        /// Both are set by SetText and dereferenced by DisplayDiff, so SetText must receive
        /// non-null requirements.
        /// </summary>
        protected BrataToDocument.IRequirementContent _parentRequirement;
        protected BrataToDocument.IRequirementContent _similarRequirement;

        public string DisplayedParentRequirementId => _parentRequirement?.Id;

        /// <summary>
        /// Usable when size is not set to "Fill"
        /// </summary>
        public int UsedHeight { get => Math.Max(parentRequirementRichTextBox.Height, matchedRequirementRichTextBox.Height) + tblFooter.Height; }
        /// <summary>
        /// The height cap read by the resize handler; every SetText call replaces it.
        /// </summary>
        private int _maxHeight = DEFAULT_MAX_HEIGHT;

        private const int DEFAULT_MAX_HEIGHT = 150;

        public RequirementSimilarityDiffControl()
        {
            InitializeComponent();
        }

        private void AddResizeEvents()
        {
            parentRequirementRichTextBox.ContentsResized += RichTextBox_ContentResized;
            matchedRequirementRichTextBox.ContentsResized += RichTextBox_ContentResized;
        }

        private void RemoveResizeEvents()
        {
            parentRequirementRichTextBox.ContentsResized -= RichTextBox_ContentResized;
            matchedRequirementRichTextBox.ContentsResized -= RichTextBox_ContentResized;
        }

        private void RichTextBox_ContentResized(object sender, ContentsResizedEventArgs e)
        {
            // Adds 5 pixels of padding and caps the result at the maximum: content 40 high gives
            // 45, and content 200 high with the default cap gives 150.
            int height = Math.Min(_maxHeight, e.NewRectangle.Height + 5);
            ((RichTextBox)sender).Height = height;
        }

        internal void SetText(BrataToDocument.IRequirementContent parentRequirement, BrataToDocument.IRequirementContent childRequirement, string matchingPercentage, int maxHeight = DEFAULT_MAX_HEIGHT)
        {
            _maxHeight = maxHeight;
            _parentRequirement = parentRequirement;
            _similarRequirement = childRequirement;
            DisplayDiff();
            lblMatchingStrengthValue.Text = matchingPercentage;
        }
        /// <summary>
        /// Cuts the text at the first prefix, in list order, that occurs anywhere in it, rather
        /// than at the earliest occurrence. For "abc #x ;y" with prefixes [";", "#"], the cut is at
        /// index 7 and the result is "abc #x ". A null list returns the whole text.
        /// </summary>
        private static string RemoveExcludedText(string text, List<string> exclusionPrefixes)
        {
            int len = text.Length;
            foreach (string ep in exclusionPrefixes ?? Enumerable.Empty<string>())
            {
                int idx = text.IndexOf(ep);
                if (idx < len && idx >= 0)
                {
                    len = idx;
                    break;
                }
            }

            return text.Substring(0, len);
        }

        private void DisplayDiff()
        {
            tblTextDiff.SuspendLayout();
            try
            {
                var dmp = new diff_match_patch();
                // Top docking lets the resize handler set the heights; FillAvailableSpace switches
                // the boxes back to Fill.
                matchedRequirementRichTextBox.Dock = DockStyle.Top;
                parentRequirementRichTextBox.Dock = DockStyle.Top;
                ClearText();
                // The handlers are attached before Rtf is assigned so that the ContentsResized
                // events raised by loading size the boxes.
                AddResizeEvents();
                matchedRequirementRichTextBox.Rtf = _similarRequirement.FormattedText;
                parentRequirementRichTextBox.Rtf = _parentRequirement.FormattedText;

                // Remove excluded sections
                List<Diff> requirementDiffs = dmp.diff_main(
                    RemoveExcludedText(parentRequirementRichTextBox.Text, _parentRequirement.ExclusionPrefixes),
                    RemoveExcludedText(matchedRequirementRichTextBox.Text, _similarRequirement.ExclusionPrefixes));

                // The diff is run on the boxes' plain Text, so its lengths match the character
                // positions used by Select. Semantic cleanup merges tiny fragments into readable
                // chunks, and any excluded tail falls outside every diff and stays unshaded.
                dmp.diff_cleanupSemantic(requirementDiffs);
                HighlightText(requirementDiffs);
                SizeRichTextBoxes();
            }
            finally
            {
                // Runs even when loading or diffing throws, so the handlers never stay attached.
                RemoveResizeEvents();
                tblTextDiff.ResumeLayout();
            }
        }

        private void HighlightText(List<Diff> requirementDiffs)
        {
            // Two cursors are needed: INSERT text exists only in the matched box, DELETE text only
            // in the parent box, and EQUAL text in both. For DELETE "red", INSERT "blue", EQUAL "
            // car", the shading covers parent 0–3, then matched 0–4, then matched 4–8 and parent
            // 3–7.
            int parentIndex = 0, matchedIndex = 0;
            foreach (var diff in requirementDiffs)
            {
                int length = diff.text.Length;

                switch (diff.operation)
                {
                    case Operation.INSERT:
                        matchedRequirementRichTextBox.Select(matchedIndex, length);
                        matchedRequirementRichTextBox.SelectionBackColor = ColorUtils.DIFFERENCE_DIFF;
                        matchedIndex += length;
                        break;

                    case Operation.DELETE:
                        parentRequirementRichTextBox.Select(parentIndex, length);
                        parentRequirementRichTextBox.SelectionBackColor = ColorUtils.DIFFERENCE_DIFF;
                        parentIndex += length;
                        break;

                    case Operation.EQUAL:
                        matchedRequirementRichTextBox.Select(matchedIndex, length);
                        matchedRequirementRichTextBox.SelectionBackColor = ColorUtils.SIMILAR_DIFF;
                        matchedIndex += length;

                        parentRequirementRichTextBox.Select(parentIndex, length);
                        parentRequirementRichTextBox.SelectionBackColor = ColorUtils.SIMILAR_DIFF;
                        parentIndex += length;
                        break;
                }
            }

            // Reset selection state of each text box to avoid issues on resize
            matchedRequirementRichTextBox.DeselectAll();
            parentRequirementRichTextBox.DeselectAll();
        }

        internal void ClearText()
        {
            matchedRequirementRichTextBox.Clear();
            parentRequirementRichTextBox.Clear();
        }

        internal void SizeRichTextBoxes()
        {
            // Both boxes take the taller of the two heights, so the two texts line up in the same
            // row.
            int height = Math.Max(parentRequirementRichTextBox.Height, matchedRequirementRichTextBox.Height);
            matchedRequirementRichTextBox.Height = height;
            parentRequirementRichTextBox.Height = height;
        }

        internal void FillAvailableSpace()
        {
            matchedRequirementRichTextBox.Dock = DockStyle.Fill;
            parentRequirementRichTextBox.Dock = DockStyle.Fill;
        }
    }
}
