// Stand-in for Microsoft.Office.Interop.Word.Range and its helpers (Word PIA): a live span of the stand-in
// document's text that follows edits, with its text, character shading/font, paragraphs, characters, lists,
// tables, content controls, Information and Find (plain and Word wildcard search).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Word
{
    public class Range
    {
        internal int StartPos, EndPos;

        internal Range(Document document, int start, int end)
        {
            Document = document;
            StartPos = Math.Max(0, Math.Min(start, document.Text.Length));
            EndPos = Math.Max(StartPos, Math.Min(end, document.Text.Length));
            document.Register(this);
        }

        public Document Document { get; }
        public Application Application => Document.Application;

        public int Start
        {
            get => StartPos;
            set { StartPos = Math.Max(0, Math.Min(value, Document.Text.Length)); if (EndPos < StartPos) EndPos = StartPos; }
        }

        public int End
        {
            get => EndPos;
            set { EndPos = Math.Max(0, Math.Min(value, Document.Text.Length)); if (StartPos > EndPos) StartPos = EndPos; }
        }

        public string Text
        {
            get => Document.Text.ToString(StartPos, EndPos - StartPos);
            set => Document.Replace(StartPos, EndPos, value, "Typing", this);
        }

        public Range Duplicate => new Range(Document, StartPos, EndPos);
        /// <summary>
        /// Always the main text story in this stub. Word reports the story the range actually lies
        /// in, such as a header, footnote or comment story.
        /// </summary>
        public WdStoryType StoryType => WdStoryType.wdMainTextStory;
        public Shading Shading => new Shading(this, false);
        public Font Font => new Font(this);
        public Characters Characters => new Characters(this);
        public Paragraphs Paragraphs => new Paragraphs(Document, Document.ParagraphSpans(StartPos, EndPos));
        public ListFormat ListFormat => new ListFormat(this);
        public ListParagraphs ListParagraphs => new ListParagraphs(Paragraphs.Cast<Paragraph>().Where(p => p.Range.ListFormat.ListType != WdListType.wdListNoNumbering).ToList());
        public ContentControls ContentControls => new ContentControls(Document, StartPos, EndPos);
        public ContentControl ParentContentControl => Document.ControlAt(StartPos, EndPos);
        public Find Find => new Find(this);
        public RangeInformation Information => new RangeInformation(this);

        public Tables Tables => new Tables(Document.TableList.Where(Overlaps).ToList());
        public Cells Cells => new Cells(Document.TableList.SelectMany(t => t.AllCells()).Where(c => c.Overlaps(StartPos, EndPos)).ToList());
        public Rows Rows => new Rows(Document.TableList.SelectMany(t => t.RowList()).Where(r => r.Range.Overlaps(this)).ToList());
        public Columns Columns
        {
            get
            {
                var cells = Cells.Cast<Cell>().ToList();
                var table = cells.FirstOrDefault()?.Table;
                return new Columns(table == null ? new List<Column>() : cells.Select(c => c.ColumnIndex).Distinct().OrderBy(i => i).Select(i => new Column(table, i)).ToList());
            }
        }

        internal bool Overlaps(Table t) => t.Start < Math.Max(EndPos, StartPos + 1) && t.End > StartPos;

        internal bool Overlaps(Range other) => other.StartPos < Math.Max(EndPos, StartPos + 1) && other.EndPos > StartPos;

        public void SetRange(int Start, int End)
        {
            StartPos = Math.Max(0, Math.Min(Start, Document.Text.Length));
            EndPos = Math.Max(StartPos, Math.Min(End, Document.Text.Length));
        }

        /// <summary>Widens the range to whole units; returns the number of characters added.</summary>
        public int Expand(WdUnits Unit = WdUnits.wdWord)
        {
            int oldLength = EndPos - StartPos;
            switch (Unit)
            {
                case WdUnits.wdParagraph:
                    var spans = Document.ParagraphSpans(StartPos, EndPos);
                    if (spans.Count > 0) SetRange(spans[0][0], spans[spans.Count - 1][1]);
                    break;
                case WdUnits.wdCell:
                    var cell = Cells.Cast<Cell>().FirstOrDefault() ?? throw new COMException("The range is not in a table.");
                    SetRange(cell.Span.Start, cell.Span.End + 2);
                    break;
                case WdUnits.wdRow:
                    var rows = Rows.Cast<Row>().ToList();
                    if (rows.Count == 0) throw new COMException("The range is not in a table.");
                    SetRange(rows[0].Range.Start, rows[rows.Count - 1].Range.End);
                    break;
                case WdUnits.wdTable:
                    var table = Document.TableAt(StartPos) ?? throw new COMException("The range is not in a table.");
                    SetRange(table.Start, table.End);
                    break;
                case WdUnits.wdStory:
                    SetRange(0, Document.Text.Length);
                    break;
                case WdUnits.wdCharacter:
                    if (EndPos == StartPos) SetRange(StartPos, StartPos + 1);
                    break;
                // Every unit not listed above is widened as a word in this stub (letters and
                // digits, then trailing spaces). That includes wdSentence, wdLine and wdSection.
                // Word expands to the named unit instead.
                default:
                    var text = Document.Text;
                    int s = StartPos, e = EndPos;
                    while (s > 0 && char.IsLetterOrDigit(text[s - 1])) s--;
                    while (e < text.Length && char.IsLetterOrDigit(text[e])) e++;
                    while (e < text.Length && text[e] == ' ') e++;
                    SetRange(s, e);
                    break;
            }
            return EndPos - StartPos - oldLength;
        }

        /// <summary>Makes this range the selection of the document's active window.</summary>
        public void Select()
        {
            var window = Document.ActiveWindow ?? throw new COMException("The document has no window.");
            window.Selection.Set(StartPos, EndPos, WdSelectionType.wdSelectionNormal);
        }

        public void Delete() => Text = string.Empty;

        public void InsertAfter(string Text)
        {
            int end = EndPos;
            Document.Replace(end, end, Text, "Typing", this);
            EndPos = end + Text.Length;
        }

        public void InsertBefore(string Text)
        {
            int start = StartPos;
            Document.Replace(start, start, Text, "Typing", this);
            StartPos = start;
        }

        public void InsertParagraphAfter() => InsertAfter("\r");

        public bool InRange(Range Range) => Range.Document == Document && Range.StartPos <= StartPos && EndPos <= Range.EndPos;

        internal WdColor Uniform(Func<CharFormat, WdColor> get)
        {
            if (EndPos == StartPos)
                return get(Document.Formats[Math.Min(StartPos, Document.Formats.Count - 1)]);
            var first = get(Document.Formats[StartPos]);
            for (int i = StartPos + 1; i < EndPos; i++)
                if (get(Document.Formats[i]) != first)
                    return WdColor.wdUndefined;
            return first;
        }

        internal void Apply(Func<CharFormat, CharFormat> change) => Document.SetFormat(StartPos, EndPos, change);
    }

    /// <summary>The indexed Information property of a range.</summary>
    public sealed class RangeInformation
    {
        private readonly Range _range;

        internal RangeInformation(Range range)
        {
            _range = range;
        }

        public object this[WdInformation Type]
        {
            get
            {
                switch (Type)
                {
                    case WdInformation.wdWithInTable: return _range.Document.TableAt(_range.Start) != null;
                    case WdInformation.wdInContentControl: return _range.ParentContentControl != null;
                    // Only wdWithInTable and wdInContentControl are answered here, and any other
                    // type throws. Word returns values for the other WdInformation types too, such
                    // as page numbers.
                    default: throw new COMException("Information type not available in the stand-in.");
                }
            }
        }
    }

    public class Shading
    {
        private readonly Range _range;
        private readonly bool _font;

        internal Shading(Range range, bool font)
        {
            _range = range;
            _font = font;
        }

        public WdColor BackgroundPatternColor
        {
            get => _range.Uniform(f => _font ? f.FontBack : f.Back);
            set => _range.Apply(f => { if (_font) f.FontBack = value; else f.Back = value; return f; });
        }

        public WdColor ForegroundPatternColor
        {
            // For font shading this stub always reports wdColorAutomatic as the foreground. This
            // setter and the Texture setter below drop the value. Word keeps foreground colour and
            // texture for font shading as well.
            get => _font ? WdColor.wdColorAutomatic : _range.Uniform(f => f.Fore);
            set { if (!_font) _range.Apply(f => { f.Fore = value; return f; }); }
        }

        public WdTextureIndex Texture
        {
            get => (WdTextureIndex)(int)_range.Uniform(f => (WdColor)(int)f.Texture);
            set { if (!_font) _range.Apply(f => { f.Texture = value; return f; }); }
        }
    }

    public class Font
    {
        private readonly Range _range;

        internal Font(Range range)
        {
            _range = range;
        }

        public Shading Shading => new Shading(_range, true);

        /// <summary>-1 bold, 0 not bold, wdUndefined mixed.</summary>
        public int Bold
        {
            get => (int)_range.Uniform(f => (WdColor)f.Bold);
            set => _range.Apply(f => { f.Bold = value != 0 ? -1 : 0; return f; });
        }

        public float Size
        {
            get
            {
                var r = _range.Uniform(f => (WdColor)(int)(f.Size * 2));
                return r == WdColor.wdUndefined ? (float)WdColor.wdUndefined : (int)r / 2f;
            }
            set => _range.Apply(f => { f.Size = value; return f; });
        }
    }

    public class Characters : IEnumerable
    {
        private readonly Range _range;

        internal Characters(Range range)
        {
            _range = range;
        }

        public int Count => _range.End - _range.Start;
        public Range First => this[1];
        public Range Last => this[Count];
        public Range this[int Index] => Index < 1 || Index > Count ? throw new COMException("The requested member of the collection does not exist.")
            : new Range(_range.Document, _range.Start + Index - 1, _range.Start + Index);

        public IEnumerator GetEnumerator()
        {
            int start = _range.Start, end = _range.End;
            for (int i = start; i < end; i++)
                yield return new Range(_range.Document, i, i + 1);
        }
    }

    public class Paragraph
    {
        private readonly Document _document;
        private readonly int _start, _end;

        internal Paragraph(Document document, int start, int end)
        {
            _document = document;
            _start = start;
            _end = end;
        }

        public Range Range => new Range(_document, _start, _end);

        public WdOutlineLevel OutlineLevel
        {
            get => (WdOutlineLevel)_document.Formats[MarkIndex].Outline;
            set => _document.SetFormat(MarkIndex, MarkIndex + 1, f => { f.Outline = (int)value; return f; });
        }

        private int MarkIndex => _document.Text[_end - 1] == '\a' ? _end - 2 : _end - 1;
    }

    public class Paragraphs : IEnumerable
    {
        private readonly Document _document;
        private readonly List<int[]> _spans;

        internal Paragraphs(Document document, List<int[]> spans)
        {
            _document = document;
            _spans = spans;
        }

        public int Count => _spans.Count;
        public Paragraph First => this[1];
        public Paragraph Last => this[Count];
        public Paragraph this[int Index] => Index < 1 || Index > Count ? throw new COMException("The requested member of the collection does not exist.")
            : new Paragraph(_document, _spans[Index - 1][0], _spans[Index - 1][1]);

        public IEnumerator GetEnumerator()
        {
            for (int i = 1; i <= Count; i++)
                yield return this[i];
        }
    }

    public class ListParagraphs : IEnumerable
    {
        private readonly List<Paragraph> _items;

        internal ListParagraphs(List<Paragraph> items)
        {
            _items = items;
        }

        public int Count => _items.Count;
        /// <summary>
        /// No bounds check here. An index outside 1..Count raises the List indexer's
        /// ArgumentOutOfRangeException, where Word raises a COMException.
        /// </summary>
        public Paragraph this[int Index] => _items[Index - 1];
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    /// <summary>List settings of the range's first paragraph; numbers count the paragraphs of the list above it.</summary>
    public class ListFormat
    {
        private readonly Range _range;

        internal ListFormat(Range range)
        {
            _range = range;
        }

        private int Mark
        {
            get
            {
                var spans = _range.Document.ParagraphSpans(_range.Start, _range.End);
                return spans.Count == 0 ? 0 : (_range.Document.Text[spans[0][1] - 1] == '\a' ? spans[0][1] - 2 : spans[0][1] - 1);
            }
        }

        public WdListType ListType
        {
            get => _range.Document.Formats[Mark].ListType;
        }

        /// <summary>
        /// Fixed at 1 for any list paragraph in this stub. Word reports the paragraph's actual list
        /// level, 1 to 9.
        /// </summary>
        public int ListLevelNumber => ListType == WdListType.wdListNoNumbering ? 0 : 1;

        /// <summary>
        /// Always an Arabic number and a period here, whatever the list template. The number counts
        /// the run of consecutive paragraphs with the same list type ending at this one. Take
        /// numbered, numbered, plain, numbered: the last gives "1.", because the plain paragraph
        /// resets the count to 0. Word builds the string from the list template and level, so it
        /// may show letters, Roman numerals or other punctuation.
        /// </summary>
        public string ListString
        {
            get
            {
                var type = ListType;
                if (type == WdListType.wdListNoNumbering) return string.Empty;
                if (type == WdListType.wdListBullet) return "\u2022";
                var spans = _range.Document.ParagraphSpans(0, _range.Document.Text.Length);
                int mark = Mark, number = 0;
                foreach (var s in spans)
                {
                    int m = _range.Document.Text[s[1] - 1] == '\a' ? s[1] - 2 : s[1] - 1;
                    number = _range.Document.Formats[m].ListType == type ? number + 1 : 0;
                    if (m == mark) break;
                }
                return number + ".";
            }
        }
    }

    public class Find
    {
        private readonly Range _range;

        internal Find(Range range)
        {
            _range = range;
        }

        public string Text { get; set; }
        public bool MatchWildcards { get; set; }
        public bool MatchCase { get; set; }
        public bool MatchWholeWord { get; set; }

        private static bool Flag(object o) => o is bool b && b;

        /// <summary>Searches the range; on success the range becomes the match (and is replaced when asked).</summary>
        public bool Execute(ref object FindText, ref object MatchCase, ref object MatchWholeWord, ref object MatchWildcards,
            ref object MatchSoundsLike, ref object MatchAllWordForms, ref object Forward, ref object Wrap, ref object Format,
            ref object ReplaceWith, ref object Replace, ref object MatchKashida, ref object MatchDiacritics,
            ref object MatchAlefHamza, ref object MatchControl)
        {
            // The Forward, Wrap, Format, MatchSoundsLike and MatchAllWordForms arguments and the
            // script-specific flags are ignored. The search always runs forward inside the range
            // and never wraps, unlike Word, which honours them.
            string what = FindText as string ?? Text ?? string.Empty;
            bool wildcards = MatchWildcards is bool w ? w : this.MatchWildcards;
            bool matchCase = MatchCase is bool c ? c : this.MatchCase;
            bool whole = MatchWholeWord is bool ww ? ww : this.MatchWholeWord;
            string pattern = wildcards ? WildcardToRegex(what) : Regex.Escape(what);
            if (whole && !wildcards) pattern = @"\b" + pattern + @"\b";
            var regex = new Regex(pattern, matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
            string text = _range.Text;
            var m = regex.Match(text);
            if (!m.Success || what.Length == 0)
                return false;
            int start = _range.Start + m.Index;
            _range.SetRange(start, start + m.Length);
            // When Replace is an int above zero, only the first match is replaced, so a
            // replace-all request acts as a single replacement here. The replacement text is also
            // inserted literally, without Word's ^ codes such as ^p.
            if (ReplaceWith is string replacement && Replace is int mode && mode > 0)
                _range.Text = replacement;
            return true;
        }

        /// <summary>Word wildcards: &lt; &gt; word edges, * any run, ? one character, @ one or more, [] sets, {n,m}.</summary>
        internal static string WildcardToRegex(string wildcard)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < wildcard.Length; i++)
            {
                char ch = wildcard[i];
                switch (ch)
                {
                    case '<': sb.Append(@"\b(?=\w)"); break;
                    case '>': sb.Append(@"(?<=\w)\b"); break;
                    case '*': sb.Append(@"[^\r\a]*?"); break;
                    case '?': sb.Append('.'); break;
                    case '@': sb.Append('+'); break;
                    // The bracket set is copied into the regex unchanged. Word's [!...] negation
                    // therefore becomes a set that also matches '!', rather than excluding the
                    // listed characters.
                    case '[':
                        int close = wildcard.IndexOf(']', i);
                        if (close < 0) goto default;
                        sb.Append(wildcard, i, close - i + 1);
                        i = close;
                        break;
                    case '{':
                        int end = wildcard.IndexOf('}', i);
                        if (end < 0) goto default;
                        sb.Append(wildcard.Substring(i, end - i + 1).Replace(';', ','));
                        i = end;
                        break;
                    // Every other character is matched literally, including Word's grouping
                    // parentheses and the backslash. So (...) groups and \1 references do not work
                    // as in Word, and a backslash matches itself instead of escaping the next
                    // wildcard character.
                    default: sb.Append(Regex.Escape(ch.ToString())); break;
                }
            }
            return sb.ToString();
        }
    }
}
