// Stand-in for DevComponents DotNetBar's AdvTree: a list of nodes with a check box and cells under
// column headers, drawn here with a DataGridView. Only what the participants dialog and the node
// comparer use: columns, nodes and their cells (Text, TagString, Editable), checked nodes, sorting
// the nodes with an IComparer, and a click on a column header.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DevComponents.AdvTree
{
    public class AdvTree : UserControl
    {
        private readonly DataGridView grid = new DataGridView
        {
            Dock = DockStyle.Fill,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            EditMode = DataGridViewEditMode.EditOnEnter
        };
        private bool drawing;

        public AdvTree()
        {
            Columns = new ColumnHeaderCollection();
            Nodes = new NodeCollection(this);
            Controls.Add(grid);
            grid.ColumnHeaderMouseClick += (s, e) =>
            {
                // Column 0 of the grid is the check box.
                if (e.ColumnIndex > 0 && ColumnHeaderMouseUp != null)
                    ColumnHeaderMouseUp(Columns[e.ColumnIndex - 1], e);
            };
            grid.CurrentCellDirtyStateChanged += (s, e) =>
            {
                if (grid.IsCurrentCellDirty && grid.CurrentCell is DataGridViewCheckBoxCell)
                    grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            grid.CellValueChanged += (s, e) =>
            {
                if (drawing || e.RowIndex < 0)
                    return;
                Node node = Nodes[e.RowIndex];
                object value = grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
                if (e.ColumnIndex == 0)
                    node.Checked = value is bool && (bool)value;
                else
                    node.Cells[e.ColumnIndex - 1].Text = Convert.ToString(value);
            };
        }

        /// <summary>Raised with the ColumnHeader as sender when its header is clicked.</summary>
        public event MouseEventHandler ColumnHeaderMouseUp;

        public ColumnHeaderCollection Columns { get; private set; }

        public NodeCollection Nodes { get; private set; }

        /// <summary>Draws the columns and nodes again, in the nodes' order.</summary>
        public void RefreshItems()
        {
            drawing = true;
            grid.Columns.Clear();
            grid.Columns.Add(new DataGridViewCheckBoxColumn { Width = 30, SortMode = DataGridViewColumnSortMode.NotSortable });
            foreach (ColumnHeader header in Columns)
                grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = header.Text, Width = header.Width, SortMode = DataGridViewColumnSortMode.Programmatic });
            foreach (Node node in Nodes)
            {
                int row = grid.Rows.Add();
                grid.Rows[row].Cells[0].Value = node.Checked;
                for (int i = 0; i < Columns.Count && i < node.Cells.Count; i++)
                {
                    grid.Rows[row].Cells[i + 1].Value = node.Cells[i].Text;
                    grid.Rows[row].Cells[i + 1].ReadOnly = !node.Cells[i].Editable;
                }
            }
            drawing = false;
        }
    }

    public class ColumnHeader
    {
        public ColumnHeader(string text)
        {
            Text = text;
            Width = 100;
        }

        public string Text { get; set; }

        public int Width { get; set; }
    }

    public class ColumnHeaderCollection : IEnumerable
    {
        private readonly List<ColumnHeader> headers = new List<ColumnHeader>();

        public int Count
        {
            get { return headers.Count; }
        }

        public ColumnHeader this[int index]
        {
            get { return headers[index]; }
        }

        public void Add(ColumnHeader header)
        {
            headers.Add(header);
        }

        public int IndexOf(ColumnHeader header)
        {
            return headers.IndexOf(header);
        }

        public IEnumerator GetEnumerator()
        {
            return headers.GetEnumerator();
        }
    }

    public class Node
    {
        public Node()
        {
            Cells = new CellCollection();
        }

        /// <summary>The first cell's text.</summary>
        public string Text
        {
            get { return Cells.Count > 0 ? Cells[0].Text : ""; }
        }

        public bool Checked { get; set; }

        public object Tag { get; set; }

        public CellCollection Cells { get; private set; }
    }

    public class NodeCollection : IEnumerable
    {
        private readonly AdvTree owner;
        private readonly List<Node> nodes = new List<Node>();

        internal NodeCollection(AdvTree owner)
        {
            this.owner = owner;
        }

        public int Count
        {
            get { return nodes.Count; }
        }

        public Node this[int index]
        {
            get { return nodes[index]; }
        }

        public void Add(Node node)
        {
            nodes.Add(node);
        }

        /// <summary>Orders the nodes with the comparer and draws them in that order.</summary>
        public void Sort(IComparer comparer)
        {
            // Insertion keeps equal nodes in order and never compares a node with itself.
            List<Node> sorted = new List<Node>();
            foreach (Node node in nodes)
            {
                int index = sorted.FindIndex(other => comparer.Compare(node, other) < 0);
                sorted.Insert(index < 0 ? sorted.Count : index, node);
            }
            nodes.Clear();
            nodes.AddRange(sorted);
            owner.RefreshItems();
        }

        public IEnumerator GetEnumerator()
        {
            return nodes.GetEnumerator();
        }
    }

    public class Cell
    {
        public Cell(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        /// <summary>The value sorting compares; may differ from the text shown.</summary>
        public string TagString { get; set; }

        public bool Editable { get; set; }
    }

    public class CellCollection : IEnumerable
    {
        private readonly List<Cell> cells = new List<Cell>();

        public int Count
        {
            get { return cells.Count; }
        }

        public Cell this[int index]
        {
            get { return cells[index]; }
        }

        public void Add(Cell cell)
        {
            cells.Add(cell);
        }

        public IEnumerator GetEnumerator()
        {
            return cells.GetEnumerator();
        }
    }
}

namespace DevComponents.DotNetBar
{
    /// <summary>
    /// DotNetBar's own namespace; the comparer imports it but uses none of its types. This visual
    /// style setting stands for it.
    /// </summary>
    public enum eDotNetBarStyle
    {
        Office2007
    }
}
