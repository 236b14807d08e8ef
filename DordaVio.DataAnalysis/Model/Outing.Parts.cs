using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// One lap or split marker of an outing.
	/// </summary>
	public class LapMarker
	{
		public LapMarker(long time, LapMarkerType type, LapBeaconType beaconType, int lapNumber, string lapNumberText)
		{
			Time = time;
			Type = type;
			BeaconType = beaconType;
			LapNumber = lapNumber;
			LapNumberText = lapNumberText;
		}

		public long Time { get; private set; }

		public LapMarkerType Type { get; private set; }

		public LapBeaconType BeaconType { get; private set; }

		public int LapNumber { get; private set; }

		public string LapNumberText { get; private set; }
	}

	/// <summary>
	/// The lap markers of an outing, in time order.
	/// </summary>
	public abstract class LapMarkers : IEnumerable<LapMarker>, IDisposable
	{
		public abstract int Count { get; }
		public abstract LapMarker this[int index] { get; }
		public abstract long OutingStartTime { get; }
		public abstract long OutingEndTime { get; }
		public abstract long ChannelDataStartTime { get; }
		public abstract long ChannelDataEndTime { get; }
		public abstract double ShiftedDistance { get; }

		public IEnumerator<LapMarker> GetEnumerator()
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

		private EventHandler m_markersChanged;
		public event EventHandler MarkersChanged
		{
			add { m_markersChanged += value; Subscribe(); }
			remove { var before = m_markersChanged; m_markersChanged -= value; if (!ReferenceEquals(before, m_markersChanged)) Unsubscribe(); }
		}
		protected virtual void OnMarkersChanged()
		{
			EventHandler handler = m_markersChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		private EventHandler<TimesChangedEventArgs> m_outingTimesChanged;
		public event EventHandler<TimesChangedEventArgs> OutingTimesChanged
		{
			add { m_outingTimesChanged += value; Subscribe(); }
			remove { var before = m_outingTimesChanged; m_outingTimesChanged -= value; if (!ReferenceEquals(before, m_outingTimesChanged)) Unsubscribe(); }
		}
		protected virtual void OnOutingTimesChanged(TimesChangedEventArgs e)
		{
			EventHandler<TimesChangedEventArgs> handler = m_outingTimesChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<TimesChangedEventArgs> m_channelDataTimesChanged;
		public event EventHandler<TimesChangedEventArgs> ChannelDataTimesChanged
		{
			add { m_channelDataTimesChanged += value; Subscribe(); }
			remove { var before = m_channelDataTimesChanged; m_channelDataTimesChanged -= value; if (!ReferenceEquals(before, m_channelDataTimesChanged)) Unsubscribe(); }
		}
		protected virtual void OnChannelDataTimesChanged(TimesChangedEventArgs e)
		{
			EventHandler<TimesChangedEventArgs> handler = m_channelDataTimesChanged;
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
	/// One value of a bit field: its value, text and colour.
	/// </summary>
	public abstract class BitFieldDefinitionEntry : IDisposable
	{
		public abstract uint Value { get; }
		public abstract string Text { get; }
		public abstract Color Color { get; }

		public abstract void Dispose();
	}

	/// <summary>
	/// A bit field of a status channel: the bits of <see cref="BitMask"/> and the text of each value.
	/// </summary>
	public abstract class BitFieldDefinition : DataDictionary<string, BitFieldDefinitionEntry>, IDisposable
	{
		public abstract string Name { get; }
		public abstract string AbbreviatedName { get; }
		public abstract uint BitMask { get; }
		public abstract string DefaultText { get; }
		public abstract Color DefaultColor { get; }

		public abstract void Dispose();
	}

	/// <summary>
	/// A status channel and its bit fields, keyed by name.
	/// </summary>
	public abstract class StatusChannelDefinition : DataDictionary<string, BitFieldDefinition>, IDisposable
	{
		public abstract QuantifiedName Name { get; }
		public abstract Color Color { get; }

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
	/// The status channels of an outing.
	/// </summary>
	public abstract class StatusChannelDefinitions : DataDictionary<QuantifiedName, StatusChannelDefinition>, IDisposable
	{
		private EventHandler m_definitionsChanged;
		public event EventHandler DefinitionsChanged
		{
			add { m_definitionsChanged += value; Subscribe(); }
			remove { var before = m_definitionsChanged; m_definitionsChanged -= value; if (!ReferenceEquals(before, m_definitionsChanged)) Unsubscribe(); }
		}
		protected virtual void OnDefinitionsChanged(EventArgs e)
		{
			EventHandler handler = m_definitionsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_informationChanged;
		public event EventHandler InformationChanged
		{
			add { m_informationChanged += value; Subscribe(); }
			remove { var before = m_informationChanged; m_informationChanged -= value; if (!ReferenceEquals(before, m_informationChanged)) Unsubscribe(); }
		}
		protected virtual void OnInformationChanged(EventArgs e)
		{
			EventHandler handler = m_informationChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<StatusChannelCreatedEventArgs> m_created;
		public event EventHandler<StatusChannelCreatedEventArgs> Created
		{
			add { m_created += value; Subscribe(); }
			remove { var before = m_created; m_created -= value; if (!ReferenceEquals(before, m_created)) Unsubscribe(); }
		}
		protected virtual void OnCreated(StatusChannelCreatedEventArgs e)
		{
			EventHandler<StatusChannelCreatedEventArgs> handler = m_created;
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
	/// The names of the channels that play the common roles (distance, speed, position...).
	/// </summary>
	public abstract class CommonChannels : IDisposable
	{
		public abstract QuantifiedName Distance { get; set; }
		public abstract QuantifiedName CorrectedDistance { get; set; }
		public abstract QuantifiedName LapDistance { get; set; }
		public abstract QuantifiedName Speed { get; set; }
		public abstract QuantifiedName CorrectedSpeed { get; set; }
		public abstract QuantifiedName LateralAcceleration { get; set; }
		public abstract QuantifiedName FuelUsed { get; set; }
		public abstract QuantifiedName MapPositionD { get; set; }
		public abstract QuantifiedName MapPositionX { get; set; }
		public abstract QuantifiedName MapPositionY { get; set; }
		public abstract QuantifiedName MapPositionZ { get; set; }
		public abstract QuantifiedName GlobalTime { get; set; }
		public abstract QuantifiedName Latitude { get; set; }
		public abstract QuantifiedName Longitude { get; set; }
		public abstract QuantifiedName Altitude { get; set; }
		public abstract QuantifiedName Heading { get; set; }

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
	/// Plays a task's media and cursor through.
	/// </summary>
	public abstract class PlaybackController : IDisposable
	{
		public abstract bool Enabled { get; }
		public abstract PlaybackRate Rate { get; set; }
		public abstract PlaybackState State { get; }
		public abstract IEnumerable<PlaybackRate> SupportedRates { get; }
		public abstract long SeekTime { get; }
		public abstract long TimeRange { get; }

		public abstract bool Play();
		public abstract bool Pause();
		public abstract bool Seek(long time);
		public abstract bool Step(int framesToStep);

		private EventHandler m_enabledChanged;
		public event EventHandler EnabledChanged
		{
			add { m_enabledChanged += value; Subscribe(); }
			remove { var before = m_enabledChanged; m_enabledChanged -= value; if (!ReferenceEquals(before, m_enabledChanged)) Unsubscribe(); }
		}
		protected virtual void OnEnabledChanged(EventArgs e)
		{
			EventHandler handler = m_enabledChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_rateChanged;
		public event EventHandler RateChanged
		{
			add { m_rateChanged += value; Subscribe(); }
			remove { var before = m_rateChanged; m_rateChanged -= value; if (!ReferenceEquals(before, m_rateChanged)) Unsubscribe(); }
		}
		protected virtual void OnRateChanged(EventArgs e)
		{
			EventHandler handler = m_rateChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_stateChanged;
		public event EventHandler StateChanged
		{
			add { m_stateChanged += value; Subscribe(); }
			remove { var before = m_stateChanged; m_stateChanged -= value; if (!ReferenceEquals(before, m_stateChanged)) Unsubscribe(); }
		}
		protected virtual void OnStateChanged(EventArgs e)
		{
			EventHandler handler = m_stateChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_supportedRatesChanged;
		public event EventHandler SupportedRatesChanged
		{
			add { m_supportedRatesChanged += value; Subscribe(); }
			remove { var before = m_supportedRatesChanged; m_supportedRatesChanged -= value; if (!ReferenceEquals(before, m_supportedRatesChanged)) Unsubscribe(); }
		}
		protected virtual void OnSupportedRatesChanged(EventArgs e)
		{
			EventHandler handler = m_supportedRatesChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_timeRangeChanged;
		public event EventHandler TimeRangeChanged
		{
			add { m_timeRangeChanged += value; Subscribe(); }
			remove { var before = m_timeRangeChanged; m_timeRangeChanged -= value; if (!ReferenceEquals(before, m_timeRangeChanged)) Unsubscribe(); }
		}
		protected virtual void OnTimeRangeChanged(EventArgs e)
		{
			EventHandler handler = m_timeRangeChanged;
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
	/// The zoom history of a task, in time or in distance.
	/// </summary>
	public abstract class ZoomStack : IDisposable
	{
		public abstract Task Task { get; }
		public abstract ZoomType ZoomType { get; }
		public abstract bool CanZoom { get; }
		public abstract bool IsZoomed { get; }
		public abstract bool AlwaysAllowZooming { get; set; }
		public abstract bool IsCursorLocked { get; set; }
		public abstract long ZoomStartTime { get; }
		public abstract long ZoomEndTime { get; }
		public abstract long ZoomDuration { get; }
		public abstract double ZoomStartDistance { get; }
		public abstract double ZoomEndDistance { get; }
		public abstract double ZoomLength { get; }

		public abstract void Push(long startTime, long endTime);
		public abstract void Push(double startDistance, double endDistance);
		public abstract void Pop();
		public abstract void Clear();
		public abstract void SetCurrentTimeZoom(long timeStart, long timeEnd);
		public abstract void SetCurrentDistanceZoom(double distanceStart, double distanceEnd);

		private EventHandler m_canZoomChanged;
		public event EventHandler CanZoomChanged
		{
			add { m_canZoomChanged += value; Subscribe(); }
			remove { var before = m_canZoomChanged; m_canZoomChanged -= value; if (!ReferenceEquals(before, m_canZoomChanged)) Unsubscribe(); }
		}
		protected virtual void OnCanZoomChanged(EventArgs e)
		{
			EventHandler handler = m_canZoomChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_isCursorLockedChanged;
		public event EventHandler IsCursorLockedChanged
		{
			add { m_isCursorLockedChanged += value; Subscribe(); }
			remove { var before = m_isCursorLockedChanged; m_isCursorLockedChanged -= value; if (!ReferenceEquals(before, m_isCursorLockedChanged)) Unsubscribe(); }
		}
		protected virtual void OnIsCursorLockedChanged(EventArgs e)
		{
			EventHandler handler = m_isCursorLockedChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_isZoomedChanged;
		public event EventHandler IsZoomedChanged
		{
			add { m_isZoomedChanged += value; Subscribe(); }
			remove { var before = m_isZoomedChanged; m_isZoomedChanged -= value; if (!ReferenceEquals(before, m_isZoomedChanged)) Unsubscribe(); }
		}
		protected virtual void OnIsZoomedChanged(EventArgs e)
		{
			EventHandler handler = m_isZoomedChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_zoomChanged;
		public event EventHandler ZoomChanged
		{
			add { m_zoomChanged += value; Subscribe(); }
			remove { var before = m_zoomChanged; m_zoomChanged -= value; if (!ReferenceEquals(before, m_zoomChanged)) Unsubscribe(); }
		}
		protected virtual void OnZoomChanged(EventArgs e)
		{
			EventHandler handler = m_zoomChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_zoomDurationChanged;
		public event EventHandler ZoomDurationChanged
		{
			add { m_zoomDurationChanged += value; Subscribe(); }
			remove { var before = m_zoomDurationChanged; m_zoomDurationChanged -= value; if (!ReferenceEquals(before, m_zoomDurationChanged)) Unsubscribe(); }
		}
		protected virtual void OnZoomDurationChanged(EventArgs e)
		{
			EventHandler handler = m_zoomDurationChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_zoomEndDistanceChanged;
		public event EventHandler ZoomEndDistanceChanged
		{
			add { m_zoomEndDistanceChanged += value; Subscribe(); }
			remove { var before = m_zoomEndDistanceChanged; m_zoomEndDistanceChanged -= value; if (!ReferenceEquals(before, m_zoomEndDistanceChanged)) Unsubscribe(); }
		}
		protected virtual void OnZoomEndDistanceChanged(EventArgs e)
		{
			EventHandler handler = m_zoomEndDistanceChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_zoomEndTimeChanged;
		public event EventHandler ZoomEndTimeChanged
		{
			add { m_zoomEndTimeChanged += value; Subscribe(); }
			remove { var before = m_zoomEndTimeChanged; m_zoomEndTimeChanged -= value; if (!ReferenceEquals(before, m_zoomEndTimeChanged)) Unsubscribe(); }
		}
		protected virtual void OnZoomEndTimeChanged(EventArgs e)
		{
			EventHandler handler = m_zoomEndTimeChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_zoomLengthChanged;
		public event EventHandler ZoomLengthChanged
		{
			add { m_zoomLengthChanged += value; Subscribe(); }
			remove { var before = m_zoomLengthChanged; m_zoomLengthChanged -= value; if (!ReferenceEquals(before, m_zoomLengthChanged)) Unsubscribe(); }
		}
		protected virtual void OnZoomLengthChanged(EventArgs e)
		{
			EventHandler handler = m_zoomLengthChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_zoomStartDistanceChanged;
		public event EventHandler ZoomStartDistanceChanged
		{
			add { m_zoomStartDistanceChanged += value; Subscribe(); }
			remove { var before = m_zoomStartDistanceChanged; m_zoomStartDistanceChanged -= value; if (!ReferenceEquals(before, m_zoomStartDistanceChanged)) Unsubscribe(); }
		}
		protected virtual void OnZoomStartDistanceChanged(EventArgs e)
		{
			EventHandler handler = m_zoomStartDistanceChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_zoomStartTimeChanged;
		public event EventHandler ZoomStartTimeChanged
		{
			add { m_zoomStartTimeChanged += value; Subscribe(); }
			remove { var before = m_zoomStartTimeChanged; m_zoomStartTimeChanged -= value; if (!ReferenceEquals(before, m_zoomStartTimeChanged)) Unsubscribe(); }
		}
		protected virtual void OnZoomStartTimeChanged(EventArgs e)
		{
			EventHandler handler = m_zoomStartTimeChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_zoomTypeChanged;
		public event EventHandler ZoomTypeChanged
		{
			add { m_zoomTypeChanged += value; Subscribe(); }
			remove { var before = m_zoomTypeChanged; m_zoomTypeChanged -= value; if (!ReferenceEquals(before, m_zoomTypeChanged)) Unsubscribe(); }
		}
		protected virtual void OnZoomTypeChanged(EventArgs e)
		{
			EventHandler handler = m_zoomTypeChanged;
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
	/// The video clips of a media channel.
	/// </summary>
	public abstract class ClipManager : IDisposable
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

	public abstract class Priority : IDisposable
	{
		public abstract int Id { get; }
		public abstract string Name { get; set; }
		public abstract Color BackgroundColor { get; set; }
		public abstract Color ForegroundColor { get; set; }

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
	/// The event priorities, by index and by id.
	/// </summary>
	public abstract class Priorities : IDisposable
	{
		public abstract int Count { get; }
		public abstract int Maximum { get; }
		public abstract Priority this[int index] { get; }
		public abstract Color DefaultBackgroundColor { get; set; }
		public abstract Color DefaultForegroundColor { get; set; }

		public abstract Priority ItemById(int id);
		public abstract void Add(int id, Priority priority);
		public abstract void Remove(int id);
		public abstract void Dispose();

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
	}

	/// <summary>
	/// A named group of channel names.
	/// </summary>
	public abstract class Group : IEnumerable<QuantifiedName>, IDisposable
	{
		public abstract string Name { get; set; }
		public abstract int Count { get; }
		public abstract string this[int index] { get; }

		protected abstract void Add(string item);
		protected abstract void Remove(int index);

		public void Add(QuantifiedName name)
		{
			Add(name.ToString());
		}

		public void Remove(QuantifiedName name)
		{
			int index = IndexOf(name);
			if (index >= 0)
			{
				Remove(index);
			}
		}

		public bool Contains(QuantifiedName name)
		{
			return IndexOf(name) >= 0;
		}

		private int IndexOf(QuantifiedName name)
		{
			for (int i = 0; i < Count; i++)
			{
				if (new QuantifiedName(this[i]).Equals(name))
				{
					return i;
				}
			}
			return -1;
		}

		public IEnumerator<QuantifiedName> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
			{
				yield return new QuantifiedName(this[i]);
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private EventHandler m_added;
		public event EventHandler Added
		{
			add { m_added += value; Subscribe(); }
			remove { var before = m_added; m_added -= value; if (!ReferenceEquals(before, m_added)) Unsubscribe(); }
		}
		protected virtual void OnAdded(EventArgs e)
		{
			EventHandler handler = m_added;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_removed;
		public event EventHandler Removed
		{
			add { m_removed += value; Subscribe(); }
			remove { var before = m_removed; m_removed -= value; if (!ReferenceEquals(before, m_removed)) Unsubscribe(); }
		}
		protected virtual void OnRemoved(EventArgs e)
		{
			EventHandler handler = m_removed;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_changed;
		public event EventHandler Changed
		{
			add { m_changed += value; Subscribe(); }
			remove { var before = m_changed; m_changed -= value; if (!ReferenceEquals(before, m_changed)) Unsubscribe(); }
		}
		protected virtual void OnChanged(EventArgs e)
		{
			EventHandler handler = m_changed;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_renamed;
		public event EventHandler Renamed
		{
			add { m_renamed += value; Subscribe(); }
			remove { var before = m_renamed; m_renamed -= value; if (!ReferenceEquals(before, m_renamed)) Unsubscribe(); }
		}
		protected virtual void OnRenamed(EventArgs e)
		{
			EventHandler handler = m_renamed;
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

	public abstract class GroupFactory : DataDictionary<string, Group>, IDisposable
	{
		public abstract void Add(Group value);

		private EventHandler m_added;
		public event EventHandler Added
		{
			add { m_added += value; Subscribe(); }
			remove { var before = m_added; m_added -= value; if (!ReferenceEquals(before, m_added)) Unsubscribe(); }
		}
		protected virtual void OnAdded(EventArgs e)
		{
			EventHandler handler = m_added;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_removed;
		public event EventHandler Removed
		{
			add { m_removed += value; Subscribe(); }
			remove { var before = m_removed; m_removed -= value; if (!ReferenceEquals(before, m_removed)) Unsubscribe(); }
		}
		protected virtual void OnRemoved(EventArgs e)
		{
			EventHandler handler = m_removed;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_changed;
		public event EventHandler Changed
		{
			add { m_changed += value; Subscribe(); }
			remove { var before = m_changed; m_changed -= value; if (!ReferenceEquals(before, m_changed)) Unsubscribe(); }
		}
		protected virtual void OnChanged(EventArgs e)
		{
			EventHandler handler = m_changed;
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
	/// The colour shown for each quantity.
	/// </summary>
	public abstract class QuantityToColorMapping : IDisposable
	{
		public abstract Color this[Quantity quantity] { get; set; }

		private EventHandler<QuantityToColorMappingChangedEventArgs> m_mappingChanged;
		public event EventHandler<QuantityToColorMappingChangedEventArgs> MappingChanged
		{
			add { m_mappingChanged += value; Subscribe(); }
			remove { var before = m_mappingChanged; m_mappingChanged -= value; if (!ReferenceEquals(before, m_mappingChanged)) Unsubscribe(); }
		}
		protected virtual void OnMappingChanged(QuantityToColorMappingChangedEventArgs e)
		{
			EventHandler<QuantityToColorMappingChangedEventArgs> handler = m_mappingChanged;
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
	/// The settings of live data reception.
	/// </summary>
	public abstract class RealTimeSettings : IDisposable
	{
		public abstract bool AllowResuming { get; set; }
		public abstract bool DataCacheLimit { get; set; }
		public abstract long DataCacheLifetimeHours { get; set; }
		public abstract long DataCacheSize { get; set; }
		public abstract string DataPath { get; set; }
		public abstract string InformationAddress { get; set; }
		public abstract long InformationPort { get; set; }
		public abstract string InterfaceAddress { get; set; }
		public abstract long ReceiveBufferSizeMB { get; set; }
		public abstract long StreamTimeout { get; set; }
		public abstract long TimeToLive { get; set; }
		public abstract long UpdateRate { get; set; }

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
	/// A web page the user keeps in the host's favourites.
	/// </summary>
	public class Favorite
	{
		public Favorite(string name, Uri url)
		{
			Name = name;
			Url = url;
		}

		public string Name { get; set; }

		public Uri Url { get; set; }
	}

	public abstract class LicensedFeature
	{
		public abstract string Name { get; }
		public abstract DateTime ExpiryDate { get; }
	}

	/// <summary>
	/// The state of the host's licence.
	/// </summary>
	public abstract class LicensingStatus : IDisposable
	{
		public abstract LicensingState State { get; }
		public abstract bool Realtime { get; }
		public abstract IEnumerable<LicensedFeature> LicensedFeatures { get; }
		public abstract IEnumerable<string> Servers { get; }
		public abstract string ProductKey { get; }
		public abstract string ProductName { get; }
		public abstract string StatusMessage { get; }

		public abstract void DisableLicenseChecking();

		private EventHandler m_stateChanged;
		public event EventHandler StateChanged
		{
			add { m_stateChanged += value; Subscribe(); }
			remove { var before = m_stateChanged; m_stateChanged -= value; if (!ReferenceEquals(before, m_stateChanged)) Unsubscribe(); }
		}
		protected virtual void OnStateChanged(EventArgs e)
		{
			EventHandler handler = m_stateChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_realtimeChanged;
		public event EventHandler RealtimeChanged
		{
			add { m_realtimeChanged += value; Subscribe(); }
			remove { var before = m_realtimeChanged; m_realtimeChanged -= value; if (!ReferenceEquals(before, m_realtimeChanged)) Unsubscribe(); }
		}
		protected virtual void OnRealtimeChanged(EventArgs e)
		{
			EventHandler handler = m_realtimeChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_licensedFeaturesChanged;
		public event EventHandler LicensedFeaturesChanged
		{
			add { m_licensedFeaturesChanged += value; Subscribe(); }
			remove { var before = m_licensedFeaturesChanged; m_licensedFeaturesChanged -= value; if (!ReferenceEquals(before, m_licensedFeaturesChanged)) Unsubscribe(); }
		}
		protected virtual void OnLicensedFeaturesChanged(EventArgs e)
		{
			EventHandler handler = m_licensedFeaturesChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_serversChanged;
		public event EventHandler ServersChanged
		{
			add { m_serversChanged += value; Subscribe(); }
			remove { var before = m_serversChanged; m_serversChanged -= value; if (!ReferenceEquals(before, m_serversChanged)) Unsubscribe(); }
		}
		protected virtual void OnServersChanged(EventArgs e)
		{
			EventHandler handler = m_serversChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_productKeyChanged;
		public event EventHandler ProductKeyChanged
		{
			add { m_productKeyChanged += value; Subscribe(); }
			remove { var before = m_productKeyChanged; m_productKeyChanged -= value; if (!ReferenceEquals(before, m_productKeyChanged)) Unsubscribe(); }
		}
		protected virtual void OnProductKeyChanged(EventArgs e)
		{
			EventHandler handler = m_productKeyChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_productNameChanged;
		public event EventHandler ProductNameChanged
		{
			add { m_productNameChanged += value; Subscribe(); }
			remove { var before = m_productNameChanged; m_productNameChanged -= value; if (!ReferenceEquals(before, m_productNameChanged)) Unsubscribe(); }
		}
		protected virtual void OnProductNameChanged(EventArgs e)
		{
			EventHandler handler = m_productNameChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_statusMessageChanged;
		public event EventHandler StatusMessageChanged
		{
			add { m_statusMessageChanged += value; Subscribe(); }
			remove { var before = m_statusMessageChanged; m_statusMessageChanged -= value; if (!ReferenceEquals(before, m_statusMessageChanged)) Unsubscribe(); }
		}
		protected virtual void OnStatusMessageChanged(EventArgs e)
		{
			EventHandler handler = m_statusMessageChanged;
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

	public abstract class DongleStatus : IDisposable
	{
		public abstract DongleState State { get; }
		public abstract bool Realtime { get; }
		public abstract int ExpiryDays { get; }
		public abstract string Caption { get; }
		public abstract string ExpiryStatusMessage { get; }
		public abstract string WarningMessage { get; }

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
