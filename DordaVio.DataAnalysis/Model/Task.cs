using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// A task: the data selections an analysis looks at, with its cursor, zoom and playback.
	/// </summary>
	public abstract class Task : IDisposable
	{
		public abstract ADM ADM { get; }
		public abstract string Name { get; set; }
		public abstract string Description { get; set; }
		public abstract Color Color { get; set; }
		public abstract DataSelections DataSelections { get; }
		public abstract DataSelection ActiveDataSelection { get; set; }
		public abstract int DatumIndex { get; set; }
		public abstract long Cursor { get; set; }
		public abstract bool AutoMove { get; set; }
		public abstract bool AutoUpdate { get; set; }
		public abstract AutoUpdateAction AutoUpdateAction { get; set; }
		public abstract int AutoUpdateTargetIndex { get; set; }
		public abstract string AutoUpdateSearchLocation { get; set; }
		public abstract bool IsComparisonTask { get; set; }
		public abstract bool CanAddDataSelections { get; }
		public abstract int MaximumNumberOfDataSelections { get; }
		public abstract ReadOnlyCollection<int> SortOrder { get; }
		public abstract ZoomStack ZoomStack { get; }
		public abstract PlaybackController PlaybackController { get; }
		public abstract DefaultTimeRegion DefaultTimeRegion { get; set; }
		public abstract TimeRegionFinders RegionFinders { get; }
		public abstract TaskExtensions Extensions { get; }

		public abstract DataSelection AddDataSelection();

		public abstract bool RemoveDataSelection(int nIndex);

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
		private EventHandler m_activeDataSelectionChanged;
		public event EventHandler ActiveDataSelectionChanged
		{
			add { m_activeDataSelectionChanged += value; Subscribe(); }
			remove { var before = m_activeDataSelectionChanged; m_activeDataSelectionChanged -= value; if (!ReferenceEquals(before, m_activeDataSelectionChanged)) Unsubscribe(); }
		}
		protected virtual void OnActiveDataSelectionChanged(EventArgs e)
		{
			EventHandler handler = m_activeDataSelectionChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_autoMoveChanged;
		public event EventHandler AutoMoveChanged
		{
			add { m_autoMoveChanged += value; Subscribe(); }
			remove { var before = m_autoMoveChanged; m_autoMoveChanged -= value; if (!ReferenceEquals(before, m_autoMoveChanged)) Unsubscribe(); }
		}
		protected virtual void OnAutoMoveChanged(EventArgs e)
		{
			EventHandler handler = m_autoMoveChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_autoUpdateChanged;
		public event EventHandler AutoUpdateChanged
		{
			add { m_autoUpdateChanged += value; Subscribe(); }
			remove { var before = m_autoUpdateChanged; m_autoUpdateChanged -= value; if (!ReferenceEquals(before, m_autoUpdateChanged)) Unsubscribe(); }
		}
		protected virtual void OnAutoUpdateChanged(EventArgs e)
		{
			EventHandler handler = m_autoUpdateChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_autoUpdateDone;
		public event EventHandler AutoUpdateDone
		{
			add { m_autoUpdateDone += value; Subscribe(); }
			remove { var before = m_autoUpdateDone; m_autoUpdateDone -= value; if (!ReferenceEquals(before, m_autoUpdateDone)) Unsubscribe(); }
		}
		protected virtual void OnAutoUpdateDone(EventArgs e)
		{
			EventHandler handler = m_autoUpdateDone;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_colorChanged;
		public event EventHandler ColorChanged
		{
			add { m_colorChanged += value; Subscribe(); }
			remove { var before = m_colorChanged; m_colorChanged -= value; if (!ReferenceEquals(before, m_colorChanged)) Unsubscribe(); }
		}
		protected virtual void OnColorChanged(EventArgs e)
		{
			EventHandler handler = m_colorChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_cursorTimeChanged;
		public event EventHandler CursorTimeChanged
		{
			add { m_cursorTimeChanged += value; Subscribe(); }
			remove { var before = m_cursorTimeChanged; m_cursorTimeChanged -= value; if (!ReferenceEquals(before, m_cursorTimeChanged)) Unsubscribe(); }
		}
		protected virtual void OnCursorTimeChanged(EventArgs e)
		{
			EventHandler handler = m_cursorTimeChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_dataSelectionsChanged;
		public event EventHandler DataSelectionsChanged
		{
			add { m_dataSelectionsChanged += value; Subscribe(); }
			remove { var before = m_dataSelectionsChanged; m_dataSelectionsChanged -= value; if (!ReferenceEquals(before, m_dataSelectionsChanged)) Unsubscribe(); }
		}
		protected virtual void OnDataSelectionsChanged(EventArgs e)
		{
			EventHandler handler = m_dataSelectionsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_datumChanged;
		public event EventHandler DatumChanged
		{
			add { m_datumChanged += value; Subscribe(); }
			remove { var before = m_datumChanged; m_datumChanged -= value; if (!ReferenceEquals(before, m_datumChanged)) Unsubscribe(); }
		}
		protected virtual void OnDatumChanged(EventArgs e)
		{
			EventHandler handler = m_datumChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_defaultTimeRegionChanged;
		public event EventHandler DefaultTimeRegionChanged
		{
			add { m_defaultTimeRegionChanged += value; Subscribe(); }
			remove { var before = m_defaultTimeRegionChanged; m_defaultTimeRegionChanged -= value; if (!ReferenceEquals(before, m_defaultTimeRegionChanged)) Unsubscribe(); }
		}
		protected virtual void OnDefaultTimeRegionChanged(EventArgs e)
		{
			EventHandler handler = m_defaultTimeRegionChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_descriptionChanged;
		public event EventHandler DescriptionChanged
		{
			add { m_descriptionChanged += value; Subscribe(); }
			remove { var before = m_descriptionChanged; m_descriptionChanged -= value; if (!ReferenceEquals(before, m_descriptionChanged)) Unsubscribe(); }
		}
		protected virtual void OnDescriptionChanged(EventArgs e)
		{
			EventHandler handler = m_descriptionChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_extensionsChanged;
		public event EventHandler ExtensionsChanged
		{
			add { m_extensionsChanged += value; Subscribe(); }
			remove { var before = m_extensionsChanged; m_extensionsChanged -= value; if (!ReferenceEquals(before, m_extensionsChanged)) Unsubscribe(); }
		}
		protected virtual void OnExtensionsChanged(EventArgs e)
		{
			EventHandler handler = m_extensionsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_isComparisonTaskChanged;
		public event EventHandler IsComparisonTaskChanged
		{
			add { m_isComparisonTaskChanged += value; Subscribe(); }
			remove { var before = m_isComparisonTaskChanged; m_isComparisonTaskChanged -= value; if (!ReferenceEquals(before, m_isComparisonTaskChanged)) Unsubscribe(); }
		}
		protected virtual void OnIsComparisonTaskChanged(EventArgs e)
		{
			EventHandler handler = m_isComparisonTaskChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_nameChanged;
		public event EventHandler NameChanged
		{
			add { m_nameChanged += value; Subscribe(); }
			remove { var before = m_nameChanged; m_nameChanged -= value; if (!ReferenceEquals(before, m_nameChanged)) Unsubscribe(); }
		}
		protected virtual void OnNameChanged(EventArgs e)
		{
			EventHandler handler = m_nameChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_sortOrderChanged;
		public event EventHandler SortOrderChanged
		{
			add { m_sortOrderChanged += value; Subscribe(); }
			remove { var before = m_sortOrderChanged; m_sortOrderChanged -= value; if (!ReferenceEquals(before, m_sortOrderChanged)) Unsubscribe(); }
		}
		protected virtual void OnSortOrderChanged(EventArgs e)
		{
			EventHandler handler = m_sortOrderChanged;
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

	/// <summary>
	/// The data selections of a task.
	/// </summary>
	public abstract class DataSelections : IEnumerable<DataSelection>, IDisposable
	{
		public abstract int Count { get; }

		public abstract DataSelection this[int index] { get; }

		public IEnumerator<DataSelection> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
			{
				yield return this[i];
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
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

	/// <summary>
	/// An extension a host adds to a task.
	/// </summary>
	public abstract class TaskExtension : IDisposable
	{
		public abstract string Name { get; }

		public abstract Task Task { get; }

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

	public abstract class TaskExtensions : IEnumerable<TaskExtension>, IDisposable
	{
		public abstract int Count { get; }

		public abstract TaskExtension this[int index] { get; }

		public IEnumerator<TaskExtension> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
			{
				yield return this[i];
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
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

	/// <summary>
	/// The region finders of a task; <see cref="Active"/> names the one in use.
	/// </summary>
	public abstract class TimeRegionFinders : IDisposable
	{
		public abstract string Active { get; }

		private EventHandler m_activeChanged;
		public event EventHandler ActiveChanged
		{
			add { m_activeChanged += value; Subscribe(); }
			remove { var before = m_activeChanged; m_activeChanged -= value; if (!ReferenceEquals(before, m_activeChanged)) Unsubscribe(); }
		}
		protected virtual void OnActiveChanged(EventArgs e)
		{
			EventHandler handler = m_activeChanged;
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

	/// <summary>
	/// Moves a data selection's time region between its regions; the host implements it.
	/// </summary>
	public abstract class TimeRegionNavigator : IDisposable
	{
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
