/*
 * Shows the current selection as a tree and lets the user reorder it through an ordering tool bar,
 * the brace keys or a Remove context menu. The data cache and the tool bar can each be assigned
 * only once. Assigning them subscribes to their events, so later changes to the cache's ordering,
 * its selected names, the order or the default sort order refresh the tool bar's sort order,
 * can-order flag and move buttons. UpdateMoveButtons and MoveSelectedItems both rebuild the
 * displayed order with GetItems and file it under the s_nullOrdering sentinel. They then map the
 * selected nodes to sorted indices in that list before deciding whether, or how, to move.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DordaVio.Toolbox.Displays.Properties;
using DordaVio.DataAnalysis;
using SortOrder = DordaVio.DataAnalysis.SortOrder;

namespace DordaVio.Toolbox.Displays
{
  /// <summary>
  /// TKey must be comparable so that GetItems can sort the selected names, and equatable so that
  /// list lookups such as IndexOf and Contains can find keys.
  /// </summary>
  public class SelectedItemsTree<TKey> : BaseConfigurationPageTree
    where TKey : IComparable<TKey>, IEquatable<TKey>
  {
    /// <summary>
    /// Set once in the constructor from the item type name. The Inserted handler shows it whenever
    /// the tree holds at least one node.
    /// </summary>
    private readonly string RootNodeNotEmptyText;
    private const string RootNodeEmptyText = "No Selection";
    SelectionDataCache<TKey> m_dataCache;
    OrderingToolBar m_orderingToolBar;
    private readonly ColorSchemeContextMenuStrip m_contextMenu;
    /// <summary>
    /// Tracks the ordering the tree is subscribed to, so that the Ordering setter can unsubscribe
    /// from the old one when the cache reports a new one.
    /// </summary>
    private IOrdering<TKey> m_ordering;
    /// <summary>
    /// Holds the same object as m_ordering when that object also supports a default sort order, and
    /// null otherwise. A null value turns the tool bar's ordering off through UpdateCanOrder.
    /// </summary>
    private IDefaultOrdering m_defaultOrdering;

    public SelectedItemsTree(string itemTypePlural, StandardSharedState selectionSharedState)
      : base(string.Format(CultureInfo.CurrentCulture, Resources.NoX, itemTypePlural), selectionSharedState)
    {
      RootNodeNotEmptyText = string.Format(CultureInfo.CurrentCulture, Resources.SelectedX, itemTypePlural);

      // The menu's only item removes every selected node. It is shown by a right click on a node
      // and by Shift+F10.
      m_contextMenu = new ColorSchemeContextMenuStrip(new ToolStripItem[] { new ToolStripMenuItem("&Remove", null, RemoveToolStripMenuItemClicked) });

      // These handlers keep the root title in step with whether the tree holds any nodes.
      TreeNodes.Inserted += TreeNodes_Inserted;
      TreeNodes.Removed += TreeNodes_Removed;
      TreeNodes.Cleared += TreeNodes_Cleared;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (ContextMenuStrip != null)
        {
          ContextMenuStrip.Dispose();
          ContextMenuStrip = null;
        }
        // Detaches the handlers added in the constructor, so the node collection no longer calls
        // into this tree once it is disposed.
        TreeNodes.Inserted -= TreeNodes_Inserted;
        TreeNodes.Removed -= TreeNodes_Removed;
        TreeNodes.Cleared -= TreeNodes_Cleared;
      }
      base.Dispose(disposing);
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public SelectionDataCache<TKey> DataCache
    {
      get { return m_dataCache; }
      set
      {
        // The cache can be assigned only once. Assigning null while no cache is set leaves the
        // property unset and does not throw.
        if (m_dataCache != null)
          throw new InvalidOperationException("Data cache is already set");

        m_dataCache = value;
        if (m_dataCache != null)
        {
          m_dataCache.OrderingChanged += m_dataCache_OrderingChanged;
          m_dataCache.SelectedNamesChanged += m_dataCache_SelectedNamesChanged;

          // The ordering is wired before the tool bar states are refreshed, because both updates
          // read m_ordering and m_defaultOrdering.
          Ordering = m_dataCache.Ordering;
          UpdateCanOrder();
          UpdateMoveButtons();
        }
      }
    }

    private IOrdering<TKey> Ordering
    {
      set
      {
        // Passing the current object again does nothing, so the handlers are never subscribed
        // twice.
        if (!ReferenceEquals(value, m_ordering))
        {
          if (m_ordering != null)
          {
            m_ordering.OrderChanged -= m_ordering_OrderChanged;
            if (m_defaultOrdering != null)
              m_defaultOrdering.DefaultSortOrderChanged -= m_defaultOrdering_DefaultSortOrderChanged;
          }

          // This reads m_dataCache.Ordering instead of value, so the data cache must already be
          // set. Both callers pass the same object.
          m_ordering = m_dataCache.Ordering;
          // An ordering that does not implement IDefaultOrdering can still raise OrderChanged, but
          // the tool bar then reports that it cannot order.
          m_defaultOrdering = m_ordering as IDefaultOrdering;

          if (m_ordering != null)
          {
            m_ordering.OrderChanged += m_ordering_OrderChanged;
            if (m_defaultOrdering != null)
            {
              m_defaultOrdering.DefaultSortOrderChanged += m_defaultOrdering_DefaultSortOrderChanged;
              // The tool bar's sort order is also synced when the tool bar is assigned later.
              if (m_orderingToolBar != null)
                m_orderingToolBar.SortOrder = m_defaultOrdering.DefaultSortOrder;
            }
          }

          UpdateCanOrder();
          UpdateMoveButtons();
        }
      }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public OrderingToolBar OrderingToolBar
    {
      get { return m_orderingToolBar; }
      set
      {
        // Same one-time rule as DataCache: a second non-null assignment throws.
        if (m_orderingToolBar != null)
          throw new InvalidOperationException("Ordering tool bar is already set");

        m_orderingToolBar = value;
        if (m_orderingToolBar != null)
        {
          m_orderingToolBar.SortAscending += m_orderingToolBar_SortAscending;
          m_orderingToolBar.SortDescending += m_orderingToolBar_SortDescending;
          m_orderingToolBar.MoveUp += m_orderingToolBar_MoveUp;
          m_orderingToolBar.MoveDown += m_orderingToolBar_MoveDown;
          // Any change to the set of selected nodes recomputes whether moving up or down is
          // possible. These lambdas stay subscribed for the life of the tree.
          SelectedNodes.Cleared += (s, e) => UpdateMoveButtons();
          SelectedNodes.Inserted += (s, e) => UpdateMoveButtons();
          SelectedNodes.Removed += (s, e) => UpdateMoveButtons();
          SelectedNodes.Set += (s, e) => UpdateMoveButtons();

          // Syncs the tool bar with an ordering that was wired before the tool bar arrived. The
          // Ordering setter covers the opposite order of assignment.
          if (m_defaultOrdering != null)
            m_orderingToolBar.SortOrder = m_defaultOrdering.DefaultSortOrder;
          UpdateCanOrder();
          UpdateMoveButtons();
        }
      }
    }

    protected override void DrawHeaderNodeIcon(TreeNode node, Graphics g, Rectangle iconRectangle)
    {
      // Determine if the header node has any children
      if (node.Nodes.Count == 0)
      {
        DrawNoDataIcon(g, iconRectangle);
      }
      else
      {
        DrawSelectedItemsHeaderIcon(g, iconRectangle);

        // When the header has children but some selected items are not visible, the header icon
        // gets a partial overlay.
        if (!m_dataCache.AreAllSelectedItemsVisible)
          DrawIconOverlay(g, iconRectangle, IconOverlay.Partial);
      }
    }

    protected override void DrawChildNodeIconAndString(TreeNode node, Graphics g, Rectangle iconRectangle, Rectangle textRectangle, Font font, Color textColor)
    {
      var nodeInfo = node.Tag as DataItemInfo;

      if (nodeInfo != null)
      {
        IconOverlay iconOverlay;
        // An item that is not displayed always gets the NotDisplayed overlay, whatever its
        // combined state. Only displayed items show the cyclic or undefined overlays.
        if (nodeInfo.IsDisplayed)
        {
          switch (nodeInfo.CombinedState)
          {
            case CombinedDataState.Cyclic:
              iconOverlay = IconOverlay.Cyclic;
            break;
            case CombinedDataState.Undefined:
            case CombinedDataState.PartUndefined:
              iconOverlay = IconOverlay.Undefined;
            break;
            default:
              iconOverlay = IconOverlay.None;
            break;
          }
        }
        else
        {
          iconOverlay = IconOverlay.NotDisplayed;
        }

        // In dark mode the dark icon is drawn. A node whose Icon is null gets only the overlay, if
        // any, and its text.
        if (nodeInfo.Icon != null)
          DrawCustomIcon(g, iconRectangle, ColorScheme.IsDarkMode ? nodeInfo.DarkIcon : nodeInfo.Icon);

        if (iconOverlay != IconOverlay.None)
          DrawIconOverlay(g, iconRectangle, iconOverlay);

        TextRenderer.DrawText(g, nodeInfo.DisplayName, font, textRectangle, textColor, NodeTextFormatFlags);
      }
      else
      {
        base.DrawChildNodeIconAndString(node, g, iconRectangle, textRectangle, font, textColor);
      }
    }

    /// <summary>
    /// Right clicks on empty space show nothing, because the menu only acts on a node.
    /// </summary>
    protected override void OnMouseClick(MouseEventArgs e)
    {
      base.OnMouseClick(e);

      if ((e.Button == MouseButtons.Right) && (GetNodeAt(e.X, e.Y) != null))
        m_contextMenu.Show(this, new Point(e.X, e.Y));
    }

    /// <summary>
    /// Marking F10 and the brace keys as input keys lets them reach OnKeyDown instead of being
    /// taken as command keys. Only keys left unmarked go to the base handler.
    /// </summary>
    protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
    {
      // Restrict F10
      if (e.KeyCode == Keys.F10)
      {
        e.IsInputKey = true;
      }

      // Restrict the default use of the left and right braces.
      else if (e.KeyValue == RegionFriendlyKeys.LeftBrace || e.KeyValue == RegionFriendlyKeys.RightBrace)
      {
        e.IsInputKey = true;
      }

      // Use this functionality for any other keys
      if (!e.IsInputKey)
        base.OnPreviewKeyDown(e);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      TreeNode node = SelectedNode;

      // Handle F10
      if (e.KeyCode == Keys.F10)
      {
        // Only handle F10 with the shift modifier, which will do the action 
        // as specified by OnPreviewKeyDown.  Otherwise allow F10 to select 
        // the main form menu bar if applicable.
        if (node != null && e.Shift)
        {
          e.Handled = true;
          m_contextMenu.Show(this, new Point(node.Bounds.Left + 15, node.Bounds.Bottom));
        }
      }

      // Handle (Alt) up and down button, which is left and right braces on the keyboards
      else if (e.KeyValue == RegionFriendlyKeys.LeftBrace)
      {
        e.Handled = true;
        MoveSelectedItems(true);
      }
      else if (e.KeyValue == RegionFriendlyKeys.RightBrace)
      {
        e.Handled = true;
        MoveSelectedItems(false);
      }

      // Pass on any keys not handled here
      if (!e.Handled)
        base.OnKeyDown(e);
    }

    /// <summary>
    /// Changes the title only on insertion. The Removed and Cleared handlers switch it back to the
    /// empty text once the count reaches zero.
    /// </summary>
    void TreeNodes_Inserted(object sender, CollectionWithEventItemEventArgs<TreeNode> e)
    {
      if (TreeNodes.Count > 0)
        RootTitle = RootNodeNotEmptyText;
    }

    /// <summary>
    /// Uses the RootNodeEmptyText constant, not the formatted text that was passed to the base
    /// constructor.
    /// </summary>
    void TreeNodes_Removed(object sender, CollectionWithEventItemEventArgs<TreeNode> e)
    {
      if (TreeNodes.Count == 0)
        RootTitle = RootNodeEmptyText;
    }

    void TreeNodes_Cleared(object sender, EventArgs e)
    {
      if (TreeNodes.Count == 0)
        RootTitle = RootNodeEmptyText;
    }

    /// <summary>
    /// Remove clears every selected node, not only the node under the mouse.
    /// </summary>
    void RemoveToolStripMenuItemClicked(object sender, EventArgs e)
    {
      ClearSelectedNodes();
    }

    /// <summary>
    /// Ordering is allowed only when the current ordering supports a default sort order.
    /// </summary>
    private void UpdateCanOrder()
    {
      if (m_orderingToolBar != null)
        m_orderingToolBar.CanOrder = m_defaultOrdering != null;
    }

    /// <summary>
    /// Both buttons stay disabled unless a cache, an ordering and at least one selected node all
    /// exist. Example: the display list is [A,B,C,D], all displayed, and B and C are selected,
    /// giving indices [1,2]. Up is enabled because 1 &gt; 0, and down is enabled because 2 &lt; 3
    /// and D is displayed.
    /// </summary>
    private void UpdateMoveButtons()
    {
      if (m_orderingToolBar != null)
      {
        bool canMoveUp = false;
        bool canMoveDown = false;

        if (m_dataCache != null && m_ordering != null && SelectedNodes.Any())
        {
          // Builds the same display-order list and sorted selection indices that MoveSelectedItems
          // uses, so the buttons agree with what a move would do.
          var groupItems = new Dictionary<IOrdering<TKey>, List<TKey>>();
          GetItemsByGroup(groupItems);

          var indicesByGroup = new Dictionary<IOrdering<TKey>, List<int>>();
          var groupsWithSelection = new List<int>();
          GetSelectedIndices(groupItems, indicesByGroup, groupsWithSelection);

          // The index-based checks run only when groupsWithSelection is empty, which is how
          // GetSelectedIndices returns it.
          if (!indicesByGroup.Any() || !groupsWithSelection.Any())
          {
            if (indicesByGroup.Any())
            {
              foreach (var pair in indicesByGroup)
              {
                var indices = pair.Value;
                if (indices.Any())
                {
                  var items = groupItems[pair.Key];
                  // A group counts only if every selected item in it is displayed. Any hidden
                  // selected item leaves both flags unchanged for that group.
                  var fullySelected = indices.All(index => IsDisplayed(items[index]));

                  if (fullySelected)
                  {
                    canMoveUp |= indices.First() > 0;
                    // Moving down also needs the item just below the last selected one to be
                    // displayed.
                    canMoveDown |= indices.Last() < items.Count - 1 && IsDisplayed(items[indices.Last() + 1]);

                    if (canMoveUp && canMoveDown)
                      break;
                  }
                }
              }
            }
            else if (groupsWithSelection.Any())
            {
              canMoveUp = groupsWithSelection.First() > 0;
              canMoveDown = groupsWithSelection.Last() < groupItems.Count - 2;
            }
          }
        }

        m_orderingToolBar.CanMoveUp = canMoveUp;
        m_orderingToolBar.CanMoveDown = canMoveDown;
      }
    }

    /// <summary>
    /// Changing the sort order goes through the ordering, whose DefaultSortOrderChanged event then
    /// updates the tool bar's own SortOrder.
    /// </summary>
    private void m_orderingToolBar_SortAscending(object sender, EventArgs e)
    {
      if (m_defaultOrdering != null)
        m_defaultOrdering.DefaultSortOrder = SortOrder.Ascending;
    }

    private void m_orderingToolBar_SortDescending(object sender, EventArgs e)
    {
      if (m_defaultOrdering != null)
        m_defaultOrdering.DefaultSortOrder = SortOrder.Descending;
    }

    private void m_orderingToolBar_MoveUp(object sender, EventArgs e)
    {
      MoveSelectedItems(true);
    }

    private void m_orderingToolBar_MoveDown(object sender, EventArgs e)
    {
      MoveSelectedItems(false);
    }

    /// <summary>
    /// Moves every selected item one place up or down. Each move goes through IOrdering.Move, and
    /// the change then returns through OrderChanged to refresh the buttons.
    /// </summary>
    private void MoveSelectedItems(bool up)
    {
      if (m_dataCache != null)
      {
        var ordering = m_dataCache.Ordering;
        if (ordering != null)
        {
          var groupItems = new Dictionary<IOrdering<TKey>, List<TKey>>();
          GetItemsByGroup(groupItems);

          var indicesByGroup = new Dictionary<IOrdering<TKey>, List<int>>();
          var groupsWithSelection = new List<int>();
          GetSelectedIndices(groupItems, indicesByGroup, groupsWithSelection);

          if (indicesByGroup.Any())
          {
            // The flat list keeps a placeholder for every ordering entry that is not selected. An
            // index in allItems therefore matches that key's position in the ordering, and that
            // index is what Move receives.
            var allItems = new List<TKey>();
            GetItems(allItems, true);

            foreach (var pair in indicesByGroup)
            {
              if (pair.Value.Any())
              {
                var items = groupItems[pair.Key];
                var moveGroup = pair.Value.All(index => IsDisplayed(items[index]));

                if (moveGroup)
                {
                  // Moves only when there is room: up needs the first selected index above zero,
                  // and down needs the last selected index below the end of the group.
                  if (up && pair.Value.First() > 0 || !up && pair.Value.Last() < items.Count - 1 && IsDisplayed(items[pair.Value.Last()]))
                  {
                    // The sentinel cannot itself be moved, because every member throws. Items
                    // filed under it are moved in the data cache's ordering instead.
                    var isRealGroup = !ReferenceEquals(pair.Key, s_nullOrdering);
                    var moveOrdering = isRealGroup ? pair.Key : ordering;

                    if (up)
                    {
                      foreach (var index in pair.Value)
                      {
                        if (index < items.Count)
                        {
                          if (isRealGroup)
                          {
                            // Within a real group the index in the group list is the target
                            // position. Example: with selected indices [1,2] moving up, item 1
                            // goes to 0 and then item 2 goes to 1.
                            moveOrdering.Move(items[index], index - 1);
                          }
                          else
                          {
                            // Without a real group the key is looked up in the flat list. A key
                            // missing from it, at -1, is skipped.
                            var allIndex = allItems.IndexOf(items[index]);
                            if (allIndex != -1)
                              moveOrdering.Move(items[index], allIndex - 1);
                          }
                        }
                      }
                    }
                    else
                    {
                      // Going down, the lowest item is moved first, so each item takes the slot
                      // its selected neighbour has just left. Moving the highest one first would
                      // swap it straight back with that neighbour. The sort reverses the list in
                      // place.
                      pair.Value.Reverse();
                      foreach (var index in pair.Value)
                      {
                        if (index < items.Count)
                        {
                          if (isRealGroup)
                          {
                            moveOrdering.Move(items[index], index + 1);
                          }
                          else
                          {
                            var allIndex = allItems.IndexOf(items[index]);
                            if (allIndex != -1)
                              moveOrdering.Move(items[index], allIndex + 1);
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// The cache can replace its ordering object, and the setter then moves the subscriptions over
    /// to the new one.
    /// </summary>
    void m_dataCache_OrderingChanged(object sender, EventArgs e)
    {
      Ordering = m_dataCache.Ordering;
    }

    void m_dataCache_SelectedNamesChanged(object sender, EventArgs e)
    {
      UpdateMoveButtons();
    }

    void m_ordering_OrderChanged(object sender, EventArgs e)
    {
      UpdateCanOrder();
      UpdateMoveButtons();
    }

    /// <summary>
    /// Keeps the tool bar's sort buttons in step when the sort order changes elsewhere.
    /// </summary>
    void m_defaultOrdering_DefaultSortOrderChanged(object sender, EventArgs e)
    {
      if (m_orderingToolBar != null)
        m_orderingToolBar.SortOrder = m_defaultOrdering.DefaultSortOrder;
    }

    // Gets the items in the ordering list by ordering, using the NullOrdering as the key for items not in any ordering list
    private void GetItemsByGroup(Dictionary<IOrdering<TKey>, List<TKey>> items)
    {
      // Every selected item goes into the sentinel's group, in display order, as a non-flat list.
      items.Add(s_nullOrdering, new List<TKey>());
      GetItems(items[s_nullOrdering], false);
    }

    // Gets a sorted list of items in the order they will be displayed, optionally showing a flat list instead
    // of groups. Returns false if there is no data cache or selection, true otherwise.
    private bool GetItems(List<TKey> items, bool flatList)
    {
      // A false result leaves items unchanged.
      if (m_dataCache == null || m_dataCache.SelectedNames == null)
        return false;

      // Get a list of all selected items
      items.AddRange(m_dataCache.SelectedNames);

      if (m_dataCache.Ordering != null)
      {
        // If the ordering exists but is empty, the items keep the order SelectedNames gave them
        // and are not sorted.
        if (m_dataCache.Ordering.Any())
        {
          // The sort direction is read from the cache's Control when that control implements
          // IDefaultOrdering. Otherwise it defaults to 0.
          var defaultOrdering = m_dataCache.Control as IDefaultOrdering;
          var defaultSortOrder = defaultOrdering != null ? (int)defaultOrdering.DefaultSortOrder : 0;

          // Items are first sorted by key, and the list is reversed when the direction converts to
          // 1.
          items.Sort();
          if (defaultSortOrder == 1)
            items.Reverse();

          // Add the ordering list items at their proper index
          var orderedItems = new List<TKey>();
          // Ordering keys come first in ordering order. Example: selected [C,A,B] and ordering
          // [B,X,A] give [B,A,C] in the non-flat case, and [B,default,A,C] in the flat case.
          foreach (var key in m_dataCache.Ordering)
          {
            var fullInclude = items.Contains(key);
            // A non-flat list keeps only selected ordering keys. A flat list keeps one entry for
            // every ordering key, using default(TKey) for those not selected.
            if (flatList | fullInclude)
              orderedItems.Add(fullInclude ? key : default(TKey));
          }

          // Add all the selected items that aren't in the ordering at the end in sorted order
          foreach (var key in items)
          {
            // Selected keys missing from the ordering are appended in the sorted order produced
            // above.
            if (!orderedItems.Contains(key))
              orderedItems.Add(key);
          }

          // Set items to the ordered list
          items.Clear();
          items.AddRange(orderedItems); 
        }
      }
      else
      {
        // With no ordering at all, the items are simply sorted by key.
        items.Sort();
      }

      return true;
    }

    // Converts SelectedNodes into the groups and the sorted indices within them
    private void GetSelectedIndices(Dictionary<IOrdering<TKey>, List<TKey>> items, Dictionary<IOrdering<TKey>, List<int>> selectedIndices, List<int> selectedGroups)
    {
      // Nodes whose Tag is not a DataItemInfo<TKey>, and keys not found in the group list, are
      // skipped.
      foreach (TreeNode node in SelectedNodes)
      {
        var data = node.Tag as DataItemInfo<TKey>;
        if (data != null)
        {
          // Every item is filed under the sentinel, so the dictionary ends up with at most that
          // one key.
          var groupOrdering = s_nullOrdering;
          if (!selectedIndices.ContainsKey(groupOrdering))
            selectedIndices.Add(groupOrdering, new List<int>());

          var index = items[groupOrdering].IndexOf(data.Key);
          if (index != -1)
            selectedIndices[groupOrdering].Add(index);
        }
      }

      // Indices are sorted ascending, which lets callers read First and Last as the top and bottom
      // of the selection.
      foreach (var pair in selectedIndices)
      {
        if (pair.Value.Any())
          pair.Value.Sort();
      }

      selectedGroups.Sort();
    }

    /// <summary>
    /// An item the cache has no info for counts as not displayed.
    /// </summary>
    private bool IsDisplayed(TKey name)
    {
      var info = m_dataCache.GetInfo(name);
      return info != null && info.IsDisplayed;
    }

    // The ordering item to use when an item is not actually in any list
    private static readonly NullOrdering s_nullOrdering = new NullOrdering();
    /// <summary>
    /// Sentinel used only as a dictionary key. Every member except the events throws
    /// InvalidOperationException, so it must never be treated as a real ordering.
    /// </summary>
    private class NullOrdering : IOrdering<TKey>
    {
      public int Count
      {
        get { throw new InvalidOperationException(); }
      }

      public TKey this[int index]
      {
        get { throw new InvalidOperationException(); }
        set { throw new InvalidOperationException(); }
      }

      public SortOrder DefaultSortOrder
      {
        get { throw new InvalidOperationException(); }
        set { throw new InvalidOperationException(); }
      }

      public event EventHandler DefaultSortOrderChanged { add { } remove { } }
      public bool IsReadOnly { get { throw new InvalidOperationException(); } }
      public void Add(TKey item) { throw new InvalidOperationException(); }
      public void Clear() { throw new InvalidOperationException(); }
      public bool Contains(TKey item) { throw new InvalidOperationException(); }
      public void CopyTo(TKey[] array, int arrayIndex) { throw new InvalidOperationException(); }
      public bool Remove(TKey item) { throw new InvalidOperationException(); }
      public int IndexOf(TKey item) { throw new InvalidOperationException(); }
      public void Insert(int index, TKey item) { throw new InvalidOperationException(); }
      public void RemoveAt(int index) { throw new InvalidOperationException(); }
      public void LoadKeys(IEnumerable<TKey> keys) { throw new InvalidOperationException(); }
      public void SyncWithFlatList(IEnumerable<TKey> flatList) { throw new InvalidOperationException(); }

      public event EventHandler OrderChanged;
      private void OnOrderChanged()
      {
        if (OrderChanged != null)
          OrderChanged(this, EventArgs.Empty);
      }

      public IEnumerator<TKey> GetEnumerator()
      {
        throw new InvalidOperationException();
      }

      public bool Move(TKey key, int newIndex)
      {
        throw new InvalidOperationException();
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
        throw new InvalidOperationException();
      }
    }
  }
}
