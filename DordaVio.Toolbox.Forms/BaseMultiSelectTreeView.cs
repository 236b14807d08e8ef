/*
 * Turns a tree view into a multi-select tree with Ctrl, Shift and keyboard selection, tracked in
 * m_selectedNodes and shown by recolouring nodes instead of by the native single selection. Mouse
 * clicks go through OnMouseDown, which forces a native select, then OnBeforeSelect, which can
 * cancel it and sets the Shift anchor, then OnAfterSelect, which updates the collection.
 * Ctrl+Up/Down/Space move and toggle a separate hot node, and Return/Delete raise
 * SelectionConfirmed or SelectionCleared. When a shared-state key other than None is given, every
 * change to the collection writes the last selected node's text into a store shared by all
 * instances.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DordaVio;

namespace DordaVio.Toolbox.Forms
{
    /// <summary>
    /// Base control with support for multiselect on a TreeView control
    /// </summary>
    public class BaseMultiSelectTreeView : System.Windows.Forms.TreeView
    {
        #region Fields

        /// <summary>
        /// Static, so one store is shared by every instance of this control; each instance writes
        /// only under its own m_selectionSharedState key.
        /// </summary>
        private static readonly SharedState s_sharedState = new SharedState();

        /// <summary>
        /// Anchor for Shift ranges; it is replaced on every select unless Shift is held and an
        /// anchor already exists.
        /// </summary>
        private TreeNode m_firstNode = null;

        private TreeNode m_lastNode = null;

        /// <summary>
        /// Keyboard cursor moved by Ctrl+Up/Down and toggled into the selection by Ctrl+Space; it
        /// is drawn by invalidating its row, not by selecting it.
        /// </summary>
        private TreeNode m_hotNode = null;

        /// <summary>
        /// The unqualified TreeNodeCollection here is a type exposing Cleared, Inserted and Removed
        /// events, not the WinForms node collection used by SelectNodes.
        /// </summary>
        private TreeNodeCollection m_selectedNodes;

        private readonly StandardSharedState m_selectionSharedState;

        #endregion

        #region Properties

        /// <summary>
        /// Set by OnMouseDown before the native select runs, so OnAfterSelect can ignore
        /// expand/collapse clicks on root nodes.
        /// </summary>
        public bool IsPlusMinusButtonClicked { get; set; }

        #endregion

        /// <summary>
        /// Initializes a new BaseMultiSelectTreeView control.
        /// </summary>
        public BaseMultiSelectTreeView(StandardSharedState selectionSharedState)
        {
            // Sorts siblings by Text using string.CompareTo, which is culture-sensitive.
            this.TreeViewNodeSorter = new NodeSorter();
            this.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ItemHeight = 19;
            this.Font = SystemFonts.MenuFont;
            // Stored before SelectedNodes is assigned below, because that setter checks it to
            // decide whether to subscribe to the collection events.
            m_selectionSharedState = selectionSharedState;
            this.SetStyle(System.Windows.Forms.ControlStyles.AllPaintingInWmPaint | System.Windows.Forms.ControlStyles.OptimizedDoubleBuffer, true);
            this.SelectedNodes = new TreeNodeCollection();
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribes under the same condition the SelectedNodes setter used when it
            // subscribed.
            if (disposing && m_selectionSharedState != StandardSharedState.None)
            {
                m_selectedNodes.Cleared -= m_selectedNodes_Cleared;
                m_selectedNodes.Inserted -= m_selectedNodes_Inserted;
                m_selectedNodes.Removed -= m_selectedNodes_Removed;
            }

            base.Dispose(disposing);
        }

        #region Events

        /// <summary>
        /// Occurs when selection is confirmed
        /// </summary>
        [System.ComponentModel.Description("Occurs when selection is confirmed")]
        [System.ComponentModel.Category("Behavior")]
        public event EventHandler SelectionConfirmed;

        /// <summary>
        /// Occurs when selection is cleared
        /// </summary>
        [System.ComponentModel.Description("Occurs when selection is cleared")]
        [System.ComponentModel.Category("Behavior")]
        public event EventHandler SelectionCleared;

        #endregion

        #region Overrides

        protected override void OnHandleCreated(EventArgs e)
        {
            // Turns on the native tree view's double-buffer extended style, passing the flag as
            // both mask and value; it needs the handle, so it can't run in the constructor.
            NativeMethods.SendMessage(this.Handle, NativeMethods.TVM_SETEXTENDEDSTYLE, NativeMethods.TVS_EX_DOUBLEBUFFER, (IntPtr)NativeMethods.TVS_EX_DOUBLEBUFFER);

            base.OnHandleCreated(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left || e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                TreeViewHitTestInfo hti = HitTest(e.Location);
                // Recorded on left and right clicks only, so after other buttons it keeps its
                // previous value.
                IsPlusMinusButtonClicked = hti.Location == TreeViewHitTestLocations.PlusMinus;

                TreeNode selNode = GetNodeAt(e.X, e.Y);

                if (selNode != null)
                {
                    //the code below solves the problem when then user clicks over the same selection

                    //if the new selected node and the selected node are the same we set to null the selected node
                    if (SelectedNode == selNode)
                    {
                        // Clearing first makes the following assignment a real change, so
                        // BeforeSelect and AfterSelect run again and a Ctrl-click on the current
                        // node can toggle it.
                        SelectedNode = null;
                    }

                    //we set the new selected node, so the OnSelect event gets fired.
                    SelectedNode = selNode;
                }
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            TreeNode selNode = GetNodeAt(e.X, e.Y);

            // Only leaf nodes confirm on double-click; on a node with children the double-click is
            // left to the base control.
            if ((selNode != null) && (selNode.Nodes.Count == 0))
            {
                OnSelectionConfirmed(EventArgs.Empty);
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {

            // Ctrl+Up/Down moves the hot node among the children of this first root node only,
            // using the hot or selected node's sibling index.
            TreeNode node = this.Nodes[0];
            Rectangle rect = Rectangle.Empty;
            int selIndex = 0;

            bool bControlPressed = Control.ModifierKeys == Keys.Control ? true : false;

            if (m_hotNode != null)
            {
                selIndex = m_hotNode.Index;
                rect = m_hotNode.Bounds;
                // Inflate grows both sides, so the rect reaches at least the right edge: Left 40
                // in a 300-wide client grows by 260, giving left -220 and a right edge past 300.
                rect.Inflate(ClientRectangle.Width - rect.Left, 0); //the text highlight rect
                // Releasing without Ctrl drops the hot node and repaints its old row so the cursor
                // disappears.
                if (!bControlPressed)
                {
                    this.Invalidate(rect, false);
                    m_hotNode = null;
                }
            }
            else if (SelectedNode != null)
            {
                selIndex = SelectedNode.Index;
            }


            switch (e.KeyCode)
            {
                #region Key Up

                case Keys.Up:
                    if (bControlPressed)
                    {
                        if (selIndex - 1 >= 0)
                        {
                            // Example: hot index 2 with Ctrl+Up makes root child 1 the hot node;
                            // at index 0 nothing moves but the key is still handled.
                            this.m_hotNode = node.Nodes[selIndex - 1];
                        }
                        e.Handled = true;
                    }
                    break;

                #endregion

                #region Key Down

                case Keys.Down:
                    if (bControlPressed)
                    {
                        if (selIndex + 1 < node.Nodes.Count)
                        {
                            this.m_hotNode = node.Nodes[selIndex + 1];
                        }
                        e.Handled = true;
                    }
                    break;

                #endregion

                case Keys.Space:
                    if (bControlPressed && this.m_hotNode != null)
                    {
                        if (!m_selectedNodes.Contains(m_hotNode))
                        {
                            m_selectedNodes.Add(m_hotNode);
                        }
                        else
                        {
                            // Colours are reset while the node is still in the collection,
                            // otherwise the removed node would keep its highlight.
                            SetDefaultColorsOnSelectedNodes();
                            m_selectedNodes.Remove(m_hotNode);
                        }

                        SetHighlightColorsOnSelectedNodes();
                    }
                    break;
            }


            // KeyData includes modifiers, so these cases match only Return or Delete pressed with
            // no modifier.
            switch (e.KeyData)
            {

                #region Return

                case Keys.Return:
                    if (m_selectedNodes.Count > 0)
                    {
                        // A selection of only the first root node is replaced by all its
                        // descendants before confirming, matching ConfirmSelectedNodes.
                        if (m_selectedNodes.Count == 1 && m_selectedNodes[0] == this.Nodes[0]) //deselect root node if it's the only one selected.
                        {
                            this.m_selectedNodes.Clear();
                            SelectNodes(this.Nodes[0].Nodes);
                        }
                        OnSelectionConfirmed(EventArgs.Empty); //raise SelectionConfirmed event
                    }
                    e.Handled = true;
                    break;

                #endregion Return

                #region Delete

                case Keys.Delete:
                    if (m_selectedNodes.Count > 0)
                    {
                        if (m_selectedNodes.Count == 1 && m_selectedNodes[0] == this.Nodes[0]) //deselect root node if it's the only one selected.
                        {
                            this.m_selectedNodes.Clear();
                            SelectNodes(this.Nodes[0].Nodes);
                        }
                        // Only raises the event; the collection itself is not emptied here, which
                        // is left to handlers of SelectionCleared.
                        OnSelectionCleared(EventArgs.Empty); // raise SelectionCleared event
                    }
                    e.Handled = true;
                    break;

                    #endregion Delete
            }

            if (m_hotNode != null)
            {
                m_hotNode.EnsureVisible();

                // rect still holds the previous hot node's row, or Rectangle.Empty when there was
                // none, so the old and new rows are both repainted.
                this.Invalidate(rect, false);
                rect = m_hotNode.Bounds;
                rect.Inflate(ClientRectangle.Width - rect.Left, 0); //the text highlight rect
                this.Invalidate(rect, false);
            }

            base.OnKeyUp(e);
        }

        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            this.BeginUpdate();

            base.OnBeforeSelect(e);

            // https://stackoverflow.com/questions/11246907/how-to-check-if-control-key-is-pressed/11248847#11248847
            bool bControl = Control.ModifierKeys.HasFlag(Keys.Control);
            // HasFlag is used here, so Ctrl+Shift counts as both, unlike the exact comparisons in
            // OnAfterSelect.
            bool bShift = Control.ModifierKeys.HasFlag(Keys.Shift);
            bool bRightClick = Control.MouseButtons.HasFlag(MouseButtons.Right);

            bool bContains = m_selectedNodes.Contains(e.Node);

            if (bControl && bContains) //it's already selected, so remove it from the list of selected nodes
            {
                SetDefaultColorsOnSelectedNodes();
                m_selectedNodes.Remove(e.Node);
                SetHighlightColorsOnSelectedNodes();
                // Cancelling keeps the native selection where it was, so the toggled-off node does
                // not become the current node.
                e.Cancel = true;
            }
            else
            {
                // The anchor is kept only while Shift extends an existing range; any other select
                // starts a new range here.
                if (!bShift || m_firstNode == null)
                {
                    m_firstNode = e.Node;
                }

                m_lastNode = e.Node;
                if (bRightClick && bContains)
                {
                    SetHighlightColorsOnSelectedNodes();
                    // Right-clicking a node that is already selected keeps the whole
                    // multi-selection, for example for a context menu.
                    e.Cancel = true;
                }
            }

            this.EndUpdate();
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            this.BeginUpdate();

            base.OnAfterSelect(e);

            // Exact comparison: with both Ctrl and Shift held neither branch runs and the plain
            // single-select branch replaces the selection.
            bool bControl = Control.ModifierKeys == Keys.Control;
            bool bShift = Control.ModifierKeys == Keys.Shift;

            // Skips only when a root node is selected through its plus/minus button, so expanding
            // a root does not change the selection.
            if ((e.Node.Parent != null) || (!IsPlusMinusButtonClicked)) //not the root node (Workspace)
            {
                if (bControl)
                {
                    if (!m_selectedNodes.Contains(e.Node))
                    {
                        m_selectedNodes.Add(e.Node);
                    }
                    else
                    {
                        SetDefaultColorsOnSelectedNodes();
                        m_selectedNodes.Remove(e.Node);
                    }

                    SetHighlightColorsOnSelectedNodes();
                }
                else if (bShift) //the user is selecting a sequence of nodes...
                {
                    TreeNode parent;
                    TreeNode child;
                    TreeNode first = m_firstNode;
                    TreeNode last = e.Node;

                    // True when the anchor is the clicked node itself or one of its ancestors.
                    bool bNodeFoundOnFirstParent = CheckIfParent(parent = first, child = last);

                    if (!bNodeFoundOnFirstParent)
                    {
                        // If instead the clicked node is above the anchor, the two are swapped so
                        // first is always the ancestor.
                        bNodeFoundOnFirstParent = CheckIfParent(parent = last, child = first);
                        if (bNodeFoundOnFirstParent)
                        {
                            // override solves (-) clicking on a parent
                            TreeNode tmp = first;
                            first = last;
                            last = tmp;
                        }
                    }

                    if (bNodeFoundOnFirstParent) //select all parent becomes child
                    {
                        // Walks from the deeper node up to and including first, adding every
                        // non-root node on the path: anchor A and clicked A/B/C add C, B, then A
                        // if A has a parent.
                        for (TreeNode currnode = last; currnode != first.Parent; currnode = currnode.Parent)
                        {
                            if (currnode.Parent != null && !m_selectedNodes.Contains(currnode)) //selectedNodes.Contains(currnode) is necesary to prevent a never-ending iteraton between nodes with ctrl + shift.
                            {
                                m_selectedNodes.Add(currnode);
                            }
                        }
                    }
                    else if ((first.Parent == null && last.Parent == null) || (first.Parent != null && first.Parent.Nodes.Contains(last))) //both nodes have the same parent, so select from first to last index
                    {
                        int firstIndex = first.Index;
                        int lastIndex = last.Index;
                        if (lastIndex < firstIndex)
                        {
                            TreeNode tmp = first;
                            first = last;
                            last = tmp;
                            firstIndex = first.Index;
                            lastIndex = last.Index;
                        }

                        TreeNode selectNode = first;
                        SetDefaultColorsOnSelectedNodes();
                        // A Shift range replaces the previous selection rather than adding to it.
                        m_selectedNodes.Clear();
                        // Example: indices 1 to 3 add siblings 1 and 2 with their whole subtrees,
                        // then the line after the loop adds sibling 3 without its children.
                        for (; firstIndex < lastIndex; firstIndex++)
                        {
                            if (!m_selectedNodes.Contains(selectNode))
                            {
                                m_selectedNodes.Add(selectNode);
                                // fix: seleccion multiple con shift empieza en (0,0) entonces el padre no es tomado en cuenta
                                SelectAllNodesInNode(selectNode);
                                SetHighlightColorsOnSelectedNodes();
                            }
                            selectNode = selectNode.NextNode;
                        }
                        m_selectedNodes.Add(selectNode); //the only node left
                    }
                    else //different parent and not parents.
                    {
                        // Unrelated nodes on different branches: only the two endpoints are added,
                        // keeping any existing selection.
                        if (!m_selectedNodes.Contains(first))
                        {
                            this.m_selectedNodes.Add(first);
                        }
                        if (!m_selectedNodes.Contains(last))
                        {
                            m_selectedNodes.Add(last);
                        }
                    }
                    SetHighlightColorsOnSelectedNodes();
                }
                else
                {
                    if (m_selectedNodes != null && m_selectedNodes.Count > 0)
                    {
                        SetDefaultColorsOnSelectedNodes();
                        m_selectedNodes.Clear();
                    }

                    // A plain click leaves exactly one selected node.
                    m_selectedNodes.Add(e.Node);
                }
            } //not the root node

            this.EndUpdate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            this.BeginUpdate();
            base.OnLostFocus(e);
            // Selected nodes lose their highlight while the control is unfocused; OnGotFocus
            // restores it.
            SetDefaultColorsOnSelectedNodes();
            this.EndUpdate();
        }


        /// <summary>
        /// Empty override skips the base background erase; the control's own double-buffered
        /// painting covers the area.
        /// </summary>
        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs pevent)
        {

        }

        protected override void OnGotFocus(System.EventArgs e)
        {
            this.BeginUpdate();
            base.OnGotFocus(e);
            if (m_selectedNodes.Count == 0)
            {
                // Focusing an empty selection selects the first root node, which Return and Delete
                // later expand into its descendants.
                SelectedNodes.Add(this.Nodes[0]);
            }
            SetHighlightColorsOnSelectedNodes();
            this.EndUpdate();
        }

        #endregion

        class NodeSorter : IComparer
        {
            public int Compare(object left, object right)
            {
                TreeNode nodeLeft = (TreeNode)left;
                TreeNode nodeRight = (TreeNode)right;
                return nodeLeft.Text.CompareTo(nodeRight.Text);
            }
        }

        [System.ComponentModel.Browsable(false)]
        public TreeNode LastSelectedNode
        {
            get { return m_lastNode; }
            protected set { m_lastNode = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public TreeNode FirstSelectedNode
        {
            get { return m_firstNode; }
            protected set { m_firstNode = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public TreeNode HotNode
        {
            get { return m_hotNode; }
            protected set { m_hotNode = value; }
        }

        [System.ComponentModel.Category("Selection")]
        [System.ComponentModel.Description("Gets or sets the selected nodes")]
        public TreeNodeCollection SelectedNodes
        {
            get { return m_selectedNodes; }
            set
            {
                // https://stackoverflow.com/questions/352198/intellisense-says-value-is-a-keyword-in-c-sharp
                if (value == null)
                {
                    // A null collection is rejected before the old one is touched, so the current
                    // selection is left intact.
                    throw new ArgumentNullException(nameof(value));
                }

                this.BeginUpdate();
                if (m_selectedNodes != null)
                {
                    SetDefaultColorsOnSelectedNodes();
                    if (m_selectionSharedState != StandardSharedState.None)
                    {
                        m_selectedNodes.Cleared -= m_selectedNodes_Cleared;
                        m_selectedNodes.Inserted -= m_selectedNodes_Inserted;
                        m_selectedNodes.Removed -= m_selectedNodes_Removed;
                    }
                    // The old collection is emptied after its handlers are removed, so that Clear
                    // does not update the shared state.
                    m_selectedNodes.Clear();
                }

                m_selectedNodes = value;

                // Nodes already in the new collection are highlighted immediately.
                SetHighlightColorsOnSelectedNodes();

                if (m_selectionSharedState != StandardSharedState.None)
                {
                    m_selectedNodes.Cleared += m_selectedNodes_Cleared;
                    m_selectedNodes.Inserted += m_selectedNodes_Inserted;
                    m_selectedNodes.Removed += m_selectedNodes_Removed;
                }
                this.EndUpdate();
            }
        }

        #region Common methods

        /// <summary>
        /// Returns true when both are the same node or parentNode is an ancestor of childNode; it
        /// climbs Parent links until it finds parentNode or passes the root.
        /// </summary>
        private bool CheckIfParent(TreeNode parentNode, TreeNode childNode)
        {
            TreeNode currnode = childNode;
            bool bFound = false;
            if (parentNode == childNode)
            {
                bFound = true;
            }
            else
            {
                while (!bFound && currnode != null)
                {
                    currnode = currnode.Parent;
                    bFound = currnode == parentNode;
                }
            }


            return bFound;
        }

        private void SetHighlightColorsOnSelectedNodes()
        {
            if (m_selectedNodes.Count > 0)
            {
                this.BeginUpdate();
                foreach (TreeNode n in m_selectedNodes)
                {
                    n.BackColor = SystemColors.Highlight;
                    n.ForeColor = SystemColors.HighlightText;
                }
                this.EndUpdate();
            }
        }

        private void SetDefaultColorsOnSelectedNodes()
        {
            if (m_selectedNodes.Count > 0)
            {
                this.BeginUpdate();
                // The control's own colours are used as the defaults, not any colours the nodes
                // had before being selected.
                Color backColor = this.BackColor;
                Color foreColor = this.ForeColor;

                foreach (TreeNode n in m_selectedNodes)
                {
                    n.BackColor = backColor;
                    n.ForeColor = foreColor;
                }
                this.EndUpdate();
            }
        }

        /// <summary>
        /// Adds every node in the given collection and its whole subtree to the selection, then
        /// highlights them all in one update.
        /// </summary>
        private void SelectNodes(System.Windows.Forms.TreeNodeCollection nodes)
        {
            this.BeginUpdate();
            foreach (TreeNode node in nodes)
            {
                m_selectedNodes.Add(node);
                if (node.Nodes.Count > 0)
                {
                    SelectAllNodesInNode(node);
                }
            }
            this.SetHighlightColorsOnSelectedNodes();
            this.EndUpdate();
        }

        /// <summary>
        /// Adds the subtree depth-first, each child before its descendants, with no duplicate
        /// check, so nodes already selected can be added again.
        /// </summary>
        private void SelectAllNodesInNode(TreeNode parentNode)
        {
            System.Windows.Forms.TreeNodeCollection nodes = parentNode.Nodes;
            foreach (TreeNode node in nodes)
            {
                this.m_selectedNodes.Add(node);
                if (nodes.Count > 0)
                {
                    SelectAllNodesInNode(node);
                }
            }
        }

        /// <summary>
        /// Same behaviour as plain Return, for callers such as derived controls.
        /// </summary>
        protected void ConfirmSelectedNodes()
        {
            if (m_selectedNodes.Count > 0)
            {
                if (m_selectedNodes.Count == 1 && m_selectedNodes[0] == this.Nodes[0]) //deselect root node if it's the only one selected.
                {
                    this.m_selectedNodes.Clear();
                    SelectNodes(this.Nodes[0].Nodes);
                }

                OnSelectionConfirmed(EventArgs.Empty); //raise SelectionConfirmed event
            }
        }

        /// <summary>
        /// Same behaviour as plain Delete: raises SelectionCleared without emptying the collection.
        /// </summary>
        protected void ClearSelectedNodes()
        {
            if (m_selectedNodes.Count > 0)
            {
                if (m_selectedNodes.Count == 1 && m_selectedNodes[0] == this.Nodes[0]) //deselect root node if it's the only one selected.
                {
                    this.m_selectedNodes.Clear();
                    SelectNodes(this.Nodes[0].Nodes);
                }

                OnSelectionCleared(EventArgs.Empty); // raise SelectionCleared event
            }
        }

        private void m_selectedNodes_Cleared(object sender, EventArgs e)
        {
            UpdateSharedState();
        }

        private void m_selectedNodes_Inserted(object sender, CollectionWithEventItemEventArgs<TreeNode> e)
        {
            UpdateSharedState();
        }

        private void m_selectedNodes_Removed(object sender, CollectionWithEventItemEventArgs<TreeNode> e)
        {
            UpdateSharedState();
        }

        private void UpdateSharedState()
        {
            // Uses the most recently added node in collection order; an empty collection stores an
            // empty string.
            string text = m_selectedNodes.LastOrDefault()?.Text ?? string.Empty;
            s_sharedState[m_selectionSharedState] = text;
        }

        /// <summary>
        /// Raises the SelectionConfirmed event.
        /// </summary>
        /// <param name="e">Empty</param>
        protected virtual void OnSelectionConfirmed(EventArgs e)
        {
            SelectionConfirmed?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the SelectionCleared event.
        /// </summary>
        /// <param name="e">Empty</param>
        protected virtual void OnSelectionCleared(EventArgs e)
        {
            SelectionCleared?.Invoke(this, e);
        }

        #endregion
    }
}
