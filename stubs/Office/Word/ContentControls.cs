// Stand-in for Microsoft.Office.Interop.Word.ContentControls / ContentControl (Word PIA): content controls of
// the stand-in document, each a live span of its text with an id, tag, title and appearance.
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public class ContentControl
    {
        private readonly Document _document;
        internal int Start, End;

        internal ContentControl(Document document, string id, WdContentControlType type, int start, int end)
        {
            _document = document;
            ID = id;
            Type = type;
            Start = start;
            End = end;
        }

        public string ID { get; }
        public WdContentControlType Type { get; }
        public string Tag { get; set; }
        public string Title { get; set; }
        public WdContentControlAppearance Appearance { get; set; }
        public bool LockContentControl { get; set; }
        public bool LockContents { get; set; }
        public Document Document => _document;

        /// <summary>The control's contents (a new range object each time, as Word gives).</summary>
        public Range Range => IsDeleted ? throw new COMException("The content control has been deleted.") : new Range(_document, Start, End);

        internal bool IsDeleted => !_document.Controls.Contains(this);

        /// <summary>The innermost other control holding this one, or null.</summary>
        public ContentControl ParentContentControl
        {
            get
            {
                ContentControl best = null;
                foreach (var cc in _document.Controls)
                    if (cc != this && cc.Start <= Start && End <= cc.End && (best == null || cc.End - cc.Start < best.End - best.Start))
                        best = cc;
                return best;
            }
        }

        public void Delete(bool DeleteContents = false) => _document.DeleteControl(this, DeleteContents);
    }

    public class ContentControls : IEnumerable
    {
        private readonly Document _document;
        private readonly int _start, _end;

        internal ContentControls(Document document, int start, int end)
        {
            _document = document;
            _start = start;
            _end = end;
        }

        private ContentControl[] Items => _document.Controls
            .Where(c => c.Start >= _start && c.End <= _end).OrderBy(c => c.Start).ThenByDescending(c => c.End).ToArray();

        public int Count => Items.Length;

        public ContentControl this[object Index] => Items[global::System.Convert.ToInt32(Index) - 1];

        /// <summary>Adds a control around the range (at the selection when none is given).</summary>
        public ContentControl Add(WdContentControlType Type = WdContentControlType.wdContentControlRichText, Range Range = null)
        {
            var range = Range ?? _document.ActiveWindow?.Selection.Range ?? _document.Range(0, 0);
            return _document.AddControl(Type, range.Start, range.End);
        }

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }
}
