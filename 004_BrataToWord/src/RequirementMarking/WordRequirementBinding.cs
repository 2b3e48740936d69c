using System;
using System.ComponentModel;
using Microsoft.Office.Tools.Word;
using BrataTo.Common.Model;
using BrataTo.Common.Utils;
using BrataTo.Word.ContentControls;
using BrataTo.Word.Utils;

namespace BrataTo.Word.RequirementMarking
{
    using Word = Microsoft.Office.Interop.Word;

    /// <summary>
    /// Binds a requirement content control of the document to its requirement in the model. The
    /// requirement's office ID is the content control's ID; its text is the control's text with
    /// the list marker in front; its displayed ID is the control's title or the visible-ID control.
    /// </summary>
    internal sealed class WordRequirementBinding : DocumentRequirement, IDisposable
    {
        private bool _disposedValue;

        public WordRequirementBinding(RichTextContentControl control)
            : base(control?.ID, inline: true)
        {
            Control = control ?? throw new ArgumentNullException(nameof(control));
            Requirement.IncludeInAnalysis = ContentControlType.IsMarkedRequirement(control.Tag);
            ForceUpdate();
            Control.Exiting += Control_Exiting;
            Requirement.PropertyChanged += Requirement_PropertyChanged;
        }

        public RichTextContentControl Control { get; }

        /// <summary>The visible-ID control of this requirement, if it has one.</summary>
        public RichTextContentControl VisibleIdControl { get; set; }

        /// <summary>A fresh range over the control's text; the caller releases it.</summary>
        public Word.Range Range => Control.Range;

        /// <summary>Reads the text and the ID of the requirement from the document again.</summary>
        public void ForceUpdate()
        {
            Word.Range range = Control.Range;
            try
            {
                Requirement.FullText = WordListFormatUtil.PrependListMarker(range, range.Text ?? "");
                Requirement.DisplayId = VisibleIdControl != null
                    ? VisibleIdControl.Range.Text.Trim()
                    : Control.Tag == ContentControlType.AutoIdRequirement.Tag || Control.Tag == ContentControlType.FoundRequirement.Tag ? Control.Title ?? "" : "";
                UpdateSortPriority();
            }
            finally
            {
                ComUtils.ReleaseComObjects(range);
            }
        }

        public override void UpdateSortPriority()
        {
            Requirement.SortPriority = Control.Range.Start;
        }

        private void Control_Exiting(object sender, ContentControlExitingEventArgs e) => ForceUpdate();

        /// <summary>
        /// Including a found requirement in the analysis makes it a marked one, and the other way
        /// round; the tag keeps the choice in the document.
        /// </summary>
        private void Requirement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(Requirement.IncludeInAnalysis) || Control.IsDisposed)
                return;
            if (Requirement.IncludeInAnalysis && Control.Tag == ContentControlType.FoundRequirement.Tag)
                Control.Tag = ContentControlType.AutoIdRequirement.Tag;
            else if (!Requirement.IncludeInAnalysis && Control.Tag == ContentControlType.AutoIdRequirement.Tag)
                Control.Tag = ContentControlType.FoundRequirement.Tag;
        }

        public void Dispose()
        {
            if (!_disposedValue)
            {
                _disposedValue = true;
                Control.Exiting -= Control_Exiting;
                Requirement.PropertyChanged -= Requirement_PropertyChanged;
            }
        }
    }
}
