/*
 * Adapts a native channel to the managed Channel model. Name, state, availability and data blocks
 * are read from the native object on demand, and the data blocks stay cached until a native
 * state-change or data-unavailable notice drops them. Two reference counts drive the native link:
 * state subscribers attach two notification sinks, and data subscribers also call Connect and
 * Disconnect on the native data cache. When both counts reach zero, NoMoreClients is raised. A
 * Dispose that arrives while Disconnect runs is deferred, and UnsubscribeData runs it once its
 * Disconnect returns.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;


namespace DordaVio.Toolbox.Integration
{
internal class TbxChannel : Channel, ITbxDataNotifications, ITbxDataNotifications2, ITbxInternalDataNotifications
{
	#region Private members ....................................................

	/// <summary>
	/// Released and set to null by Dispose. Clone gives the copy a reference obtained through its
	/// IUnknown.
	/// </summary>
	private ITbxChannel				m_nativeChannel;
	private bool					m_isDisposed;
	private int						m_cookie;
	private int						m_internalCookie;
	/// <summary>
	/// Cookies for the ITbxDataNotifications2 and internal sinks attached in Subscribe.
	/// </summary>
	private int						m_stateCookie;
	private int						m_stateInternalCookie;
	/// <summary>
	/// Data subscribers (native Connect held) and state subscribers (sinks attached). Each data
	/// subscriber also counts as a state subscriber.
	/// </summary>
	private int						m_connectionsData = 0;
	private int						m_stateConnections = 0;
	private TbxDataBlocks			m_dataBlocks;
	/// <summary>
	/// True only while a native Disconnect call is running. A Dispose during that window sets
	/// m_disposePending instead of running.
	/// </summary>
	private	bool					m_disconnecting;
	private	bool					m_disposePending;

	#endregion

	#region Construction & Disposal ............................................

	internal TbxChannel(DataSelection dataSelection, ITbxChannel channel)
	:
		base(new DataProvider[] { })
	{
		m_nativeChannel = channel;
		DataSelection = dataSelection;

		DataState state = base.State;
	}

	/// <summary>
	/// With no sources to combine, this reports Valid. The State property reads the native state
	/// instead.
	/// </summary>
	protected override DataState DetermineStateFromSources()
	{
		return DataState.Valid;
	}
	
	protected override void Dispose(bool disposing)
	{
		// Recorded first so that a Dispose arriving during Disconnect is remembered for
		// UnsubscribeData and otherwise does nothing.
		m_disposePending = m_disconnecting;
		if(!m_disconnecting)
		{
			base.Dispose(disposing);
		
			// Guards against running the cleanup twice.
			if(!m_isDisposed)
			{
				m_isDisposed = true;

				// Dispose managed resources.
				if(disposing)
				{
					if(m_dataBlocks != null)
					{
						m_dataBlocks.Dispose();
						m_dataBlocks = null;
					}
				}

				// Dispose unmanaged resources.
				if(m_nativeChannel != null)
				{
					// State sinks are attached only while m_stateConnections is nonzero.
					if(m_stateConnections != 0)
					{
						NotificationHelper.UnsubscribeFromObject(m_nativeChannel, ref m_stateCookie);	// tell the channel we arent interested in further notifications
						NotificationHelper.UnsubscribeFromObject(m_nativeChannel, ref m_stateInternalCookie);
					}

					using (new PreventReentrancy())
					{
						if(m_connectionsData != 0)
						{
							ITbxDataCache nativeChannel = (ITbxDataCache) m_nativeChannel;
							// Set around Disconnect so that a Dispose reentering during it is
							// deferred.
							m_disconnecting = true;
							nativeChannel.Disconnect();
							m_disconnecting = false;
						}

						if(Marshal.IsComObject(m_nativeChannel))
							Marshal.ReleaseComObject(m_nativeChannel);
					}
					m_nativeChannel = null;
				}
			}
		}
	}

	~TbxChannel()
	{
		Dispose(false);
	}

	#endregion

	public override object Clone()
	{
		// The clone holds its own reference to the native channel, builds its own data blocks and
		// starts with no subscriptions or connections.
		TbxChannel clone = (TbxChannel) base.MemberwiseClone();
		clone.m_dataBlocks = null;
		clone.m_connectionsData = 0;
		clone.m_stateConnections = 0;
		clone.m_stateCookie = 0;
		clone.m_stateInternalCookie = 0;
		clone.m_disconnecting = false;
		clone.m_disposePending = false;
		// A native channel that is not a COM object stays shared through the memberwise copy.
		if(m_nativeChannel != null && Marshal.IsComObject(m_nativeChannel))
		{
			// GetIUnknownForObject adds a reference. Release in finally gives it back once
			// GetObjectForIUnknown has produced the clone's wrapper.
			IntPtr unknown = Marshal.GetIUnknownForObject(m_nativeChannel);
			try
			{
				clone.m_nativeChannel = (ITbxChannel) Marshal.GetObjectForIUnknown(unknown);
			}
			finally
			{
				Marshal.Release(unknown);
			}
		}
		return clone;
	}

	#region Channel overrides ..................................................

	public override TimeRegion TimeRegion
	{
		get
		{
			// we dont support octavia channels having regions so we will always just return entire outing
			// implementing the property makes things easier to work with if we need to swap bits in and out
			return TimeRegion.EntireOuting;
		}
		set
		{
			// we dont support octavia channels having regions so we will never set it
		}
	}

	public override CalculationRegionMode CalculationRegion
	{
		get
		{
			// Octavia channels always use the entire outing for their calculation
			return CalculationRegionMode.Outing;
		}
		set
		{
			// Octavia channels can only use entire outing
		}
	}

	public override IDataBlocks Data
	{
		get
		{
			// Built once and reused. State changes, data-unavailable notices, the last Unsubscribe
			// and Dispose reset m_dataBlocks to null, so the next read refetches.
			if(m_dataBlocks == null && m_nativeChannel != null)
			{
				using (new PreventReentrancy())
				{
					ITbxChannelIterator channelIterator = null;
					// Needs exactly S_OK and a non-null iterator. Otherwise Data returns null.
					if(m_nativeChannel.get_Data(out channelIterator) == HResults.S_OK && channelIterator != null)
					{
						try
						{
							ITbxDataBlocks nativeDataBlocks = null;
							if(channelIterator.get_DataBlocks(out nativeDataBlocks) == HResults.S_OK)
							{
								m_dataBlocks = new TbxDataBlocks(nativeDataBlocks);
							}
						}
                        finally
                        {
							// The iterator is only a route to the data blocks and is released
							// whether or not that step succeeded.
							if(Marshal.IsComObject(channelIterator))
								Marshal.ReleaseComObject(channelIterator);
							channelIterator = null;
                        }
					}
				}
			}
			return m_dataBlocks;
		}
	}

	public override DataState State
	{
		get
		{
			// NotAvailable when disposed, otherwise the value the native get_DataState writes.
			DataState state = DataState.NotAvailable;
			if(m_nativeChannel != null)
			{
				using (new PreventReentrancy())
				{
					m_nativeChannel.get_DataState(out state);
				}
			}
			return state;
		}
	}

	public override DataAvailability Availability
	{
		get
		{
			// Stays NotPermitted unless the native channel implements ITbxData2.
			DataAvailability availability = DataAvailability.NotPermitted;
			using (new PreventReentrancy())
			{
				ITbxData2 dataInterface2 = m_nativeChannel as ITbxData2;
				if(dataInterface2 != null)
				{
					dataInterface2.get_AvailabilityState(out availability);
				}
			}
			return availability;
		}
	}

	public override QuantifiedName Name
	{
		get
		{
			// Null once disposed. Otherwise the native name is wrapped in a new QuantifiedName on
			// each read.
			QuantifiedName name = null;
			if(m_nativeChannel != null)
			{
				string strName;
				using (new PreventReentrancy())
				{
					m_nativeChannel.get_Name(out strName);
				}
				name = new QuantifiedName(strName);
			}
			return name;
		}
	}

	public override void GetChannelDependencies(ref List<Channel> aDependencies)
	{
		GetRawChannelDependencies(ref aDependencies);
	}

	/// <summary>
	/// A native channel depends on no other channel, so only this channel is added, and only once.
	/// </summary>
	protected override void GetRawChannelDependencies(ref List<Channel> aDependencies)
	{
		if(!aDependencies.Contains(this))
		{
			aDependencies.Add(this);
		}
	}

	internal ITbxChannel NativeChannel
	{
		get	{ return m_nativeChannel; }
	}

	#endregion

    #region ChannelDataAccessAgent overrides ..................................................

    /// <summary>
    /// Only the first state subscriber attaches the sinks. One is ITbxDataNotifications2, whose
    /// StateChanged and Terminating forward to the ITbxDataNotifications handlers; the other is the
    /// internal StateChanging sink.
    /// </summary>
    protected override void Subscribe()
    {
        if (m_stateConnections == 0)
        {
            NotificationHelper.SubscribeToObject(m_nativeChannel, this, typeof(ITbxDataNotifications2), ref m_stateCookie);
            NotificationHelper.SubscribeToObject(m_nativeChannel, this, typeof(ITbxInternalDataNotifications), ref m_stateInternalCookie);
        }
        m_stateConnections++;
    }

    protected override void Unsubscribe()
    {
		m_stateConnections--;
		// On the last state unsubscribe, the cached blocks are dropped and both sinks detached.
		if(m_stateConnections == 0)
		{
			// tbx channels dont need to do anything to disconnect, they are always ready to talk to us
			if(m_dataBlocks != null)
			{
				m_dataBlocks.Dispose();
				m_dataBlocks = null;
			}
			NotificationHelper.UnsubscribeFromObject(m_nativeChannel, ref m_stateCookie);
			NotificationHelper.UnsubscribeFromObject(m_nativeChannel, ref m_stateInternalCookie);

			if(m_connectionsData == 0)
			{
				// we werent subscribed to data so no-one is holding us, alert someone if we are no longer used
				OnNoMoreClients();
			}
		}
    }

    #endregion ChannelDataAccessAgent overrides

    #region ChannelDataProvider overrides ..................................................

    /// <summary>
    /// A data subscriber holds a state subscription too, and the first data subscriber connects the
    /// native data cache.
    /// </summary>
    protected override void SubscribeData()
    {
        Subscribe();
		if(m_connectionsData == 0)
		{
			using (new PreventReentrancy())
			{
				((ITbxDataCache) m_nativeChannel).Connect();
			}
		}
		m_connectionsData++;
    }

    protected override void UnsubscribeData()
    {
        // Worked case: after one SubscribeData both counts are 1. Unsubscribe takes
        // m_stateConnections to 0 but sees m_connectionsData still at 1, so it raises nothing. The
        // decrement then reaches 0, Disconnect runs, and NoMoreClients is raised once below.
        Unsubscribe();
		m_connectionsData--;
		if(m_connectionsData == 0)
		{
			if(m_nativeChannel != null)
			{
				using (new PreventReentrancy())
				{
					ITbxDataCache connectedChannel = (ITbxDataCache) m_nativeChannel;
					m_disconnecting = true;
					connectedChannel.Disconnect();
					m_disconnecting = false;
				}
			}
			// A Dispose that arrived during Disconnect runs now, and NoMoreClients is not raised
			// in that case.
			if(m_disposePending)
			{
				Dispose(true);
				return;
			}
			// While other state subscribers remain, the channel stays in use and nothing is
			// raised.
			if(m_stateConnections == 0)
			{
				OnNoMoreClients();
			}
		}
    }

    #endregion ChannelDataProvider overrides

    #region DataSelectionChild overrides .......................................
    
    protected override void DataSelectionTerminating(object sender, EventArgs e)
    {
		// Base handling runs first, then this channel's Terminating is raised.
		base.DataSelectionTerminating(sender, e);
		OnTerminating(EventArgs.Empty);
    }

	#endregion

    #region ExtDataAgent internal implementation

    /// <summary>
    /// Raised when neither data nor state subscribers remain.
    /// </summary>
    internal event EventHandler NoMoreClients;

    protected virtual void OnNoMoreClients()
    {
        if (NoMoreClients != null)
        {
            NoMoreClients(this, EventArgs.Empty);
        }
    }

	/// <summary>
	/// One helper builds the DataChangedEventArgs for every StateChanged notice.
	/// </summary>
	private DataChangedEventArgsHelper	m_dataChangedEventArgsHelper = new DataChangedEventArgsHelper();
	
	#endregion
    #region ITbxDataNotifications Members
	/// <summary>
	/// Every native state change from this channel drops the cached blocks so Data refetches. The
	/// caller is released in finally, and S_OK is returned in every case.
	/// </summary>
	uint ITbxDataNotifications.StateChanged(ITbxData caller, long startTime, long endTime)
	{
		try
		{
			if(caller == m_nativeChannel)
			{
				if(m_dataBlocks != null)
				{
					m_dataBlocks.Dispose();
					m_dataBlocks = null;
				}
				// Only a change spanning the entire outing also raises StateChanged and
				// AvailabilityChanged. A change over part of the outing raises just DataChanged
				// with its start and end.
				if(startTime == TimeRegion.EntireOuting.Start && endTime == TimeRegion.EntireOuting.End)
				{
					OnStateChanged(new StateChangedEventArgs(this));
					OnAvailabilityChanged(EventArgs.Empty);
				}
				OnDataChanged(m_dataChangedEventArgsHelper.GetDataChangedEventArgs(this, startTime, endTime));
			}
		}
		finally
		{
			using (new PreventReentrancy())
			{
				if(Marshal.IsComObject(caller))
					Marshal.ReleaseComObject(caller);
			}
		}
		return HResults.S_OK;
	}


	uint ITbxDataNotifications.Terminating(ITbxData caller)
	{
		try
		{
			if(caller == m_nativeChannel)
			{
				OnTerminating(EventArgs.Empty);
			}
		}
		finally
		{
			using (new PreventReentrancy())
			{
				if(Marshal.IsComObject(caller))
					Marshal.ReleaseComObject(caller);
			}
		}
		return HResults.S_OK;
	}
	#endregion

	#region ITbxDataNotifications2 Members

	/// <summary>
	/// The members shared with ITbxDataNotifications forward there, so the sink attached in
	/// Subscribe gets the same handling.
	/// </summary>
	uint ITbxDataNotifications2.StateChanged(ITbxData caller, long nStartTime, long nEndTime)
	{
		return ((ITbxDataNotifications) this).StateChanged(caller, nStartTime, nEndTime);
	}

	uint ITbxDataNotifications2.Terminating(ITbxData caller)
	{
		return ((ITbxDataNotifications) this).Terminating(caller);
	}

	/// <summary>
	/// Drops the cached native blocks and assigns NotPermitted to Availability before raising
	/// AvailabilityChanged. The caller is released as in the other handlers.
	/// </summary>
	uint ITbxDataNotifications2.DataUnavailable(ITbxData caller)
	{
		try
		{
			if (caller == m_nativeChannel)
			{
				// drop our references to native data blocks
				if(m_dataBlocks != null)
				{
					m_dataBlocks.Dispose();
					m_dataBlocks = null;
				}
				Availability = DataAvailability.NotPermitted;
				OnAvailabilityChanged(EventArgs.Empty);
			}
		}
		finally
		{
			using (new PreventReentrancy())
			{
				if (Marshal.IsComObject(caller))
					Marshal.ReleaseComObject(caller);
			}
		}
		return HResults.S_OK;
	}
    #endregion

    #region ITbxInternalDataNotifications Members
    /// <summary>
    /// Raises the internal state-changing event for notices from this channel's own native object,
    /// then releases the caller.
    /// </summary>
    uint ITbxInternalDataNotifications.StateChanging(ITbxData caller)
	{
		try
		{
			if (caller == m_nativeChannel)
			{
				OnInternalStateChanging(EventArgs.Empty);
			}
		}
		finally
		{
			using (new PreventReentrancy())
			{
				if (Marshal.IsComObject(caller))
					Marshal.ReleaseComObject(caller);
			}
		}
		return HResults.S_OK;
	}
	#endregion
}
}
