using System;
using System.Collections.Generic;
using BrataTo.Common.BrataToDocument;
using BrataTo.Word.Utils;

namespace BrataTo.Word.BrataToDocument
{
    using Word = Microsoft.Office.Interop.Word;

    /// <summary>
    /// The content of one requirement control, read when the requirement is analysed.
    /// </summary>
    internal sealed class WordRequirementContent : IRequirementContent
    {
        public WordRequirementContent(Word.ContentControl contentControl)
        {
            if (contentControl == null) throw new ArgumentNullException(nameof(contentControl));
            Id = contentControl.ID;
            var range = contentControl.Range;
            Text = WordListFormatUtil.PrependListMarker(range, range.Text ?? "");
            FormattedText = Text;
        }

        public string Id { get; }

        public string Text { get; }

        public string FormattedText { get; }

        public List<string> ExclusionPrefixes { get; set; }
    }
}
