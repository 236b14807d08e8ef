using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Forms;
using DordaVio.Toolbox.Integration;
using TreeNode=System.Windows.Forms.TreeNode;

namespace DordaVio.Toolbox.Displays
{
	/// <summary>
	/// This class defines a data cache for SelectionDataFactory based properties.
	/// </summary>
	/// <typeparamref name="TKey">The type of the key of the displayed property.</typeparamref>
	/// <typeparamref name="TValue">The type of the realtime value underlying the property.</typeparamref>
	/// <typeparamref name="TData">The type of data underlying the property.</typeparamref>
	abstract class SelectionDataFactoryDataCache<TKey, TValue, TData>
		: SelectionDataCache<TKey>
		, IDisposable
		where TKey : IComparable<TKey>, IEquatable<TKey>
		where TValue : IData<TKey, TData>
	{
		#region Construction -----------------------------------------------------
		/// <summary>
		/// Initializes a new instance of the SelectionDataFactoryDataCache class.
		/// </summary>
		/// <param name="configurationPage">The configuration page that owns this property.</param>
        public SelectionDataFactoryDataCache(SelectionConfigurationPage<TKey> configurationPage)
			: base(configurationPage)
		{
		}
		#endregion
		#region Overridden header file abstracts ---------------------------------
		/// <summary>
		/// Called when the Adm is changed/created.
		/// </summary>
		protected override void OnHookupAdm()
		{
			// Adm is non-null here because the base calls OnHookupAdm only after assigning a
			// non-null ADM. A null factory means no property events are followed.
			this.m_propertyFactory = GetPropertyFactory(this.Adm);

			if (m_propertyFactory != null)
			{
				m_propertyFactory.Changed += this.m_propertyFactory_Changed;
				m_propertyFactory.Removed += this.m_propertyFactory_Removed;
			}
		}

        /// <summary>
        /// Called when the Adm is removed/changed.
        /// </summary>
        protected override void OnUnhookAdm()
        {
            if (m_propertyFactory != null)
            {
                m_propertyFactory.Changed -= this.m_propertyFactory_Changed;
                m_propertyFactory.Removed -= this.m_propertyFactory_Removed;
                // Cleared so PropertyFactory reads null while no ADM is hooked up.
                this.m_propertyFactory = null;
            }
        }

        /// <summary>
		/// Called when a new data selection is hooked up.
		/// </summary>
		/// <param name="dataSelection">The data selection.</param>
		protected override void OnHookupDataSelection(DataSelection dataSelection)
		{
			// Data selections that are not factories for exactly these type arguments are ignored.
			var factory = dataSelection as IDataFactory<TKey, TValue, TData>;
			if (factory != null)
			{
				m_factories.Add(factory);

				factory.Added += this.factory_DataItemsAdded;
				factory.Removed += this.factory_DataItemsRemoved;
				factory.IconsChanged += this.factory_IconsChanged;
				factory.StatusChanged += this.factory_StatusChanged;

                // Keys load now only if names were already requested; otherwise OnLoadNames adds
                // them later. ToList takes a snapshot of the keys.
                if (this.NamesRequested)
                {
                    this.Add(factory.Keys.ToList());
                }
			}
		}
		/// <summary>
		/// Called when a data selection will be unhooked.
		/// </summary>
		/// <param name="dataSelection">The data selection.</param>
		protected override void OnUnhookDataSelection(DataSelection dataSelection)
		{
			var factory = dataSelection as IDataFactory<TKey, TValue, TData>;
			if (factory != null)
			{
				factory.Added -= this.factory_DataItemsAdded;
				factory.Removed -= this.factory_DataItemsRemoved;
				factory.IconsChanged -= this.factory_IconsChanged;
                factory.StatusChanged -= this.factory_StatusChanged;

				m_factories.Remove(factory);

				// Skipped while disposing. Names another linked factory still provides stay listed
				// and are refreshed instead.
				if (!this.IsDisposing && this.NamesRequested)
				{
					this.RemoveOrRefresh(factory, factory.Keys.ToList());
				}
			}
		}
		/// <summary>
		/// Called when the names are requested.
		/// </summary>
		protected override void OnLoadNames()
		{
			foreach (IDataFactory<TKey, TValue, TData> factory in m_factories)
			{
				this.Add(factory.Keys.ToList());
			}
		}
		/// <summary>
		/// Gets the state of a particular property.
		/// </summary>
		/// <param name="key">The key of the property whose state is requested.</param>
		/// <returns>The combined state of the specified property.</returns>
		protected override CombinedDataState GetState(TKey key)
		{
			// Combines the per-factory states. Defined and Defined give Defined; Defined and
			// Undefined, in either order, give PartUndefined, which then stays; any Cyclic gives
			// Cyclic. With no factories the result is Undefined.
			CombinedDataState state = CombinedDataState.Undefined;
			// Distinguishes the initial Undefined from one reported by a factory, so the first
			// report is always taken as is.
			bool soFar = false;

			using (new PreventReentrancy())
			{
				foreach (IDataFactory<TKey, TValue, TData> factory in m_factories)
				{
                    switch (factory.GetState(key))
                    {
                        case DataState.Cyclic:
                            state = CombinedDataState.Cyclic;
                            soFar = true;
                            break;

                        case DataState.Defined:
                            if (!soFar || (state != CombinedDataState.Defined && state != CombinedDataState.PartUndefined))
                            {
                                state = soFar 
                                    ? (state == CombinedDataState.Undefined ? CombinedDataState.PartUndefined : CombinedDataState.Defined)
                                    : CombinedDataState.Defined;
                                soFar = true;
                            }
                            break;

                        case DataState.Undefined:
                            if (!soFar || (state != CombinedDataState.Undefined && state != CombinedDataState.PartUndefined))
                            {
                                state = soFar
                                    ? (state == CombinedDataState.Defined ? CombinedDataState.PartUndefined : CombinedDataState.Undefined)
                                    : CombinedDataState.Undefined;
                                soFar = true;
                            }
                            break;
                    }

                    // Cyclic overrides all other states, so the remaining factories are not asked.
                    if (state == CombinedDataState.Cyclic)
                    {
                        break;
                    }
                }
			}

			return state;
		}
		/// <summary>
		/// Gets the icon for a specific property.
		/// </summary>
		/// <param name="key">The property whose icon is required</param>
		/// <param name="disposeWhenFinished">When this method returns true if this icon can be disposed when finished.</param>
		/// <returns>The icon or <c>null</c> if no icon.</returns>
		protected override Icon GetIcon(TKey key, out bool disposeWhenFinished)
		{
			Icon icon = null;
			// The first non-null icon in factory order wins; the flag is true even when no icon is
			// found.
			disposeWhenFinished = true;
			
			using (new PreventReentrancy())
			{
				foreach (IDataFactory<TKey, TValue, TData> factory in m_factories)
				{
					icon = factory.GetIcon(key);
					if (icon != null)
					{
						break;
					}
				}
			}

			return icon;
		}
		#endregion
		#region Abstracts --------------------------------------------------------
		/// <summary>
		/// Creates the proper management class for the current Adm.
		/// </summary>
		/// <returns>A subclass of PropertyFactory.</returns>
		protected abstract PropertyFactory<TKey> GetPropertyFactory(ADM adm);
		#endregion
		#region Properties ------------------------------------------------------
		/// <summary>
		/// Gets the management class for the current Adm.
		/// </summary>
        protected PropertyFactory<TKey> PropertyFactory
		{
			get
			{
				return this.m_propertyFactory;
			}
		}
		#endregion
		#region Factory Events ---------------------------------------------------
		/// <summary>
		/// Called when data factory items are added.
		/// </summary>
		private void factory_DataItemsAdded(object sender, NamesChangedEventArgs<TKey> e)
		{
			if (this.NamesRequested)
			{
                this.Add(e.Names);
			}
		}
		/// <summary>
		/// Called when data factory items are removed.
		/// </summary>
		private void factory_DataItemsRemoved(object sender, NamesChangedEventArgs<TKey> e)
		{
			if (this.NamesRequested)
			{
				// The sender is excluded, so only the other factories decide whether a name
				// survives; a sender that is not such a factory excludes nothing.
				this.RemoveOrRefresh(sender as IDataFactory<TKey, TValue, TData>, e.Names);
			}
		}
		/// <summary>
		/// Removes or refreshes a set of names
		/// </summary>
		/// <param name="except">The factory that has lost them</param>
		/// <param name="names">The names</param>
		private void RemoveOrRefresh(IDataFactory<TKey, TValue, TData> except, IEnumerable<TKey> names)
		{
			// Example: A drops x and y while B still holds y, so x is removed and y refreshed.
			// Each query runs on every enumeration, against the current factories.
			this.Remove(names.Where(k => !this.m_factories.Any(f => f != except && f.Keys.Contains(k))));
			this.Refresh(names.Where(k => this.m_factories.Any(f => f != except && f.Keys.Contains(k))));
		}
		/// <summary>
		/// Called when properties icons are changed
		/// </summary>
		private void factory_IconsChanged(object sender, NamesChangedEventArgs<TKey> e)
		{
			this.Refresh(e.Names);
		}
		/// <summary>
		/// Called when properties status is changed
		/// </summary>
		private void factory_StatusChanged(object sender, NamesChangedEventArgs<TKey> e)
		{
			this.Refresh(e.Names);
		}
		#endregion
		#region Property Factory Events ------------------------------------------
		/// <summary>
		/// Handles PropertyItemChanged events.
		/// </summary>
		private void m_propertyFactory_Changed(object sender, PropertyFactoryItemChangedEventArgs<TKey> e)
		{
			this.Refresh(new[] { e.Key });
		}
		/// <summary>
		/// Handles ProeprtyItemRemoved events.
		/// </summary>
		private void m_propertyFactory_Removed(object sender, PropertyFactoryItemChangedEventArgs<TKey> e)
		{
			// The name stays listed; only its cached display data is recomputed.
			this.Refresh(new[] { e.Key });
		}
		#endregion
		#region Private fields --------------------------------------------------
		/// <summary>
		/// A property factory for dealing with the current Adm.
		/// </summary>
        private PropertyFactory<TKey> m_propertyFactory;
        /// <summary>
        /// Our linked set of factories
        /// </summary>
		private readonly List<IDataFactory<TKey, TValue, TData>> m_factories
            = new List<IDataFactory<TKey, TValue, TData>>();
		#endregion
	}
}
