using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DordaVio.Toolbox.Forms;
using TreeNode = System.Windows.Forms.TreeNode;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// The trees of the configuration pages: one header node (<see cref="RootNode"/>, titled
    /// <see cref="RootTitle"/>) whose children are the <see cref="TreeNodes"/>, or the
    /// <see cref="FilteredNodes"/> while a filter is set. Rows are owner drawn: the header with the
    /// tree's own icon, each child with its item's icon, overlay and text.
    /// </summary>
    public abstract class BaseConfigurationPageTree : BaseMultiSelectTreeView
    {
        protected const TextFormatFlags NodeTextFormatFlags = TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis | TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix;

        private const int IconSize = 16;
        private const int ExpanderWidth = 12;

        private readonly TreeNode m_rootNode;
        private readonly Forms.TreeNodeCollection m_treeNodes = new Forms.TreeNodeCollection();
        private readonly Forms.TreeNodeCollection m_filteredNodes = new Forms.TreeNodeCollection();
        private bool m_filtered;

        protected BaseConfigurationPageTree(string rootTitle, StandardSharedState selectionSharedState)
            : base(selectionSharedState)
        {
            m_rootNode = new TreeNode(rootTitle);
            Nodes.Add(m_rootNode);

            // The header shows the item list itself unless a filter is set; the filtered copies are
            // put under it by SetFilter.
            m_treeNodes.Inserted += (sender, e) =>
            {
                if (!m_filtered)
                {
                    m_rootNode.Nodes.Insert(e.Index, e.Item);
                    m_rootNode.Expand();
                }
            };
            m_treeNodes.Removed += (sender, e) =>
            {
                if (!m_filtered)
                {
                    m_rootNode.Nodes.Remove(e.Item);
                }
            };
            m_treeNodes.Cleared += (sender, e) =>
            {
                if (!m_filtered)
                {
                    m_rootNode.Nodes.Clear();
                }
            };
        }

        /// <summary>
        /// Occurs when a filter is set or cleared.
        /// </summary>
        public event EventHandler FilterChanged;

        /// <summary>
        /// Gets the header node.
        /// </summary>
        public TreeNode RootNode
        {
            get { return m_rootNode; }
        }

        /// <summary>
        /// Gets or sets the text of the header node.
        /// </summary>
        public string RootTitle
        {
            get { return m_rootNode.Text; }
            set { m_rootNode.Text = value; }
        }

        /// <summary>
        /// Gets the items of the tree, in order.
        /// </summary>
        public Forms.TreeNodeCollection TreeNodes
        {
            get { return m_treeNodes; }
        }

        /// <summary>
        /// Gets the items shown while the tree is filtered.
        /// </summary>
        public Forms.TreeNodeCollection FilteredNodes
        {
            get { return m_filteredNodes; }
        }

        /// <summary>
        /// Gets a value indicating whether the tree shows the filtered items.
        /// </summary>
        public bool Filtered
        {
            get { return m_filtered; }
        }

        /// <summary>
        /// Gets or sets the page's key filter.
        /// </summary>
        public IMessageFilter MessageFilter { get; set; }

        /// <summary>
        /// Shows the <see cref="FilteredNodes"/> under the header.
        /// </summary>
        public void SetFilter()
        {
            m_filtered = true;
            ShowNodes(m_filteredNodes);
            OnFilterChanged();
        }

        /// <summary>
        /// Shows the <see cref="TreeNodes"/> under the header again.
        /// </summary>
        public void ClearFilter()
        {
            if (m_filtered)
            {
                m_filtered = false;
                m_filteredNodes.Clear();
                ShowNodes(m_treeNodes);
                OnFilterChanged();
            }
        }

        /// <summary>
        /// Repaints the tree, so the items' icons and texts are read again.
        /// </summary>
        public void SetDirty()
        {
            Invalidate();
        }

        private void ShowNodes(Forms.TreeNodeCollection nodes)
        {
            BeginUpdate();
            SelectedNodes.Clear();
            m_rootNode.Nodes.Clear();
            foreach (TreeNode node in nodes)
            {
                m_rootNode.Nodes.Add(node);
            }
            m_rootNode.Expand();
            EndUpdate();
        }

        protected virtual void OnFilterChanged()
        {
            if (FilterChanged != null)
            {
                FilterChanged(this, EventArgs.Empty);
            }
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            TreeNode node = e.Node;
            Rectangle bounds = e.Bounds;
            if (node == null || bounds.IsEmpty)
            {
                return;
            }

            Graphics g = e.Graphics;
            Color backColor = node.BackColor.IsEmpty ? BackColor : node.BackColor;
            Color textColor = node.ForeColor.IsEmpty ? ForeColor : node.ForeColor;
            using (Brush brush = new SolidBrush(backColor))
            {
                g.FillRectangle(brush, new Rectangle(0, bounds.Y, ClientSize.Width, bounds.Height));
            }

            int x = node.Level * Indent;
            if (node.Level == 0 && node.Nodes.Count > 0)
            {
                DrawExpander(g, new Rectangle(x, bounds.Y, ExpanderWidth, bounds.Height), node.IsExpanded, textColor);
            }
            x += ExpanderWidth;

            Rectangle iconRectangle = new Rectangle(x, bounds.Y + (bounds.Height - IconSize) / 2, IconSize, IconSize);
            Rectangle textRectangle = new Rectangle(x + IconSize + 4, bounds.Y, Math.Max(0, ClientSize.Width - x - IconSize - 4), bounds.Height);

            if (node.Level == 0)
            {
                DrawHeaderNodeIcon(node, g, iconRectangle);
                TextRenderer.DrawText(g, node.Text, Font, textRectangle, textColor, NodeTextFormatFlags);
            }
            else
            {
                DrawChildNodeIconAndString(node, g, iconRectangle, textRectangle, Font, textColor);
            }
        }

        /// <summary>
        /// Draws the icon of the header node.
        /// </summary>
        protected virtual void DrawHeaderNodeIcon(TreeNode node, Graphics g, Rectangle iconRectangle)
        {
            if (node.Nodes.Count == 0)
            {
                DrawNoDataIcon(g, iconRectangle);
            }
            else
            {
                DrawAllItemsIcon(g, iconRectangle);
            }
        }

        /// <summary>
        /// Draws the icon and text of an item node; here the node's text alone.
        /// </summary>
        protected virtual void DrawChildNodeIconAndString(TreeNode node, Graphics g, Rectangle iconRectangle, Rectangle textRectangle, Font font, Color textColor)
        {
            TextRenderer.DrawText(g, node.Text, font, textRectangle, textColor, NodeTextFormatFlags);
        }

        protected void DrawNoDataIcon(Graphics g, Rectangle iconRectangle)
        {
            Rectangle r = Rectangle.Inflate(iconRectangle, -3, -3);
            using (Pen pen = new Pen(Color.Gray, 1.5f))
            {
                g.DrawEllipse(pen, r);
                g.DrawLine(pen, r.Left + 2, r.Bottom - 2, r.Right - 2, r.Top + 2);
            }
        }

        protected void DrawAvailableHeaderIcon(Graphics g, Rectangle iconRectangle, Color taskColor)
        {
            Rectangle r = Rectangle.Inflate(iconRectangle, -3, -3);
            using (Brush brush = new SolidBrush(taskColor.IsEmpty ? Color.Gray : taskColor))
            {
                g.FillEllipse(brush, r);
            }
            g.DrawEllipse(Pens.DimGray, r);
        }

        protected void DrawSelectedItemsHeaderIcon(Graphics g, Rectangle iconRectangle)
        {
            Rectangle r = Rectangle.Inflate(iconRectangle, -3, -3);
            using (Brush brush = new SolidBrush(ColorScheme.HighlightColor))
            {
                g.FillRectangle(brush, r);
            }
            g.DrawRectangle(Pens.DimGray, r);
        }

        protected void DrawAllItemsIcon(Graphics g, Rectangle iconRectangle)
        {
            for (int i = 0; i < 3; i++)
            {
                Rectangle r = new Rectangle(iconRectangle.X + 2 + 2 * i, iconRectangle.Y + 2 + 2 * i, iconRectangle.Width - 8, iconRectangle.Height - 8);
                g.FillRectangle(Brushes.White, r);
                g.DrawRectangle(Pens.DimGray, r);
            }
        }

        protected void DrawCustomIcon(Graphics g, Rectangle iconRectangle, Icon icon)
        {
            if (icon != null)
            {
                g.DrawIcon(icon, iconRectangle);
            }
        }

        /// <summary>
        /// Draws a mark in the lower right quarter of the icon.
        /// </summary>
        protected void DrawIconOverlay(Graphics g, Rectangle iconRectangle, IconOverlay overlay)
        {
            Rectangle r = new Rectangle(iconRectangle.X + iconRectangle.Width / 2, iconRectangle.Y + iconRectangle.Height / 2, iconRectangle.Width / 2, iconRectangle.Height / 2);
            SmoothingMode oldMode = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            switch (overlay)
            {
                case IconOverlay.Undefined:
                    using (Pen pen = new Pen(Color.Red, 2f))
                    {
                        g.DrawLine(pen, r.Left, r.Top, r.Right, r.Bottom);
                        g.DrawLine(pen, r.Left, r.Bottom, r.Right, r.Top);
                    }
                    break;
                case IconOverlay.Cyclic:
                    using (Pen pen = new Pen(Color.DarkOrange, 2f))
                    {
                        g.DrawArc(pen, r, 30, 300);
                    }
                    break;
                case IconOverlay.Partial:
                    g.FillPie(Brushes.Gray, r, 90, 180);
                    g.DrawEllipse(Pens.Gray, r);
                    break;
                case IconOverlay.NotDisplayed:
                    using (Pen pen = new Pen(Color.Gray, 2f))
                    {
                        g.DrawLine(pen, iconRectangle.Left, iconRectangle.Bottom, iconRectangle.Right, iconRectangle.Top);
                    }
                    break;
                case IconOverlay.Overrridden:
                    g.FillEllipse(Brushes.RoyalBlue, r);
                    break;
            }
            g.SmoothingMode = oldMode;
        }

        private static void DrawExpander(Graphics g, Rectangle r, bool expanded, Color color)
        {
            int cx = r.X + r.Width / 2;
            int cy = r.Y + r.Height / 2;
            Point[] triangle = expanded
                ? new[] { new Point(cx - 4, cy - 2), new Point(cx + 4, cy - 2), new Point(cx, cy + 3) }
                : new[] { new Point(cx - 2, cy - 4), new Point(cx + 3, cy), new Point(cx - 2, cy + 4) };
            using (Brush brush = new SolidBrush(color))
            {
                g.FillPolygon(brush, triangle);
            }
        }
    }
}
