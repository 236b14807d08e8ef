// Stand-in for the tree control of Crownwood DotNetMagic (not served), used as a flat list: a ListView
// in list view whose items are Nodes with a text, a tag and an icon. Selecting and deselecting items
// raise AfterSelect and AfterDeselect.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Crownwood.DotNetMagic.Controls
{
    public enum DrawStyle
    {
        Default,
        Plain,
        Themed,
        Gradient
    }

    public enum SelectMode
    {
        Single,
        Multiple
    }

    public enum TreeControlStyles
    {
        Explorer,
        List,
        Group
    }

    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(Node node)
        {
            Node = node;
        }

        public Node Node { get; }
    }

    public delegate void NodeEventHandler(TreeControl tc, NodeEventArgs e);

    /// <summary>An item of the list with its icon.</summary>
    public class Node : ListViewItem
    {
        private Icon m_icon;

        public Icon Icon
        {
            get => m_icon;
            set
            {
                m_icon = value;
                (ListView as TreeControl)?.ShowIcon(this);
            }
        }
    }

    public class NodeCollection : IEnumerable<Node>
    {
        private readonly TreeControl m_owner;

        internal NodeCollection(TreeControl owner)
        {
            m_owner = owner;
        }

        public int Count => m_owner.Items.Count;

        public Node this[int index] => (Node)m_owner.Items[index];

        public void Add(Node node)
        {
            m_owner.Items.Add(node);
            m_owner.ShowIcon(node);
        }

        public void Clear() => m_owner.Items.Clear();

        public IEnumerator<Node> GetEnumerator() => m_owner.Items.Cast<Node>().ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TreeControl : ListView
    {
        private readonly ImageList m_icons = new ImageList();
        private SelectMode m_selectMode;

        public TreeControl()
        {
            View = View.List;
            HideSelection = false;
            SmallImageList = m_icons;
            Nodes = new NodeCollection(this);
            MultiSelect = false;
        }

        public event NodeEventHandler AfterSelect;

        public event NodeEventHandler AfterDeselect;

        public NodeCollection Nodes { get; }

        /// <summary>The selected nodes, in list order.</summary>
        public List<Node> SelectedNodes => SelectedItems.Cast<Node>().OrderBy(n => n.Index).ToList();

        /// <summary>The first selected node; setting it selects that node alone.</summary>
        public Node SelectedNode
        {
            get => SelectedNodes.FirstOrDefault();
            set
            {
                foreach (var node in SelectedNodes.Where(n => n != value))
                    node.Selected = false;
                if (value != null && value.ListView == this)
                {
                    value.Selected = true;
                    value.Focused = true;
                    value.EnsureVisible();
                }
            }
        }

        public SelectMode SelectMode
        {
            get => m_selectMode;
            set { m_selectMode = value; MultiSelect = value == SelectMode.Multiple; }
        }

        public bool AutoEdit { get => LabelEdit; set => LabelEdit = value; }
        /// <summary>
        /// These drawing settings are kept but never read in this stub, so they change nothing on
        /// screen, unlike DotNetMagic, where they set how nodes are drawn and coloured.
        /// </summary>
        public DrawStyle BoxDrawStyle { get; set; }
        public Node FocusNode { get => FocusedItem as Node; set { if (value != null) value.Focused = true; } }
        public Color HotBackColor { get; set; }
        public Color HotForeColor { get; set; }
        public Color SelectedNoFocusBackColor { get; set; }

        /// <summary>
        /// No style draws a tree in this stub: nodes here hold no child nodes, and any style but
        /// List only switches the list to small icons.
        /// </summary>
        public void SetTreeControlStyle(TreeControlStyles style)
        {
            View = style == TreeControlStyles.List ? View.List : View.SmallIcon;
        }

        /// <summary>The last node of the list; null if it is empty.</summary>
        public Node GetLastDisplayedNode() => Nodes.Count == 0 ? null : Nodes[Nodes.Count - 1];

        internal void ShowIcon(Node node)
        {
            if (node.Icon == null)
            {
                node.ImageKey = string.Empty;
                return;
            }
            string key = node.Icon.Handle.ToString();
            if (!m_icons.Images.ContainsKey(key))
                m_icons.Images.Add(key, node.Icon);
            node.ImageKey = key;
        }

        protected override void OnItemSelectionChanged(ListViewItemSelectionChangedEventArgs e)
        {
            base.OnItemSelectionChanged(e);
            if (e.Item is Node node)
            {
                if (e.IsSelected)
                    AfterSelect?.Invoke(this, new NodeEventArgs(node));
                else
                    AfterDeselect?.Invoke(this, new NodeEventArgs(node));
            }
        }
    }
}
