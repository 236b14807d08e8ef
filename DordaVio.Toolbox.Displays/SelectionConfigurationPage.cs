/*
 * Keeps two trees in step with a SelectionDataCache: the cache's available names fill one tree and
 * its selected names the other, while confirming or removing nodes writes keys back into the
 * selected names. Cache changes are not applied at once. RefreshNames queues a single UpdateNames
 * on the dispatcher, which removes, inserts and moves nodes to match the names and then restores
 * each tree's selection. The filter text is mirrored into shared state, and a change there sets
 * the filter again, which rebuilds the cloned nodes shown under the available tree's header. Init
 * has to run before the page is used or disposed, because the handlers and Dispose read the trees,
 * filter and cache it stores.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Threading;
using DordaVio.Toolbox;
using DordaVio.Toolbox.Forms;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// A page that chooses which items a display shows: the available items of the display's task
    /// in one tree (with a filter), the display's own items in the other (with the ordering tool
    /// bar). Confirming items in the available tree adds them to the display's configuration,
    /// removing them in the selected tree takes them out.
    /// </summary>
    public abstract class SelectionConfigurationPage<TKey> : UserControl, IConfigurationPage
        where TKey : IComparable<TKey>, IEquatable<TKey>
    {
        /// <summary>
        /// The Win32 WM_SETFOCUS message, which WndProc intercepts while SmartFocus is on.
        /// </summary>
        private const int SetFocusWindowMessage = 0x7;

        /// <summary>
        /// The key under which the filter text is kept in shared state. Init reads it, and each
        /// filter evaluation writes it.
        /// </summary>
        private static readonly string s_filterStateName = SharedState.GetStandardSharedStateIdentifier(StandardSharedState.Filter);
        private readonly SharedState m_sharedState = new SharedState();

        private SelectionDataCache<TKey> m_dataCache;

        private AvailableItemsTree<TKey> m_availableTree;
        private SelectedItemsTree<TKey> m_selectedTree;
        private SkinScrollWnd m_availableTreeSkin;
        private SkinScrollWnd m_selectedTreeSkin;
        private Filter m_filter;
        private SplitContainer m_splitter;
        /// <summary>
        /// Set from the moment a rebuild is queued until UpdateNames starts. While it is set,
        /// further changes queue nothing and SetActiveName does nothing, because the tree may not
        /// yet hold the name.
        /// </summary>
        private bool m_namesRefreshPending;

        protected SelectionConfigurationPage()
        {
            // These are static events, so they keep the page alive until Dispose unsubscribes from
            // them.
            ColorScheme.BackColorChanged += ColorScheme_BackColorChanged;
            ColorScheme.ForeColorChanged += ColorScheme_ForeColorChanged;
            ColorScheme.MenuColorChanged += ColorScheme_MenuColorChanged;

            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// Turns a node's text back into a key. UpdateTreeNodes inserts nodes with name.ToString()
        /// and removes every node whose CreateKey(text) is not among the names, so
        /// CreateKey(name.ToString()) must equal name, or nodes are dropped on each rebuild.
        /// </summary>
        protected abstract TKey CreateKey(string text);

        /// <summary>
        /// Stores the controls and the cache and hooks their events. It must run once before the
        /// page is shown or disposed.
        /// </summary>
        protected void Init(AvailableItemsTree<TKey> availableTree, Filter filter,
            SelectedItemsTree<TKey> selectedTree, SplitContainer splitter, SelectionDataCache<TKey> dataCache)
        {
            m_availableTree = availableTree;
            m_availableTree.SelectionConfirmed += m_availableTree_SelectionConfirmed;
            m_availableTreeSkin = new SkinScrollWnd(m_availableTree);

            m_selectedTree = selectedTree;
            m_selectedTree.SelectionCleared += m_selectedTree_SelectionCleared;
            m_selectedTreeSkin = new SkinScrollWnd(m_selectedTree);

            m_filter = filter;
            m_filter.Evaluate += m_filter_Evaluate;

            m_splitter = splitter;

            m_dataCache = dataCache;
            m_dataCache.AvailableNames.CollectionChanged += m_dataCache_AvailableNames_CollectionChanged;
            m_dataCache.SelectedNamesChanged += m_dataCache_SelectedNamesChanged;

            // The key filter is only stored on the available tree's MessageFilter property; this
            // page does not install it itself.
            m_availableTree.MessageFilter = new SelectionConfigurationPageKeyFilter(this, m_availableTree, m_selectedTree, m_filter);

            // As on the property pages, a filter text already held in shared state is applied
            // before the trees are built.
            var filterText = m_sharedState[s_filterStateName] as string;
            // A stored filter text is applied before the first rebuild, so the available tree
            // comes up already filtered.
            if (filterText != null)
            {
                m_filter.FilterText = filterText;
            }
            m_sharedState.PropertyChanged += m_sharedState_PropertyChanged;

            // The page stays hidden until IsVisible is set. The colour updates that follow copy
            // the scheme onto the page and onto the controls of both split panels.
            Visible = false;
            UpdateBackColor();
            UpdateForeColor();
            UpdateMenuColor();

            // The first build is queued like any later one, so the trees fill when the dispatcher
            // runs UpdateNames, not inside Init.
            RefreshNames();
        }

        protected override void Dispose(bool disposing)
        {
            // Only the disposing path unhooks the handlers. It also disposes the data cache, so
            // the page owns the cache it was given.
            if (disposing)
            {
                ColorScheme.BackColorChanged -= ColorScheme_BackColorChanged;
                ColorScheme.ForeColorChanged -= ColorScheme_ForeColorChanged;
                ColorScheme.MenuColorChanged -= ColorScheme_MenuColorChanged;

                m_availableTree.SelectionConfirmed -= m_availableTree_SelectionConfirmed;
                m_selectedTree.SelectionCleared -= m_selectedTree_SelectionCleared;
                m_filter.Evaluate -= m_filter_Evaluate;
                m_sharedState.PropertyChanged -= m_sharedState_PropertyChanged;

                m_dataCache.AvailableNames.CollectionChanged -= m_dataCache_AvailableNames_CollectionChanged;
                m_dataCache.SelectedNamesChanged -= m_dataCache_SelectedNamesChanged;
                m_dataCache.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both Source and Control pass straight to the data cache; the page keeps no copy of
        /// either.
        /// </summary>
        public ISource Source
        {
            get { return m_dataCache.Source; }
            set { m_dataCache.Source = value; }
        }

        public IDisplay Control
        {
            get { return m_dataCache.Control; }
            set { m_dataCache.Control = value; }
        }

        public bool IsVisible
        {
            get { return Visible; }
            set { Visible = value; }
        }

        public bool SmartFocus
        {
            get;
            set;
        }

        /// <summary>
        /// This page uses no groups: the value is always false, and setting it has no effect.
        /// </summary>
        public bool AutoExpandGroups
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// The clipboard commands are always off, and Cut, Copy and Paste throw
        /// NotSupportedException if they are called anyway.
        /// </summary>
        public bool CutEnabled
        {
            get { return false; }
        }

        public bool CopyEnabled
        {
            get { return false; }
        }

        public bool PasteEnabled
        {
            get { return false; }
        }

        public void Cut()
        {
            throw new NotSupportedException();
        }

        public void Copy()
        {
            throw new NotSupportedException();
        }

        public void Paste()
        {
            throw new NotSupportedException();
        }

        protected override void WndProc(ref Message m)
        {
            // With SmartFocus on, focus given to the page goes to the available tree.
            if (SmartFocus && m.Msg == SetFocusWindowMessage)
            {
                if (!m_availableTree.Focused)
                {
                    m_availableTree.Focus();
                }
                // Returning without calling base swallows the message, so the page itself never
                // takes focus while SmartFocus is on.
                return;
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// The data cache's items or the display's selection changed: both trees are rebuilt.
        /// </summary>
        public void InvalidateAvailableNames()
        {
            RefreshNames();
        }

        /// <summary>
        /// Both invalidations go through RefreshNames, so calling them together still queues only
        /// one rebuild.
        /// </summary>
        public void InvalidateSelectedNames()
        {
            RefreshNames();
        }

        public void RefreshViewAllItemsMode()
        {
            m_availableTree.RefreshViewAllItemsMode();
        }

        /// <summary>
        /// Selects the display's active item in the selected tree.
        /// </summary>
        public void SetActiveName(TKey name)
        {
            // Nodes are matched by text, so the key's ToString must equal the node text. If the
            // node is already selected, nothing changes and any other selected nodes stay
            // selected.
            if (!m_namesRefreshPending && name != null)
            {
                var i = m_selectedTree.TreeNodes.IndexOf(name.ToString());
                if (i != -1 && !m_selectedTree.SelectedNodes.Contains(m_selectedTree.TreeNodes[i]))
                {
                    m_selectedTree.SelectedNodes.Clear();
                    m_selectedTree.SelectedNodes.Add(m_selectedTree.TreeNodes[i]);
                }
            }
        }

        /// <summary>
        /// Adds the confirmed items of the available tree to the display's configuration.
        /// </summary>
        private void m_availableTree_SelectionConfirmed(object sender, EventArgs e)
        {
            var names = m_dataCache.SelectedNames;
            if (names != null)
            {
                // Level 0 is the header node, which stands for no item and is skipped. The
                // selection is copied with ToList before any names change.
                foreach (var node in m_availableTree.SelectedNodes.Where(n => n.Level != 0).ToList())
                {
                    var key = CreateKey(node.Text);
                    // Keys that are already selected are skipped, so confirming the same item
                    // twice adds it only once.
                    if (!names.Contains(key))
                    {
                        names.Add(key);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the removed items of the selected tree out of the display's configuration.
        /// </summary>
        private void m_selectedTree_SelectionCleared(object sender, EventArgs e)
        {
            var names = m_dataCache.SelectedNames;
            if (names != null)
            {
                foreach (var node in m_selectedTree.SelectedNodes.Where(n => n.Level != 0).ToList())
                {
                    // The key is rebuilt from the node's text, so removal depends on key equality,
                    // not on the node itself.
                    names.Remove(CreateKey(node.Text));
                }
            }
        }

        private void ColorScheme_BackColorChanged(object sender, EventArgs e)
        {
            UpdateBackColor();
        }

        private void ColorScheme_ForeColorChanged(object sender, EventArgs e)
        {
            UpdateForeColor();
        }

        private void ColorScheme_MenuColorChanged(object sender, EventArgs e)
        {
            UpdateMenuColor();
        }

        private void UpdateBackColor()
        {
            // Nothing is coloured before Init has stored the splitter.
            if (m_splitter != null)
            {
                var backColor = ColorScheme.BackColor;

                if (BackColor != backColor)
                {
                    BackColor = backColor;
                    foreach (System.Windows.Forms.Control control in m_splitter.Panel1.Controls)
                    {
                        control.BackColor = backColor;
                    }
                    foreach (System.Windows.Forms.Control control in m_splitter.Panel2.Controls)
                    {
                        // The ordering tool bar keeps the menu colour that UpdateMenuColor gives
                        // it, not the back colour.
                        if (!(control is OrderingToolBar))
                        {
                            control.BackColor = backColor;
                        }
                    }
                }
            }
        }

        private void UpdateForeColor()
        {
            if (m_splitter != null)
            {
                var foreColor = ColorScheme.ForeColor;

                if (ForeColor != foreColor)
                {
                    ForeColor = foreColor;
                    m_splitter.ForeColor = foreColor;
                    foreach (System.Windows.Forms.Control control in m_splitter.Panel1.Controls)
                    {
                        control.ForeColor = foreColor;
                    }
                    foreach (System.Windows.Forms.Control control in m_splitter.Panel2.Controls)
                    {
                        control.ForeColor = foreColor;
                    }
                }
            }
        }

        private void UpdateMenuColor()
        {
            if (m_splitter != null)
            {
                var menuColor = ColorScheme.MenuColor;

                // Unlike the back and fore colours, the splitter's colour is set on every call,
                // not only when it differs.
                m_splitter.BackColor = menuColor;
                var toolBar = m_splitter.Panel2.Controls.OfType<OrderingToolBar>().FirstOrDefault();
                if (toolBar != null && toolBar.BackColor != menuColor)
                {
                    toolBar.BackColor = menuColor;
                }
            }
        }

        private void m_filter_Evaluate(object sender, EventArgs e)
        {
            // The text is stored first, so the shared state's PropertyChanged handler sets the
            // same text back into the filter before the trees are filtered.
            m_sharedState[s_filterStateName] = m_filter.FilterText;
            FilterAvailableNames();
        }

        private void FilterAvailableNames()
        {
            // An empty text clears the filter and brings back the full item list. Any other text
            // rebuilds the filtered list from scratch.
            if (!string.IsNullOrEmpty(m_filter.FilterText))
            {
                var filteredNodes = m_availableTree.FilteredNodes;
                filteredNodes.Clear();
                foreach (var nd in m_availableTree.TreeNodes)
                {
                    // The check is done by text, so a name listed twice gets only one copy.
                    if (!filteredNodes.Contains(nd.Text))
                    {
                        var info = m_dataCache.GetInfo(CreateKey(nd.Text));
                        // Items the cache has no info for never match. Matching uses the item's
                        // display name, not the node text.
                        if (info != null && m_filter.Match(info.DisplayName))
                        {
                            // Clones are added because a TreeNode can belong to only one parent at
                            // a time, and the original stays in TreeNodes.
                            filteredNodes.Add((TreeNode)nd.Clone());
                        }
                    }
                }
                // SetFilter runs even when nothing matched; the header then shows no children.
                m_availableTree.SetFilter();
            }
            else
            {
                m_availableTree.ClearFilter();
            }
        }

        private void m_sharedState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == s_filterStateName)
            {
                m_filter.FilterText = m_sharedState[s_filterStateName] as string;
            }
            else if (string.IsNullOrEmpty(e.PropertyName))
            {
                m_filter.FilterText = string.Empty;
            }
        }

        private void m_dataCache_AvailableNames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshNames();
        }

        private void m_dataCache_SelectedNamesChanged(object sender, EventArgs e)
        {
            RefreshNames();
        }

        /// <summary>
        /// Queues one rebuild of both trees, however many changes arrive before it runs.
        /// </summary>
        private void RefreshNames()
        {
            if (!m_namesRefreshPending)
            {
                m_namesRefreshPending = true;
                // Dispatcher.CurrentDispatcher belongs to the calling thread, so this must run on
                // the UI thread. Three cache changes raised in one pass queue a single
                // UpdateNames.
                Dispatcher.CurrentDispatcher.InvokeAsync(UpdateNames);
            }
        }

        /// <summary>
        /// Rebuilds both trees from the data cache now.
        /// </summary>
        protected void UpdateNames()
        {
            // The flag is cleared first, so a change raised during the rebuild queues another pass
            // instead of being lost.
            m_namesRefreshPending = false;
            // The filtered copies are rebuilt only when the available items changed and a filter
            // text is set; otherwise the existing copies stay.
            if (UpdateTreeNodes(m_availableTree, m_availableTree.SelectedNodes.ToList(), m_dataCache.AvailableNames)
                && !string.IsNullOrEmpty(m_filter.FilterText))
            {
                FilterAvailableNames();
            }
            UpdateTreeNodes(m_selectedTree, m_selectedTree.SelectedNodes.ToList(), m_dataCache.SelectedNames);
            // Both trees are repainted even when nothing moved, so a node whose Tag info was
            // replaced is drawn again.
            m_availableTree.SetDirty();
            m_selectedTree.SetDirty();
        }

        /// <summary>
        /// Makes the tree's items match names in order, as the property pages do; returns true if
        /// any item was removed, inserted or moved.
        /// </summary>
        private bool UpdateTreeNodes(BaseConfigurationPageTree tree, List<TreeNode> selectedNodes, IEnumerable<TKey> names)
        {
            var result = false;
            var treeNodes = tree.TreeNodes;
            // A null or empty name list empties the tree. The result is true only if the tree held
            // any nodes.
            if (names == null || !names.Any())
            {
                if (treeNodes.Any())
                {
                    tree.BeginUpdate();
                    treeNodes.Clear();
                    result = true;
                    tree.EndUpdate();
                }
                return result;
            }

            tree.BeginUpdate();
            // Walking backwards lets RemoveAt run without shifting the nodes that are still to be
            // checked.
            for (int g = treeNodes.Count - 1; g >= 0; g--)
            {
                var nd = treeNodes[g];
                if (!names.Contains(CreateKey(nd.Text)))
                {
                    // Removed nodes are also dropped from the saved selection, so they are not
                    // selected again at the end.
                    selectedNodes.Remove(nd);
                    tree.SelectedNodes.Remove(nd);
                    treeNodes.RemoveAt(g);
                    result = true;
                }
            }

            // index is the position the current name should hold. A missing node is inserted
            // there, and a node found elsewhere is moved there. For names [B, A] and nodes [A, B]:
            // B is found at 1 and moved to 0, giving [B, A]; A is then found at 1, where it
            // already belongs.
            var index = 0;
            foreach (var name in names)
            {
                var text = name.ToString();
                var info = m_dataCache.GetInfo(name);
                var i = treeNodes.IndexOf(text);
                if (i == -1)
                {
                    treeNodes.Insert(index, new TreeNode(text) { Tag = info });
                    result = true;
                }
                else
                {
                    var nd = treeNodes[i];
                    nd.Tag = info;
                    if (i != index)
                    {
                        treeNodes.RemoveAt(i);
                        treeNodes.Insert(index, nd);
                        result = true;
                    }
                }
                index++;
            }

            // An empty saved selection leaves the tree's selection as it is. Otherwise the
            // selection is cleared and the saved nodes are selected again in their old order.
            if (selectedNodes.Any())
            {
                tree.SelectedNodes.Clear();
                foreach (var nd in selectedNodes)
                {
                    tree.SelectedNodes.Add(nd);
                }
            }
            tree.EndUpdate();
            return result;
        }
    }
}
