// Stand-in for the Word table objects (Word PIA): Tables, Table, Rows, Row, Columns, Column, Cells, Cell over
// the stand-in document. A table keeps each cell's text span; a cell's Range includes its "\r\a" end mark and a
// row's Range its end-of-row mark.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    internal sealed class TableCellSpan
    {
        public int Start, End;
    }

    public class Table
    {
        internal readonly List<List<TableCellSpan>> RowSpans = new List<List<TableCellSpan>>();
        internal readonly HashSet<int> HeadingRows = new HashSet<int>();

        internal Table(Document document)
        {
            Document = document;
        }

        internal Document Document { get; }
        internal int Start => RowSpans[0][0].Start;
        internal int End => RowSpans[RowSpans.Count - 1].Last().End + 4;

        public Range Range => new Range(Document, Start, End);
        public Rows Rows => new Rows(RowList().ToList());
        /// <summary>
        /// Lists as many columns as the widest row, even when rows differ in cell count. Word
        /// refuses to hand out individual columns of a table with mixed cell widths and throws
        /// instead.
        /// </summary>
        public Columns Columns => new Columns(Enumerable.Range(1, RowSpans.Max(r => r.Count)).Select(i => new Column(this, i)).ToList());
        public bool Uniform => RowSpans.Select(r => r.Count).Distinct().Count() == 1;

        public Cell Cell(int Row, int Column)
        {
            if (Row < 1 || Row > RowSpans.Count || Column < 1 || Column > RowSpans[Row - 1].Count)
                throw new COMException("The requested member of the collection does not exist.");
            return new Cell(this, Row, Column);
        }

        public void Select() => Range.Select();

        internal IEnumerable<Row> RowList() => Enumerable.Range(1, RowSpans.Count).Select(i => new Row(this, i));

        internal IEnumerable<Cell> AllCells()
        {
            for (int r = 0; r < RowSpans.Count; r++)
                for (int c = 0; c < RowSpans[r].Count; c++)
                    yield return new Cell(this, r + 1, c + 1);
        }
    }

    public class Row
    {
        internal Row(Table table, int index)
        {
            Table = table;
            Index = index;
        }

        internal Table Table { get; }
        public int Index { get; }
        public Range Range => new Range(Table.Document, Table.RowSpans[Index - 1][0].Start, Table.RowSpans[Index - 1].Last().End + 4);
        public Cells Cells => new Cells(Enumerable.Range(1, Table.RowSpans[Index - 1].Count).Select(c => new Cell(Table, Index, c)).ToList());
        public bool IsFirst => Index == 1;
        public bool IsLast => Index == Table.RowSpans.Count;

        /// <summary>-1 when the row repeats as a heading row, else 0.</summary>
        public int HeadingFormat
        {
            get => Table.HeadingRows.Contains(Index) ? -1 : 0;
            set { if (value != 0) Table.HeadingRows.Add(Index); else Table.HeadingRows.Remove(Index); }
        }

        public void Select()
        {
            var window = Table.Document.ActiveWindow ?? throw new COMException("The document has no window.");
            var r = Range;
            window.Selection.Set(r.Start, r.End, WdSelectionType.wdSelectionRow);
        }
    }

    public class Column
    {
        internal Column(Table table, int index)
        {
            Table = table;
            Index = index;
        }

        internal Table Table { get; }
        public int Index { get; }
        public Cells Cells => new Cells(Table.RowSpans.Select((r, i) => r.Count >= Index ? new Cell(Table, i + 1, Index) : null).Where(c => c != null).ToList());
        public bool IsFirst => Index == 1;
        public bool IsLast => Index == Table.RowSpans.Max(r => r.Count);

        public void Select()
        {
            var window = Table.Document.ActiveWindow ?? throw new COMException("The document has no window.");
            var cells = Cells.Cast<Cell>().ToList();
            window.Selection.Set(cells[0].Span.Start, cells[cells.Count - 1].Span.End + 2, WdSelectionType.wdSelectionColumn, Table, Index);
        }
    }

    public class Cell
    {
        internal Cell(Table table, int row, int column)
        {
            Table = table;
            RowIndex = row;
            ColumnIndex = column;
        }

        internal Table Table { get; }
        internal TableCellSpan Span => Table.RowSpans[RowIndex - 1][ColumnIndex - 1];
        public int RowIndex { get; }
        public int ColumnIndex { get; }
        public Range Range => new Range(Table.Document, Span.Start, Span.End + 2);
        public Row Row => new Row(Table, RowIndex);
        public Column Column => new Column(Table, ColumnIndex);

        public void Select() => Range.Select();

        internal bool Overlaps(int start, int end) => Span.Start < global::System.Math.Max(end, start + 1) && Span.End + 2 > start;
    }

    public class Tables : IEnumerable
    {
        private readonly List<Table> _items;

        internal Tables(List<Table> items)
        {
            _items = items;
        }

        public int Count => _items.Count;
        public Table this[int Index] => Index < 1 || Index > Count ? throw new COMException("The requested member of the collection does not exist.") : _items[Index - 1];
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class Rows : IEnumerable
    {
        private readonly List<Row> _items;

        internal Rows(List<Row> items)
        {
            _items = items;
        }

        public int Count => _items.Count;
        public Row First => this[1];
        public Row Last => this[Count];
        public Row this[int Index] => Index < 1 || Index > Count ? throw new COMException("The requested member of the collection does not exist.") : _items[Index - 1];
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class Columns : IEnumerable
    {
        private readonly List<Column> _items;

        internal Columns(List<Column> items)
        {
            _items = items;
        }

        public int Count => _items.Count;
        public Column First => this[1];
        public Column Last => this[Count];
        public Column this[int Index] => Index < 1 || Index > Count ? throw new COMException("The requested member of the collection does not exist.") : _items[Index - 1];
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class Cells : IEnumerable
    {
        private readonly List<Cell> _items;

        internal Cells(List<Cell> items)
        {
            _items = items;
        }

        public int Count => _items.Count;
        public Cell this[int Index] => Index < 1 || Index > Count ? throw new COMException("The requested member of the collection does not exist.") : _items[Index - 1];
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
