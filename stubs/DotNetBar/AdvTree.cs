// Stand-in for DevComponents.AdvTree.AdvTree (commercial DotNetBar suite, not served): a multi-column tree
// control. It paints its nodes as rows of cells under optional column headers, scrolls vertically, expands
// and collapses nodes, selects by mouse and keyboard, toggles cell check boxes, and raises NodeClick,
// SelectionChanged and AfterCheck.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace DevComponents.AdvTree
{
    public enum eExpandButtonType { Ellipse, Rectangle, Triangle, Image }

    public enum eSelectionStyle { None, HighlightCells, FullRowSelect, NodeMarker }

    public class TreeNodeMouseEventArgs : EventArgs
    {
        public TreeNodeMouseEventArgs(Node node, MouseButtons button, int clicks, int x, int y)
        {
            Node = node;
            Button = button;
            Clicks = clicks;
            X = x;
            Y = y;
        }

        public Node Node { get; }
        public MouseButtons Button { get; }
        public int Clicks { get; }
        public int X { get; }
        public int Y { get; }
    }

    public delegate void TreeNodeMouseEventHandler(object sender, TreeNodeMouseEventArgs e);

    public class AdvTreeCellEventArgs : EventArgs
    {
        public AdvTreeCellEventArgs(Cell cell)
        {
            Cell = cell;
        }

        public Cell Cell { get; }
    }

    public delegate void AdvTreeCellEventHandler(object sender, AdvTreeCellEventArgs e);

    public class AdvTree : ScrollableControl, ISupportInitialize
    {
        private const int CheckSize = 13;
        private Node _selectedNode;
        private int _updateCount;
        private List<Node> _rows = new List<Node>();

        public AdvTree()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
                | ControlStyles.Selectable | ControlStyles.UserPaint, true);
            Nodes = new NodeCollection(null, this);
            Columns = new ColumnHeaderCollection(this);
            AutoScroll = true;
            BackColor = SystemColors.Window;
        }

        public NodeCollection Nodes { get; }
        public ColumnHeaderCollection Columns { get; }
        public ElementStyleCollection Styles { get; } = new ElementStyleCollection();
        public ElementStyle BackgroundStyle { get; } = new ElementStyle();
        public ElementStyle ColumnStyleNormal { get; set; }
        public ElementStyle NodeStyle { get; set; }
        public ElementStyle NodeStyleSelected { get; set; }

        /// <summary>
        /// FullRowSelect, SelectionBox and SelectionBoxStyle are ignored: the selected row is
        /// always filled across the whole width and no selection box is drawn, unlike the DotNetBar
        /// tree.
        /// </summary>
        public bool FullRowSelect { get; set; } = true;
        public bool AllowExternalDrop { get; set; }
        /// <summary>
        /// Columns can't be resized in this stub and this flag is ignored, whereas the DotNetBar
        /// tree lets the user drag header edges when it is set.
        /// </summary>
        public bool AllowUserToResizeColumns { get; set; } = true;
        public Color AlternateRowColor { get; set; } = Color.Empty;
        /// <summary>
        /// The drag-and-drop settings are only stored: this stub has no node dragging or drop
        /// handling, which the DotNetBar tree provides.
        /// </summary>
        public bool DragDropEnabled { get; set; } = true;
        public bool DragDropNodeCopyEnabled { get; set; }
        /// <summary>
        /// This setting is only stored: this stub always paints a triangle, where the DotNetBar
        /// tree draws the chosen ellipse, rectangle, triangle or image button.
        /// </summary>
        public eExpandButtonType ExpandButtonType { get; set; }
        public int ExpandWidth { get; set; } = 8;
        /// <summary>
        /// No grid lines are painted in this stub, so GridColumnLines and GridLinesColor have no
        /// effect, unlike the DotNetBar tree.
        /// </summary>
        public bool GridColumnLines { get; set; } = true;
        public Color GridLinesColor { get; set; } = Color.Empty;
        /// <summary>
        /// Both scroll bar flags are ignored here; only vertical scrolling happens, since
        /// AutoScrollMinSize has zero width, whereas the DotNetBar tree hides the bars these flags
        /// turn off.
        /// </summary>
        public bool HScrollBarVisible { get; set; } = true;
        public bool VScrollBarVisible { get; set; } = true;
        public int Indent { get; set; } = 16;
        public int NodeSpacing { get; set; }
        public string LicenseKey { get; set; }
        public bool PaintDragDropInsertMarker { get; set; } = true;
        public string PathSeparator { get; set; } = "\\";
        public bool ResetAutoScrollPositionOnClearedNodes { get; set; }
        public eScrollBarAppearance ScrollBarAppearance { get; set; }
        public bool SelectionBox { get; set; } = true;
        public eSelectionStyle SelectionBoxStyle { get; set; }
        public bool TouchEnabled { get; set; }

        public event TreeNodeMouseEventHandler NodeClick;
        public event EventHandler SelectionChanged;
        public event AdvTreeCellEventHandler AfterCheck;

        public Node SelectedNode
        {
            get => _selectedNode;
            set
            {
                if (_selectedNode == value)
                    return;
                _selectedNode = value;
                Invalidate();
                OnSelectionChanged(EventArgs.Empty);
            }
        }

        /// <summary>Index of the selected node in its parent's node collection, -1 when none.</summary>
        public int SelectedIndex
        {
            get => _selectedNode?.Index ?? -1;
            set => SelectedNode = value < 0 ? null : Nodes[value];
        }

        private int RowHeight => Font.Height + 6 + NodeSpacing;
        private int HeaderHeight => Columns.Count > 0 ? Font.Height + 6 : 0;

        public void BeginUpdate() => _updateCount++;

        public void EndUpdate()
        {
            if (_updateCount > 0)
                _updateCount--;
            NodesChanged();
        }

        void ISupportInitialize.BeginInit() => BeginUpdate();
        void ISupportInitialize.EndInit() => EndUpdate();

        /// <summary>Removes every node and disposes it.</summary>
        public void ClearAndDisposeAllNodes()
        {
            var nodes = Nodes.ToArray();
            BeginUpdate();
            Nodes.Clear();
            foreach (var n in nodes)
                n.Dispose();
            if (ResetAutoScrollPositionOnClearedNodes)
                AutoScrollPosition = Point.Empty;
            EndUpdate();
        }

        /// <summary>Raises NodeClick; override to act on a click before handlers see it.</summary>
        protected virtual void InvokeNodeClick(TreeNodeMouseEventArgs e) => NodeClick?.Invoke(this, e);

        protected virtual void OnSelectionChanged(EventArgs e) => SelectionChanged?.Invoke(this, e);

        protected virtual void OnAfterCheck(AdvTreeCellEventArgs e) => AfterCheck?.Invoke(this, e);

        internal void NodeRemoved(Node node)
        {
            for (var n = _selectedNode; n != null; n = n.Parent)
                if (n == node)
                {
                    SelectedNode = null;
                    break;
                }
        }

        internal void NodesChanged()
        {
            if (_updateCount > 0)
                return;
            _rows = new List<Node>();
            AddRows(Nodes);
            AutoScrollMinSize = new Size(0, HeaderHeight + _rows.Count * RowHeight);
            Invalidate();
        }

        private void AddRows(IEnumerable<Node> nodes)
        {
            foreach (var n in nodes)
            {
                if (!n.Visible)
                    continue;
                _rows.Add(n);
                if (n.Expanded)
                    AddRows(n.Nodes);
            }
        }

        /// <summary>Left edge and width of each cell of a node's row.</summary>
        private List<Rectangle> CellBounds(Node node, int y, Graphics g)
        {
            var columns = node.Parent != null && node.Parent.NodesColumns.Count > 0 ? node.Parent.NodesColumns : Columns;
            int x = node.Level * Indent + ExpandWidth + 4;
            var result = new List<Rectangle>();
            if (columns.Count > 0)
            {
                int fixedWidth = 0;
                foreach (var c in columns)
                    if (!c.StretchToFill)
                        fixedWidth += Math.Max(c.MinimumWidth, c.Width.Absolute);
                for (int i = 0; i < node.Cells.Count; i++)
                {
                    int w;
                    if (i >= columns.Count)
                        w = 0;
                    else if (columns[i].StretchToFill)
                        w = Math.Max(columns[i].MinimumWidth, ClientSize.Width - fixedWidth - x);
                    else
                        w = Math.Max(columns[i].MinimumWidth, columns[i].Width.Absolute);
                    result.Add(new Rectangle(x, y, w, RowHeight));
                    x += w;
                }
            }
            else
            {
                foreach (var cell in node.Cells)
                {
                    int w = (int)g.MeasureString(cell.Text, Font).Width + 8 + (cell.CheckBoxVisible ? CheckSize + 4 : 0);
                    result.Add(new Rectangle(x, y, w, RowHeight));
                    x += w;
                }
            }
            return result;
        }

        private Rectangle CheckBoxBounds(Rectangle cell)
            => new Rectangle(cell.X + 2, cell.Y + (cell.Height - CheckSize) / 2, CheckSize, CheckSize);

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            NodesChanged();
        }

        /// <summary>
        /// This stub paints no node images, grid lines, drag insert markers or child column
        /// headers, and it draws columns whose Visible is false; the DotNetBar tree handles all of
        /// these.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            int top = AutoScrollPosition.Y + HeaderHeight;
            for (int r = 0; r < _rows.Count; r++)
            {
                var node = _rows[r];
                int y = top + r * RowHeight;
                if (y + RowHeight < 0 || y > ClientSize.Height)
                    continue;
                var style = node == _selectedNode ? (node.StyleSelected ?? NodeStyleSelected ?? node.Style) : node.Style ?? NodeStyle;
                var back = style != null && !style.BackColor.IsEmpty ? style.BackColor
                    : (r % 2 == 1 && !AlternateRowColor.IsEmpty ? AlternateRowColor : BackColor);
                if (node == _selectedNode && (style == null || style.BackColor.IsEmpty))
                    back = SystemColors.Highlight;
                using (var b = new SolidBrush(back))
                    g.FillRectangle(b, 0, y, ClientSize.Width, RowHeight);
                if (node.Nodes.Count > 0)
                {
                    int ex = node.Level * Indent + 2, ey = y + RowHeight / 2;
                    var pts = node.Expanded
                        ? new[] { new Point(ex, ey - 3), new Point(ex + 8, ey - 3), new Point(ex + 4, ey + 3) }
                        : new[] { new Point(ex + 2, ey - 4), new Point(ex + 2, ey + 4), new Point(ex + 7, ey) };
                    g.FillPolygon(Brushes.DimGray, pts);
                }
                var bounds = CellBounds(node, y, g);
                for (int i = 0; i < bounds.Count; i++)
                {
                    var cell = node.Cells[i];
                    var rect = bounds[i];
                    if (rect.Width <= 0)
                        continue;
                    if (cell.CheckBoxVisible)
                    {
                        ControlPaint.DrawCheckBox(g, CheckBoxBounds(rect), cell.Checked ? ButtonState.Checked : ButtonState.Normal);
                        rect = new Rectangle(rect.X + CheckSize + 4, rect.Y, rect.Width - CheckSize - 4, rect.Height);
                    }
                    var cellStyle = cell.StyleNormal ?? style;
                    var font = cellStyle?.Font ?? Font;
                    var color = cellStyle != null && !cellStyle.TextColor.IsEmpty ? cellStyle.TextColor : ForeColor;
                    var flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine
                        | (cellStyle?.TextAlignment == eStyleTextAlignment.Center ? TextFormatFlags.HorizontalCenter
                        : cellStyle?.TextAlignment == eStyleTextAlignment.Far ? TextFormatFlags.Right : TextFormatFlags.Left);
                    TextRenderer.DrawText(g, cell.Text, font, rect, color, flags);
                }
            }
            if (Columns.Count > 0)
            {
                var headerStyle = ColumnStyleNormal;
                using (var b = new SolidBrush(headerStyle != null && !headerStyle.BackColor.IsEmpty ? headerStyle.BackColor : SystemColors.Control))
                    g.FillRectangle(b, 0, 0, ClientSize.Width, HeaderHeight);
                int x = ExpandWidth + 4, fixedWidth = 0;
                foreach (var c in Columns)
                    if (!c.StretchToFill)
                        fixedWidth += Math.Max(c.MinimumWidth, c.Width.Absolute);
                foreach (var c in Columns)
                {
                    int w = c.StretchToFill ? Math.Max(c.MinimumWidth, ClientSize.Width - fixedWidth - x) : Math.Max(c.MinimumWidth, c.Width.Absolute);
                    var style = (c.StyleNormal != null ? Styles[c.StyleNormal] : null) ?? headerStyle;
                    TextRenderer.DrawText(g, c.Text, style?.Font ?? Font, new Rectangle(x, 0, w, HeaderHeight), ForeColor,
                        TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter | TextFormatFlags.EndEllipsis);
                    x += w;
                }
            }
        }

        /// <summary>The displayed node at a client point, or null.</summary>
        public Node GetNodeAt(int x, int y)
        {
            int r = (y - AutoScrollPosition.Y - HeaderHeight) / RowHeight;
            return y >= HeaderHeight && r >= 0 && r < _rows.Count ? _rows[r] : null;
        }

        /// <summary>
        /// A click on the header area finds no node and is ignored, so in this stub headers never
        /// sort the nodes the way a column with SortingEnabled does in the DotNetBar tree.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            var node = GetNodeAt(e.X, e.Y);
            if (node == null)
                return;
            int ex = node.Level * Indent;
            if (node.Nodes.Count > 0 && e.X >= ex && e.X < ex + ExpandWidth + 4)
            {
                node.Expanded = !node.Expanded;
                return;
            }
            int y = HeaderHeight + _rows.IndexOf(node) * RowHeight + AutoScrollPosition.Y;
            using (var g = CreateGraphics())
            {
                var bounds = CellBounds(node, y, g);
                for (int i = 0; i < bounds.Count; i++)
                    if (node.Cells[i].CheckBoxVisible && CheckBoxBounds(bounds[i]).Contains(e.Location))
                        ToggleCheck(node.Cells[i]);
            }
            if (node.Selectable)
                SelectedNode = node;
            InvokeNodeClick(new TreeNodeMouseEventArgs(node, e.Button, e.Clicks, e.X, e.Y));
        }

        private void ToggleCheck(Cell cell)
        {
            cell.Checked = !cell.Checked;
            OnAfterCheck(new AdvTreeCellEventArgs(cell));
        }

        protected override bool IsInputKey(Keys keyData)
            => keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Left || keyData == Keys.Right || base.IsInputKey(keyData);

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            int at = _selectedNode == null ? -1 : _rows.IndexOf(_selectedNode);
            switch (e.KeyCode)
            {
                case Keys.Down:
                    for (int i = at + 1; i < _rows.Count; i++)
                        if (_rows[i].Selectable) { SelectedNode = _rows[i]; break; }
                    break;
                case Keys.Up:
                    for (int i = at - 1; i >= 0; i--)
                        if (_rows[i].Selectable) { SelectedNode = _rows[i]; break; }
                    break;
                case Keys.Right:
                    if (_selectedNode != null) _selectedNode.Expanded = true;
                    break;
                case Keys.Left:
                    if (_selectedNode != null) _selectedNode.Expanded = false;
                    break;
                case Keys.Space:
                    if (_selectedNode != null)
                        foreach (var cell in _selectedNode.Cells)
                            if (cell.CheckBoxVisible) { ToggleCheck(cell); break; }
                    break;
            }
        }
    }
}
