/*
 * Shows configured display properties as a single-root tree and sends context menu commands
 * (revert, remove, remove unused) to the property data cache, naming each item by its node text.
 * The constructor builds the root captions and menus for either global or per-display mode. It
 * also hooks node insert, remove and clear and filter changes. Those events, plus the cache's
 * ControlChanged event, all lead to RefreshRootNodeTitle, which picks the caption from the child
 * count and filter state. FilterControl and DataCache are each set once. DataCache must be set
 * before the root can be empty and unfiltered during a refresh, because that path reads the cache.
 */
namespace DordaVio.Toolbox.Displays
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;

    using DordaVio.Toolbox.Displays.Properties;
    using DordaVio.Toolbox.Forms;

    /// <summary>
    ///     Represents a tree structured interface for managing a set of configured
    ///     <see cref="IDataDisplayProperty{TKey}" />s
    /// </summary>
    /// <typeparam name="TKey">the type of key values in the tree</typeparam>
    public class ItemsConfigurationTree<TKey> : BaseConfigurationPageTree
        where TKey : IComparable<TKey>, IEquatable<TKey>
    {
        /// <summary>
        /// Once set, the filter is enabled only while the tree has focus and gets a chance at key
        /// presses that are not the Shift+F10 menu shortcut.
        /// </summary>
        private Filter m_filterControl;
        /// <summary>
        /// Every menu command, every enable check and the empty-root caption go through this cache,
        /// keyed by node text.
        /// </summary>
        private PropertyDataCache<TKey> m_dataCache;
        /// <summary>
        /// True gives separate root and item menus and "all"/"none" captions; false gives one
        /// revert menu for every node and display-specific captions.
        /// </summary>
        private readonly bool m_isGlobal;

        /// <summary>
        /// Global mode: the root menu removes every child, and the item menu reverts or removes the
        /// selection.
        /// </summary>
        private readonly ColorSchemeContextMenuStrip m_globalRootNodeContextMenu;
        private readonly ToolStripMenuItem m_removeUnusedPropsMenuItem;
        private readonly ColorSchemeContextMenuStrip m_globalItemsContextMenu;
        private readonly ToolStripMenuItem m_revertToDefaultsMenuItem;
        private readonly ToolStripMenuItem m_removeMenuItem;

        /// <summary>
        /// Per-display mode uses this one menu whatever node was clicked, root included.
        /// </summary>
        private readonly ColorSchemeContextMenuStrip m_displayContextMenu;
        private readonly ToolStripMenuItem m_revertMenuItem;

        /// <summary>
        /// RefreshRootNodeTitle chooses among these; RootNodeEmptyDisplayText is only assigned in
        /// per-display mode.
        /// </summary>
        private readonly string RootNodeAvailableText;
        private readonly string RootNodeEmptyText;
        private readonly string RootNodeEmptyDisplayText;
        private readonly string RootNodeFilteredNotEmptyText;
        private readonly string RootNodeFilteredEmptyText;

        /// <summary>
        /// itemTypePlural is formatted into every caption; the base receives the "none" text
        /// formatted with it.
        /// </summary>
        public ItemsConfigurationTree(string itemTypePlural, StandardSharedState selectionSharedState, bool isGlobal)
            : base(string.Format(CultureInfo.CurrentCulture, Resources.NoX, itemTypePlural), selectionSharedState)
        {
            this.m_isGlobal = isGlobal;

            // Global mode has two unfiltered captions; per-display mode has three, splitting the
            // empty case by whether the cache is for a control type.
            if (this.m_isGlobal)
            {
                this.RootNodeAvailableText = string.Format(CultureInfo.CurrentCulture, Resources.AllX, itemTypePlural);
                this.RootNodeEmptyText = string.Format(CultureInfo.CurrentCulture, Resources.NoX, itemTypePlural);
            }
            else
            {
                this.RootNodeAvailableText = string.Format(CultureInfo.CurrentCulture, Resources.DisplayedX, itemTypePlural);
                this.RootNodeEmptyText = Resources.NoDisplay;
                this.RootNodeEmptyDisplayText = string.Format(CultureInfo.CurrentCulture, Resources.NoDisplayedX, itemTypePlural);
            }

            // The filtered captions are the same in both modes.
            this.RootNodeFilteredNotEmptyText = string.Format(CultureInfo.CurrentCulture, Resources.MatchingX, itemTypePlural);
            this.RootNodeFilteredEmptyText = string.Format(CultureInfo.CurrentCulture, Resources.NoMatchingX, itemTypePlural);

            this.m_removeUnusedPropsMenuItem = new ToolStripMenuItem("&Remove Unused Properties", null, this.m_removedUnusedPropsMenuItem_Clicked);
            this.m_globalRootNodeContextMenu = new ColorSchemeContextMenuStrip(new ToolStripItem[] { this.m_removeUnusedPropsMenuItem });

            this.m_revertToDefaultsMenuItem = new ToolStripMenuItem("&Revert to Defaults", null, this.m_revertToDefaultsMenuItem_Clicked);
            this.m_removeMenuItem = new ToolStripMenuItem("Remo&ve", null, this.m_removeMenuItem_Clicked);
            this.m_globalItemsContextMenu = new ColorSchemeContextMenuStrip(new ToolStripItem[] { this.m_revertToDefaultsMenuItem, this.m_removeMenuItem });

            this.m_revertMenuItem = new ToolStripMenuItem("&Revert", null, this.m_revertMenuItem_Clicked);
            this.m_displayContextMenu = new ColorSchemeContextMenuStrip(new ToolStripItem[] { this.m_revertMenuItem });

            // Any change to the node collection or the filter recomputes the root caption, so it
            // always matches the current child count.
            this.TreeNodes.Inserted += this.TreeNodes_Inserted;
            this.TreeNodes.Removed += this.TreeNodes_Removed;
            this.TreeNodes.Cleared += this.TreeNodes_Cleared;
            this.FilterChanged += this.ItemsConfigurationTree_FilterChanged;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.ContextMenuStrip != null)
                {
                    this.ContextMenuStrip.Dispose();
                    this.ContextMenuStrip = null;
                }

                // Removes the handlers added in the constructor and in the DataCache setter, so
                // the node collection and the cache stop calling into this tree.
                if (this.TreeNodes != null)
                {
                    this.TreeNodes.Inserted -= this.TreeNodes_Inserted;
                    this.TreeNodes.Removed -= this.TreeNodes_Removed;
                    this.TreeNodes.Cleared -= this.TreeNodes_Cleared;
                }
                if (this.m_dataCache != null)
                    this.m_dataCache.ControlChanged -= this.m_dataCache_ControlChanged;
            }

            base.Dispose(disposing);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Filter FilterControl
        {
            get
            {
                return this.m_filterControl;
            }
            set
            {
                // Once a non-null filter has been assigned, any later assignment throws.
                if (this.m_filterControl != null)
                    throw new InvalidOperationException("Filter control is already set");

                this.m_filterControl = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PropertyDataCache<TKey> DataCache
        {
            get
            {
                return this.m_dataCache;
            }
            set
            {
                // One-shot like FilterControl; the value must be non-null because the setter
                // subscribes to it immediately.
                if (this.m_dataCache != null)
                    throw new InvalidOperationException("Data cache is already set");

                this.m_dataCache = value;
                this.m_dataCache.ControlChanged += this.m_dataCache_ControlChanged;
                // Refreshes at once, since an empty unfiltered root's caption depends on the
                // cache's control type.
                this.RefreshRootNodeTitle();
            }
        }

        private void m_dataCache_ControlChanged(object sender, EventArgs e)
        {
            this.RefreshRootNodeTitle();
        }

        protected override void DrawHeaderNodeIcon(TreeNode node, Graphics g, Rectangle iconRectangle)
        {
            if (node.Nodes.Count == 0)
                this.DrawNoDataIcon(g, iconRectangle);
            else
                DrawAllItemsIcon(g, iconRectangle);
        }

        protected override void DrawChildNodeIconAndString(TreeNode node, Graphics g, Rectangle iconRectangle, Rectangle textRectangle, Font font, Color textColor)
        {
            // Nodes tagged with DataItemInfo are drawn from that info (bitmap icon, overlay,
            // display name); any other node is left to the base drawing.
            var dataItem = node.Tag as DataItemInfo;

            if (dataItem != null)
            {
                var drawOverlay = false;
                IconOverlay overlayType = IconOverlay.Undefined;

                // Only the overridden state produces an overlay. It is drawn after the icon so it
                // sits on top.
                if (dataItem.IsOverridden)
                {
                    overlayType = IconOverlay.Overrridden;
                    drawOverlay = true;
                }

                g.DrawImage(dataItem.BitmapIcon, iconRectangle);

                if (drawOverlay)
                    this.DrawIconOverlay(g, iconRectangle, overlayType);

                TextRenderer.DrawText(g, dataItem.DisplayName, font, textRectangle, textColor, NodeTextFormatFlags);
            }
            else
                base.DrawChildNodeIconAndString(node, g, iconRectangle, textRectangle, font, textColor);
        }

        #region Event Handling
        protected override void OnGotFocus(EventArgs e)
        {
            // The filter's Enabled state follows the tree's focus: turned on here and off in
            // OnLostFocus.
            if (this.m_filterControl != null && !this.m_filterControl.Enabled)
                this.m_filterControl.Enabled = true;

            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            if (this.m_filterControl != null && this.m_filterControl.Enabled)
                this.m_filterControl.Enabled = false;

            base.OnLostFocus(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            // A right-click on empty space, where GetNodeAt returns null, shows no menu.
            if (e.Button == MouseButtons.Right)
            {
                TreeNode clickedNode = this.GetNodeAt(e.X, e.Y);

                if (clickedNode != null)
                    this.ShowContextMenu(clickedNode, new Point(e.X, e.Y));
            }
        }

        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            // Marking F10 as an input key lets OnKeyDown see Shift+F10. The base preview handler
            // is skipped for any key already marked as input.
            if (e.KeyCode == Keys.F10)
                e.IsInputKey = true;

            if (!e.IsInputKey)
                base.OnPreviewKeyDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            TreeNode selectedNode = this.SelectedNode;

            // Shift+F10 opens the menu for the selected node, 15 pixels right of its left edge and
            // at its bottom. Otherwise the filter sees the key first; the assignment stores its
            // result in e.Handled, and only keys it did not consume reach the base handler.
            if (selectedNode != null && e.Shift && e.KeyCode == Keys.F10)
            {
                e.Handled = true;
                this.ShowContextMenu(selectedNode, new Point(selectedNode.Bounds.Left + 15, selectedNode.Bounds.Bottom));
            }
            else if (this.m_filterControl == null || !(e.Handled = this.m_filterControl.ProcessKey(e.KeyCode)))
                base.OnKeyDown(e);
        }

        private void ShowContextMenu(TreeNode selectedNode, Point position)
        {
            // Enabled states are recomputed from the current selection every time a menu opens.
            if (this.m_isGlobal)
            {
                bool isRoot = selectedNode == this.RootNode;
                // For the root this checks all of the root's children; for an item it checks the
                // selection.
                bool removeEnabled = this.IsRemoveEnabled(isRoot);

                if (isRoot)
                {
                    this.m_removeUnusedPropsMenuItem.Enabled = removeEnabled;
                    this.m_globalRootNodeContextMenu.Show(this, position);
                }
                else
                {
                    this.m_revertToDefaultsMenuItem.Enabled = IsRevertEnabled();
                    this.m_removeMenuItem.Enabled = removeEnabled;
                    this.m_globalItemsContextMenu.Show(this, position);
                }
            }
            else
            {
                this.m_revertMenuItem.Enabled = IsRevertEnabled();
                this.m_displayContextMenu.Show(this, position);
            }
        }

        /// <summary>
        /// True only if every selected node is below the root (Level != 0) and the cache can revert
        /// its text; the loop stops at the first failure. With nothing selected the result is true.
        /// </summary>
        private bool IsRevertEnabled()
        {
            bool enabled = true;

            foreach (TreeNode node in this.SelectedNodes)
            {
                enabled = node.Level != 0 && this.m_dataCache.CanRevert(node.Text);

                if (!enabled)
                    break;
            }

            return enabled;
        }

        private bool IsRemoveEnabled(bool isRoot)
        {
            bool enabled = true;

            // The root case requires at least one child, and the cache must allow removing each
            // one. For example, with three children where the second fails CanRemove, the result
            // is false after two checks.
            if (isRoot)
            {
                enabled = this.RootNode.Nodes.Count != 0;

                if (enabled)
                {
                    foreach (TreeNode node in this.RootNode.Nodes)
                    {
                        enabled = this.m_dataCache.CanRemove(node.Text);

                        if (!enabled)
                            break;
                    }
                }
            }
            else
            {
                // Otherwise an empty selection disables remove, and every selected node must pass
                // CanRemove.
                enabled = this.SelectedNodes.Count != 0;

                if (enabled)
                {
                    foreach (TreeNode node in this.SelectedNodes)
                    {
                        enabled = this.m_dataCache.CanRemove(node.Text);

                        if (!enabled)
                            break;
                    }
                }
            }

            return enabled;
        }

        private void ItemsConfigurationTree_FilterChanged(object sender, EventArgs e)
        {
            this.RefreshRootNodeTitle();
        }

        private void TreeNodes_Inserted(object sender, CollectionWithEventItemEventArgs<TreeNode> e)
        {
            this.RefreshRootNodeTitle();
        }

        private void TreeNodes_Removed(object sender, CollectionWithEventItemEventArgs<TreeNode> e)
        {
            this.RefreshRootNodeTitle();
        }

        private void TreeNodes_Cleared(object sender, EventArgs e)
        {
            this.RefreshRootNodeTitle();
        }

        /// <summary>
        /// Filtered: matching or no-matching caption, by child count. Unfiltered with children: the
        /// available caption. Unfiltered and empty: IsDataCacheForControlType true gives
        /// RootNodeEmptyDisplayText, otherwise RootNodeEmptyText. For example, unfiltered, zero
        /// children and a control-type cache give the "no displayed" caption.
        /// </summary>
        private void RefreshRootNodeTitle()
        {
            int count = this.RootNode.Nodes.Count;

            if (this.Filtered)
            {
                if (count > 0)
                    this.RootTitle = this.RootNodeFilteredNotEmptyText;
                else
                    this.RootTitle = this.RootNodeFilteredEmptyText;
            }
            else
            {
                if (count > 0)
                    this.RootTitle = this.RootNodeAvailableText;
                else
                {
                    if (this.m_dataCache.IsDataCacheForControlType)
                        this.RootTitle = this.RootNodeEmptyDisplayText;
                    else
                        this.RootTitle = this.RootNodeEmptyText;
                }
            }
        }

        /// <summary>
        /// Removes every child of the root from the cache, not just the selection. It is reachable
        /// only when IsRemoveEnabled(true) approved each child.
        /// </summary>
        private void m_removedUnusedPropsMenuItem_Clicked(object sender, EventArgs e)
        {
            foreach (TreeNode node in this.RootNode.Nodes)
                this.m_dataCache.Remove(node.Text);
        }

        /// <summary>
        /// Reverts each selected item to its defaults through the cache, by node text.
        /// </summary>
        private void m_revertToDefaultsMenuItem_Clicked(object sender, EventArgs e)
        {
            foreach (TreeNode node in this.SelectedNodes)
                this.m_dataCache.Revert(node.Text);
        }

        /// <summary>
        /// The selection is cleared afterwards so it no longer refers to removed items.
        /// </summary>
        private void m_removeMenuItem_Clicked(object sender, EventArgs e)
        {
            foreach (TreeNode node in this.SelectedNodes)
                this.m_dataCache.Remove(node.Text);

            this.SelectedNodes.Clear();
        }

        /// <summary>
        /// The per-display revert applies to each selected node's text.
        /// </summary>
        private void m_revertMenuItem_Clicked(object sender, EventArgs e)
        {
            foreach (TreeNode node in this.SelectedNodes)
                this.m_dataCache.Revert(node.Text);
        }
        #endregion
    }
}
