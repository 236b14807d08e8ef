using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// The base of everything that gives data over a data selection (channels, event sets,
	/// scalars...). A provider built from other providers (its sources) hands its data selection
	/// on to them and follows their state and data changes.
	/// </summary>
	public abstract class DataProvider : ICloneable, IDisposable
	{
		private readonly DataProvider[] m_sources;
		private DataSelection m_dataSelection;
		private TimeRegion m_timeRegion = TimeRegion.EntireOuting;
		private CalculationRegionMode m_calculationRegion = CalculationRegionMode.Region;
		private DataAvailability m_availability = DataAvailability.Immediate;
		private readonly DataChangedEventArgsHelper m_dataChangedEventArgsHelper = new DataChangedEventArgsHelper();

		protected DataProvider(params DataProvider[] sources)
		{
			m_sources = sources ?? new DataProvider[0];
			foreach (DataProvider source in m_sources)
			{
				if (source != null)
				{
					source.DataChanged += SourceDataChanged;
					source.StateChanged += SourceStateChanged;
				}
			}
		}

		protected DataChangedEventArgsHelper DataChangedEventArgsHelper
		{
			get { return m_dataChangedEventArgsHelper; }
		}

		/// <summary>
		/// The providers this one is worked out from.
		/// </summary>
		protected ReadOnlyCollection<DataProvider> Sources
		{
			get { return Array.AsReadOnly(m_sources); }
		}

		protected DataProvider CloneSource(int index)
		{
			return m_sources[index] == null ? null : (DataProvider)m_sources[index].Clone();
		}

		/// <summary>
		/// The data selection the data comes from; setting it sets it on every source too.
		/// </summary>
		public virtual DataSelection DataSelection
		{
			get { return m_dataSelection; }
			set { SetDataSelection(value, true); }
		}

		/// <summary>
		/// Sets the data selection as the property does; with raiseEvents false the state and data
		/// change events are left to the caller.
		/// </summary>
		protected void SetDataSelection(DataSelection value, bool raiseEvents)
		{
			if (ReferenceEquals(value, m_dataSelection))
			{
				return;
			}
			DataSelectionChanging();
			if (m_dataSelection != null)
			{
				m_dataSelection.Terminating -= DataSelectionTerminating;
			}
			m_dataSelection = value;
			if (m_dataSelection != null)
			{
				m_dataSelection.Terminating += DataSelectionTerminating;
			}
			foreach (DataProvider source in m_sources)
			{
				if (source != null)
				{
					source.DataSelection = value;
				}
			}
			DataSelectionChanged(value);
			if (raiseEvents)
			{
				OnInternalStateChanging(EventArgs.Empty);
				OnStateChanged(new StateChangedEventArgs(this));
				OnDataChanged(new DataChangedEventArgs(this, TimeRegion.EntireOuting));
			}
		}

		/// <summary>Called before the data selection changes.</summary>
		protected virtual void DataSelectionChanging()
		{
		}

		/// <summary>Called after the data selection (and the sources') changed.</summary>
		protected virtual void DataSelectionChanged(DataSelection newDataSelection)
		{
		}

		protected virtual void DataSelectionTerminating(object sender, EventArgs e)
		{
			DataSelection = null;
		}

		/// <summary>
		/// The region the provider works over; <see cref="TimeRegion.EntireOuting"/> for all data.
		/// </summary>
		public virtual TimeRegion TimeRegion
		{
			get { return m_timeRegion; }
			set
			{
				m_timeRegion = value ?? TimeRegion.EntireOuting;
				foreach (DataProvider source in m_sources)
				{
					if (source != null)
					{
						source.TimeRegion = m_timeRegion;
					}
				}
				OnDataChanged(new DataChangedEventArgs(this, TimeRegion.EntireOuting));
			}
		}

		public virtual CalculationRegionMode CalculationRegion
		{
			get { return m_calculationRegion; }
			set { m_calculationRegion = value; }
		}

		/// <summary>
		/// The region the provider's results are worked out over: its own region, or all data.
		/// </summary>
		protected TimeRegion EffectiveRegion
		{
			get
			{
				if (m_calculationRegion == CalculationRegionMode.EntireOuting || m_timeRegion == null)
				{
					return TimeRegion.EntireOuting;
				}
				return m_timeRegion;
			}
		}

		public virtual DataState State
		{
			get { return DetermineStateFromSources(); }
		}

		/// <summary>
		/// The availability an implementation set, unless a source's data is not immediately
		/// available.
		/// </summary>
		public virtual DataAvailability Availability
		{
			get
			{
				foreach (DataProvider source in m_sources)
				{
					if (source != null && source.Availability != DataAvailability.Immediate)
					{
						return source.Availability;
					}
				}
				return m_availability;
			}
			protected set { m_availability = value; }
		}

		/// <summary>
		/// The state of a provider worked out from its sources: valid when all are, else the first
		/// state that is not.
		/// </summary>
		protected virtual DataState DetermineStateFromSources()
		{
			if (m_sources.Length == 0)
			{
				return m_dataSelection == null ? DataState.NoData : DataState.Valid;
			}
			foreach (DataProvider source in m_sources)
			{
				DataState state = source == null ? DataState.NoData : source.State;
				if (state != DataState.Valid)
				{
					return state;
				}
			}
			return DataState.Valid;
		}

		public abstract object Clone();

		/// <summary>
		/// Adds the channels this provider depends on, once each.
		/// </summary>
		public virtual void GetChannelDependencies(ref List<Channel> aDependencies)
		{
			if (aDependencies == null)
			{
				aDependencies = new List<Channel>();
			}
			GetRawChannelDependencies(ref aDependencies);
		}

		protected virtual void GetRawChannelDependencies(ref List<Channel> aDependencies)
		{
			foreach (DataProvider source in m_sources)
			{
				if (source == null)
				{
					continue;
				}
				Channel channel = source as Channel;
				if (channel != null && !aDependencies.Contains(channel))
				{
					aDependencies.Add(channel);
				}
				source.GetChannelDependencies(ref aDependencies);
			}
		}

		protected virtual void SourceDataChanged(object sender, DataChangedEventArgs e)
		{
			OnDataChanged(new DataChangedEventArgs(this, e.Region));
		}

		protected virtual void SourceStateChanged(object sender, StateChangedEventArgs e)
		{
			OnInternalStateChanging(EventArgs.Empty);
			OnStateChanged(new StateChangedEventArgs(this));
		}

		private EventHandler<DataChangedEventArgs> m_dataChanged;
		public virtual event EventHandler<DataChangedEventArgs> DataChanged
		{
			add { m_dataChanged += value; Subscribe(); }
			remove { var before = m_dataChanged; m_dataChanged -= value; if (!ReferenceEquals(before, m_dataChanged)) Unsubscribe(); }
		}
		protected virtual void OnDataChanged(DataChangedEventArgs e)
		{
			EventHandler<DataChangedEventArgs> handler = m_dataChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<StateChangedEventArgs> m_stateChanged;
		public virtual event EventHandler<StateChangedEventArgs> StateChanged
		{
			add { m_stateChanged += value; Subscribe(); }
			remove { var before = m_stateChanged; m_stateChanged -= value; if (!ReferenceEquals(before, m_stateChanged)) Unsubscribe(); }
		}
		protected virtual void OnStateChanged(StateChangedEventArgs e)
		{
			EventHandler<StateChangedEventArgs> handler = m_stateChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_availabilityChanged;
		public virtual event EventHandler AvailabilityChanged
		{
			add { m_availabilityChanged += value; Subscribe(); }
			remove { var before = m_availabilityChanged; m_availabilityChanged -= value; if (!ReferenceEquals(before, m_availabilityChanged)) Unsubscribe(); }
		}
		protected virtual void OnAvailabilityChanged(EventArgs e)
		{
			EventHandler handler = m_availabilityChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_internalStateChanging;
		public virtual event EventHandler InternalStateChanging
		{
			add { m_internalStateChanging += value; Subscribe(); }
			remove { var before = m_internalStateChanging; m_internalStateChanging -= value; if (!ReferenceEquals(before, m_internalStateChanging)) Unsubscribe(); }
		}
		protected virtual void OnInternalStateChanging(EventArgs e)
		{
			EventHandler handler = m_internalStateChanging;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_terminating;
		public virtual event EventHandler Terminating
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
		/// Called each time a handler is added to one of this object's events.
		/// </summary>
		protected virtual void Subscribe()
		{
		}

		protected virtual void Unsubscribe()
		{
		}

		/// <summary>
		/// Connects to the notifications of the data itself.
		/// </summary>
		protected virtual void SubscribeData()
		{
		}

		protected virtual void UnsubscribeData()
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				OnTerminating(EventArgs.Empty);
				foreach (DataProvider source in m_sources)
				{
					if (source != null)
					{
						source.DataChanged -= SourceDataChanged;
						source.StateChanged -= SourceStateChanged;
					}
				}
				if (m_dataSelection != null)
				{
					m_dataSelection.Terminating -= DataSelectionTerminating;
					m_dataSelection = null;
				}
			}
		}
	}

	/// <summary>
	/// A provider that has a value at a time.
	/// </summary>
	public abstract class ValueProvider : DataProvider
	{
		protected ValueProvider(params DataProvider[] sources)
			: base(sources)
		{
		}

		public abstract bool GetValueAtTime(long time, ref double value);
	}
}
