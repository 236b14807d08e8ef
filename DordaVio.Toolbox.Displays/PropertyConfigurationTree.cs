/*
 * Owner-drawn two-column property editor. Category rows span the whole row with an expander box,
 * and each property row paints its name in a 100-pixel left column and its control's text in the
 * rest of the row. Editing controls become child controls of the tree: ShowNodeControl lays them
 * over a row's right column and HideNodeControl removes them. m_currentNode and m_isControlVisible
 * track the control being edited. ColorPicker controls stay shown while their row is visible,
 * whereas other controls appear on click, double click, Enter or Edit. A context menu switches
 * between categorised and alphabetical layouts of the same node objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DordaVio.Toolbox.Displays
{
    internal class PropertyConfigurationTree : TreeView
    {
        /// <summary>
        /// True while top-level nodes are category headers holding property nodes; false after
        /// AlphabetizeNodes has flattened the property nodes to top level. Colouring, layout,
        /// drawing and RefreshPersistentControls all branch on it.
        /// </summary>
        private bool m_isCategorised = true;
        /// <summary>
        /// Snapshot of the category nodes taken by SaveCategories, used by CategorizeNodes to
        /// rebuild the grouped layout.
        /// </summary>
        private List<TreeNode> m_categoryNodes = new List<TreeNode>();
        /// <summary>
        /// Pairs of category text and property node from the same snapshot; CategorizeNodes matches
        /// each pair back to its category by comparing the text with the category node's Text.
        /// </summary>
        private List<Tuple<string, TreeNode>> m_propertyNodes = new List<Tuple<string, TreeNode>>();

        private StringFormat m_stringFormat;

        /// <summary>
        /// Node whose control was last opened for editing, or null; HideAndDeselectNodeControl
        /// clears it.
        /// </summary>
        private PropertyConfigurationTreeNode m_currentNode;
        /// <summary>
        /// Width of the name column and the x position where every property column and hosted
        /// control starts.
        /// </summary>
        private const int s_textWidth = 100;
        /// <summary>
        /// Set only when ShowAndSelectNodeControl actually showed an enabled control, so Enter in
        /// OnKeyDown either opens the selected node or expands the already open control.
        /// </summary>
        private bool m_isControlVisible;

        private const int s_imageWidth = 16;
        private const int s_imageHeight = 16;

        private readonly ColorSchemeContextMenuStrip m_contextMenu;
        private readonly ToolStripMenuItem m_alphabeticMenuItem;
        private readonly ToolStripMenuItem m_catagorizedMenuItem;
        private readonly ToolStripItem m_subMenuSeperatorToolStripItem;
        private readonly ToolStripMenuItem m_editMenuItem;
        
        public PropertyConfigurationTree()
            : base()
        {
            // OwnerDrawAll below means every row is painted in OnDrawNode, so double buffering
            // avoids flicker while rows repaint.
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

            DrawMode = TreeViewDrawMode.OwnerDrawAll;
            ShowLines = false;
            FullRowSelect = true;
            // The rows draw their own two-column layout from x = 0, so the tree adds no
            // indentation or connecting lines.
            Indent = 0;
            ItemHeight = 19;
            Font = SystemFonts.MenuFont;

            // Shared text format: one line, vertically centred, cut with an ellipsis when the text
            // overflows its 100-pixel or property column.
            m_stringFormat = new StringFormat();
            m_stringFormat.Alignment = StringAlignment.Near;
            m_stringFormat.LineAlignment = StringAlignment.Center;
            m_stringFormat.Trimming = StringTrimming.EllipsisWord;
            m_stringFormat.FormatFlags = StringFormatFlags.NoWrap;

            BeforeCollapse += new TreeViewCancelEventHandler(PropertyConfigurationTree_BeforeCollapse);
            AfterExpand += new TreeViewEventHandler(PropertyConfigurationTree_AfterExpand);

            m_alphabeticMenuItem = new ToolStripMenuItem("&Alphabetic", null, m_alphabeticMenuItem_Clicked);
            m_catagorizedMenuItem = new ToolStripMenuItem("&Categorized", null, m_catagorizedMenuItem_Clicked);
            // Starts checked because m_isCategorised starts true.
            m_catagorizedMenuItem.Checked = true;
            m_subMenuSeperatorToolStripItem = new ToolStripSeparator();
            m_editMenuItem = new ToolStripMenuItem("&Edit", null, m_editMenuItem_Clicked);
            m_contextMenu = new ColorSchemeContextMenuStrip(new ToolStripItem[] { m_alphabeticMenuItem, m_catagorizedMenuItem, m_subMenuSeperatorToolStripItem, m_editMenuItem });
        }

        protected override void OnLostFocus(EventArgs e)
        {
            // Hides the edited control only when focus has left both the tree and that control;
            // moving focus from the tree into the hosted control must not close it.
            if (!ContainsFocus && m_currentNode != null && !m_currentNode.Control.ContainsFocus)
                HideAndDeselectNodeControl();

            base.OnLostFocus(e);
        }

        private const int WM_HSCROLL = 0x114;
        private const int WM_VSCROLL = 0x115;
        private const int WM_MOUSEWHEEL = 0x20A;
        private const int WM_LBUTTONDBLCLK = 0x201;

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first so the scroll position and node visibility are already
            // updated when invisible controls are hidden.
            base.WndProc(ref m);

            //Hide all controls except the one that is currently in focus and still being used.
            if (m.Msg == WM_HSCROLL || m.Msg == WM_VSCROLL || m.Msg == WM_MOUSEWHEEL || m.Msg == WM_LBUTTONDBLCLK)
                HideInvisibleNodeControls();
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);

            //Hide all controls except the one that is currently in focus and still being used.
            HideInvisibleNodeControls();
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            // Rows outside the visible area can arrive with empty bounds and are skipped.
            Rectangle nodeRect = e.Bounds;

            if (!nodeRect.IsEmpty)
            {
                Graphics g = e.Graphics;
                Rectangle rcItem = e.Bounds;

                Color backColor, foreColor;

                GetNodeColors(e.Node, out backColor, out foreColor);
                GetItemRectangles(e.Node, ref rcItem, out Rectangle rcBtn, out Rectangle rcText, out Rectangle rcProperty, out Rectangle rcSelection);

                bool isRootNode = (e.Node.Parent == null);
                
                //draw node background
                using (Brush backBrush = new SolidBrush(backColor))
                {
                    // Category headers fill the whole row; property rows fill their name column,
                    // and their property column only when the row is selected, its control is
                    // enabled and the tree has lost focus.
                    if (isRootNode == true && m_isCategorised == true)
                        e.Graphics.FillRectangle(backBrush, rcSelection);
                    else
                    {
                        PropertyConfigurationTreeNode currentNode = e.Node as PropertyConfigurationTreeNode;
                        if (currentNode != null && currentNode.Control.Enabled == true && SelectedNode == currentNode && !Focused)
                            e.Graphics.FillRectangle(backBrush, rcProperty);
                        
                        e.Graphics.FillRectangle(backBrush, rcSelection);
                    }
                }

                //draw text
                using (Brush textBrush = new SolidBrush(foreColor))
                {
                    if (isRootNode == true && m_isCategorised == true)
                    {
                        //Draw node icon only for root nodes.
                        DrawExpandCollapse(g, rcBtn, foreColor, e.Node.IsExpanded);

                        g.DrawString(e.Node.Text, Font, textBrush, rcText, m_stringFormat);
                    }
                    else
                    {
                        //draw text
                        PropertyConfigurationTreeNode currentNode = e.Node as PropertyConfigurationTreeNode;
                        if (currentNode != null)
                        {
                            g.DrawString(currentNode.Text, Font, textBrush, rcText, m_stringFormat);

                            using (Brush foreColorHighlight = new SolidBrush(ColorScheme.ForeColor))
                            using (Brush fgColorTextDisabled = new SolidBrush(ColorScheme.GrayTextColor))
                            {
                                // The value column shows the control's Text even when the control
                                // itself is not shown, in the scheme's grey when the control is
                                // disabled.
                                g.DrawString(currentNode.Control.Text, Font, (currentNode.Control.Enabled == true ? foreColorHighlight : fgColorTextDisabled), rcProperty, m_stringFormat);

                                //Draw the node's control only when not already being displayed/used, and when it's a persistent control.
                                Control ctrl = currentNode.Control;
                                // Painting a ColorPicker row re-places and shows its control,
                                // which keeps persistent controls aligned with their rows after
                                // scrolling or regrouping.
                                if (ctrl is ColorPicker)
                                    ShowNodeControl(currentNode);
                                else if (ctrl is ExplorerBarComboBox)
                                    currentNode.Control.BringToFront();
                            }
                        }
                    }
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Hosted controls are sized from the client width, so a resize must lay the persistent
            // ones out again.
            RefreshPersistentControls();
        }

        private void HideInvisibleNodeControls()
        {
            foreach (TreeNode node in Nodes)
            {
                HideInvisibleNodeControls(node);
            }
        }

        /// <summary>
        /// Walks the whole subtree, so children of collapsed categories, which report IsVisible
        /// false, also have their controls hidden.
        /// </summary>
        private void HideInvisibleNodeControls(TreeNode node)
        {
            if (!node.IsVisible)
            {
                PropertyConfigurationTreeNode currentNode = node as PropertyConfigurationTreeNode;
                if (currentNode != null)
                    HideNodeControl(currentNode.Control);
            }

            foreach (TreeNode subNode in node.Nodes)
            {
                HideInvisibleNodeControls(subNode);
            }
        }

        /// <summary>
        /// Draws a square with a minus sign, plus a vertical bar when collapsed. For the 16-pixel
        /// button rectangle: width is 16 / 2 = 8, which is even, so gap = 4 and the box is 8 by 8
        /// at offset (4, 4). As 8 &gt; 2 * 2, the lines are drawn 2 pixels inside the box, the
        /// horizontal one at its vertical midpoint.
        /// </summary>
        private static void DrawExpandCollapse(Graphics g, Rectangle rc, Color color, bool isExpanded)
        {
            int width = rc.Bottom - rc.Top;

            width /= 2;

            //width at least need be a event number
            if (width % 2 != 0)
            {
                // An odd half-height is reduced to even and the rectangle is moved down one pixel,
                // so the box and its centre lines fall on whole pixels.
                width--;
                //make it at center
                rc = new Rectangle(rc.Left, rc.Top + 1, rc.Width, rc.Height - 1);
            }
            int gap = width / 2;
            Rectangle rcBox = new Rectangle(rc.Left + gap, rc.Top + gap, width, width);

            using (Pen p = new Pen(color))
            {
                g.DrawRectangle(p, rcBox);
                int gapexp = 2;
                if (rcBox.Right - rcBox.Left > 2 * gapexp)
                {
                    int hlinetop = (rcBox.Top + rcBox.Bottom) / 2;

                    g.DrawLine(p, rcBox.Left + gapexp, hlinetop, rcBox.Right - gapexp, hlinetop);
                    if (!isExpanded)
                    {
                        int vlineLeft = (rcBox.Left + rcBox.Right) / 2;
                        g.DrawLine(p, vlineLeft, rcBox.Top + gapexp, vlineLeft, rcBox.Bottom - gapexp);
                    }
                }
            }
        }

        private void GetNodeColors(TreeNode node, out Color backColor, out Color foreColor)
        {
            // Selection colours depend on focus: while the tree has focus the selected row uses
            // the highlight pair; otherwise a selected header gets the plain back colour and a
            // selected property gets the menu colour. Unselected headers use the menu colour and
            // unselected properties use the plain back colour, so headers stand out from
            // properties.
            bool isFocusedNode = SelectedNode == node;

            if (node.Parent == null && m_isCategorised == true)
            {
                if (isFocusedNode)
                {
                    backColor = Focused ? ColorScheme.HighlightColor : ColorScheme.BackColor;
                    foreColor = Focused ? ColorScheme.HighlightTextColor : ColorScheme.ForeColor;
                }
                else
                {
                    backColor = ColorScheme.MenuColor;
                    foreColor = ColorScheme.ForeColor;
                }
            }
            else
            {
                if (isFocusedNode)
                {
                    backColor = Focused ? ColorScheme.HighlightColor : ColorScheme.MenuColor;
                    foreColor = Focused ? ColorScheme.HighlightTextColor : ColorScheme.ForeColor;
                }
                else
                {
                    backColor = ColorScheme.BackColor;
                    foreColor = ColorScheme.ForeColor;
                }
            }
        }

        /// <summary>
        /// Root nodes should span the entire row (rcProperty = Empty, rcBtn and rcText set).
        /// Child nodes should show the name on left half and the control on right half (rcProperty and rcSelection).
        /// </summary>
        /// <param name="node"></param>
        /// <param name="rcItem"></param>
        /// <param name="rcBtn"></param>
        /// <param name="rcText"></param>
        /// <param name="rcProperty"></param>
        /// <param name="rcSelection"></param>
        private void GetItemRectangles(TreeNode node, ref Rectangle rcItem, out Rectangle rcBtn, out Rectangle rcText, out Rectangle rcProperty, out Rectangle rcSelection)
        {
            // Every rectangle starts empty, so a null node or an empty row yields nothing to draw.
            rcBtn = Rectangle.Empty;
            rcText = Rectangle.Empty;
            rcProperty = Rectangle.Empty;
            rcSelection = Rectangle.Empty;
            
            if (node != null && !rcItem.IsEmpty)
            {
                rcText = rcItem;
                rcText.Width = s_textWidth;

                if (node.Parent == null && m_isCategorised == true)
                {
                    //Root node
                    rcBtn = rcItem;
                    // Centres the 16-pixel button vertically. With ItemHeight 19, (19 - 16) / 2 =
                    // 1 pixel down.
                    rcBtn.Y += (rcItem.Height - s_imageHeight) / 2;
                    rcBtn.Width = s_imageWidth;
                    rcBtn.Height = s_imageHeight;

                    // Header text starts 17 pixels in, past the button, and one pixel lower.
                    rcText.X += s_imageWidth + 1;
                    rcText.Y += 1;
                    
                    rcSelection = rcItem;
                }
                else
                {
                    //Child node
                    rcProperty = new Rectangle(s_textWidth, rcItem.Y, rcItem.Width - s_textWidth, rcItem.Height);
                    // The selection fill of a property row covers only the name column; the
                    // property column is filled separately in OnDrawNode.
                    rcSelection = rcItem;
                    rcSelection.Width = s_textWidth;
                }
            }
        }
        
        /// <summary>
        /// Does nothing if already alphabetical. Otherwise it saves the grouping first so
        /// CategorizeNodes can restore it, then lists every property node, sorted by Text, at top
        /// level. Categories with no properties do not appear in this view.
        /// </summary>
        private void AlphabetizeNodes()
        {
            if (m_isCategorised == true)
            {
                SaveCategories();

                //Move all child nodes to root
                List<TreeNode> allNodes = new List<TreeNode>();
                foreach (TreeNode root in Nodes)
                    foreach (TreeNode child in root.Nodes)
                        allNodes.Add(child);
                
                // Each property node is detached from its category before the categories are
                // removed, so it can be added again at the top level.
                ClearNodes();

                foreach (TreeNode childCategory in (allNodes).OrderBy(n => n.Text))
                    Nodes.Add(childCategory);

                //Alphabetize
                m_isCategorised = false;
                // The flag changes before RefreshPersistentControls because that method chooses
                // between top-level and nested traversal by the flag.
                RefreshPersistentControls();

                Refresh();
            }
        }

        /// <summary>
        /// Restores the grouping recorded by the last SaveCategories call, putting each saved
        /// property node back under the category whose Text matches its saved category text.
        /// </summary>
        private void CategorizeNodes()
        {
            if (m_isCategorised == false)
            {
                ClearNodes();
                
                foreach (TreeNode node in m_categoryNodes)
                {
                    node.Nodes.AddRange(m_propertyNodes.Where(n => n.Item1.Equals(node.Text)).Select(p => p.Item2).ToArray());
                    Nodes.Add(node);
                }

                m_isCategorised = true;
                RefreshPersistentControls();

                Refresh();
            }
        }

        private void SaveCategories()
        {
            // Replaces any earlier snapshot; only the layout at the moment of alphabetizing is
            // kept.
            m_categoryNodes.Clear();
            m_propertyNodes.Clear();

            foreach (TreeNode root in Nodes)
            {
                m_categoryNodes.Add(root);

                foreach (TreeNode child in root.Nodes)
                    m_propertyNodes.Add(new Tuple<string, TreeNode>(root.Text, child));
            }
        }

        private void ClearNodes()
        {
            // Children are cleared before the top level, so in either layout every node is
            // detached from its parent and can be re-added.
            foreach (TreeNode root in Nodes)
                root.Nodes.Clear();

            Nodes.Clear();
        }

        protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
        {
            base.OnNodeMouseClick(e);

            //Get the clicked node
            if (m_currentNode != null)
                HideAndDeselectNodeControl();

            // Selection is set from the click position before a control is shown, so the selection
            // and the shown control refer to the same row.
            SelectedNode = GetNodeAt(e.X, e.Y);

            PropertyConfigurationTreeNode clickedNode = e.Node as PropertyConfigurationTreeNode;
            if (clickedNode != null)
            {
                // A single click opens only combo boxes and colour pickers; other controls open on
                // double click, Enter or the Edit menu item.
                if (clickedNode.Control is ExplorerBarComboBox || clickedNode.Control is ColorPicker)
                    ShowAndSelectNodeControl(clickedNode);
            }

            if (e.Button == MouseButtons.Right && SelectedNode != null)
                ShowContextMenu(SelectedNode, e.Location);
        }

        protected override void OnNodeMouseDoubleClick(TreeNodeMouseClickEventArgs e)
        {
            if (m_currentNode != null)
                HideAndDeselectNodeControl();

            PropertyConfigurationTreeNode clickedNode = e.Node as PropertyConfigurationTreeNode;
            if (clickedNode != null)
            {
                // A double click opens any property node's control and then drops down a combo box
                // or expands a colour picker.
                ShowAndSelectNodeControl(clickedNode);
                ExpandControl(m_currentNode.Control);
            }

            base.OnNodeMouseDoubleClick(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            //Show and focus control for selected nodes.
            if (m_currentNode != SelectedNode)
            {
                // Runs when keyboard navigation has moved the selection away from the edited node:
                // it closes that control and opens the new row's control if it is a combo box or
                // colour picker.
                HideAndDeselectNodeControl();
                
                PropertyConfigurationTreeNode selectedNode = SelectedNode as PropertyConfigurationTreeNode;
                if (selectedNode != null)
                {
                    if (selectedNode.Control is ExplorerBarComboBox || selectedNode.Control is ColorPicker)
                        ShowAndSelectNodeControl(selectedNode);
                }

                base.OnKeyUp(e);
            }
        }

        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            //Key event doesn't fire if IsInputKey = false
            if (e.KeyCode == Keys.F10)
                e.IsInputKey = true;

            //For other Key events, if IsInputKey = false then fire key event normally.
            //Otherwise, OnKeyDown will handle the Key event.
            if (e.IsInputKey == false)
                base.OnPreviewKeyDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Enter opens and expands the selected row's control, or only expands it if one is
            // already shown; Shift+F10 opens the context menu just below the row, 15 pixels in
            // from its left edge.
            TreeNode selectedNode = SelectedNode;

            if (selectedNode != null)
            {
                if (e.KeyCode == Keys.Enter)
                {
                    if (!m_isControlVisible)
                    {
                        HideAndDeselectNodeControl();

                        PropertyConfigurationTreeNode currentNode = selectedNode as PropertyConfigurationTreeNode;
                        if (currentNode != null)
                        {
                            ShowAndSelectNodeControl(currentNode);
                            ExpandControl(m_currentNode.Control);
                        }
                    }
                    else
                        ExpandControl(m_currentNode.Control);
                }
                else if (e.Shift && e.KeyCode == Keys.F10)
                {
                    e.Handled = true;

                    Point position = new Point(selectedNode.Bounds.Left + 15, selectedNode.Bounds.Bottom);

                    ShowContextMenu(selectedNode, position);
                }
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Only ColorPicker controls need hiding here, since they stay shown while their row is
        /// visible.
        /// </summary>
        private void PropertyConfigurationTree_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            //Hide all the controls in child nodes, before the nodes are removed
            HidePersistentControls(e.Node.Nodes);
        }
        
        /// <summary>
        /// Removes the hosted ColorPicker of each node in the collection; other controls are left
        /// untouched.
        /// </summary>
        private void HidePersistentControls(TreeNodeCollection nodes)
        {
            foreach (TreeNode childNode in nodes)
            {
                PropertyConfigurationTreeNode childPropNode = childNode as PropertyConfigurationTreeNode;
                if (childPropNode != null && childPropNode.Control is ColorPicker)
                    HideNodeControl(childPropNode.Control);
            }
        }

        private void PropertyConfigurationTree_AfterExpand(object sender, TreeViewEventArgs e)
        {
            //(Re)show all the controls in child nodes, after they've been expanded and made visible
            ShowPersistentControls(e.Node.Nodes);
        }

        /// <summary>
        /// Places and shows the ColorPicker of each node in the collection at the node's current
        /// bounds.
        /// </summary>
        private void ShowPersistentControls(TreeNodeCollection nodes)
        {
            foreach (TreeNode childNode in nodes)
            {
                PropertyConfigurationTreeNode childPropNode = childNode as PropertyConfigurationTreeNode;
                if (childPropNode != null && childPropNode.Control is ColorPicker)
                    ShowNodeControl(childPropNode);
            }
        }

        #region Redraw Methods
        /// <summary>
        /// Hides and then re-shows every persistent control, so each one is placed again from its
        /// node's current bounds and the current client width. In categorised mode the property
        /// nodes are the children of each category; in alphabetical mode they are the top-level
        /// nodes.
        /// </summary>
        private void RefreshPersistentControls()
        {
            if (m_isCategorised == true)
            {
                foreach (TreeNode rootNode in Nodes)
                    HidePersistentControls(rootNode.Nodes);

                foreach (TreeNode rootNode in Nodes)
                    ShowPersistentControls(rootNode.Nodes);
            }
            else
            {
                HidePersistentControls(Nodes);
                ShowPersistentControls(Nodes);
            }
        }
        #endregion Redraw Methods

        #region Node Control Event Handlers
        /// <summary>
        /// Attached only to non-ColorPicker controls, so a transient control closes when focus
        /// leaves it.
        /// </summary>
        private void m_currentNode_Control_Leave(object sender, EventArgs e)
        {
            HideAndDeselectNodeControl();
        }

        private void m_currentNode_Control_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter inside an open control closes it and returns the tree to navigation.
            if (e.KeyCode == Keys.Enter && m_isControlVisible)
                HideAndDeselectNodeControl();
        }
        #endregion Node Control Event Handlers

        #region ContextMenu Methods
        /// <summary>
        /// The check marks are updated after the layout changes, so they always match
        /// m_isCategorised.
        /// </summary>
        private void m_alphabeticMenuItem_Clicked(object sender, EventArgs e)
        {
            AlphabetizeNodes();
            m_alphabeticMenuItem.Checked = true;
            m_catagorizedMenuItem.Checked = false;
        }

        private void m_catagorizedMenuItem_Clicked(object sender, EventArgs e)
        {
            CategorizeNodes();
            m_alphabeticMenuItem.Checked = false;
            m_catagorizedMenuItem.Checked = true;
        }

        private void m_editMenuItem_Clicked(object sender, EventArgs e)
        {
            // The Edit item is hidden for category headers in categorised mode, so the selected
            // node is a property node here.
            PropertyConfigurationTreeNode node = (PropertyConfigurationTreeNode)SelectedNode;
            ShowAndSelectNodeControl(node);

            node.Control.Focus();
        }

        #endregion ContextMenu Methods

        #region Display Node Control Methods
        /// <summary>
        /// AutoSize is switched off so the control keeps the row's height; it covers the property
        /// column from x = 100 to the client's right edge, and is added as a child only once.
        /// </summary>
        private void ShowNodeControl(PropertyConfigurationTreeNode configNode)
        {
            Control nodeControl = configNode.Control;
            nodeControl.AutoSize = false;
            nodeControl.SetBounds(s_textWidth, configNode.Bounds.Y, this.ClientRectangle.Width - s_textWidth, configNode.Bounds.Height);

            //Draw
            if (!this.Controls.Contains(nodeControl))
                this.Controls.Add(nodeControl);
            
            nodeControl.Show();
        }

        /// <summary>
        /// Records the node as current and wires the close handlers before showing the control. A
        /// disabled control still becomes current but is not shown, and m_isControlVisible stays
        /// false.
        /// </summary>
        private void ShowAndSelectNodeControl(PropertyConfigurationTreeNode configNode)
        {
            m_currentNode = configNode;
            Control nodeControl = configNode.Control;

            if (!(m_currentNode.Control is ColorPicker))
            {
                m_currentNode.Control.Leave += m_currentNode_Control_Leave;
                m_currentNode.Control.KeyDown += m_currentNode_Control_KeyDown;
            }

            if (configNode.Control.Enabled == true)
            {
                
                ShowNodeControl(configNode);
                
                nodeControl.Select();

                //Select all remaining text
                TextBox tBox = nodeControl as TextBox;
                // A text box gets all of its text selected, so typing replaces the value.
                if (tBox != null)
                    tBox.SelectAll();

                m_isControlVisible = true;
            }
        }
        
        private void HideNodeControl(Control control)
        {
            control.Hide();

            if (this.Controls.Contains(control))
                this.Controls.Remove(control);
        }

        /// <summary>
        /// Detaches the close handlers and hides the control, except for a ColorPicker, which stays
        /// shown as a persistent control; in every case the current node is forgotten.
        /// </summary>
        private void HideAndDeselectNodeControl()
        {
            if (m_currentNode != null)
            {
                if (!(m_currentNode.Control is ColorPicker))
                {
                    m_currentNode.Control.Leave -= m_currentNode_Control_Leave;
                    m_currentNode.Control.KeyDown -= m_currentNode_Control_KeyDown;

                    HideNodeControl(m_currentNode.Control);
                }

                m_currentNode = null;
                m_isControlVisible = false;
            }
        }

        /// <summary>
        /// Reads the control from m_currentNode, so a current node must be set: a combo box is
        /// dropped down, a colour picker is expanded, and any other control is left as it is.
        /// </summary>
        private void ExpandControl(Control control)
        {
            ExplorerBarComboBox nodeCombo = m_currentNode.Control as ExplorerBarComboBox;
            if (nodeCombo != null)
            {
                nodeCombo.IsDroppedDown = true;
                return;
            }

            ColorPicker colPicker = m_currentNode.Control as ColorPicker;
            if (colPicker != null)
                colPicker.Expanded = true;
        }
        #endregion Display Node Control Methods

        #region ContextMenu Methods
        private void ShowContextMenu(TreeNode selectedNode, Point position)
        {
            // Category headers in categorised mode have nothing to edit, so the separator and Edit
            // item are hidden for them.
            if (m_isCategorised && selectedNode.Level == 0)
            {
                m_subMenuSeperatorToolStripItem.Visible = false;
                m_editMenuItem.Visible = false;
            }
            else
            {
                m_subMenuSeperatorToolStripItem.Visible = true;
                m_editMenuItem.Visible = true;
            }

            m_contextMenu.Show(this, position);
        }
        #endregion
    }
}
