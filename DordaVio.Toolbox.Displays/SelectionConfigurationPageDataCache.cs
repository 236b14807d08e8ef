/*
 * Builds and maintains two key lists for a selection configuration page: the keys offered by the
 * task's data factories and the keys chosen in a configuration control. It also keeps a per-key
 * DataItemInfo holding the display name, icon, combined state and displayed flag. Setting Source
 * or Control marks layered caches dirty and runs a connect chain: ADM and property factory, then
 * the control's task source and configuration, then the task, then the data factories in the
 * task's data selections. Each layer's Clear method unsubscribes its events and clears the layers
 * below it. Event handlers from factories, task, control and property factory either dirty a layer
 * and reconnect or refresh single keys. Changes go out through IParentCallback, and the two view
 * modes are mirrored in SharedState.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DordaVio.DataAnalysis;
using System.Windows.Forms;
using DordaVio.Toolbox;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// Keys are matched with List.Contains and used as Dictionary keys, both of which rely on
    /// TKey's equality.
    /// </summary>
    internal abstract class SelectionConfigurationPageDataCache<TKey, TValue, TData> : IDisposable
        where TKey : IComparable<TKey>, IEquatable<TKey>
        where TValue : IData<TKey, TData>
    {
        /// <summary>
        /// Result of merging each factory's DataState for one key in RefreshDataItemInfo. It is
        /// Cyclic as soon as any factory reports Cyclic, PartUndefined when factories mix Defined
        /// and Undefined, and Undefined when no factory reports any state.
        /// </summary>
        internal enum CombinedDataState
        {
            Cyclic, Undefined, Defined, PartUndefined
        }
        /// <summary>
        /// Receives every change this cache reports. The list arguments are the cache's own list
        /// references, and SelectedListChanged is also called with null whenever the control data
        /// is cleared.
        /// </summary>
        internal interface IParentCallback
        {
            void SelectionListChanged(IList<TKey> list);
            void SelectedListChanged(IList<TKey> list);
            void ActiveSelectedChanged(TKey keyName);
            void InvalidateSelectionList();
            void InvalidateSelectedList();
            void ViewAllItemsModeChanged();
            void ViewUndefinedItemsModeChanged();
        }
        #region Subclasses
        /// <summary>
        /// Mutable per-key record kept in m_dataItemInfoTable. RefreshDataItemInfo updates an
        /// existing instance in place, so a reference obtained from GetDataItemInfo shows later
        /// refreshes.
        /// </summary>
        public class DataItemInfo
        {
            private string m_displayName;
            private System.Drawing.Icon m_icon;
            private CombinedDataState m_combinedState;
            private bool m_displayed;

            public DataItemInfo(string displayName, System.Drawing.Icon icon, CombinedDataState combinedState,
                bool displayed)
            {
                m_displayName = displayName;
                m_icon = icon;
                m_combinedState = combinedState;
                m_displayed = displayed;
            }

            public string DisplayName
            {
                get
                {
                    return m_displayName;
                }
                set
                {
                    m_displayName = value;
                }
            }

            public System.Drawing.Icon Icon
            {
                get
                {
                    return m_icon;
                }
                set
                {
                    m_icon = value;
                }
            }

            public CombinedDataState CombinedState
            {
                get
                {
                    return m_combinedState;
                }
                set
                {
                    m_combinedState = value;
                }
            }

            public bool Displayed
            {
                get
                {
                    return m_displayed;
                }
                set
                {
                    m_displayed = value;
                }
            }
        }
        #endregion
        private readonly IParentCallback m_parent;
        /// <summary>
        /// Data factories found in the current task's data selections, in pipeline order; this
        /// order decides which factory's icon wins in RefreshDataItemInfo.
        /// </summary>
        private readonly List<IDataFactory<TKey, TValue, TData>> m_factoryList = new
            List<IDataFactory<TKey, TValue, TData>>();
        /// <summary>
        /// True when the control exposes an ISingleDataSelectionSource property; factories are then
        /// limited to that source's one data selection.
        /// </summary>
        private bool m_singleDataSelectionOnly;
        private ISource m_source;
        private ISingleConfiguration<TKey> m_configuration;
        /// <summary>
        /// Color.Empty whenever no task is connected.
        /// </summary>
        private System.Drawing.Color m_taskColor = System.Drawing.Color.Empty;
        private ADM m_adm;
        private Task m_task;
        private ITaskSource m_taskSource;
        private System.Windows.Forms.Control m_control;
        /// <summary>
        /// Dirty flags for the four layers. All start true so the first connect builds everything,
        /// and SetADMDataDirty and SetControlDataDirty cascade into the task and data selection
        /// flags.
        /// </summary>
        private bool m_admDataDirty = true;
        private bool m_taskDataDirty = true;
        private bool m_dataSelectionDataDirty = true;
        private bool m_controlDataDirty = true;
        /// <summary>
        /// Names list taken from the control's ISingleConfiguration; null while no configuration is
        /// connected.
        /// </summary>
        private IList<TKey> m_selectedList;
        /// <summary>
        /// Keys offered for selection. Parents only see this list through m_selectionCollection.
        /// </summary>
        private readonly List<TKey> m_selectionList = new List<TKey>();
        /// <summary>
        /// Read-only wrapper over m_selectionList, created once in the constructor, so it reflects
        /// every later change to that list.
        /// </summary>
        private readonly System.Collections.ObjectModel.ReadOnlyCollection<TKey> m_selectionCollection;
        /// <summary>
        /// Per-key display info. Entries are created or updated by RefreshDataItemInfo and are not
        /// removed anywhere in this class, so they outlive reconnects.
        /// </summary>
        private readonly Dictionary<TKey, DataItemInfo> m_dataItemInfoTable = new Dictionary<TKey, DataItemInfo>();
        /// <summary>
        /// True when every selected name is displayed by the configuration; an empty or missing
        /// list counts as fully displayed.
        /// </summary>
        private bool m_fullyDisplayedSelectedList = true;
        private bool m_viewAllItemsMode;
        private bool m_viewUndefinedItemsMode = true;
        private PropertyFactory<TKey> m_propertyFactory;
        /// <summary>
        /// Keys of the two SharedState values mirrored by ViewUndefinedItemsMode and
        /// ViewAllItemsMode.
        /// </summary>
        private readonly string m_showUndefinedStateName;
        private readonly string m_treeViewModeStateName;
        private SharedState m_sharedState = new SharedState();

        public SelectionConfigurationPageDataCache(IParentCallback parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            m_parent = parent;
            // Created once here so SelectionList and the parent callbacks hand out the same
            // wrapper.
            m_selectionCollection = m_selectionList.AsReadOnly();

            m_showUndefinedStateName = SharedState.GetStandardSharedStateIdentifier(
                StandardSharedState.ShowUndefinedSteps);
            m_treeViewModeStateName = SharedState.GetStandardSharedStateIdentifier(
                StandardSharedState.TreeViewMode);

            // An existing tree-view mode value decides ViewAllItemsMode. The unboxing cast throws
            // if the stored value is not a SharedStateTreeViewMode.
            object treeViewMode = m_sharedState[m_treeViewModeStateName];
            if (treeViewMode != null)
            {
                var intMode = (SharedStateTreeViewMode)treeViewMode;
                m_viewAllItemsMode = intMode == SharedStateTreeViewMode.ShowAll;
            }
            else
            {
                // With no stored value, ShowSelection is written, which matches the initial false
                // of m_viewAllItemsMode.
                m_sharedState[m_treeViewModeStateName] = SharedStateTreeViewMode.ShowSelection;
            }

            // The show-undefined value is read the same way. When it is absent, true is stored to
            // match the initial value of m_viewUndefinedItemsMode.
            treeViewMode = m_sharedState[m_showUndefinedStateName];
            if (treeViewMode != null)
            {
                m_viewUndefinedItemsMode = (bool)treeViewMode;
            }
            else
            {
                m_sharedState[m_showUndefinedStateName] = true;
            }

            // Subscribed after the defaults are written, so those writes do not reach
            // SharedStateChanged.
            m_sharedState.PropertyChanged += SharedStateChanged;

        }

        /// <summary>
        /// Raised when Task changes to a different reference, including null, or when the connected
        /// task's color changes.
        /// </summary>
        public event EventHandler TaskDataChanged;
        public ISource Source
        {
            get
            {
                return m_source;
            }
            set
            {
                // Assigning the same source does nothing. A new source takes over the
                // SourceChanged subscription from the old one.
                if (m_source != value)
                {
                    if (m_source != null)
                    {
                        m_source.SourceChanged -= SourceChanged;
                    }
                    m_source = value;
                    // After the swap, the ADM layer and the task and data selection layers below
                    // it are marked dirty and rebuilt. ConnectSelectedData runs last because
                    // ConnectTaskDataIfDirty skips the control when the ADM step fails. For
                    // example, a source whose Source is null fails the ADM step, and the control
                    // is connected only by that final call.
                    if (m_source != null)
                    {
                        m_source.SourceChanged += SourceChanged;
                    }

                    // Set data dirty
                    SetADMDataDirty();
                    // Connect task and data selection data, if possible
                    ConnectTaskDataIfDirty();
                    // Connect selection data, if possible
                    ConnectSelectionData();
                    //Connect selected data
                    ConnectSelectedData();
                }
            }
        }

        public Task Task
        {
            get
            {
                return m_task;
            }
            // Raises TaskDataChanged only when the reference differs, and this includes the
            // assignment to null in ClearTaskData.
            private set
            {
                if (m_task != value)
                {
                    m_task = value;
                    OnTaskDataChanged(EventArgs.Empty);
                }
            }
        }
        public System.Drawing.Color TaskColor
        {
            get
            {
                return m_taskColor;
            }
        }
        public Control Control
        {
            get
            {
                return m_control;
            }
            set
            {
                // A new control dirties the control layer and the layers below it, then
                // reconnects. As in the Source setter, ConnectSelectedData reaches the control
                // even when the ADM step fails.
                if (m_control != value)
                {
                    m_control = value;
                    // Set data dirty
                    SetControlDataDirty();
                    // Connect selection data, if possible
                    ConnectSelectionData();
                    //Connect selected data
                    ConnectSelectedData();
                }
            }
        }
        /// <summary>
        /// Callers cannot modify this view, but they see later changes to the underlying list.
        /// </summary>
        public IList<TKey> SelectionList
        {
            get
            {
                return m_selectionCollection;
            }
        }

        /// <summary>
        /// The configuration's Names reference as taken at connect time, or null when no
        /// configuration is connected.
        /// </summary>
        public IList<TKey> SelectedList
        {
            get
            {
                return m_selectedList;
            }
        }
        public bool FullyDisplayedSelectedList
        {
            get
            {
                return m_fullyDisplayedSelectedList;
            }
        }
        public bool ViewAllItemsMode
        {
            get
            {
                return m_viewAllItemsMode;
            }
            set
            {
                if (m_viewAllItemsMode != value)
                {
                    // The field is set before the shared state is written. If that write raises
                    // PropertyChanged and SharedStateChanged sets this property again, the
                    // equality check ends the loop.
                    m_viewAllItemsMode = value;
                    // Save shared state
                    m_sharedState[m_treeViewModeStateName] = (value) ?
                        SharedStateTreeViewMode.ShowAll : SharedStateTreeViewMode.ShowSelection;
                    // connect data selection data, if possible
                    m_dataSelectionDataDirty = true;
                    // Only the data selection layer is dirtied, so the selection list is rebuilt
                    // from the factories without reconnecting the task or control. In view-all
                    // mode, ClearDataSelectionData in that rebuild puts the selected names back.
                    ConnectSelectionData();
                    // notify parent
                    m_parent.ViewAllItemsModeChanged();
                }
            }
        }
        public bool ViewUndefinedItemsMode
        {
            get
            {
                return m_viewUndefinedItemsMode;
            }
            set
            {
                if (m_viewUndefinedItemsMode != value)
                {
                    m_viewUndefinedItemsMode = value;
                    // Save shared state
                    m_sharedState[m_showUndefinedStateName] = value;
                    // connect data selection data, if possible
                    m_dataSelectionDataDirty = true;
                    // The rebuild reruns the undefined filter on the factory keys; a key whose
                    // combined state is Undefined appears only while this mode is true.
                    ConnectSelectionData();
                    // notify parent
                    m_parent.ViewUndefinedItemsModeChanged();
                }
            }
        }
        /// <summary>
        /// Set by ConnectADMDataIfDirty from GetPropertyFactory and null while no ADM is connected.
        /// Subclasses read it when building display names.
        /// </summary>
        protected PropertyFactory<TKey> PropertyFactory
        {
            get
            {
                return m_propertyFactory;
            }
        }
        /// <summary>
        /// Called only with a non-null ADM, from ConnectADMDataIfDirty. Returning null makes the
        /// ADM connection fail, and the ADM is then cleared.
        /// </summary>
        protected abstract PropertyFactory<TKey> GetPropertyFactory(ADM adm);
        /// <summary>
        /// May return null or empty; RefreshDataItemInfo then falls back to QuantifiedName.Name or
        /// to ToString.
        /// </summary>
        protected abstract string GetDisplayNameDataItemProperty(TKey keyName);

        #region DataItemInfo
        /// <summary>
        /// Returns null for keys that have never been refreshed. Otherwise it returns the live
        /// entry that later refreshes mutate.
        /// </summary>
        public DataItemInfo GetDataItemInfo(TKey keyName)
        {
            DataItemInfo result = null;
            if (m_dataItemInfoTable.ContainsKey(keyName))
            {
                result = m_dataItemInfoTable[keyName];
            }
            return result;
        }
        #endregion
        #region Data clearing methods and depending set dirty methods
        /// <summary>
        /// Control and ADM changes both invalidate the task and data selection layers that depend
        /// on them. These methods only mark work; nothing reconnects until a Connect method runs.
        /// </summary>
        private void SetControlDataDirty()
        {
            // Set dirty this single cache
            m_controlDataDirty = true;
            // Set dirty tasks following cache
            SetTaskDataDirty();
        }
        private void SetADMDataDirty()
        {
            // Set dirty this single cache
            m_admDataDirty = true;
            // Set dirty tasks following cache
            SetTaskDataDirty();
        }
        /// <summary>
        /// The data selection layer is built from the task, so both flags are set together.
        /// </summary>
        private void SetTaskDataDirty()
        {
            // Set dirty this single cache
            m_taskDataDirty = true;
            // Set dirty data selection following cache
            m_dataSelectionDataDirty = true;
        }
        /// <summary>
        /// Detaches from the task source and the configuration, drops the selected list, and tells
        /// the parent the selected list is now null. It then clears the task and data selection
        /// data.
        /// </summary>
        private void ClearControlData()
        {
            if (m_taskSource != null)
            {
                m_taskSource.TaskChanged -= ControlTaskChanged;
                if (m_singleDataSelectionOnly)
                {
                    ISingleDataSelectionSource sdsSource = (ISingleDataSelectionSource)m_taskSource;
                    sdsSource.DataSelectionChanged -= ControlDataSelectionChanged;
                }
                m_taskSource = null;
            }
            // Reset only after the unsubscribe above, which needs the flag to know that the task
            // source is also an ISingleDataSelectionSource.
            m_singleDataSelectionOnly = false;
            m_selectedList = null;
            if (m_configuration != null)
            {
                m_configuration.NamesChanged -= ControlNamesChanged;
                m_configuration.ActiveNameChanged -= ControlActiveNameChanged;
                m_configuration = null;
            }
            m_fullyDisplayedSelectedList = true;
            // Runs on every clear, including the clear at the start of ConnectControlDataIfDirty
            // and the one after a failed connect, so the parent can receive null more than once in
            // a row.
            m_parent.SelectedListChanged(m_selectedList);
            ClearTaskData();
        }
        /// <summary>
        /// Both property factory events share one handler and are detached together. The ADM is
        /// then dropped, and the task and data selection data go with it.
        /// </summary>
        private void ClearADMData()
        {
            if (m_propertyFactory != null)
            {
                m_propertyFactory.Removed -= PropertySetPropertiesChanged;
                m_propertyFactory.Changed -= PropertySetPropertiesChanged;
                m_propertyFactory = null;
            }
            m_adm = null;
            ClearTaskData();
        }
        private void ClearTaskData()
        {
            // Events are detached while Task still refers to the old task; setting it to null
            // afterwards raises TaskDataChanged.
            if (Task != null)
            {
                // Disconnect from task events
                Task.DataSelectionsChanged -= TaskDataSelectionsChanged;
                Task.ColorChanged -= TaskColorChanged;
                Task = null;
            }
            m_taskColor = System.Drawing.Color.Empty;
            ClearDataSelectionData();
        }
        private void ClearDataSelectionData()
        {
            // Every factory event subscribed in ConnectDataSelectionDataIfDirty is detached before
            // the list is emptied.
            foreach (IDataFactory<TKey, TValue, TData> factory in m_factoryList)
            {
                factory.Added -= FactoryDataItemsAdded;
                factory.Removed -= FactoryDataItemsRemoved;
                factory.IconsChanged -= FactoryIconsChanged;
                factory.StatusChanged -= FactoryStatusChanged;
                factory.Terminating -= FactoryTerminating;
            }
            m_factoryList.Clear();

            // Computed before clearing, so the parent is told only if either list had items. For
            // example, an empty selection list with a null selected list sends no
            // SelectionListChanged.
            bool notify = m_selectionList.Count > 0 ||
                (m_selectedList != null && m_selectedList.Count > 0);

            m_selectionList.Clear();

            // In view-all mode the selected names are put back at once. The factory list is
            // already empty, so RefreshDataItemInfo finds no state and marks each name Undefined
            // with the no-data icon. The names are therefore re-added only while
            // ViewUndefinedItemsMode is true.
            if (m_viewAllItemsMode && m_selectedList != null)
            {
                foreach (var item in m_selectedList)
                {
                    bool isUndefined = false;
                    RefreshDataItemInfo(item, ref isUndefined);
                    if (!isUndefined || m_viewUndefinedItemsMode)
                    {
                        m_selectionList.Add(item);
                    }
                }
            }
            if (notify)
            {
                m_parent.SelectionListChanged(m_selectionCollection);
            }
        }
        #endregion
        #region Connect Data
        /// <summary>
        /// Works only when the control layer is dirty and returns true when it is not. A connect
        /// succeeds only if the control has a task source property and the control itself
        /// implements ISingleConfiguration&lt;TKey&gt;; otherwise everything is cleared again. The
        /// flag is reset in both cases, so a failed connect is not attempted again until the layer
        /// is dirtied.
        /// </summary>
        private bool ConnectControlDataIfDirty()
        {
            bool success = true;
            if (m_controlDataDirty)
            {
                success = false;
                // Disconnect task type and elements, if any
                ClearControlData();
                if (m_control != null)
                {
                    // Get properties descriptors
                    PropertyDescriptorCollection propDescCollection = TypeDescriptor.GetProperties(m_control);
                    // Get modality
                    Type taskInterfaceType = typeof(ITaskSource);
                    Type singleDataSelectionInterfaceType = typeof(ISingleDataSelectionSource);
                    // Only the first property whose declared type is exactly ITaskSource or
                    // ISingleDataSelectionSource is used. The check is type equality, so a
                    // property typed as an interface derived from these does not match.
                    foreach (PropertyDescriptor propDesc in propDescCollection)
                    {
                        // Check if property is a task source
                        if (propDesc.PropertyType == taskInterfaceType)
                        {
                            m_taskSource = (ITaskSource)propDesc.GetValue(m_control);
                            break;
                        }
                        // Check if property is a single data selection source
                        if (propDesc.PropertyType == singleDataSelectionInterfaceType)
                        {
                            // The ISingleDataSelectionSource value is cast to ITaskSource, so it
                            // must implement both interfaces or the cast throws.
                            m_taskSource = (ITaskSource)propDesc.GetValue(m_control);
                            m_singleDataSelectionOnly = true;
                            break;
                        }
                    }
                    if (m_taskSource != null)
                    {
                        // Connect to task source events
                        m_taskSource.TaskChanged += ControlTaskChanged;
                        if (m_singleDataSelectionOnly)
                        {
                            ISingleDataSelectionSource sdsSource =
                                (ISingleDataSelectionSource)m_taskSource;
                            sdsSource.DataSelectionChanged += ControlDataSelectionChanged;
                        }
                        // Try to cast control as selected config
                        m_configuration = m_control as ISingleConfiguration<TKey>;
                        // The configuration comes from the control itself, not from the task
                        // source property.
                        if (m_configuration != null)
                        {
                            // The Names reference is kept as is; ControlNamesChanged later reads
                            // this same reference without asking Names again.
                            m_selectedList = m_configuration.Names;
                            m_fullyDisplayedSelectedList = true;
                            // Update data item info from selected item names
                            foreach (TKey name in m_selectedList)
                            {
                                // The factories were just cleared by ClearControlData, so these
                                // entries get the no-data icon and Undefined state until a later
                                // refresh runs with factories connected.
                                RefreshDataItemInfo(name);
                                // AND over IsDisplayed: one hidden name makes the flag false, and
                                // an empty list leaves it true.
                                m_fullyDisplayedSelectedList &= m_configuration.IsDisplayed(name);
                            }
                            // connect config control events
                            m_configuration.NamesChanged += ControlNamesChanged;
                            m_configuration.ActiveNameChanged += ControlActiveNameChanged;
                            // Notify parents for update
                            m_parent.SelectedListChanged(m_selectedList);

                            success = true;
                        }
                    }
                }
                m_controlDataDirty = false;
                if (!success)
                {
                    // Clearing again on failure removes the task source subscriptions made before
                    // the configuration check failed.
                    ClearControlData();
                }
            }
            return success;
        }
        /// <summary>
        /// Follows the same dirty pattern as the control layer. The ADM comes from Source.Source
        /// and needs a non-null property factory, whose Removed and Changed events both route to
        /// PropertySetPropertiesChanged.
        /// </summary>
        private bool ConnectADMDataIfDirty()
        {
            bool success = true;
            if (m_admDataDirty)
            {
                success = false;
                // Disconnect ADM, if any
                ClearADMData();
                // Get ADM from source
                if (m_source != null)
                {
                    m_adm = m_source.Source;
                    if (m_adm != null)
                    {
                        // Get property factory
                        m_propertyFactory = GetPropertyFactory(m_adm);
                        if (m_propertyFactory != null)
                        {
                            // Connect property factory signals
                            m_propertyFactory.Removed += PropertySetPropertiesChanged;
                            m_propertyFactory.Changed += PropertySetPropertiesChanged;
                            success = true;
                        }
                    }
                }
                m_admDataDirty = false;
                if (!success)
                {
                    ClearADMData();
                }
            }
            return success;
        }
        private bool ConnectTaskDataIfDirty()
        {
            // The && short-circuits, so a failed ADM connect leaves the control layer untouched in
            // this call.
            bool success = ConnectADMDataIfDirty() && ConnectControlDataIfDirty();
            // The task is reconnected only when its own flag is set. It comes from the control's
            // task source, and a source with no task counts as a failure.
            if (success && m_taskDataDirty)
            {
                success = false;
                // Disconnect old stuff, if any
                ClearTaskData();
                // Connect task
                if (m_taskSource != null && m_taskSource.Task != null)
                {
                    // Assigning through the property raises TaskDataChanged.
                    Task = m_taskSource.Task;
                    // Connect to task events
                    Task.DataSelectionsChanged += TaskDataSelectionsChanged;
                    Task.ColorChanged += TaskColorChanged;
                    // Get task color
                    m_taskColor = Task.Color;
                    success = true;
                }
                m_taskDataDirty = false;
                if (!success)
                {
                    ClearTaskData();
                }
            }
            return success;
        }
        /// <summary>
        /// Rebuilds the factory list and the selection list when the data selection layer is dirty.
        /// The list update below also runs when no factory could be connected, building the list
        /// from the cleared state alone. The dirty flag is reset either way, while the return value
        /// reports whether factories were connected.
        /// </summary>
        private bool ConnectDataSelectionDataIfDirty()
        {
            bool success = ConnectTaskDataIfDirty();
            if (success && m_dataSelectionDataDirty)
            {
                success = false;
                // Disconnect data selections, data factories and data items
                ClearDataSelectionData();
                // If single data selection only is required,
                ISingleDataSelectionSource sdsSource = null;
                DataSelection sdsTarget = null;
                // In single mode only the source's current DataSelection is wanted; when it is
                // null, no factory is connected and the result is false.
                if (m_singleDataSelectionOnly)
                {
                    // get data selection from single data selection source
                    sdsSource = (ISingleDataSelectionSource)m_taskSource;
                    sdsTarget = sdsSource.DataSelection;

                }
                if (!m_singleDataSelectionOnly || sdsTarget != null)
                {
                    // Connect task, if any
                    if (Task != null)
                    {
                        // Get data selections pipeline from task
                        DataSelections dataSelections = Task.DataSelections;
                        // A task with a null DataSelections collection leaves success false.
                        if (dataSelections != null)
                        {
                            success = true;
                            // For every data selection in pipeline, check if it has factories
                            for (int i = 0; i < dataSelections.Count; i++)
                            {
                                // Entries are compared with the single-mode target using ==. Data
                                // selections that do not implement IDataFactory for these type
                                // arguments are skipped.
                                DataSelection dataSelection = dataSelections[i];
                                // If only a single selection is required,
                                // then skip loop until required selection
                                if (!m_singleDataSelectionOnly || sdsTarget == dataSelection)
                                {
                                    // If data selection is a data factory, then connect to it
                                    if (dataSelection is IDataFactory<TKey, TValue, TData> factory)
                                    {
                                        // Each recorded factory gets the five event subscriptions
                                        // that ClearDataSelectionData later removes.
                                        m_factoryList.Add(factory);
                                        // Connect to factory
                                        factory.Added += FactoryDataItemsAdded;
                                        factory.Removed += FactoryDataItemsRemoved;
                                        factory.IconsChanged += FactoryIconsChanged;
                                        factory.StatusChanged += FactoryStatusChanged;
                                        factory.Terminating += FactoryTerminating;
                                    }
                                }
                            }
                        }
                    }
                }

                #region Update selection list
                // Get selection items from keys stored in factories
                bool factoryFound = false;
                // Each key's info is refreshed first, which also supplies isUndefined. A key is
                // added once; keys whose combined state is fully Undefined are added only while
                // ViewUndefinedItemsMode is on, and PartUndefined keys pass the filter.
                foreach (IDataFactory<TKey, TValue, TData> factory in m_factoryList)
                {
                    // factoryFound becomes true once any factory has at least one key, and later
                    // factories do not reset it.
                    if (!factoryFound)
                    {
                        factoryFound = factory.Keys.Count > 0;
                    }
                    foreach (TKey keyName in factory.Keys)
                    {
                        bool isUndefined = false;
                        RefreshDataItemInfo(keyName, ref isUndefined);
                        if (!m_selectionList.Contains(keyName))
                        {
                            if (!isUndefined || m_viewUndefinedItemsMode)
                            {
                                m_selectionList.Add(keyName);
                            }
                        }
                    }
                }
                // Get selection items from current selected names,
                // to update data items info
                foreach (TKey keyName in m_selectedList)
                {
                    // Selected names that were not added to the selection list still get their
                    // info refreshed, so the selected list shows current icons and states.
                    if (!m_selectionList.Contains(keyName))
                    {
                        RefreshDataItemInfo(keyName);
                    }
                }
                // notify changes
                if (factoryFound)
                {
                    // SelectionListChanged is sent only when some factory has keys, while
                    // InvalidateSelectedList is sent on each rebuild.
                    m_parent.SelectionListChanged(m_selectionCollection);
                }
                m_parent.InvalidateSelectedList();
                #endregion

                m_dataSelectionDataDirty = false;
            }
            return success;

        }
        private void ConnectSelectionData()
        {
            // The boolean result is discarded.
            ConnectDataSelectionDataIfDirty();
        }
        private void ConnectSelectedData()
        {
            // Connects only the control layer, independent of the ADM.
            ConnectControlDataIfDirty();
        }
        #endregion
        #region Data Events
        /// <summary>
        /// Only the ADM flags are set here. ConnectControlDataIfDirty does nothing unless the
        /// control is also dirty, so the ADM, task and data selections are rebuilt on the next call
        /// that runs ConnectSelectionData.
        /// </summary>
        private void SourceChanged(object sender, EventArgs e)
        {
            SetADMDataDirty();
            ConnectControlDataIfDirty();
        }
        /// <summary>
        /// Names are added without the undefined filter used in a full rebuild, and each one's info
        /// is refreshed. The parent is notified once per event with a non-empty list.
        /// </summary>
        private void FactoryDataItemsAdded(object sender, NamesChangedEventArgs<TKey> e)
        {
            if (e.Names.Count > 0)
            {
                // Add names to selection
                foreach (TKey keyName in e.Names)
                {
                    if (!m_selectionList.Contains(keyName))
                    {
                        m_selectionList.Add(keyName);
                    }
                    RefreshDataItemInfo(keyName);
                }
                // notify changes
                m_parent.SelectionListChanged(m_selectionCollection);
            }
        }
        private void FactoryDataItemsRemoved(object sender, NamesChangedEventArgs<TKey> e)
        {
            if (e.Names.Count > 0)
            {
                // Remove names from selection
                foreach (TKey keyName in e.Names)
                {
                    // Check if data item should be removed from selection
                    if (m_selectionList.Contains(keyName) && ! m_selectedList.Contains(keyName))
                    {
                        // A removed key stays in the selection list while it is still selected.
                        // Its info is refreshed in either case.
                        m_selectionList.Remove(keyName);
                    }
                    RefreshDataItemInfo(keyName);
                }
                // notify changes
                m_parent.SelectionListChanged(m_selectionCollection);
            }
        }
        /// <summary>
        /// Only keys currently in the selection list are refreshed, yet both lists are invalidated
        /// even when no key matched.
        /// </summary>
        private void FactoryIconsChanged(object sender, NamesChangedEventArgs<TKey> e)
        {
            // Update data item infos
            foreach (TKey keyName in e.Names)
            {
                if (m_selectionList.Contains(keyName))
                {
                    RefreshDataItemInfo(keyName);
                }
            }
            // notify changes
            m_parent.InvalidateSelectionList();
            m_parent.InvalidateSelectedList();
        }
        /// <summary>
        /// Handled like icon changes. Recomputed states can move a listed key between Defined,
        /// PartUndefined and Undefined without adding it to or removing it from the list.
        /// </summary>
        private void FactoryStatusChanged(object sender, NamesChangedEventArgs<TKey> e)
        {
            // Update data item infos
            foreach (TKey keyName in e.Names)
            {
                if (m_selectionList.Contains(keyName))
                {
                    RefreshDataItemInfo(keyName);
                }
            }
            // notify changes
            m_parent.InvalidateSelectionList();
            m_parent.InvalidateSelectedList();
        }
        /// <summary>
        /// The terminating factory is not removed on its own. The whole data selection layer is
        /// rebuilt from the task's current pipeline, which first detaches every factory.
        /// </summary>
        private void FactoryTerminating(object sender, EventArgs e)
        {
            // data selections dirty on data factory terminating
            m_dataSelectionDataDirty = true;
            ConnectSelectionData();
        }
        /// <summary>
        /// A new task invalidates the task and data selection layers but not the ADM or the
        /// control.
        /// </summary>
        private void ControlTaskChanged(object sender, EventArgs e)
        {
            // Set task data dirty on task changed
            SetTaskDataDirty();
            ConnectSelectionData();
        }
        /// <summary>
        /// In single mode a different selection on the source means a different set of factories.
        /// </summary>
        private void ControlDataSelectionChanged(object sender, EventArgs e)
        {
            // data selections dirty on data selection changed.
            m_dataSelectionDataDirty = true;
            ConnectSelectionData();
        }
        private void TaskDataSelectionsChanged(object sender, EventArgs e)
        {
            // data selections dirty on task data selections changed
            m_dataSelectionDataDirty = true;
            ConnectSelectionData();
        }
        /// <summary>
        /// Subscribed only while Task is non-null, because ClearTaskData unsubscribes before
        /// nulling it.
        /// </summary>
        private void TaskColorChanged(object sender, EventArgs e)
        {
            // Get task color
            m_taskColor = Task.Color;
            // Notify changed
            OnTaskDataChanged(EventArgs.Empty);
        }
        /// <summary>
        /// Reads the list reference kept from Names at connect time. In view-all mode, newly
        /// selected names are appended to the selection list; names no longer selected stay in it.
        /// </summary>
        private void ControlNamesChanged(object sender, EventArgs e)
        {
            m_fullyDisplayedSelectedList = true;
            // Update data item info from selected item names
            foreach (TKey name in m_selectedList)
            {
                RefreshDataItemInfo(name);
                if (m_viewAllItemsMode && !m_selectionList.Contains(name))
                {
                    m_selectionList.Add(name);
                }
                m_fullyDisplayedSelectedList &= m_configuration.IsDisplayed(name);
            }
            m_parent.SelectedListChanged(m_selectedList);
        }
        private void ControlActiveNameChanged(object sender, EventArgs e)
        {
            // Forwards the configuration's Active key to the parent.
            m_parent.ActiveSelectedChanged(m_configuration.Active);
        }
        private void PropertySetPropertiesChanged(object sender, PropertyFactoryItemChangedEventArgs<TKey> e)
        {
            // Only keys that already have info are refreshed. Property changes for other keys are
            // ignored, and the parent is not notified.
            if (m_dataItemInfoTable.ContainsKey(e.Key))
            {
                RefreshDataItemInfo(e.Key);
            }
        }
        /// <summary>
        /// Each case goes through the property setters, which write the same value back to shared
        /// state; their equality checks stop the round trip. A null or empty PropertyName switches
        /// view-all mode off, and other names are ignored.
        /// </summary>
        private void SharedStateChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == m_treeViewModeStateName)
            {
                var treeViewMode = (SharedStateTreeViewMode)m_sharedState[m_treeViewModeStateName];
                ViewAllItemsMode = treeViewMode == SharedStateTreeViewMode.ShowAll;
            }
            else if (e.PropertyName == m_showUndefinedStateName)
            {
                ViewUndefinedItemsMode = (bool)m_sharedState[m_showUndefinedStateName];
            }
            else if (string.IsNullOrEmpty(e.PropertyName))
            {
                ViewAllItemsMode = false;
            }
        }
        #endregion
        #region Refresh data
        /// <summary>
        /// Overload for callers that do not need the undefined flag.
        /// </summary>
        private bool RefreshDataItemInfo(TKey keyName)
        {
            bool undefined = false;
            return RefreshDataItemInfo(keyName, ref undefined);
        }
        /// <summary>
        /// Recomputes a key's display name, icon, combined state and displayed flag and stores
        /// them. It returns true when the entry was created or any value changed. isUndefined is
        /// set true only for a fully Undefined combined state, which includes the case of no
        /// connected factory.
        /// </summary>
        private bool RefreshDataItemInfo(TKey keyName, ref bool isUndefined)
        {
            bool updated = false;

            // Get display name
            string displayName = GetDisplayNameDataItemProperty(keyName);
            // When GetDisplayNameDataItemProperty gives no name, the quantified name or ToString
            // is used instead.
            if (string.IsNullOrEmpty(displayName) && keyName is QuantifiedName name)
            {
                displayName = name.Name;
            }
            else if (string.IsNullOrEmpty(displayName))
            {
                displayName = keyName.ToString();
            }


            // Get icon
            System.Drawing.Icon icon = null;
            // The first factory in m_factoryList order that returns an icon wins; when none does,
            // the shared NoDataIcon is used.
            foreach (IDataFactory<TKey, TValue, TData> factory in m_factoryList)
            {
                icon = factory.GetIcon(keyName);
                if (icon != null)
                {
                    break;
                }
            }
            if (icon == null)
            {
                icon = BaseConfigurationPageTree.NoDataIcon;
            }

            // Get combined state
            CombinedDataState combinedState = CombinedDataState.Undefined;
            // anyState records whether an earlier factory already contributed a state; states are
            // merged in factory list order.
            bool anyState = false;
            foreach (var factory in m_factoryList)
            {
                DataState state = factory.GetState(keyName);
                // Trace for factories reporting Defined, Defined, Undefined: the first Defined
                // gives Defined, the second is excluded by the guard and changes nothing, and the
                // Undefined then gives PartUndefined. Undefined followed by Defined also ends as
                // PartUndefined, and once PartUndefined is reached neither case changes it.
                // DataState values other than these three cases leave the state unchanged.
                switch (state)
                {
                    case DataState.Cyclic:
                        combinedState = CombinedDataState.Cyclic;
                        anyState = true;
                        break;
                    case DataState.Defined:
                        if (!anyState || (combinedState != CombinedDataState.Defined &&
                            combinedState != CombinedDataState.PartUndefined))
                        {
                            combinedState = (anyState) ?
                                ((combinedState == CombinedDataState.Undefined) ?
                                    CombinedDataState.PartUndefined : CombinedDataState.Defined) :
                                CombinedDataState.Defined;
                            anyState = true;
                        }
                        break;
                    case DataState.Undefined:
                        if (!anyState || (combinedState != CombinedDataState.Undefined &&
                            combinedState != CombinedDataState.PartUndefined))
                        {
                            combinedState = (anyState) ?
                                ((combinedState == CombinedDataState.Defined) ?
                                    CombinedDataState.PartUndefined : CombinedDataState.Undefined) :
                                CombinedDataState.Undefined;
                            anyState = true;
                        }
                        break;
                }
                // Cyclic overrides every other state, so the loop stops at the first factory that
                // reports it.
                if (combinedState == CombinedDataState.Cyclic)
                {
                    break;
                }
            }
            // PartUndefined counts as defined here, so such keys pass the undefined filter in the
            // list rebuild.
            isUndefined = combinedState == CombinedDataState.Undefined;

            // Get displayed
            bool displayed = true;
            // Without a connected configuration every key counts as displayed.
            if (m_configuration != null)
            {
                displayed = m_configuration.IsDisplayed(keyName);
            }

            #region Update item info
            DataItemInfo dataItemInfo = null;
            // The icon is compared by reference. An existing entry is mutated in place, so
            // references held elsewhere see the new values.
            if (m_dataItemInfoTable.TryGetValue(keyName, out dataItemInfo))
            {
                // Update
                updated = dataItemInfo.DisplayName != displayName ||
                    dataItemInfo.Icon != icon ||
                    dataItemInfo.CombinedState != combinedState ||
                    dataItemInfo.Displayed != displayed;
                if (updated)
                {
                    dataItemInfo.DisplayName = displayName;
                    dataItemInfo.Icon = icon;
                    dataItemInfo.CombinedState = combinedState;
                    dataItemInfo.Displayed = displayed;
                }
            }
            else
            {
                // Create
                m_dataItemInfoTable.Add(keyName, new DataItemInfo(displayName, icon, combinedState, displayed));
                updated = true;
            }
            #endregion

            return updated;
        }
        #endregion
        #region Events
        private void OnTaskDataChanged(EventArgs e)
        {
            TaskDataChanged?.Invoke(this, e);
        }
        #endregion
        #region IDisposable
        /// <summary>
        /// ClearControlData also clears the task and data selections and sends the parent a null
        /// selected list. ClearADMData then drops the property factory subscriptions, and the
        /// shared state handler is removed last.
        /// </summary>
        public void Dispose()
        {
            ClearControlData();
            ClearADMData();
            m_sharedState.PropertyChanged -= SharedStateChanged;
        }
        #endregion
    }
}
