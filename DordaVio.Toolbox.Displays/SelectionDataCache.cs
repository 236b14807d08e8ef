/*
 * Keeps, for one configuration page, the names a display can show and a DataItemInfo for each of
 * them. Hooks are chained in a fixed order: Source leads to Adm, and Control leads to a task
 * source, then to Task, then to its data selections. Each level detaches the level below before it
 * attaches the new one. Subclasses supply names through the abstract hooks and report changes with
 * Add, Remove and Refresh. These paths all go through Refresh(key), which keeps m_dataItemInfos
 * current, and then invalidate the page. Names load lazily on the first read of AvailableNames or
 * SelectedNames. Selected names come from the display's ISingleConfiguration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using DordaVio.Toolbox.Integration;

namespace DordaVio.Toolbox.Displays
{
	public abstract class SelectionDataCache<TKey> : IDisposable where TKey : IComparable<TKey>, IEquatable<TKey>
	{
		private readonly SelectionConfigurationPage<TKey> m_configurationPage;

		/// <summary>
		/// Color.Empty while no task is attached. Otherwise it is copied from Task.Color and
		/// updated on ColorChanged.
		/// </summary>
		private Color m_taskColor = Color.Empty;

		private ISource? m_source;
		private IDisplay? m_control;
		/// <summary>
		/// Stays true unless a selected key reports IsDisplayed false. It is reset to true when the
		/// control is detached and each time the names are recomputed.
		/// </summary>
		bool m_areAllSelectedItemsVisible = true;
		private ISingleConfiguration<TKey>? m_controlConfiguration;
		private ADM? m_adm;
		private Task? m_task;
		private ITaskSource? m_taskSource;
		private ISingleDataSelectionSource? m_singleDataSelectionSource;
		private List<DataSelection> m_dataSelections = new List<DataSelection>();
		/// <summary>
		/// Every change raises AvailableNamesChanged through the handler attached in the
		/// constructor.
		/// </summary>
		private readonly ObservableCollection<TKey> m_availableNames = [];
		private IOrdering<TKey>? m_ordering;
		/// <summary>
		/// The configuration's own Names list, not a copy. It is null when the control does not
		/// implement ISingleConfiguration.
		/// </summary>
		private IList<TKey>? m_selectedNames;
		/// <summary>
		/// Holds one info per key that has ever been refreshed. This class owns them: they are
		/// disposed on Remove and on Dispose.
		/// </summary>
		private readonly Dictionary<TKey, DataItemInfo> m_dataItemInfos = new Dictionary<TKey, DataItemInfo>();
		private bool m_showAllItems;
		bool m_showUndefinedItems = true;
		readonly SharedState m_sharedState = new SharedState();
		private static readonly Icon BrokenIcon = new Icon(typeof(BaseConfigurationPageTree), "Resources.Icons.Broken.ico");
		private static readonly string s_showUndefinedStateName = SharedState.GetStandardSharedStateIdentifier(StandardSharedState.ShowUndefined);
		private static readonly string s_treeViewModeStateName = SharedState.GetStandardSharedStateIdentifier(StandardSharedState.TreeViewMode);


		/// <summary>
		/// A missing shared-state entry is written with its default (Available mode, show undefined
		/// true), so later reads find a value. The handlers are attached last, so these writes do
		/// not reach m_sharedState_PropertyChanged. Example: a stored mode of All sets
		/// m_showAllItems to true.
		/// </summary>
		public SelectionDataCache(SelectionConfigurationPage<TKey> configurationPage)
		{
			if (configurationPage == null)
			{
				throw new ArgumentNullException(nameof(configurationPage));
			}

			this.m_configurationPage = configurationPage;

			object? mode = m_sharedState[s_treeViewModeStateName];

			if (mode != null)
			{
				SharedStateTreeViewMode sharedStateMode = (SharedStateTreeViewMode)mode;

				m_showAllItems = (sharedStateMode == SharedStateTreeViewMode.All);
			}
			else
			{
				m_sharedState[s_treeViewModeStateName] = SharedStateTreeViewMode.Available;
			}

			object? showUndefined = m_sharedState[s_showUndefinedStateName];

			if (showUndefined != null)
			{
				m_showUndefinedItems = (bool)showUndefined;
			}
			else
			{
				m_sharedState[s_showUndefinedStateName] = true;
			}

			m_sharedState.PropertyChanged += m_sharedState_PropertyChanged;
			m_availableNames.CollectionChanged += m_availableNames_CollectionChanged;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// IsDisposing is set first so subclass hooks can see it. The handlers are detached before
		/// the collection is cleared, so the Clear raises no AvailableNamesChanged. Setting Control
		/// to null unwinds the task and data-selection hooks, and setting Source to null unwinds
		/// the ADM hooks.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
                IsDisposing = true;

                m_sharedState.PropertyChanged -= m_sharedState_PropertyChanged;
				m_availableNames.CollectionChanged -= m_availableNames_CollectionChanged;

				m_selectedNames = null;

				m_availableNames.Clear();

				foreach (DataItemInfo info in m_dataItemInfos.Values)
				{
					info.Dispose();
				}

				m_dataItemInfos.Clear();

				Control = null;
				Source = null;
			}
		}

		public ISource? Source
		{
			get
			{
				return m_source;
			}

			set
			{
				if (m_source != value)
				{
					if (m_source != null)
					{
						m_source.SourceChanged -= m_source_SourceChanged;
						Adm = null;
					}

					m_source = value;

					if (m_source != null)
					{
						m_source.SourceChanged += m_source_SourceChanged;
						Adm = m_source.Source;
					}
				}
			}
		}

		public ADM? Adm 
		{ 
			get 
			{ 
				return m_adm; 
			} 
			
			// OnUnhookAdm runs while m_adm still holds the old ADM. OnHookupAdm runs after the new
			// one is stored, so both hooks can read Adm.
			private set
			{
				if(value != m_adm)
				{
					if(m_adm != null)
					{
						m_adm.Terminating -= m_adm_Terminating;
						OnUnhookAdm();
					}
					m_adm = value;
					if (m_adm != null)
					{
						m_adm.Terminating += m_adm_Terminating;
						OnHookupAdm();
					}
				}
			}
		}
		protected bool IsDisposing 
		{ 
			get; 
			private set; 
		}

		public IDisplay? Control
		{
			get
			{
				return m_control;
			}

			// The old control is unwound first: dropping the task source releases the task and its
			// data selections. Then OnControlChanged runs, and then the new control is searched
			// and hooked. UpdateSelectedNames runs on every real change, so SelectedNamesChanged
			// fires even when the new control is null.
			set
			{
				if (m_control != value)
				{
					if (m_control != null)
					{
						// Unhook all previous events and options
						TaskSource = null;
						m_selectedNames = null;
						m_areAllSelectedItemsVisible = true;

						if (m_controlConfiguration != null)
						{
							m_controlConfiguration.NamesChanged -= m_controlConfiguration_NamesChanged;
							m_controlConfiguration.ActiveNameChanged -= m_controlConfiguration_ActiveNameChanged;

							m_controlConfiguration = null;
						}
					}

					m_control = value;

					OnControlChanged();

					if (m_control != null)
					{
						// Find source
						foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(m_control))
						{
							if (typeof(ITaskSource).IsAssignableFrom(pd.PropertyType))
							{
								TaskSource = (ITaskSource?)pd.GetValue(m_control);
								break;
							}
						}

						// Hookup
						m_controlConfiguration = m_control as ISingleConfiguration<TKey>;

						if (m_controlConfiguration != null)
						{
							m_controlConfiguration.NamesChanged += m_controlConfiguration_NamesChanged;
							m_controlConfiguration.ActiveNameChanged += m_controlConfiguration_ActiveNameChanged;
						}
					}

					UpdateSelectedNames();
				}
			}
		}

		protected virtual void OnControlChanged()
		{ }

		private ITaskSource? TaskSource
		{
			get
			{
				return this.m_taskSource;
			}

			// m_singleDataSelectionSource is set before Task is assigned, so HookupDataSelections
			// takes the single-selection branch. With such a source only its one DataSelection is
			// tracked, and task-level DataSelectionsChanged is ignored.
			set
			{
				if (value != m_taskSource)
				{
					if (m_taskSource != null)
					{
						m_taskSource.TaskChanged -= m_taskSource_TaskChanged;

						if (m_singleDataSelectionSource != null)
						{
							m_singleDataSelectionSource.DataSelectionChanged -= m_singleDataSelectionSource_DataSelectionChanged;
							m_singleDataSelectionSource = null;
						}

						Task = null;
					}

					m_taskSource = value;

					if (m_taskSource != null)
					{
						m_taskSource.TaskChanged += m_taskSource_TaskChanged;
						m_singleDataSelectionSource = m_taskSource as ISingleDataSelectionSource;

						if (m_singleDataSelectionSource != null)
						{
							// This means that we only want ONE data selection
							m_singleDataSelectionSource.DataSelectionChanged += m_singleDataSelectionSource_DataSelectionChanged;
						}

						Task = m_taskSource.Task;
					}
				}
			}
		}

		public Task? Task
		{
			get
			{
				return m_task;
			}

			// The old task's selections are unhooked (which also clears the available names)
			// before its events are detached, and the color resets to Empty. TaskDataChanged is
			// raised on every real change, including a change to null.
			private set
			{
				if (m_task != value)
				{
					if (m_task != null)
					{
						UnhookDataSelections();
						m_task.Terminating -= m_task_Terminating;
						m_task.DataSelectionsChanged -= m_task_DataSelectionsChanged;
						m_task.ColorChanged -= m_task_ColorChanged;
						m_task = null;
						m_taskColor = Color.Empty;
					}

					m_task = value;

					if (m_task != null)
					{
						m_task.Terminating += m_task_Terminating;
						m_task.DataSelectionsChanged += m_task_DataSelectionsChanged;
						m_task.ColorChanged += m_task_ColorChanged;
						
						m_taskColor = m_task.Color;

						HookupDataSelections();
					}

					OnTaskDataChanged();
				}
			}
		}

		public event EventHandler? TaskDataChanged;

		private void OnTaskDataChanged()
		{
			if (TaskDataChanged != null)
			{
				TaskDataChanged(this, EventArgs.Empty);
			}
		}

		public Color TaskColor
		{
			get
			{
				return m_taskColor;
			}
		}

		public ObservableCollection<TKey> AvailableNames
		{
			get
			{
				// The flag is set before OnLoadNames runs, so a read of AvailableNames or
				// SelectedNames made inside OnLoadNames returns at once instead of recursing.
				// Loading happens once, on the first read of either property.
				if (!this.NamesRequested)
				{
					this.NamesRequested = true;
					OnLoadNames();
					UpdateSelectedNames();
				}

				return m_availableNames;
			}
		}

		public event EventHandler? AvailableNamesChanged;

		private void OnAvailableNamesChanged()
		{
			if (AvailableNamesChanged != null)
			{
				AvailableNamesChanged(this, EventArgs.Empty);
			}
		}

		void m_availableNames_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
		{
			OnAvailableNamesChanged();
		}

		/// <summary>
		/// Triggers the same one-time load as AvailableNames. The result can be null when the
		/// control has no ISingleConfiguration.
		/// </summary>
		public IList<TKey>? SelectedNames
		{
			get
			{
				if (!this.NamesRequested)
				{
					this.NamesRequested = true;
					OnLoadNames();
					UpdateSelectedNames();
				}

				return m_selectedNames;
			}
		}

		public event EventHandler? SelectedNamesChanged;

		private void OnSelectedNamesChanged()
		{
			if (SelectedNamesChanged != null)
			{
				SelectedNamesChanged(this, EventArgs.Empty);
			}
		}

		protected abstract void OnHookupAdm();
		protected abstract void OnUnhookAdm();
		protected abstract void OnLoadNames();
		protected abstract void OnHookupDataSelection(DataSelection dataSelection);
		protected abstract void OnUnhookDataSelection(DataSelection dataSelection);
		/// <summary>
		/// When disposeWhenFinished is true, the returned icon's ownership passes to the
		/// DataItemInfo. A null result is replaced by BrokenIcon, which is never marked for
		/// disposal.
		/// </summary>
		protected abstract Icon? GetIcon(TKey key, out bool disposeWhenFinished);
		protected abstract CombinedDataState GetState(TKey key);
		protected abstract string GetDisplayName(TKey keyName);

		protected bool NamesRequested { get; private set; } = false;

		public bool AreAllSelectedItemsVisible
		{
			get
			{
				return m_areAllSelectedItemsVisible;
			}
		}

		public bool ShowAllItems
		{
			get
			{
				return m_showAllItems;
			}

			// The shared-state write raises PropertyChanged, which re-enters this setter with the
			// same value. The field is already updated, so the equality check makes that call a
			// no-op. The lists are then rebuilt and the page refreshed.
			set
			{
				if (m_showAllItems != value)
				{
					m_showAllItems = value;
					m_sharedState[s_treeViewModeStateName] = value ? SharedStateTreeViewMode.All : SharedStateTreeViewMode.Available;
					HookupDataSelections();

					m_configurationPage.RefreshViewAllItemsMode();
				}
			}
		}

		public bool ShowUndefinedItems
		{
			get
			{
				return m_showUndefinedItems;
			}

			// Follows the same order as ShowAllItems: store the value, rebuild the lists, refresh
			// the page.
			set
			{
				if (m_showUndefinedItems != value)
				{
					m_showUndefinedItems = value;
					m_sharedState[s_showUndefinedStateName] = value;
					HookupDataSelections();

					m_configurationPage.RefreshViewAllItemsMode();
				}
			}
		}

		public IOrdering<TKey>? Ordering
		{
			get
			{
				return this.m_ordering;
			}

			// An OrderChanged event from the current ordering is re-raised as OrderingChanged.
			protected set
			{
				if (value != this.m_ordering)
				{
					if (this.m_ordering != null)
					{
						this.m_ordering.OrderChanged -= this.m_ordering_OrderChanged;
					}

					this.m_ordering = value;

					if (this.m_ordering != null)
					{
						this.m_ordering.OrderChanged += this.m_ordering_OrderChanged;
					}

					this.OnOrderingChanged();
				}
			}
		}

		public event EventHandler? OrderingChanged;

		protected virtual void OnOrderingChanged()
		{
			if (this.OrderingChanged != null)
			{
				this.OrderingChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Returns null for a key that was never refreshed or that has since been removed.
		/// </summary>
		public DataItemInfo? GetInfo(TKey keyName)
		{
			DataItemInfo? info = null;

			if (m_dataItemInfos.ContainsKey(keyName))
			{
				info = m_dataItemInfos[keyName];
			}

			return info;
		}

		/// <summary>
		/// The task is cleared before Adm, so OnUnhookDataSelection calls happen before
		/// OnUnhookAdm.
		/// </summary>
		void m_adm_Terminating(object? sender, EventArgs e)
		{
			Task = null;
			Adm = null;
		}

		/// <summary>
		/// Detaches every selection and empties both lists. In show-all mode the selected names are
		/// refreshed and put back, and undefined ones return only when ShowUndefinedItems is set.
		/// Example: selected [A, B] with B undefined and undefined items hidden leaves available =
		/// [A].
		/// </summary>
		void UnhookDataSelections()
		{
			using (new PreventReentrancy())
			{
				foreach (DataSelection dataSelection in m_dataSelections)
				{
					dataSelection.Terminating -= dataSelection_Terminating;
					OnUnhookDataSelection(dataSelection);
				}

				m_dataSelections.Clear();

				m_availableNames.Clear();

				if (m_showAllItems)
				{
					if (m_selectedNames != null)
					{
						foreach (TKey key in m_selectedNames)
						{
							bool isUndefined = false;
                            Refresh(key, ref isUndefined);

							if (!isUndefined || m_showUndefinedItems)
							{
                                m_availableNames.Add(key);
							}
						}
					}
				}
			}
		}

		virtual protected bool PassesFilter(TKey name)
		{
			return true;
		}

		/// <summary>
		/// Always starts from a full unhook, so with no task the lists stay as that unhook left
		/// them. Once names have been requested, any selected name missing from the available list
		/// is refreshed so its info reflects the new selections. It is not added here.
		/// </summary>
		void HookupDataSelections()
		{
			UnhookDataSelections();

			if (m_task != null)
			{
				if (m_singleDataSelectionSource != null)
				{
					DataSelection dataSelection = m_singleDataSelectionSource.DataSelection;

					if (dataSelection != null)
					{
						m_dataSelections.Add(dataSelection);
					}
				}
				else
				{
					DataSelections dataSelections = this.Task.DataSelections;

					if (dataSelections != null)
					{
						foreach (DataSelection dataSelection in dataSelections)
						{
							m_dataSelections.Add(dataSelection);
						}
					}
				}

				using (new PreventReentrancy())
				{
					foreach (DataSelection dataSelection in m_dataSelections)
					{
						dataSelection.Terminating += dataSelection_Terminating;
						OnHookupDataSelection(dataSelection);
					}

					if (NamesRequested)
					{
						if (m_selectedNames != null)
						{
							foreach (TKey key in m_selectedNames)
							{
								if (!m_availableNames.Contains(key))
								{
                                    bool isUndefined = false;
                                    Refresh(key, ref isUndefined);
								}
							}
						}
					}
				}
			}
		}

		void dataSelection_Terminating(object? sender, EventArgs e)
		{
			DataSelection data = (DataSelection)sender!;

			// The Contains check skips a selection that an earlier unhook has already dropped.
			if (m_dataSelections.Contains(data))
			{
				data.Terminating -= dataSelection_Terminating;

				m_dataSelections.Remove(data);
				OnUnhookDataSelection(data);
			}
		}

		/// <summary>
		/// Every name that passes the filter is refreshed, even one already listed. It is added
		/// only if it is absent and either defined or allowed as undefined. hasNewNames turns true
		/// on any passing name, so the page is invalidated even when nothing was added. Example:
		/// for X undefined with undefined items hidden, an info is created but X is not listed.
		/// </summary>
		protected void Add(IEnumerable<TKey> names)
		{
			if (names.Any())
			{
				bool hasNewNames = false;

				using (new PreventReentrancy())
				{
					foreach (TKey keyName in names)
					{
						if (PassesFilter(keyName))
						{
							hasNewNames = true;

							bool isUndefined = false;
							Refresh(keyName, ref isUndefined);

							if (!m_availableNames.Contains(keyName))
							{
								if (!isUndefined || m_showUndefinedItems)
								{
									m_availableNames.Add(keyName);
								}
							}
						}
					}
				}

				if (hasNewNames)
				{
					m_configurationPage.InvalidateAvailableNames();
					m_configurationPage.InvalidateSelectedNames();
				}
			}
		}

		/// <summary>
		/// A selected name is kept and only refreshed, so its info can show its new, possibly
		/// undefined, state. Any other name leaves the list, and its info is removed and disposed.
		/// The page is invalidated only when something was actually removed.
		/// </summary>
		protected void Remove(IEnumerable<TKey> names)
		{
			if (names.Any())
			{
				bool hasRemovedNames = false;

				using (new PreventReentrancy())
				{
					foreach (TKey keyName in names)
					{
						if (m_selectedNames != null && m_selectedNames.Contains(keyName))
						{
							bool isUndefined = false;
							Refresh(keyName, ref isUndefined);
						}
						else
						{
							hasRemovedNames |= m_availableNames.Remove(keyName);

							DataItemInfo? info = null;

							if (m_dataItemInfos.TryGetValue(keyName, out info))
							{
								hasRemovedNames = true;
								m_dataItemInfos.Remove(keyName);
								info.Dispose();
							}
						}
					}
				}

				if (hasRemovedNames)
				{
					m_configurationPage.InvalidateAvailableNames();
					m_configurationPage.InvalidateSelectedNames();
				}
			}
		}

		/// <summary>
		/// Only names already in the available list are refreshed. The page is invalidated whenever
		/// the input is non-empty, even if no name matched.
		/// </summary>
		protected void Refresh(IEnumerable<TKey> names)
		{
			if (names.Any())
			{
				using (new PreventReentrancy())
				{
					foreach (TKey keyName in names)
					{
						if (m_availableNames.Contains(keyName))
						{
							bool isUndefined = false;
							Refresh(keyName, ref isUndefined);
						}
					}
				}

				m_configurationPage.InvalidateAvailableNames();
				m_configurationPage.InvalidateSelectedNames();
			}
		}

		void m_source_SourceChanged(object? sender, EventArgs e)
		{
			// This handler is attached only while m_source is non-null.
			this.Adm = m_source!.Source;
		}

		void m_taskSource_TaskChanged(object? sender, EventArgs e)
		{
			this.Task = m_taskSource!.Task;
		}

		void m_singleDataSelectionSource_DataSelectionChanged(object? sender, EventArgs e)
		{
			HookupDataSelections();
		}

		void m_task_Terminating(object? sender, EventArgs e)
		{
			this.Task = null;
		}

		void m_task_DataSelectionsChanged(object? sender, EventArgs e)
		{
			// With a single-selection source, that source's own event drives rebuilds instead.
			if (m_singleDataSelectionSource == null)
			{
				HookupDataSelections();
			}
		}

		void m_task_ColorChanged(object? sender, EventArgs e)
		{
			m_taskColor = Task!.Color;
			OnTaskDataChanged();
		}


		void m_controlConfiguration_NamesChanged(object? sender, EventArgs e)
		{
			UpdateSelectedNames();
		}

		/// <summary>
		/// When there is no configuration, the selected names become null and SelectedNamesChanged
		/// is still raised. Each key is refreshed. In show-all mode each missing key is added
		/// regardless of whether it is undefined. Visibility is an AND over IsDisplayed: one false
		/// makes it false, and an empty or null list leaves it true.
		/// </summary>
		void UpdateSelectedNames()
		{
			m_areAllSelectedItemsVisible = true;
            m_selectedNames = m_controlConfiguration?.Names;

			if (m_selectedNames != null && m_selectedNames.Any())
			{
				using (new PreventReentrancy())
				{
					foreach (TKey key in m_selectedNames)
					{
						bool isUndefined = false;
                        Refresh(key, ref isUndefined);

						if (m_showAllItems)
						{
							if (!m_availableNames.Contains(key))
							{
								m_availableNames.Add(key);
							}
						}

						// Non-null here, because m_selectedNames was read from it.
						m_areAllSelectedItemsVisible &= m_controlConfiguration!.IsDisplayed(key);
					}
				}
			}

			OnSelectedNamesChanged();
		}

		void m_controlConfiguration_ActiveNameChanged(object? sender, EventArgs e)
		{
			m_configurationPage.SetActiveName(m_controlConfiguration!.Active);
		}

		void m_sharedState_PropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == s_treeViewModeStateName)
			{
				SharedStateTreeViewMode treeViewMode = (SharedStateTreeViewMode)m_sharedState[s_treeViewModeStateName]!;
				ShowAllItems = treeViewMode == SharedStateTreeViewMode.All;
			}
			else if (e.PropertyName == s_showUndefinedStateName)
			{
				ShowUndefinedItems = (bool)m_sharedState[s_showUndefinedStateName]!;
			}
			else if(string.IsNullOrEmpty(e.PropertyName))
			{
                ShowAllItems = false;
            }
		}

		void m_ordering_OrderChanged(object? sender, EventArgs e)
		{
			OnOrderingChanged();
		}

		/// <summary>
		/// Reports through isUndefined whether GetState returned Undefined. An existing info is
		/// marked dirty. Otherwise a new info is created, holding the four update callbacks. In
		/// both cases the new state is stored on the info.
		/// </summary>
		void Refresh(TKey keyName, ref bool isUndefined)
		{
			CombinedDataState state = GetState(keyName);

			isUndefined = (state == CombinedDataState.Undefined);

			DataItemInfo? info = null;
			if (m_dataItemInfos.TryGetValue(keyName, out info))
			{
				info.MarkDirty();
			}
			else
			{
				info = new DataItemInfo<TKey>(keyName, this.UpdateDisplayName, this.UpdateIcon, this.UpdateBitmapIcon, this.UpdateIsDisplayed);
				m_dataItemInfos.Add(keyName, info);
			}

			info.CombinedState = state;
		}

		void UpdateDisplayName(DataItemInfo info)
		{
			TKey keyName = ((DataItemInfo<TKey>)info).Key;

			info.DisplayName = GetDisplayName(keyName);
		}

		void UpdateIcon(DataItemInfo info)
		{
			TKey keyName = ((DataItemInfo<TKey>)info).Key;

            bool disposeWhenFinished;
            Icon? icon = GetIcon(keyName, out disposeWhenFinished);

			// The dispose flag is passed only for an icon that came from GetIcon. The shared
			// static BrokenIcon is never handed over for disposal.
			info.SetIcon(icon ?? BrokenIcon, disposeWhenFinished && icon != null);
		}

		void UpdateBitmapIcon(DataItemInfo info)
		{
		}

		void UpdateIsDisplayed(DataItemInfo info)
		{
			TKey keyName = ((DataItemInfo<TKey>)info).Key;
            // Without a configuration, an item counts as not displayed.
            info.IsDisplayed = m_controlConfiguration?.IsDisplayed(keyName) ?? false;
		}
	}
}
