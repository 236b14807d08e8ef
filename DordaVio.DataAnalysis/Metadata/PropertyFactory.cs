using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// The property sets of a kind of data item, keyed by the item's key. A factory may override
	/// the sets of its <see cref="Parent"/>.
	/// </summary>
	public abstract class PropertyFactory<TKey> : DataDictionary<TKey, PropertySet>, IDisposable
	{
		public abstract PropertyFactory<TKey> Parent { get; }

		/// <summary>
		/// Whether the property set of <paramref name="key"/> may be removed.
		/// </summary>
		public abstract RemoveOption CanRemove(TKey key);

		/// <summary>
		/// Drops this factory's own values for <paramref name="key"/>, going back to the parent's.
		/// </summary>
		public abstract void Revert(TKey key);

		/// <summary>
		/// Whether this factory holds its own set for <paramref name="key"/> that
		/// <see cref="Revert"/> would drop.
		/// </summary>
		public virtual bool CanRevert(TKey key)
		{
			return Parent != null && ContainsKey(key);
		}

		private EventHandler<PropertyFactoryItemChangedEventArgs<TKey>> m_added;
		public event EventHandler<PropertyFactoryItemChangedEventArgs<TKey>> Added
		{
			add { m_added += value; Subscribe(); }
			remove { var before = m_added; m_added -= value; if (!ReferenceEquals(before, m_added)) Unsubscribe(); }
		}
		protected virtual void OnAdded(PropertyFactoryItemChangedEventArgs<TKey> e)
		{
			EventHandler<PropertyFactoryItemChangedEventArgs<TKey>> handler = m_added;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<PropertyFactoryItemChangedEventArgs<TKey>> m_removed;
		public event EventHandler<PropertyFactoryItemChangedEventArgs<TKey>> Removed
		{
			add { m_removed += value; Subscribe(); }
			remove { var before = m_removed; m_removed -= value; if (!ReferenceEquals(before, m_removed)) Unsubscribe(); }
		}
		protected virtual void OnRemoved(PropertyFactoryItemChangedEventArgs<TKey> e)
		{
			EventHandler<PropertyFactoryItemChangedEventArgs<TKey>> handler = m_removed;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<PropertyFactoryItemChangedEventArgs<TKey>> m_changed;
		public event EventHandler<PropertyFactoryItemChangedEventArgs<TKey>> Changed
		{
			add { m_changed += value; Subscribe(); }
			remove { var before = m_changed; m_changed -= value; if (!ReferenceEquals(before, m_changed)) Unsubscribe(); }
		}
		protected virtual void OnChanged(PropertyFactoryItemChangedEventArgs<TKey> e)
		{
			EventHandler<PropertyFactoryItemChangedEventArgs<TKey>> handler = m_changed;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<QueryRemovePropertyEventArgs<TKey>> m_queryRemoval;
		public event EventHandler<QueryRemovePropertyEventArgs<TKey>> QueryRemoval
		{
			add { m_queryRemoval += value; Subscribe(); }
			remove { var before = m_queryRemoval; m_queryRemoval -= value; if (!ReferenceEquals(before, m_queryRemoval)) Unsubscribe(); }
		}

		/// <summary>
		/// Asks the <see cref="QueryRemoval"/> listeners and returns their answer.
		/// </summary>
		protected virtual RemoveOption OnQueryRemoval(QueryRemovePropertyEventArgs<TKey> e)
		{
			EventHandler<QueryRemovePropertyEventArgs<TKey>> handler = m_queryRemoval;
			if (handler != null)
			{
				handler(this, e);
			}
			return e.RemoveOption;
		}

		/// <summary>
		/// Called each time a handler is added to one of this object's events; an implementation
		/// connects to its source's notifications on the first call.
		/// </summary>
		protected virtual void Subscribe()
		{
		}

		/// <summary>
		/// Called each time a handler is taken off an event; balances <see cref="Subscribe"/>.
		/// </summary>
		protected virtual void Unsubscribe()
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	public abstract class ChannelPropertyFactory : PropertyFactory<QuantifiedName>
	{
		/// <summary>
		/// The key of the channel a user names, in the quantity given.
		/// </summary>
		public abstract QuantifiedName LookupQuantifiedName(string userName, Quantity quantity);

		public abstract QuantifiedName[] SuggestQuantifiedName(string userName);

		public static string GetStandardPropertyDisplayName(StandardChannelProperty property)
		{
			return PropertyNames.DisplayName(property);
		}

		/// <exception cref="ArgumentOutOfRangeException">No standard property has the name.</exception>
		public static StandardChannelProperty GetStandardPropertyNameFromDisplayName(string displayName)
		{
			return PropertyNames.FromDisplayName<StandardChannelProperty>(displayName);
		}

		public static Type GetStandardPropertyType(StandardChannelProperty property)
		{
			return PropertyNames.TypeOf(PropertyNames.Name(property));
		}
	}

	public abstract class MetricPropertyFactory : PropertyFactory<QuantifiedName>
	{
		public abstract QuantifiedName LookupQuantifiedName(string userName, Quantity quantity);

		public abstract QuantifiedName[] SuggestQuantifiedName(string userName);

		public static string GetStandardPropertyDisplayName(StandardMetricProperty property)
		{
			return PropertyNames.DisplayName(property);
		}
	}

	public abstract class EventPropertyFactory : PropertyFactory<string>
	{
		public static string GetStandardPropertyDisplayName(StandardEventProperty property)
		{
			return PropertyNames.DisplayName(property);
		}

		/// <exception cref="ArgumentOutOfRangeException">No standard property has the name.</exception>
		public static StandardEventProperty GetStandardPropertyNameFromDisplayName(string displayName)
		{
			return PropertyNames.FromDisplayName<StandardEventProperty>(displayName);
		}

		public static Type GetStandardPropertyType(StandardEventProperty property)
		{
			return PropertyNames.TypeOf(PropertyNames.Name(property));
		}
	}

	/// <summary>
	/// The global and outing constants of an ADM, keyed by name.
	/// </summary>
	public abstract class ConstantFactory : IDataFactory<string, Constant, double>
	{
		private DataSelection m_dataSelection;

		public abstract ReadOnlyCollection<string> Keys { get; }

		public abstract bool Contains(string key);

		public abstract Constant GetData(string key);

		public Constant GetConstant(string key)
		{
			return GetData(key);
		}

		public abstract Icon GetIcon(string key);

		public abstract DataState GetState(string key);

		public abstract DataAvailability GetAvailability(string key);

		public virtual DataSelection DataSelection
		{
			get { return m_dataSelection; }
			set
			{
				if (!ReferenceEquals(value, m_dataSelection))
				{
					m_dataSelection = value;
					OnDataSelectionChanged(EventArgs.Empty);
				}
			}
		}

		private EventHandler<NamesChangedEventArgs<string>> m_added;
		public event EventHandler<NamesChangedEventArgs<string>> Added
		{
			add { m_added += value; Subscribe(); }
			remove { var before = m_added; m_added -= value; if (!ReferenceEquals(before, m_added)) Unsubscribe(); }
		}
		private EventHandler<NamesChangedEventArgs<string>> m_removed;
		public event EventHandler<NamesChangedEventArgs<string>> Removed
		{
			add { m_removed += value; Subscribe(); }
			remove { var before = m_removed; m_removed -= value; if (!ReferenceEquals(before, m_removed)) Unsubscribe(); }
		}
		private EventHandler<NamesChangedEventArgs<string>> m_iconsChanged;
		public event EventHandler<NamesChangedEventArgs<string>> IconsChanged
		{
			add { m_iconsChanged += value; Subscribe(); }
			remove { var before = m_iconsChanged; m_iconsChanged -= value; if (!ReferenceEquals(before, m_iconsChanged)) Unsubscribe(); }
		}
		protected virtual void OnIconsChanged(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_iconsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<NamesChangedEventArgs<string>> m_statusChanged;
		public event EventHandler<NamesChangedEventArgs<string>> StatusChanged
		{
			add { m_statusChanged += value; Subscribe(); }
			remove { var before = m_statusChanged; m_statusChanged -= value; if (!ReferenceEquals(before, m_statusChanged)) Unsubscribe(); }
		}
		protected virtual void OnStatusChanged(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_statusChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_dataChanged;
		public event EventHandler DataChanged
		{
			add { m_dataChanged += value; Subscribe(); }
			remove { var before = m_dataChanged; m_dataChanged -= value; if (!ReferenceEquals(before, m_dataChanged)) Unsubscribe(); }
		}
		protected virtual void OnDataChanged(EventArgs e)
		{
			EventHandler handler = m_dataChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_dataSelectionChanged;
		public event EventHandler DataSelectionChanged
		{
			add { m_dataSelectionChanged += value; Subscribe(); }
			remove { var before = m_dataSelectionChanged; m_dataSelectionChanged -= value; if (!ReferenceEquals(before, m_dataSelectionChanged)) Unsubscribe(); }
		}
		protected virtual void OnDataSelectionChanged(EventArgs e)
		{
			EventHandler handler = m_dataSelectionChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_terminating;
		public event EventHandler Terminating
		{
			add { m_terminating += value; Subscribe(); }
			remove { var before = m_terminating; m_terminating -= value; if (!ReferenceEquals(before, m_terminating)) Unsubscribe(); }
		}
		protected virtual void OnTerminating(EventArgs e)
		{
			EventHandler handler = m_terminating;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		protected virtual void OnConstantsAdded(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_added;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		protected virtual void OnConstantsRemoved(NamesChangedEventArgs<string> e)
		{
			EventHandler<NamesChangedEventArgs<string>> handler = m_removed;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Called each time a handler is added to one of this object's events; an implementation
		/// connects to its source's notifications on the first call.
		/// </summary>
		protected virtual void Subscribe()
		{
		}

		/// <summary>
		/// Called each time a handler is taken off an event; balances <see cref="Subscribe"/>.
		/// </summary>
		protected virtual void Unsubscribe()
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
