// Stand-in for DevComponents.AdvTree.Node, Cell, ColumnHeader and their collections (commercial DotNetBar
// suite, not served). A node owns its cells (Cells[0] is the node's own cell, holding Text) and child
// nodes; changes repaint the AdvTree the node belongs to.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DevComponents.DotNetBar;

namespace DevComponents.AdvTree
{
    public enum eCellLayout { Default, Horizontal, Vertical }

    public enum eCellPartAlignment { Default, NearCenter, FarCenter, NearTop, CenterTop, FarTop, NearBottom, CenterBottom, FarBottom }

    public enum eColumnImageAlignment { Default, Left, Center, Right }

    public enum eSortDirection { None, Ascending, Descending }

    public class Node : Component
    {
        private bool _visible = true;
        private bool _expanded;
        private ElementStyle _style;

        public Node()
        {
            Cells = new CellCollection(this);
            Nodes = new NodeCollection(this, null);
            NodesColumns = new ColumnHeaderCollection(this);
            Cells.Add(new Cell());
        }

        public Node(string text) : this()
        {
            Text = text;
        }

        public CellCollection Cells { get; }

        public NodeCollection Nodes { get; }

        /// <summary>Columns of the child rows (null-free; empty when the children use the tree's columns).</summary>
        public ColumnHeaderCollection NodesColumns { get; }

        public bool NodesColumnsHeaderVisible { get; set; } = true;

        public Node Parent { get; internal set; }

        /// <summary>The tree this node is in, through its parents.</summary>
        public AdvTree TreeControl => Parent != null ? Parent.TreeControl : OwnerTree;

        internal AdvTree OwnerTree { get; set; }

        /// <summary>The text of the node's own cell (Cells[0]).</summary>
        public string Text
        {
            get => Cells.Count > 0 ? Cells[0].Text : string.Empty;
            set
            {
                if (Cells.Count == 0)
                    Cells.Add(new Cell());
                Cells[0].Text = value;
            }
        }

        public string Name { get; set; }
        public object Tag { get; set; }
        public object DataKey { get; set; }

        public bool Visible
        {
            get => _visible;
            set { _visible = value; Invalidate(); }
        }

        public bool Expanded
        {
            get => _expanded;
            // Setting this in the stub raises no events, while the DotNetBar tree raises
            // BeforeExpand/AfterExpand and BeforeCollapse/AfterCollapse around the change.
            set { _expanded = value; Invalidate(); }
        }

        /// <summary>Visible and every parent expanded and visible.</summary>
        public bool IsDisplayed => _visible && (Parent == null || (Parent.Expanded && Parent.IsDisplayed));

        public bool IsSelected => TreeControl?.SelectedNode == this;

        public int Level => Parent == null ? 0 : Parent.Level + 1;

        public int Index => Parent != null ? Parent.Nodes.IndexOf(this) : OwnerTree?.Nodes.IndexOf(this) ?? -1;

        public bool Selectable { get; set; } = true;
        /// <summary>
        /// This stub never edits cells, so Editable has no effect; DotNetBar nodes can be edited in
        /// place when the tree's editing is turned on.
        /// </summary>
        public bool Editable { get; set; } = true;
        public bool FullRowBackground { get; set; }
        public bool DragDropEnabled { get; set; } = true;
        public int NodesIndent { get; set; }
        public eCellLayout CellLayout { get; set; }

        public ElementStyle Style
        {
            get => _style;
            set { _style = value; Invalidate(); }
        }

        public ElementStyle StyleExpanded { get; set; }
        public ElementStyle StyleSelected { get; set; }
        /// <summary>
        /// StyleExpanded and StyleMouseOver are never used in painting here, while the DotNetBar
        /// tree applies them to expanded and hovered nodes.
        /// </summary>
        public ElementStyle StyleMouseOver { get; set; }

        public void Expand() => Expanded = true;

        public void Collapse() => Expanded = false;

        /// <summary>Removes the node from its parent or tree.</summary>
        public void Remove()
        {
            if (Parent != null)
                Parent.Nodes.Remove(this);
            else
                OwnerTree?.Nodes.Remove(this);
        }

        internal void Invalidate() => TreeControl?.NodesChanged();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var child in Nodes.ToArray())
                    child.Dispose();
                foreach (var cell in Cells.ToArray())
                    cell.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    public class Cell : Component
    {
        private string _text = string.Empty;
        private bool _checked;

        public Cell() { }

        public Cell(string text)
        {
            _text = text ?? string.Empty;
        }

        public Node Parent { get; internal set; }

        public string Text
        {
            get => _text;
            set { _text = value ?? string.Empty; Parent?.Invalidate(); }
        }

        public object Tag { get; set; }
        /// <summary>
        /// Tooltips are stored but never shown by this stub, unlike the DotNetBar tree, which shows
        /// them when the mouse is over a cell.
        /// </summary>
        public string Tooltip { get; set; }
        public bool Selectable { get; set; } = true;
        public bool CheckBoxVisible { get; set; }
        public eCellPartAlignment CheckBoxAlignment { get; set; }
        public ElementStyle StyleNormal { get; set; }

        /// <summary>The check box state; the tree raises AfterCheck when the user toggles it.</summary>
        public bool Checked
        {
            get => _checked;
            set { _checked = value; Parent?.Invalidate(); }
        }
    }

    public class ColumnWidth
    {
        public int Absolute { get; set; } = 100;
        /// <summary>
        /// AutoSize is ignored; this stub takes column widths from Absolute and MinimumWidth only,
        /// whereas a DotNetBar column with AutoSize sizes itself to its content.
        /// </summary>
        public bool AutoSize { get; set; }
        public bool AutoSizeMinHeader { get; set; }
    }

    public class ColumnHeader
    {
        public ColumnHeader() { }

        public ColumnHeader(string text)
        {
            Text = text;
        }

        public string Name { get; set; }
        public string Text { get; set; }
        public ColumnWidth Width { get; } = new ColumnWidth();
        public int MinimumWidth { get; set; }
        public bool StretchToFill { get; set; }
        public bool SortingEnabled { get; set; } = true;
        public eSortDirection SortDirection { get; set; }
        public bool Editable { get; set; } = true;
        /// <summary>Name of the tree style used for the header.</summary>
        public string StyleNormal { get; set; }
        public eColumnImageAlignment ImageAlignment { get; set; }
        /// <summary>
        /// Hidden columns are still laid out and painted in this stub; the DotNetBar tree leaves
        /// them out.
        /// </summary>
        public bool Visible { get; set; } = true;
    }

    public class CellCollection : Collection<Cell>
    {
        private readonly Node _owner;

        internal CellCollection(Node owner)
        {
            _owner = owner;
        }

        public Cell[] ToArray()
        {
            var a = new Cell[Count];
            CopyTo(a, 0);
            return a;
        }

        protected override void InsertItem(int index, Cell item)
        {
            base.InsertItem(index, item);
            item.Parent = _owner;
            _owner.Invalidate();
        }

        protected override void SetItem(int index, Cell item)
        {
            this[index].Parent = null;
            base.SetItem(index, item);
            item.Parent = _owner;
            _owner.Invalidate();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
            _owner.Invalidate();
        }

        protected override void ClearItems()
        {
            foreach (var c in this)
                c.Parent = null;
            base.ClearItems();
            _owner.Invalidate();
        }
    }

    public class NodeCollection : Collection<Node>
    {
        private readonly Node _parentNode;
        private readonly AdvTree _tree;

        internal NodeCollection(Node parentNode, AdvTree tree)
        {
            _parentNode = parentNode;
            _tree = tree;
        }

        public Node[] ToArray()
        {
            var a = new Node[Count];
            CopyTo(a, 0);
            return a;
        }

        public void AddRange(Node[] nodes)
        {
            foreach (var n in nodes)
                Add(n);
        }

        private void Changed() => (_tree ?? _parentNode?.TreeControl)?.NodesChanged();

        private void Attach(Node node)
        {
            node.Remove();
            node.Parent = _parentNode;
            node.OwnerTree = _tree;
        }

        private void Detach(Node node)
        {
            var tree = _tree ?? _parentNode?.TreeControl;
            tree?.NodeRemoved(node);
            node.Parent = null;
            node.OwnerTree = null;
        }

        protected override void InsertItem(int index, Node item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            Attach(item);
            base.InsertItem(Math.Min(index, Count), item);
            Changed();
        }

        protected override void SetItem(int index, Node item)
        {
            Detach(this[index]);
            Attach(item);
            base.SetItem(index, item);
            Changed();
        }

        protected override void RemoveItem(int index)
        {
            Detach(this[index]);
            base.RemoveItem(index);
            Changed();
        }

        protected override void ClearItems()
        {
            foreach (var n in ToArray())
                Detach(n);
            base.ClearItems();
            Changed();
        }
    }

    public class ColumnHeaderCollection : Collection<ColumnHeader>
    {
        private readonly object _owner;

        internal ColumnHeaderCollection(object owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// In this stub only inserting a column refreshes the tree; removing or replacing one
        /// leaves the layout as it was until the next change, unlike the DotNetBar collection.
        /// </summary>
        protected override void InsertItem(int index, ColumnHeader item)
        {
            base.InsertItem(index, item);
            (_owner as AdvTree)?.NodesChanged();
            (_owner as Node)?.Invalidate();
        }
    }
}
