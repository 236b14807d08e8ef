// Part of the stand-in for the native analysis host: the channels and event sets a data selection
// hands out, over the data of the outing it shows.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DordaVio.DataAnalysis;

namespace AnalysisHost.Model
{
	/// <summary>
	/// A channel of a data selection: the data blocks of the outing's channel of that name, none
	/// while the outing has no such channel.
	/// </summary>
	public sealed class HostChannel : Channel
	{
		private readonly QuantifiedName m_name;
		private List<MathDataBlock> m_blocks;

		internal HostChannel(QuantifiedName name, List<MathDataBlock> blocks)
		{
			m_name = name;
			m_blocks = blocks;
		}

		public override QuantifiedName Name { get { return m_name; } }

		public override IDataBlocks Data
		{
			get { return new MathDataBlocks(m_blocks == null ? null : new List<MathDataBlock>(m_blocks)); }
		}

		public override DataState State
		{
			get { return m_blocks == null || DataSelection == null ? DataState.NoData : DataState.Valid; }
		}

		public override DataAvailability Availability
		{
			get { return m_blocks == null ? DataAvailability.NotAvailable : DataAvailability.Immediate; }
		}

		public override object Clone()
		{
			return new HostChannel(m_name, m_blocks);
		}

		/// <summary>
		/// Follows the data selection to the data of another outing.
		/// </summary>
		internal void SetBlocks(List<MathDataBlock> blocks)
		{
			m_blocks = blocks;
			OnInternalStateChanging(EventArgs.Empty);
			OnStateChanged(new StateChangedEventArgs(this));
			OnDataChanged(new DataChangedEventArgs(this, TimeRegion.EntireOuting));
		}
	}

	/// <summary>
	/// An event set of a data selection: the outing's events of that name.
	/// </summary>
	public sealed class HostEventSet : EventSet
	{
		private readonly string m_name;
		private List<Event> m_events;

		internal HostEventSet(string name, List<Event> events)
		{
			m_name = name;
			m_events = events;
		}

		public override string Name { get { return m_name; } }
		public override int Count { get { return m_events == null ? 0 : m_events.Count; } }
		public override Event this[int index] { get { return m_events[index]; } }
		public override IList<Event> Data { get { return (m_events ?? new List<Event>()).AsReadOnly(); } }

		public override DataState State
		{
			get { return m_events == null || DataSelection == null ? DataState.NoData : DataState.Valid; }
		}

		public override object Clone()
		{
			return new HostEventSet(m_name, m_events);
		}

		internal void SetEvents(List<Event> events)
		{
			m_events = events;
			OnInternalStateChanging(EventArgs.Empty);
			OnStateChanged(new StateChangedEventArgs(this));
			OnDataChanged(new DataChangedEventArgs(this, TimeRegion.EntireOuting));
		}
	}

	/// <summary>
	/// An event of an outing text file.
	/// </summary>
	public sealed class HostEvent : Event
	{
		private static readonly ReadOnlyCollection<byte> s_none = new ReadOnlyCollection<byte>(new byte[0]);
		private readonly long m_time;
		private readonly string m_message;
		private readonly string m_source;

		internal HostEvent(string name, long time, string message, string source)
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
		public override ReadOnlyCollection<byte> Data { get { return s_none; } }
		public override ReadOnlyCollection<byte> Information { get { return s_none; } }
	}
}
