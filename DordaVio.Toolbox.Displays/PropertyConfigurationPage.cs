/*
 * Keeps a tree of available property names in step with a data cache, mirrors the tree's selection
 * into a properties list, and filters the tree by text that is also stored in shared state. Init
 * wires the tree, filter, list, splitter and cache together. Each change to the cache's names
 * queues one refresh on the dispatcher, which reorders the tree to match the cache, reapplies the
 * filter and restores the selection. An application-wide message filter moves Tab between the tree
 * and the list, and sends other keystrokes typed in the tree to the text filter. The cache
 * subclass takes its names from a global or per-display property factory and turns the factory's
 * events into cache updates.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Threading;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using DordaVio.Toolbox.Forms;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// Base for a page keyed by TKey; a subclass supplies CreateKey and must call Init before the
    /// page is used, since most members dereference fields that only Init assigns.
    /// </summary>
    public abstract class PropertyConfigurationPage<TKey> : UserControl, IConfigurationPage
        where TKey : IComparable<TKey>, IEquatable<TKey>
    {
        /// <summary>
        /// The Win32 WM_SETFOCUS message value, checked in WndProc when SmartFocus is on.
        /// </summary>
        private const int SetFocusWindowMessage = 0x7;

        /// <summary>
        /// Key under which the filter text is saved in m_sharedState; m_filter_Evaluate writes it,
        /// and Init and m_sharedState_PropertyChanged read it back.
        /// </summary>
        private static readonly string s_filterStateName = SharedState.GetStandardSharedStateIdentifier(StandardSharedState.Filter);
        private readonly SharedState m_sharedState = new SharedState();

        private PropertyDataCache<TKey> m_dataCache;

        private ItemsConfigurationTree<TKey> m_configurationTree;
        private SkinScrollWnd m_configurationTreeSkin;
        private Filter m_filter;
        private PropertiesList m_propertiesList;
        private SplitContainer m_splitter;
        /// <summary>
        /// True while a refresh is queued but not yet run; it merges bursts of name changes into
        /// one refresh and makes InvalidateProperties skip its own update.
        /// </summary>
        private bool m_availableNamesRefreshPending;
        /// <summary>
        /// Selection snapshot taken at the start of each queued refresh; UpdateTreeNodes removes
        /// deleted nodes from it and reselects the rest.
        /// </summary>
        private List<TreeNode> m_availableSelectionPriorToRefresh;
       
        /// <summary>
        /// Subscribes to the static ColorScheme events here and unsubscribes in Dispose; until Init
        /// sets m_splitter, the colour handlers do nothing.
        /// </summary>
        protected PropertyConfigurationPage()
        {
            ColorScheme.BackColorChanged += ColorScheme_BackColorChanged;
            ColorScheme.ForeColorChanged += ColorScheme_ForeColorChanged;
            ColorScheme.MenuColorChanged += ColorScheme_MenuColorChanged;

            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// Must turn a node's text back into a key equal to the cache name it came from, because
        /// nodes are created with name.ToString() as text and UpdateTreeNodes matches them with
        /// names.Contains(CreateKey(nd.Text)).
        /// </summary>
        protected abstract TKey CreateKey(string text);

        /// <summary>
        /// The saved filter text is restored before the shared-state PropertyChanged handler is
        /// attached. The page is hidden and coloured, and the first refresh is queued, so the tree
        /// fills asynchronously rather than before Init returns.
        /// </summary>
        protected void Init(ItemsConfigurationTree<TKey> availableTree, Filter filter,
            PropertiesList propertiesList, SplitContainer splitter, PropertyDataCache<TKey> dataCache)
        {
            m_configurationTree = availableTree;
            m_configurationTree.SelectedNodes.Inserted += m_configurationTree_SelectedNodes_Inserted;
            m_configurationTree.SelectedNodes.Removed += m_configurationTree_SelectedNodes_Removed;
            m_configurationTree.SelectedNodes.Cleared += m_configurationTree_SelectedNodes_Cleared;
            m_configurationTreeSkin = new SkinScrollWnd(m_configurationTree);

            m_filter = filter;
            m_filter.Evaluate += m_filter_Evaluate;

            m_propertiesList = propertiesList;
            m_splitter = splitter;

            m_dataCache = dataCache;
            m_dataCache.AvailableNames.CollectionChanged += m_dataCache_AvailableNames_CollectionChanged;

            // The properties list is passed as the filter's selectedTree and m_filter as its inner
            // message filter, so Tab toggles between tree and list and typed keys reach the
            // filter.
            var keyFilter = new SelectionConfigurationPageKeyFilter(this, m_configurationTree, m_propertiesList, m_filter);
            m_configurationTree.MessageFilter = keyFilter;

            var filterText = m_sharedState[s_filterStateName] as string;
            if (filterText != null)
            {
                m_filter.FilterText = filterText;
            }
            m_sharedState.PropertyChanged += m_sharedState_PropertyChanged;

            Visible = false;
            UpdateBackColor();
            UpdateForeColor();
            UpdateMenuColor();

            RefreshAvailableNames();
        }

        /// <summary>
        /// Undoes every subscription made in the constructor and Init and disposes the data cache,
        /// so the page owns the cache it was given.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ColorScheme.BackColorChanged -= ColorScheme_BackColorChanged;
                ColorScheme.ForeColorChanged -= ColorScheme_ForeColorChanged;
                ColorScheme.MenuColorChanged -= ColorScheme_MenuColorChanged;

                m_configurationTree.SelectedNodes.Inserted -= m_configurationTree_SelectedNodes_Inserted;
                m_configurationTree.SelectedNodes.Removed -= m_configurationTree_SelectedNodes_Removed;
                m_configurationTree.SelectedNodes.Cleared -= m_configurationTree_SelectedNodes_Cleared;

                m_filter.Evaluate -= m_filter_Evaluate;

                m_sharedState.PropertyChanged -= m_sharedState_PropertyChanged;

                m_dataCache.AvailableNames.CollectionChanged -= m_dataCache_AvailableNames_CollectionChanged;
                m_dataCache.Dispose();
            }
            base.Dispose(disposing);
        }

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

        /// <summary>
        /// When true, WndProc turns a focus message to this page into focus on the configuration
        /// tree.
        /// </summary>
        public bool SmartFocus
        {
            get;
            set;
        }

        /// <summary>
        /// Fixed at false; values set here are discarded.
        /// </summary>
        public bool AutoExpandGroups
        {
            get { return false; }
            set { }
        }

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

        /// <summary>
        /// Returning without calling base means the UserControl never handles WM_SETFOCUS itself
        /// when SmartFocus is on; the tree is focused only if it does not already have focus.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (SmartFocus && m.Msg == SetFocusWindowMessage)
            {
                if (!m_configurationTree.Focused)
                {
                    m_configurationTree.Focus();
                }
                return;
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Marking Tab as an input key makes OnKeyDown receive it instead of the form using it for
        /// dialog navigation.
        /// </summary>
        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Tab) e.IsInputKey = true;
            else base.OnPreviewKeyDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Tab toggles focus: from inside the properties list it goes to the tree, from
            // anywhere else it goes to the list.
            if (e.KeyCode == Keys.Tab)
            {
                e.Handled = true;
                if (m_propertiesList.ContainsFocus)
                {
                    m_configurationTree.Focus();
                }
                else
                {
                    m_propertiesList.Focus();
                }
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        /// <summary>
        /// Cut, Copy and Paste always throw; the matching Enabled properties are always false.
        /// </summary>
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

        /// <summary>
        /// Children are recoloured only when the page's own BackColor differs from the scheme, so a
        /// repeat event does nothing. The OrderingToolBar in Panel2 is skipped because
        /// UpdateMenuColor colours it.
        /// </summary>
        private void UpdateBackColor()
        {
            if (m_splitter != null)
            {
                var backColor = ColorScheme.BackColor;

                if (BackColor != backColor)
                {
                    BackColor = backColor;
                    foreach (var control in m_splitter.Panel1.Controls)
                    {
                        ((System.Windows.Forms.Control)control).BackColor = backColor;
                    }
                    foreach (var control in m_splitter.Panel2.Controls)
                    {
                        if (!(control is OrderingToolBar))
                        {
                            ((System.Windows.Forms.Control)control).BackColor = backColor;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike UpdateBackColor, this also sets the splitter and recolours every child of both
        /// panels, OrderingToolBar included.
        /// </summary>
        private void UpdateForeColor()
        {
            if (m_splitter != null)
            {
                var foreColor = ColorScheme.ForeColor;

                if (ForeColor != foreColor)
                {
                    ForeColor = foreColor;
                    m_splitter.ForeColor = foreColor;
                    foreach (var control in m_splitter.Panel1.Controls)
                    {
                        ((System.Windows.Forms.Control)control).ForeColor = foreColor;
                    }
                    foreach (var control in m_splitter.Panel2.Controls)
                    {
                        ((System.Windows.Forms.Control)control).ForeColor = foreColor;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every call with no change check on the splitter; only the first OrderingToolBar
        /// in Panel2 takes the menu colour.
        /// </summary>
        private void UpdateMenuColor()
        {
            if (m_splitter != null)
            {
                var menuColor = ColorScheme.MenuColor;

                m_splitter.BackColor = menuColor;
                var labelPanel = m_splitter.Panel2.Controls.OfType<OrderingToolBar>().FirstOrDefault();
                if (labelPanel != null && labelPanel.BackColor != menuColor)
                {
                    labelPanel.BackColor = menuColor;
                }
            }
        }

        /// <summary>
        /// Saves the text to shared state before refiltering, so the saved value matches what the
        /// tree shows.
        /// </summary>
        private void m_filter_Evaluate(object sender, EventArgs e)
        {
            m_sharedState[s_filterStateName] = m_filter.FilterText;
            FilterAvailableNames();
        }

        /// <summary>
        /// For a non-empty filter, FilteredNodes is rebuilt from clones of the top-level nodes
        /// whose cached DisplayName matches. Nodes with no cache info are left out, and a text
        /// already added is not added twice. For example, nodes "a" and "b" with display names
        /// "Speed" and "Mode" under a filter matching only "Speed" give one cloned node "a". Empty
        /// text clears the filter instead.
        /// </summary>
        private void FilterAvailableNames()
        {
            if (!string.IsNullOrEmpty(m_filter.FilterText))
            {
                var filteredNodes = m_configurationTree.FilteredNodes;
                filteredNodes.Clear();
                foreach (var nd in m_configurationTree.TreeNodes)
                {
                    if (!filteredNodes.Contains(nd.Text))
                    {
                        var info = m_dataCache.GetInfo(CreateKey(nd.Text));
                        if (info != null && m_filter.Match(info.DisplayName))
                        {
                            var node = (TreeNode)nd.Clone();
                            filteredNodes.Add(node);
                        }
                    }
                }
                m_configurationTree.SetFilter();
            }
            else
            {
                m_configurationTree.ClearFilter();
            }
        }

        /// <summary>
        /// Selecting a level-0 node clears the list's selection, while deeper nodes add their text
        /// to it.
        /// </summary>
        private void m_configurationTree_SelectedNodes_Inserted(object sender, CollectionWithEventItemEventArgs<TreeNode> e)
        {
            var nd = e.Item;
            if (nd.Level == 0)
            {
                m_propertiesList.SelectedItems.Clear();
            }
            else
            {
                m_propertiesList.SelectedItems.Add(nd.Text);
            }
        }

        /// <summary>
        /// Removing a level-0 node from the selection leaves the list's selection unchanged.
        /// </summary>
        private void m_configurationTree_SelectedNodes_Removed(object sender, CollectionWithEventItemEventArgs<TreeNode> e)
        {
            var nd = e.Item;
            if (nd.Level != 0)
            {
                m_propertiesList.SelectedItems.Remove(nd.Text);
            }
        }

        private void m_configurationTree_SelectedNodes_Cleared(object sender, EventArgs e)
        {
            m_propertiesList.SelectedItems.Clear();
        }

        /// <summary>
        /// An empty or null property name clears the filter text; any other name besides the filter
        /// key is ignored.
        /// </summary>
        private void m_sharedState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == s_filterStateName)
            {
                m_filter.FilterText = m_sharedState[s_filterStateName] as string;
            }
            else
            {
                if (string.IsNullOrEmpty(e.PropertyName))
                {
                    m_filter.FilterText = string.Empty;
                }
            }
        }

        private void m_dataCache_AvailableNames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshAvailableNames();
        }

        /// <summary>
        /// Uses the dispatcher of the calling thread. Three name changes raised back to back queue
        /// only one callback. Clearing the flag first inside the callback lets a change made during
        /// the refresh queue another one.
        /// </summary>
        private void RefreshAvailableNames()
        {
            if (!m_availableNamesRefreshPending)
            {
                m_availableNamesRefreshPending = true;
                Dispatcher.CurrentDispatcher.InvokeAsync(() =>
                {
                    m_availableNamesRefreshPending = false;
                    m_availableSelectionPriorToRefresh = m_configurationTree.SelectedNodes.ToList();
                    // The filter is rebuilt only when UpdateTreeNodes reports added, removed or
                    // moved nodes and a filter is active; tag-only updates keep the current
                    // filtered view.
                    if (UpdateTreeNodes(m_configurationTree, m_availableSelectionPriorToRefresh, m_dataCache.AvailableNames)
                        && !string.IsNullOrEmpty(m_filter.FilterText))
                    {
                        FilterAvailableNames();
                    }
                    // The properties list and tree are refreshed after every queued refresh,
                    // whether or not the tree changed.
                    m_propertiesList.UpdateSelectedItemProperties();
                    m_configurationTree.SetDirty();
                });
            }
        }

        /// <summary>
        /// Makes the tree's top-level nodes match names in content and order. It returns true when
        /// any node was added, removed or moved; refreshing a node's Tag alone does not count.
        /// </summary>
        private bool UpdateTreeNodes(BaseConfigurationPageTree tree, List<TreeNode> selectedNodes, IEnumerable<TKey> names)
        {
            var result = false;
            var treeNodes = tree.TreeNodes;
            // A null or empty name sequence removes every node, and selectedNodes is left as it
            // was.
            if (names == null || !names.Any())
            {
                if (treeNodes.Any())
                {
                    tree.BeginUpdate();
                    treeNodes.Clear();
                    result = true;
                    tree.EndUpdate();
                }
            }
            else
            {
                var first = false;
                // Walks backwards so that RemoveAt does not shift the indices still to be visited.
                for (int g = treeNodes.Count - 1; g >= 0; g--)
                {
                    var nd = treeNodes[g];
                    var key = CreateKey(nd.Text);
                    if (!names.Contains(key))
                    {
                        if (first == false)
                        {
                            tree.BeginUpdate();
                            first = true;
                        }
                        // Dropping the node from the snapshot stops it being reselected later in
                        // this method.
                        selectedNodes.Remove(nd);
                        treeNodes.RemoveAt(g);
                        result = true;
                    }
                }

                // Index is the position each name must end up at. For example, with tree [B, A]
                // and names [A, B], A is found at 1, not 0, so it is moved to 0 and the tree
                // becomes [A, B]. B is then found at 1, equal to the index, so only its Tag is
                // refreshed.
                var index = 0;
                foreach (var name in names)
                {
                    var text = name.ToString();
                    var i = treeNodes.IndexOf(text);
                    if (i == -1)
                    {
                        var info = m_dataCache.GetInfo(name);
                        if (first == false)
                        {
                            tree.BeginUpdate();
                            first = true;
                        }
                        var nd = new TreeNode(text) { Tag = info };
                        // A new node's Tag holds the cache info for its name, which may be null.
                        treeNodes.Insert(index, nd);
                        result = true;
                    }
                    else
                    {
                        if (i != index)
                        {
                            if (first == false)
                            {
                                tree.BeginUpdate();
                                first = true;
                            }
                            var nd = treeNodes[i];
                            treeNodes.RemoveAt(i);
                            treeNodes.Insert(index, nd);
                            result = true;
                        }
                        else
                        {
                            // An update block is opened even here, so for any non-empty names the
                            // block is always opened and always closed below.
                            if (first == false)
                            {
                                tree.BeginUpdate();
                                first = true;
                            }
                            var info = m_dataCache.GetInfo(name);
                            treeNodes[i].Tag = info;
                        }
                    }
                    index++;
                }

                // Clearing and re-adding the selection raises the SelectedNodes events, which
                // rebuild the properties list's selection through the handlers above.
                if (first)
                {
                    if (selectedNodes.Any())
                    {
                        tree.SelectedNodes.Clear();
                        foreach (var nd in selectedNodes)
                        {
                            tree.SelectedNodes.Add(nd);
                        }
                    }
                    tree.EndUpdate();
                }
            }
            return result;
        }

        /// <summary>
        /// The name argument is not used; every call just invalidates the properties.
        /// </summary>
        public void SetActiveName(TKey name)
        {
            InvalidateProperties();
        }

        /// <summary>
        /// Does nothing while a refresh is queued, since that refresh marks the tree dirty and
        /// updates the list itself.
        /// </summary>
        public void InvalidateProperties()
        {                
            if (!m_availableNamesRefreshPending)
            {
                m_configurationTree.SetDirty();
                m_propertiesList.UpdateSelectedItemProperties();
            }
        }
    }

    /// <summary>
    /// Application-wide key filter for one page. It moves Tab focus between two controls and sends
    /// other typed keys to an inner message filter while the available tree has focus.
    /// </summary>
    public sealed class SelectionConfigurationPageKeyFilter : IMessageFilter
    {
        private readonly IMessageFilter m_filter;
        private readonly Control m_parent;
        private readonly Control m_availableTree;
        private readonly Control m_selectedTree;

        public SelectionConfigurationPageKeyFilter(Control parent, Control availableTree, Control selectedTree, IMessageFilter filter)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            if (availableTree == null)
            {
                throw new ArgumentNullException("availableTree");
            }

            if (selectedTree == null)
            {
                throw new ArgumentNullException("selectedTree");
            }

            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }

            m_parent = parent;
            m_availableTree = availableTree;
            m_selectedTree = selectedTree;
            m_filter = filter;

            // Registered for the whole application on construction and removed only when the
            // parent control is disposed, so its life follows the parent.
            Application.AddMessageFilter(this);
            m_parent.Disposed += (sender, e) => Application.RemoveMessageFilter(this);
        }

        #region IMessageFilter Members

        public bool PreFilterMessage(ref Message message)
        {
            var result = false;
            if (message.Msg == NativeMethods.WM_KEYDOWN ||
                message.Msg == NativeMethods.WM_SYSKEYDOWN)
            {
                // The low 16 bits of WParam hold the virtual-key code of a key-down message.
                var key = (Keys)(message.WParam.ToInt32() & 0xFFFF);
                switch (key)
                {
                    // Tab is consumed only while focus is inside the parent; otherwise it passes
                    // on.
                    case Keys.Tab:
                        if (m_parent.ContainsFocus)
                        {
                            if (m_selectedTree.ContainsFocus)
                            {
                                m_availableTree.Focus();
                            }
                            else
                            {
                                m_selectedTree.Focus();
                            }
                            result = true;
                        }
                        break;
                    // Selection, scrolling and menu keys pass through unchanged so the focused
                    // control handles them.
                    case Keys.Space:
                    case Keys.PageUp:
                    case Keys.PageDown:
                    case Keys.End:
                    case Keys.Home:
                    case Keys.Left:
                    case Keys.Up:
                    case Keys.Right:
                    case Keys.Down:
                    case Keys.F10:
                        break;
                    // Any other key typed while the available tree has focus is given to the inner
                    // filter and consumed whatever that filter returns, so the tree itself never
                    // receives it.
                    default:
                        if (m_availableTree.ContainsFocus)
                        {
                            m_filter.PreFilterMessage(ref message);
                            result = true;
                        }
                        break;
                }
            }

            return result;
        }

        #endregion
    }

    /// <summary>
    /// Data cache fed by a property factory. When isGlobal is true the factory comes from the ADM
    /// hookup; otherwise it comes from the current display control, whose own names also fill the
    /// cache.
    /// </summary>
    internal abstract class PropertyDataFactoryDataCache<TKey, TValue, TData> : PropertyDataCache<TKey>, IDisposable
        where TKey : IComparable<TKey>, IEquatable<TKey>
        where TValue : IData<TKey, TData>
    {
        private PropertyFactory<TKey> m_propertyFactory;
        private readonly bool m_isGlobal;

        public PropertyDataFactoryDataCache(PropertyConfigurationPage<TKey> configurationPage, bool isGlobal)
            : base(configurationPage)
        {
            m_isGlobal = isGlobal;
        }

        protected abstract PropertyFactory<TKey> GetGlobalPropertyFactory(ADM adm);
        protected abstract PropertyFactory<TKey> GetDisplayPropertyFactory();

        protected PropertyFactory<TKey> PropertyFactory
        {
            get { return m_propertyFactory; }
        }

        public bool IsPropertyFactoryInitialised { get; private set; }

        /// <summary>
        /// Only global caches act here. Unhooking first stops the handlers from being attached
        /// twice and clears old names before the new factory's existing keys are added.
        /// </summary>
        protected override void OnHookupAdm()
        {
            if (m_isGlobal)
            {
                OnUnhookAdm();

                m_propertyFactory = GetGlobalPropertyFactory(Adm);
                if (m_propertyFactory != null)
                {
                    IsPropertyFactoryInitialised = true;

                    m_propertyFactory.Changed += m_propertyFactory_Changed;
                    m_propertyFactory.Added += m_propertyFactory_Added;
                    m_propertyFactory.Removed += m_propertyFactory_Removed;

                    if (m_propertyFactory.Keys != null)
                    {
                        Add(m_propertyFactory.Keys);
                    }
                }
            }
        }

        /// <summary>
        /// Clears all names and detaches the factory, leaving IsPropertyFactoryInitialised false
        /// until the next hookup.
        /// </summary>
        protected override void OnUnhookAdm()
        {
            if (m_isGlobal && m_propertyFactory != null)
            {
                RemoveAllNames();

                m_propertyFactory.Changed -= m_propertyFactory_Changed;
                m_propertyFactory.Added -= m_propertyFactory_Added;
                m_propertyFactory.Removed -= m_propertyFactory_Removed;
                m_propertyFactory = null;
                IsPropertyFactoryInitialised = false;
            }
        }

        /// <summary>
        /// The factory is swapped first, then the names are reloaded from a control implementing
        /// ISingleConfiguration. They are added only when IsDataCacheForControlType is true but are
        /// always refreshed.
        /// </summary>
        protected override void OnControlChanged()
        {
            UpdatePropertyFactory();
            if (!m_isGlobal)
            {
                var nongloballConfiguration = Control as ISingleConfiguration<TKey>;
                if (nongloballConfiguration != null)
                {
                    RemoveAllNames();
                    if (nongloballConfiguration.Names != null)
                    {
                        if (IsDataCacheForControlType)
                        {
                            Add(nongloballConfiguration.Names);
                        }
                        Refresh(nongloballConfiguration.Names);
                    }
                }
            }
        }

        /// <summary>
        /// Runs only for non-global caches. It detaches the old factory's handlers before attaching
        /// the new one, so each factory is subscribed at most once.
        /// </summary>
        protected void UpdatePropertyFactory()
        {
            if (!m_isGlobal)
            {
                if (m_propertyFactory != null)
                {
                    RemoveAllNames();
                    m_propertyFactory.Changed -= m_propertyFactory_Changed;
                    m_propertyFactory.Added -= m_propertyFactory_Added;
                    m_propertyFactory.Removed -= m_propertyFactory_Removed;

                    IsPropertyFactoryInitialised = false;
                }

                m_propertyFactory = GetDisplayPropertyFactory();

                if (m_propertyFactory != null)
                {
                    m_propertyFactory.Changed += m_propertyFactory_Changed;
                    m_propertyFactory.Added += m_propertyFactory_Added;
                    m_propertyFactory.Removed += m_propertyFactory_Removed;
                    IsPropertyFactoryInitialised = true;
                }
            }
        }

        /// <summary>
        /// Replaces all names with the control's current list. Unlike OnControlChanged, this adds
        /// them with no IsDataCacheForControlType check and no refresh.
        /// </summary>
        protected override void OnControlConfigurationNamesChanged()
        {
            if (!m_isGlobal)
            {
                var nongloballConfiguration = Control as ISingleConfiguration<TKey>;
                if (nongloballConfiguration != null)
                {
                    RemoveAllNames();
                    if (nongloballConfiguration.Names != null)
                    {
                        Add(nongloballConfiguration.Names);
                    }
                }
            }
        }

        private void m_propertyFactory_Added(object sender, PropertyFactoryItemChangedEventArgs<TKey> e)
        {
            Add(new[] { e.Key });
        }

        private void m_propertyFactory_Changed(object sender, PropertyFactoryItemChangedEventArgs<TKey> e)
        {
            Refresh(new[] { e.Key });
        }

        /// <summary>
        /// A global cache drops the removed key. A non-global cache only refreshes it, since its
        /// names come from the control and not from the factory.
        /// </summary>
        private void m_propertyFactory_Removed(object sender, PropertyFactoryItemChangedEventArgs<TKey> e)
        {
            if (m_isGlobal)
            {
                Remove(new[] { e.Key });
            }
            else
            {
                Refresh(new[] { e.Key });
            }
        }
    }
}
