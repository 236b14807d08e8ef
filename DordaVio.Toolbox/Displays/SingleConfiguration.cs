namespace DordaVio.Toolbox.Displays
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using DordaVio.DataAnalysis;

	/// <summary>
	/// Supports single selection list display configuration with a limit to the number of items that can be displayed at once.
	/// </summary>
	/// <typeparam name="TKeyName">The type for the names/keys of the items</typeparam>
	public sealed class SingleConfiguration<TKeyName> : ISingleConfiguration<TKeyName>
		where TKeyName : IComparable<TKeyName>, IEquatable<TKeyName>
	{
		/// <summary>
		/// Always greater than zero, as checked by the constructor.
		/// </summary>
		private int m_limit;
		private KeyNameOrdering m_ordering;
		/// <summary>
		/// Null means stale; it is rebuilt on the next read and cleared whenever the names or their
		/// order change.
		/// </summary>
		private List<TKeyName> m_displayedNames;
		private TKeyName m_activeName;
		/// <summary>
		/// -1 means no active entry; it is used after a reorder to choose a neighbouring entry when
		/// the active one disappears.
		/// </summary>
		private int m_activeIndex = -1;

		/// <summary>
		/// Initializes a new instance of the <see cref="SingleConfiguration&lt;TKeyName&gt;"/> class.
		/// </summary>
		/// <param name="limit">The maximum number of items that are permitted to be displayed at once.</param>
		public SingleConfiguration(int limit)
			: this(limit, null, default(SortOrder))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SingleConfiguration&lt;TKeyName&gt;"/> class.
		/// </summary>
		/// <param name="limit">The maximum number of items that are permitted to be displayed at once.</param>
		/// <param name="initialList">The initial list of items to present. May be null.</param>
		public SingleConfiguration(int limit, IList<TKeyName> initialList)
			: this(limit, initialList, default(SortOrder))
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SingleConfiguration&lt;TKeyName&gt;"/> class.
		/// </summary>
		/// <param name="limit">The maximum number of items that are permitted to be displayed at once.</param>
		/// <param name="initialList">The initial list of items to present. May be null.</param>
		/// <param name="sortOrder">The initial sorting order.</param>
		public SingleConfiguration(int limit, IList<TKeyName> initialList, SortOrder sortOrder)
		{
			// A limit of zero or less would never display anything, so it is rejected.
			if (limit <= 0)
			{
				throw new ArgumentException("Limit must be greater than zero", "limit");
			}
			m_limit = limit;
			m_ordering = new KeyNameOrdering() { DefaultSortOrder = sortOrder };
			if (initialList != null)
			{
				// Keys are loaded before the handler is attached, so the initial load does not run
				// the active-name logic.
				m_ordering.LoadKeys(initialList);
			}
			m_ordering.OrderChanged += m_ordering_OrderChanged;
		}

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_ordering.OrderChanged -= m_ordering_OrderChanged;
			}
		}

		/// <summary>
		/// Gets the names of the items that are currently required to be displayed. No animation occurs when the
		/// names are changed.
		/// </summary>
		/// <value>The <code>IList&lt;TKeyName&gt;</code> that represents the names to display.</value>
		public IList<TKeyName> DisplayedNames
		{
			get
			{
				SynchroniseDisplayedNames();
				// A read-only copy stops callers from changing the cached list.
				return new ReadOnlyCollection<TKeyName>(m_displayedNames);
			}
		}

		/// <summary>
		/// The limit specified by the constructor.
		/// </summary>
		/// <value>The maximum number of entries that are permitted to be displayed.</value>
		public int Limit
		{
			get
			{
				return m_limit;
			}
		}

		/// <summary>
		/// Gets the names of the items that are available to be choosen from. Animation will occur when the names
		/// are changed.
		/// </summary>
		/// <value>The <code>IList&lt;TKeyName&gt;</code> that represents the available names.</value>
		public IList<TKeyName> Names
		{
			get
			{
				return m_ordering;
			}
		}

		/// <summary>
		/// Event fired when the available names or the sorting order of the names changes.
		/// Display components using this class should update their state, as required.
		/// </summary>
		public event EventHandler NamesChanged;

		private void OnNamesChanged()
		{
			m_displayedNames = null;
			if (NamesChanged != null)
			{
				NamesChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Gets the ordering in cases where the <code>TKeyName</code> is the entity.
		/// </summary>
		/// <value>The <code>IOrdering&lt;TKeyName&gt;</code> used to reorder the list of names.</value>
		public IOrdering<TKeyName> Ordering
		{
			get
			{
				return m_ordering;
			}
		}

		/// <summary>
		/// Gets or sets the name of the active channel. May be null.
		/// </summary>
		/// <value>The <code>TKeyName</code> that represents the active name.</value>
		public TKeyName Active
		{
			get
			{
				return m_activeName;
			}
			set
			{
				// The index is looked up before validation so that a null value gets -1 and clears
				// the active entry.
				int i = m_ordering.IndexOf(value);
				if (value != null && i == -1)
				{
					throw new ArgumentException("value");
				}
				// Written out this way so that a null active name is compared without calling
				// Equals on it.
				if ((m_activeName == null && value != null) ||
					(m_activeName != null && !m_activeName.Equals(value)))
				{
					m_activeName = value;
					m_activeIndex = i;
					OnActiveNameChanged();
				}
			}
		}

		/// <summary>
		/// Event fired when the active name value changes. Display components using this class should update their
		/// state, as required.
		/// </summary>
		public event EventHandler ActiveNameChanged;

		private void OnActiveNameChanged()
		{
			if (ActiveNameChanged != null)
			{
				ActiveNameChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Determines whether the specified key is displayed.
		/// </summary>
		/// <param name="key">The key name.</param>
		/// <returns><c>true</c> if the specified key is displayed; otherwise, <c>false</c>.</returns>
		public bool IsDisplayed(TKeyName key)
		{
			SynchroniseDisplayedNames();
			return m_displayedNames.Contains(key);
		}

		private void SynchroniseDisplayedNames()
		{
			if (m_displayedNames == null)
			{
				// Only the first Limit names in the current order are shown; for example, a limit
				// of 3 over 5 names shows the first 3.
				m_displayedNames = m_ordering.Take(m_limit).ToList();
			}
		}

		private void m_ordering_OrderChanged(object sender, EventArgs e)
		{
			// Keeps the active name valid after any change: it is cleared when the list is empty,
			// kept if still present, otherwise replaced by the entry now at its old position, or
			// by the last entry if that position is past the end.
			if (!m_ordering.Any())
			{
				// If no entries, clear active name
				Active = default(TKeyName);
			}
			else if (m_ordering.Contains(m_activeName))
			{
				// Recalculate the new active index
				m_activeIndex = m_ordering.IndexOf(m_activeName);
			}
			else if (m_activeIndex < 0)
			{
				// The active entry was initialised wrongly, so choose some entry as active
				Active = m_ordering.First();
			}
			else if (m_activeIndex < m_ordering.Count)
			{
				// The previously selected entry has been removed, so choose some entry as active
				Active = m_ordering[m_activeIndex];
			}
			else
			{
				// The previously selected entry is now off the end of the list, so choose another entry as active
				Active = m_ordering.Last();
			}
			// Raised after the active name is settled, and it also clears the cached displayed
			// names.
			OnNamesChanged();
		}

		/// <summary>
		/// An ordering in which each name is its own key and entry, sorted by CompareTo.
		/// </summary>
		private class KeyNameOrdering : Ordering<TKeyName, TKeyName>
		{
			public override TKeyName GetKey(TKeyName entry)
			{
				return entry;
			}
			protected override bool LessThan(TKeyName left, TKeyName right)
			{
				return left.CompareTo(right) < 0;
			}
			protected override TKeyName OnCreateEntry(TKeyName key)
			{
				return key;
			}
		}
	}
}
