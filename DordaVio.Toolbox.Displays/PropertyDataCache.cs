using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Forms;
using DordaVio;

namespace DordaVio.Toolbox.Displays
{
	/// <summary>
	/// This class defines the behavior of the cache of a particular property.
	/// </summary>
	/// <typeparam name="TKey">The type of the key of the property that this cache relates to.</typeparam>
	public abstract class PropertyDataCache<TKey>
        : IDisposable
		where TKey : IComparable<TKey>, IEquatable<TKey>
	{
		#region Construction -----------------------------------------------------
		/// <summary>
		/// Initializes a new instance of the PropertyDataCache class.
		/// </summary>
		/// <param name="configurationPage">The configuration page creating us.</param>
		public PropertyDataCache(PropertyConfigurationPage<TKey> configurationPage)
		{
			// The page is required because Add, Remove, Refresh and the active-name handler all
			// call into it without null checks.
			if (configurationPage == null)
			{
				throw new ArgumentNullException("configurationPage");
			}

			m_configurationPage = configurationPage;
		}
		#endregion
		#region IDisposable Implementation ---------------------------------------
		/// <summary>
		/// Release all resources used by this instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Releases the resources used by this instance.
		/// </summary>
		/// <param name="disposing"><c>true</c> if this instance is being disposed.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Clearing Control and Source first detaches every event handler, and Source = null
			// also clears Adm and runs OnUnhookAdm, so no callback reaches the infos while they
			// are disposed.
			if (disposing)
			{
				Control = null;
				Source = null;

                // Each info is disposed before the dictionary is emptied, which releases its
                // cached icon.
                foreach (DataItemInfo info in m_dataItemInfos.Values)
				{
					info.Dispose();
				}
				this.m_dataItemInfos.Clear();
			}
		}
		#endregion
		#region Properties, events and abstracts ---------------------------------
		/// <summary>
		/// Subclasses should call this to determine if we should use their cache subclasses or not.
		/// </summary>
		public abstract bool IsDataCacheForControlType
		{
			get;
		}
		/// <summary>
		/// Determines whether the named property can be reverted.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <returns><c>true</c> if the property can be reverted.</returns>
		public abstract bool CanRevert(string name);
		/// <summary>
		/// Reverts the named property.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		public abstract void Revert(string name);
		/// <summary>
		/// Determines whether the named property can be removed.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		/// <returns><c>true</c> if the property can be removed.</returns>
		public abstract bool CanRemove(string name);
		/// <summary>
		/// Removes the named property.
		/// </summary>
		/// <param name="name">The name of the property.</param>
		public abstract void Remove(string name);
		/// <summary>
		/// Gets or sets the source.
		/// </summary>
		public ISource Source
		{
			get { return m_source; }
			set
			{
				// Assigning the current source again does nothing, so handlers are never attached
				// twice.
				if (m_source != value)
				{
					if (m_source != null)
					{
						m_source.SourceChanged -= m_source_SourceChanged;
                        // Adm is cleared before the field changes, so OnUnhookAdm runs for the ADM
                        // of the old source.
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
		/// <summary>
		/// Get or sets the ADM.
		/// </summary>
		public ADM Adm
		{
			get { return m_adm; }
			private set {
                // Assigning the current ADM again does nothing, and the hooks run only for
                // non-null values, so subclasses never see a null ADM in them.
                if (value != m_adm)
                {
                    if (m_adm != null)
                    {
                        m_adm.Terminating -= m_adm_Terminating;
                        // OnUnhookAdm runs while m_adm still holds the outgoing ADM.
                        OnUnhookAdm();
                    }

                    // Assigned before OnHookupAdm so the subclass reads the new ADM through Adm.
                    m_adm = value;

                    if (m_adm != null)
                    {
                        m_adm.Terminating += m_adm_Terminating;
                        OnHookupAdm();
                    }
                }
            }
		}
        /// <summary>
        /// Gets or sets an external object that uses property data. For example, in the view framework,
        /// we are selecting metrics and slices (the properties) from the ADM, and then this tells the
        /// active renderer what to show.
        /// </summary>
        public IDisplay Control
        {
            get
            {
                return this.m_control;
            }
            set
            {
                if (this.m_control != value)
                {
                    // m_controlConfiguration is non-null only if its handlers were attached, so
                    // detaching always pairs with an earlier attach.
                    if (m_control != null && m_controlConfiguration != null)
                    {
                        m_controlConfiguration.ActiveNameChanged -= this.m_controlConfiguration_ActiveNameChanged;
                        m_controlConfiguration.NamesChanged -= this.m_controlConfiguration_NamesChanged;
                        this.m_controlConfiguration = null;
                    }

                    this.m_control = value;

                    // The configuration is followed only when the subclass handles this control
                    // type; otherwise it stays null and every item reads as not displayed.
                    if (m_control != null && this.IsDataCacheForControlType)
                    {
                        this.m_controlConfiguration = this.m_control as ISingleConfiguration<TKey>;

                        if (this.m_controlConfiguration != null)
                        {
                            m_controlConfiguration.ActiveNameChanged += this.m_controlConfiguration_ActiveNameChanged;
                            m_controlConfiguration.NamesChanged += this.m_controlConfiguration_NamesChanged;
                        }
                    }

                    // Raised for every change, including a change to null.
                    this.OnControlChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// This event is fired when a new control is selected for configuring.
        /// </summary>
        public event EventHandler ControlChanged;

        /// <summary>
        /// Gets the available names.
        /// </summary>
        public ObservableCollection<TKey> AvailableNames
        {
            get
            {
                return this.m_availableNames;
            }
        }
		/// <summary>
		/// Calculates the display information for a property.
		/// </summary>
		/// <param name="keyName">The name of the property whose info is required.</param>
		/// <returns>The information about the specified property.</returns>
		public DataItemInfo GetInfo(TKey keyName)
		{
			// Returns null for a key that was never added or has since been removed.
			DataItemInfo info = null;
			if (m_dataItemInfos.ContainsKey(keyName))
			{
				info = m_dataItemInfos[keyName] as DataItemInfo;
			}

			return info;
		}
		#endregion
		#region Miscellaneous Protected Subclass Methods -------------------------
		/// <summary>
		/// Adds the specified names to our list.
		/// </summary>
		protected void Add(IEnumerable<TKey> names)
		{
			// names is enumerated twice, by Any and then by foreach, so a lazy query passed in is
			// evaluated twice.
			if (names.Any())
			{
				bool invalidateProperties = false;
				foreach (TKey name in names)
				{
					// Names the filter rejects are neither listed nor cached.
					if (this.PassesFilter(name))
					{
						invalidateProperties = true;
						// Creates the info on first sight, or marks an existing one dirty so its
						// display data is recomputed on the next read.
						this.Refresh(name);

						// Keeps AvailableNames free of duplicates when the same name arrives again
						// or from several sources.
						if (!this.m_availableNames.Contains(name))
						{
							this.m_availableNames.Add(name);
						}
					}
				}

				// The page is invalidated once per batch, and only if at least one name passed the
				// filter.
				if (invalidateProperties)
				{
					m_configurationPage.InvalidateProperties();
				}
			}
		}
		/// <summary>
		/// Removes the specified names from our list.
		/// </summary>
		protected void Remove(IEnumerable<TKey> names)
		{
			if (names.Any())
			{
				bool invalidateProperties = false;
				foreach (TKey name in names)
				{
					// The page is invalidated if the name was in either the list or the info
					// cache.
					invalidateProperties |= this.m_availableNames.Remove(name);

                    DataItemInfo info = null;
					if (m_dataItemInfos.TryGetValue(name, out info))
					{
						invalidateProperties = true;

						// Taken out of the dictionary before disposal, so no lookup can return a
						// disposed info.
						this.m_dataItemInfos.Remove(name);
						info.Dispose();
					}
				}

				if (invalidateProperties)
				{
					m_configurationPage.InvalidateProperties();
				}
			}
		}
		/// <summary>
		/// Removes all names from our list.
		/// </summary>
		protected void RemoveAllNames()
		{
			this.m_availableNames.Clear();

            this.m_dataItemInfos.Clear();
			// The page is invalidated even when both collections were already empty.
			this.m_configurationPage.InvalidateProperties();
		}
		/// <summary>
		/// Refreshes the list of properties.
		/// </summary>
		/// <param name="names">The list of names to refresh.</param>
		/// <remarks>
		/// This does NOT cause the actual proerties included in this collection
		/// to be recalculated (add/remove), it merely causes us to refresh the
		/// miscelaneous additional data associated with the existing properties (for
		/// example, its icon may have changed).
		/// </remarks>
		protected void Refresh(IEnumerable<TKey> names)
		{
			if (names.Any())
			{
				foreach (TKey name in names)
				{
					// Only names already listed are refreshed; unknown names are ignored, not
					// added.
					if (this.m_availableNames.Contains(name))
					{
						this.Refresh(name);
					}
				}

				// Invalidates the page for any non-empty input, even if no name matched.
				m_configurationPage.InvalidateProperties();
			}
		}
		/// <summary>
		/// Handles the ControlChanged event
		/// </summary>
		protected virtual void OnControlChanged()
		{
		}
		#endregion
		#region Control Event Handling -------------------------------------------
		/// <summary>
		/// Invoked the control changes.
		/// </summary>
		/// <param name="e">The event args.</param>
		private void OnControlChanged(EventArgs e)
		{
			// The subclass hook runs before external subscribers, so they see state it updates,
			// such as the metric ordering.
			this.OnControlChanged();

            this.ControlChanged?.Invoke(this, e);
		}
		#endregion
		#region Control Configuration Event Handling -----------------------------
		/// <summary>
		/// Invoked when names changed in control
		/// </summary>
		private void m_controlConfiguration_NamesChanged(object sender, EventArgs e)
		{
			this.OnControlConfigurationNamesChanged();
		}
		/// <summary>
		/// Invoked when names changed in control
		/// </summary>
		protected virtual void OnControlConfigurationNamesChanged()
		{
			if (this.m_controlConfiguration.Names != null)
			{
				// Only adds; names dropped from the control's list stay until removed elsewhere.
				this.Add(this.m_controlConfiguration.Names);
			}
		}
		#endregion
		#region Private, Static & Misc Subclass Methods --------------------------
		/// <summary>
		/// Determines if a specified name passes the filter of the view (used for a particular
		/// selection page) or not.
		/// </summary>
		/// <param name="name">The property name to test.</param>
		/// <returns><c>true</c> if this DataItem's key is applicable to the view, <c>false</c> if it is not. </returns>
		protected virtual bool PassesFilter(TKey name)
		{
			return true;
		}
		/// <summary>
		/// Refreshes the specified property name.
		/// </summary>
		/// <param name="keyName">Name of the property to refresh.</param>
		/// <remarks>
		/// This does NOT cause the actual proerty to be recalculated (add/remove), it merely causes
		/// us to refresh the miscelaneous additional data associated with the property (for
		/// example, its icon may have changed).
		/// </remarks>
		private void Refresh(TKey keyName)
		{
			DataItemInfo info;
			if (m_dataItemInfos.TryGetValue(keyName, out info))
			{
                // IsOverridden and CombinedState are set only when the info is created; MarkDirty
                // does not recompute them.
                info.MarkDirty();
			}
			else
			{
                // A new info starts with every lazy flag dirty, so display name, icons and
                // visibility are computed on first read.
                info = new DataItemInfo<TKey>(keyName, this.UpdateDisplayName, this.UpdateIcon, this.UpdateBitmapIcon, this.UpdateIsDisplayed)
                    {
                        CombinedState = CombinedDataState.Defined,
                        IsOverridden = this.IsOverridden(keyName)
                    };
				this.m_dataItemInfos.Add(keyName, info);
			}
		}
		/// <summary>
		/// Updates the display information for the specified name.
		/// </summary>
		/// <param name="info">The info to update.</param>
		private void UpdateDisplayName(DataItemInfo info)
		{
			// The cast holds because Refresh creates every cached info as DataItemInfo<TKey>.
			var newInfo = (DataItemInfo<TKey>)info;

			TKey name = newInfo.Key;
			info.DisplayName = this.GetDisplayName(name);
		}
		/// <summary>
		/// Updates the icon display information for the specified name.
		/// </summary>
		/// <param name="info">The info to update.</param>
		private void UpdateIcon(DataItemInfo info)
		{
		}
		/// <summary>
		/// Updates the bitmap icon display information for the specified name.
		/// </summary>
		/// <param name="info">The info to update.</param>
		private void UpdateBitmapIcon(DataItemInfo info)
		{
			var newInfo = (DataItemInfo<TKey>)info;

			TKey name = newInfo.Key;
			info.BitmapIcon = this.GetBitmapIcon(name);
		}
		/// <summary>
		/// Updates the "is displayed" state in the specified info.
		/// </summary>
		/// <param name="info">The info to update.</param>
		private void UpdateIsDisplayed(DataItemInfo info)
		{
            var newInfo = (DataItemInfo<TKey>)info;

            // Without a control configuration the item counts as not displayed.
            info.IsDisplayed = this.m_controlConfiguration?.IsDisplayed(newInfo.Key) ?? false;
		}
        protected abstract System.Drawing.Bitmap GetBitmapIcon(TKey key);
        protected abstract string GetDisplayName(TKey keyName);
        protected abstract bool IsOverridden(TKey keyName);
        protected abstract void OnHookupAdm();
        protected abstract void OnUnhookAdm();
		#endregion
		#region ADM Events -------------------------------------------------------
		/// <summary>
		/// Invoked when the ADM is terminating.
		/// </summary>
		private void m_adm_Terminating(object sender, EventArgs e)
		{
			// Clearing Adm detaches this handler and runs OnUnhookAdm, so subclasses stop using
			// the terminating ADM.
			Adm = null;
		}
		#endregion
		#region Source Events ----------------------------------------------------
		/// <summary>
		/// Invoked when the source's ADM changes.
		/// </summary>
		private void m_source_SourceChanged(object sender, EventArgs e)
		{
			// The Adm setter ignores this if the source still returns the same ADM.
			Adm = m_source.Source;
		}
		#endregion
		#region Control Configuration Events -------------------------------------
		/// <summary>
		/// Called when the active name in a child control is changed.
		/// </summary>
		private void m_controlConfiguration_ActiveNameChanged(object sender, EventArgs e)
		{
			m_configurationPage.SetActiveName(this.m_controlConfiguration.Active);
		}
		#endregion
		#region Private Fields ---------------------------------------------------
        /// <summary>
        /// The available names.
        /// </summary>
        private readonly ObservableCollection<TKey> m_availableNames = new ObservableCollection<TKey>();
        /// <summary>
        /// The configurator that stores us.
        /// </summary>
        private readonly PropertyConfigurationPage<TKey> m_configurationPage;
        /// <summary>
        /// A mapping of names to their information.
        /// </summary>
        private readonly Dictionary<TKey, DataItemInfo> m_dataItemInfos = new Dictionary<TKey, DataItemInfo>();

        /// <summary>
        /// The current ADM.
        /// </summary>
        private ADM m_adm;
        /// <summary>
        /// The current control whose configuration we're displaying.
        /// </summary>
        private IDisplay m_control;
        /// <summary>
        /// The control's configuration (if available).
        /// </summary>
        private ISingleConfiguration<TKey> m_controlConfiguration;
        /// <summary>
        /// The current source.
        /// </summary>
        private ISource m_source;
		#endregion
	}
}
