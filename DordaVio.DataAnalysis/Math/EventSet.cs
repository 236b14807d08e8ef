using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// One event of an event set.
	/// </summary>
	public abstract class Event : IDisposable
	{
		public abstract string Name { get; set; }
		public abstract long Time { get; }
		public abstract string Message { get; }
		public abstract string Source { get; }
		public abstract EventCategory Category { get; }
		public abstract ReadOnlyCollection<byte> Data { get; }
		public abstract ReadOnlyCollection<byte> Information { get; }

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
	/// An event a calculated event set made.
	/// </summary>
	internal sealed class CalculatedEvent : Event
	{
		private static readonly ReadOnlyCollection<byte> s_empty = new ReadOnlyCollection<byte>(new byte[0]);
		private readonly long m_time;
		private readonly string m_message;
		private readonly string m_source;

		public CalculatedEvent(string name, long time, string message, string source)
		{
			Name = name;
			m_time = time;
			m_message = message;
			m_source = source;
		}

		public override string Name { get; set; }
		public override long Time { get { return m_time; } }
		public override string Message { get { return m_message; } }
		public override string Source { get { return m_source; } }
		public override EventCategory Category { get { return EventCategory.Information; } }
		public override ReadOnlyCollection<byte> Data { get { return s_empty; } }
		public override ReadOnlyCollection<byte> Information { get { return s_empty; } }
	}

	/// <summary>
	/// The events of a kind, in time order.
	/// </summary>
	public abstract class EventSet : DataProvider, IData<string, IList<Event>>
	{
		protected EventSet(params DataProvider[] sources)
			: base(sources)
		{
		}

		public abstract string Name { get; }

		public abstract int Count { get; }

		public abstract Event this[int index] { get; }

		public abstract IList<Event> Data { get; }

		/// <summary>
		/// A shallow copy; event sets built from sources clone those instead.
		/// </summary>
		public override object Clone()
		{
			return MemberwiseClone();
		}

		public virtual int GetNearestEvent(long time, bool searchForwards)
		{
			return GetNearestEvent(time, searchForwards, TimeRegion.EntireOuting);
		}

		/// <summary>
		/// The index of the first event at or after the time (searching forwards) or the last one at
		/// or before it, inside the region; -1 when there is none.
		/// </summary>
		public virtual int GetNearestEvent(long time, bool searchForwards, TimeRegion regionLimits)
		{
			TimeRegion region = regionLimits ?? TimeRegion.EntireOuting;
			int found = -1;
			for (int i = 0; i < Count; i++)
			{
				long t = this[i].Time;
				if (t < region.Start || t > region.End)
				{
					continue;
				}
				if (searchForwards && t >= time)
				{
					return i;
				}
				if (!searchForwards && t <= time)
				{
					found = i;
				}
			}
			return found;
		}

		/// <summary>
		/// The events of the data selection it is given, by name.
		/// </summary>
		public static EventSet GetEvents(string name)
		{
			return new NamedEventSet(name);
		}
	}

	internal sealed class NamedEventSet : EventSet
	{
		private readonly string m_name;
		private EventSet m_events;

		public NamedEventSet(string name)
		{
			m_name = name;
		}

		public override string Name { get { return m_name; } }
		public override int Count { get { return m_events == null ? 0 : m_events.Count; } }
		public override Event this[int index] { get { return m_events[index]; } }
		public override IList<Event> Data { get { return m_events == null ? new List<Event>() : m_events.Data; } }

		public override DataState State
		{
			get { return m_events == null ? DataState.NoData : m_events.State; }
		}

		protected override void DataSelectionChanged(DataSelection newDataSelection)
		{
			if (m_events != null)
			{
				m_events.DataChanged -= SourceDataChanged;
			}
			m_events = newDataSelection == null ? null : newDataSelection.GetEvents(m_name);
			if (m_events != null)
			{
				m_events.DataChanged += SourceDataChanged;
			}
			base.DataSelectionChanged(newDataSelection);
		}

		public override object Clone()
		{
			return new NamedEventSet(m_name);
		}
	}

	/// <summary>
	/// An event set worked out from its sources by <see cref="CalculateEvents"/>, again after
	/// the sources change.
	/// </summary>
	public abstract class CalculatedEventSet : EventSet
	{
		private readonly List<Event> m_events = new List<Event>();
		private bool m_valid;
		private string m_name;

		protected CalculatedEventSet(params DataProvider[] sources)
			: base(sources)
		{
		}

		public override string Name
		{
			get { return m_name ?? GetType().Name; }
		}

		public override int Count
		{
			get { return Data.Count; }
		}

		public override Event this[int index]
		{
			get { return Data[index]; }
		}

		public override IList<Event> Data
		{
			get
			{
				if (!m_valid)
				{
					m_valid = true;
					m_events.Clear();
					CalculateEvents();
					m_events.Sort((a, b) => a.Time.CompareTo(b.Time));
				}
				return m_events.AsReadOnly();
			}
		}

		/// <summary>
		/// Adds the events of the set with <see cref="AddEvent"/>.
		/// </summary>
		protected abstract void CalculateEvents();

		protected void AddEvent(long time, string name, string message)
		{
			if (m_name == null)
			{
				m_name = name;
			}
			m_events.Add(new CalculatedEvent(name, time, message, GetType().Name));
		}

		protected override void SourceDataChanged(object sender, DataChangedEventArgs e)
		{
			m_valid = false;
			base.SourceDataChanged(sender, e);
		}

		protected override void DataSelectionChanged(DataSelection newDataSelection)
		{
			m_valid = false;
			base.DataSelectionChanged(newDataSelection);
		}
	}
}
