using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// The keys of the data items that were added, removed or changed.
	/// </summary>
	public class NamesChangedEventArgs<T> : EventArgs
	{
		private readonly ReadOnlyCollection<T> m_names;

		public NamesChangedEventArgs(IList<T> names)
		{
			if (names == null)
			{
				throw new ArgumentNullException("names");
			}
			m_names = new ReadOnlyCollection<T>(new List<T>(names));
		}

		public ReadOnlyCollection<T> Names
		{
			get { return m_names; }
		}
	}

	public class StateChangedEventArgs : EventArgs
	{
		public StateChangedEventArgs(object source)
		{
			Source = source;
		}

		/// <summary>
		/// The data item whose state changed.
		/// </summary>
		public object Source { get; private set; }
	}

	/// <summary>
	/// The region of time whose data changed, and the object that changed it.
	/// </summary>
	public class DataChangedEventArgs : EventArgs
	{
		public DataChangedEventArgs(object originator, TimeRegion region)
		{
			Originator = originator;
			Region = region;
		}

		public object Originator { get; private set; }

		public TimeRegion Region { get; private set; }
	}

	/// <summary>
	/// Makes <see cref="DataChangedEventArgs"/>; an object keeps one to raise its DataChanged events.
	/// </summary>
	public class DataChangedEventArgsHelper
	{
		public DataChangedEventArgs GetDataChangedEventArgs(object originator)
		{
			return new DataChangedEventArgs(originator, TimeRegion.EntireOuting);
		}

		public DataChangedEventArgs GetDataChangedEventArgs(object originator, long start, long end)
		{
			return new DataChangedEventArgs(originator, new TimeRegion(start, end));
		}
	}

	public class TimesChangedEventArgs : EventArgs
	{
		public TimesChangedEventArgs(TimeRegion region)
		{
			Region = region;
		}

		/// <summary>
		/// The new start and end times.
		/// </summary>
		public TimeRegion Region { get; private set; }
	}

	public class TimesChangedEventArgsHelper
	{
		public TimesChangedEventArgs GetTimesChangedEventArgs(long start, long end)
		{
			return new TimesChangedEventArgs(new TimeRegion(start, end));
		}
	}

	public class PropertyFactoryItemChangedEventArgs<T> : EventArgs
	{
		public PropertyFactoryItemChangedEventArgs(T key)
		{
			Key = key;
		}

		public T Key { get; private set; }
	}

	/// <summary>
	/// Asks the listeners whether the property set of <see cref="Key"/> may be removed; a listener
	/// that objects sets <see cref="RemoveOption"/>.
	/// </summary>
	public class QueryRemovePropertyEventArgs<T> : EventArgs
	{
		public QueryRemovePropertyEventArgs(T key)
			: this(key, RemoveOption.Remove)
		{
		}

		public QueryRemovePropertyEventArgs(T key, RemoveOption removeOption)
		{
			Key = key;
			RemoveOption = removeOption;
		}

		public T Key { get; private set; }

		public RemoveOption RemoveOption { get; set; }
	}

	public class QuantityToColorMappingChangedEventArgs : EventArgs
	{
		public QuantityToColorMappingChangedEventArgs(Quantity quantity, Color color)
		{
			Quantity = quantity;
			Color = color;
		}

		public Quantity Quantity { get; private set; }

		public Color Color { get; private set; }
	}

	public class StatusChannelCreatedEventArgs : EventArgs
	{
		public StatusChannelCreatedEventArgs(bool created)
		{
			Created = created;
		}

		public bool Created { get; private set; }
	}
}
