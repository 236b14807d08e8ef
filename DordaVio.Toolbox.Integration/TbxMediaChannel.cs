using System;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
	/// <summary>
	/// This class is a .Net facade for an ITbxMediaChannel object.
	/// </summary>
    internal class TbxMediaChannel : MediaChannel, ITbxDataNotifications, ITbxDataNotifications2, ITbxInternalDataNotifications
	{
        #region events

		/// <summary>
		/// Event raised when there are no more clients of this object.
		/// </summary>
		internal event EventHandler NoMoreClients;
		/// <summary>
		/// When overridden in a derived class, raises the <see cref="NoMoreClients"/> event.
		/// </summary>
		protected virtual void OnNoMoreClients()
		{
			/* check if the delegate is not null,
             * this is an optimization for not
			 * calling methods in the invocation
			 * list if it is empty.
			 */
			if (NoMoreClients != null)
			{
                // Handlers run synchronously on the thread that raised the notification, including
                // the COM callback thread when reached through Unsubscribe or UnsubscribeData.
                NoMoreClients(this, EventArgs.Empty);
			}
		}

        #endregion

        /// <summary>
        /// Set to null once Dispose has released it. Every getter treats null as "no channel" and
        /// returns its default instead of calling native code.
        /// </summary>
        ITbxMediaChannel m_nativeMediaChannel = null;
        bool m_isDisposed = false;
        /// <summary>
        /// Both cookies are held only while m_stateConnections is nonzero.
        /// </summary>
        int m_stateCookie = 0;
        int m_stateInternalCookie = 0;
        /// <summary>
        /// Counts SubscribeData calls. Each SubscribeData also counts once in m_stateConnections,
        /// so paired calls keep m_stateConnections &gt;= m_connectionsData.
        /// </summary>
        int m_connectionsData = 0;
        int m_stateConnections = 0;
		TbxClipManager m_clipManager = null;
		/// <summary>
		/// True only while Disconnect() runs. A Dispose arriving in that window sets
		/// m_disposePending instead of tearing down, and UnsubscribeData finishes the dispose after
		/// Disconnect returns.
		/// </summary>
		bool m_disconnecting = false;
		bool m_disposePending = false;
		DataChangedEventArgsHelper m_dataChangedEventArgsHelper = new DataChangedEventArgsHelper();
		/// <summary>
		/// Last values read through State and Availability. Both getters refresh these as a side
		/// effect, and StateChanged compares against them so events fire only on a real change.
		/// </summary>
		DataState m_cachedState;
		DataAvailability m_cachedAvailability = DataAvailability.NotAvailable;

		/// <summary>
		/// Creates a new instance of the <see cref="TbxMediaChannel"/> class.
		/// </summary>
		/// <param name="dataSelection"></param>
		/// <param name="nativeChannel">The native Toolbox media channel to bind to.</param>
		public TbxMediaChannel(DataSelection dataSelection, ITbxMediaChannel nativeChannel)
        {
			m_nativeMediaChannel = nativeChannel;
			DataSelection = dataSelection;
		}

        /// <summary>
        /// The channel's own state comes from the native object through State, not from sources.
        /// </summary>
        protected override DataState DetermineStateFromSources()
        {
            return DataState.Processed;
        }
		
        /// <summary>
		/// Disposes the object.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			//a disconnect might cause the object to get disposed.
			//in that case, we don't want to dispose from here (unless it is pending)
            m_disposePending = m_disconnecting;

			// A Dispose reentered during Disconnect is deferred here. Outside that window,
			// base.Dispose runs on every call and only the local teardown is guarded by
			// m_isDisposed.
			if (!m_disconnecting)
			{
				base.Dispose(disposing);

				// Check to see if Dispose has already been called.
				if (!m_isDisposed)
				{
					// Don't call Dispose() multiple times
					m_isDisposed = true;

					// If disposing equals true, dispose all managed
					// and unmanaged resources.
					if (disposing)
					{
						if (m_clipManager != null)
						{
							m_clipManager.Dispose();
							m_clipManager = null;
						}
					}

					if (m_nativeMediaChannel != null)
					{
						// The cookies exist only while someone is subscribed, so they are
						// unsubscribed only then.
						if (m_stateConnections != 0)
						{
							NotificationHelper.UnsubscribeFromObject(m_nativeMediaChannel, ref m_stateCookie);
							NotificationHelper.UnsubscribeFromObject(m_nativeMediaChannel, ref m_stateInternalCookie);
						}

						using (new PreventReentrancy())
						{
							//disconnect if we're still connected.
							if (m_connectionsData != 0)
							{
								ITbxDataCache disposeData = m_nativeMediaChannel as ITbxDataCache;
								// Flagged so that a Dispose triggered from inside Disconnect is
								// deferred rather than run halfway through this one.
								m_disconnecting = true;
								disposeData.Disconnect();
								m_disconnecting = false;
							}

							if (System.Runtime.InteropServices.Marshal.IsComObject(m_nativeMediaChannel))
								System.Runtime.InteropServices.Marshal.ReleaseComObject(m_nativeMediaChannel);
						}

						m_nativeMediaChannel = null;
					}
				}
			}
		}

		/// <summary>
		/// Clones this object.
		/// </summary>
		/// <returns></returns>
		public override object Clone()
		{
			// The clone holds its own reference to the native channel, builds its own clip manager
			// and starts with no subscriptions or connections.
			TbxMediaChannel clone = (TbxMediaChannel)MemberwiseClone();
			clone.m_clipManager = null;
			clone.m_connectionsData = 0;
			clone.m_stateConnections = 0;
			clone.m_stateCookie = 0;
			clone.m_stateInternalCookie = 0;
			clone.m_disconnecting = false;
			clone.m_disposePending = false;
			if (m_nativeMediaChannel != null && System.Runtime.InteropServices.Marshal.IsComObject(m_nativeMediaChannel))
			{
				IntPtr unknown = System.Runtime.InteropServices.Marshal.GetIUnknownForObject(m_nativeMediaChannel);
				try
				{
					clone.m_nativeMediaChannel = (ITbxMediaChannel)System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(unknown);
				}
				finally
				{
					System.Runtime.InteropServices.Marshal.Release(unknown);
				}
			}
			return clone;
		}


        public override string GetDiagnosticMessage(bool distanceMode)
        {
            string message = "No media channel";

            if (m_nativeMediaChannel != null)
            {
                // The explicit cast throws InvalidCastException if the native channel lacks
                // ITbxMediaChannelDiagnostic.
                using (new PreventReentrancy())
                {
                    ((ITbxMediaChannelDiagnostic)m_nativeMediaChannel).GetDiagnosticMessage(distanceMode, out message);
                }
            }

            return message;
        }

        #region properties

        /// <summary>
		/// Sets or Gets the time region that describes which part of
		/// the data to use in calculations.
		/// </summary>
		public override TimeRegion TimeRegion
		{
			// Fixed value; the setter ignores what it is given.
			get 
            { 
                //Always entire outing, since we have a concept of clips instead.
                return TimeRegion.EntireOuting;
            }
            set
            {
                //nothing
            }
		}

		/// <summary>
		/// Sets or gets the calculation mode that describes
		/// how calculations of data should handle clip
		/// region data.
		/// </summary>
		/// <remarks>
		/// For a given clip, the entire clip may be used
		/// for all values the clip encompasses, use the
		/// values specified by the media channel clip
		/// region data for those values (or a default
		/// value if a value is not specified for a
		/// particular region), or exclude the clip region
		/// data from calculations and use a default value
		/// instead.
		/// </remarks>
		public override CalculationRegionMode CalculationRegion
		{
			get 
            {
                //The name "CalculationRegion" is a result
                //of the old implementation of PixTrek's data
                //analysis for Toolbox.  The mode here determine
                //whether clip data is used in calculations as
                //is.
                return CalculationRegionMode.IncludeClipRegionData;
            }
			set 
            {
                //nothing
            }
        }
		
		/// <summary>
		/// Returns the clips collection (each clip also
		/// contains a collection of clip regions).
		/// </summary>
		public override ClipManager Data
        {
            get
            {
				// Built lazily and stays null if the native channel is gone or lacks
				// ITbxMediaChannel2, so Data can return null. Notifications drop it so it is
				// rebuilt on the next read.
				if (m_clipManager == null)
                {
                    using (new PreventReentrancy())
                    {
                        ITbxMediaChannel2 mediaChannel2 = m_nativeMediaChannel as ITbxMediaChannel2;
                        if (mediaChannel2 != null)
                        {
                            m_clipManager = new TbxClipManager(mediaChannel2);
                        }
                    }
                }

				return m_clipManager;
			}
		}

        /// <summary>
		/// The state of the channel.
		/// </summary>
		public override DataState State
        {
			get
            {
				DataState media_channel_state = DataState.Undefined;

				if (m_nativeMediaChannel != null)
				{
					using (new PreventReentrancy())
					{
						// A failed HRESULT throws. Undefined is returned only when the native
						// channel is null.
						if (HResults.Failed(m_nativeMediaChannel.get_DataState(out media_channel_state)))
						{
							throw new InvalidOperationException();
						}
					}

					m_cachedState = media_channel_state;
				}
				return media_channel_state;
			}
		}

		/// <summary>
		/// The availability state of the channel.
		/// </summary>
		public override DataAvailability Availability
        {
			get
            {
				DataAvailability availability_state = DataAvailability.NotAvailable;

                // 'as' on a null channel yields null, so a disposed channel reports NotAvailable
                // without throwing.
                ITbxData2 data2 = m_nativeMediaChannel as ITbxData2;
                if (data2 != null)
				{
					using (new PreventReentrancy())
					{
						if (HResults.Failed(data2.get_AvailabilityState(out availability_state)))
						{
							throw new InvalidOperationException();
						}
					}
					m_cachedAvailability = availability_state;
				}

				return availability_state;
            }
		}

		/// <summary>
		/// Returns the name of the channel (e.g. Depth 1, Temperature 3, etc).
		/// </summary>
		public override string Name
        {
			get
            {
				string name = null;

				if (m_nativeMediaChannel != null)
				{
					using (new PreventReentrancy())
					{
						// The HRESULT is not checked here.
						m_nativeMediaChannel.get_Name(out name);
					}
				}
				return name;
			}
		}

        internal ITbxMediaChannel NativeChannel
        {
            get { return m_nativeMediaChannel; }
        }

		#endregion

        #region methods

		/// <summary>
		/// Subscribes to notifications after the first
		/// subscribe & connect has been performed.
		/// </summary>
		protected override void Subscribe()
		{
			//subscribe to notifications
            if (m_stateConnections == 0)
			{
				// Only the first subscriber registers both sinks; later calls just increase the
				// count.
				NotificationHelper.SubscribeToObject(m_nativeMediaChannel, this, typeof(ITbxDataNotifications2), ref m_stateCookie);
				NotificationHelper.SubscribeToObject(m_nativeMediaChannel, this, typeof(ITbxInternalDataNotifications), ref m_stateInternalCookie);
			}
			m_stateConnections++;
		}

		/// <summary>
		/// Unsubscribes to notifications once there are no subscribers using
		/// this object.
		/// </summary>
		protected override void Unsubscribe()
		{
			//unsubscribe to notifications
            m_stateConnections--;
			// The last unsubscribe drops the clip manager and both sinks. NoMoreClients is raised
			// only if no data connection remains.
			if (m_stateConnections == 0)
			{
				if (m_clipManager != null)
				{
					m_clipManager.Dispose();
					m_clipManager = null;
				}

				NotificationHelper.UnsubscribeFromObject(m_nativeMediaChannel, ref m_stateCookie);
				NotificationHelper.UnsubscribeFromObject(m_nativeMediaChannel, ref m_stateInternalCookie);

				if (m_connectionsData == 0)
				{
					//notify that there are no more clients of this object.
					OnNoMoreClients();
				}
			}
		}

		/// <summary>
		/// Subscribes to this object after the first subscribe
		/// has been performed.
		/// </summary>
        protected override void SubscribeData()
        {
			// Counts as a state subscription too, so every SubscribeData must be paired with
			// UnsubscribeData to undo both counts.
			Subscribe();

			// Only the first data subscriber connects the native cache.
			if (m_connectionsData == 0)
			{
				//establish the data cache
				using (new PreventReentrancy())
				{
					((ITbxDataCache)m_nativeMediaChannel).Connect();
				}
			}

            m_connectionsData++;
		}

		/// <summary>
		/// Releases the object after the last Release is called.
		/// </summary>
        protected override void UnsubscribeData()
        {
            // Runs before the decrement below. If the state count reaches zero inside Unsubscribe,
            // m_connectionsData is still at least 1 there, so NoMoreClients is raised once, below,
            // not twice.
            Unsubscribe();

            m_connectionsData--;
			if (m_connectionsData == 0)
			{
				//disconnect from the data cache.
                if (m_nativeMediaChannel != null)
                {
                    using (new PreventReentrancy())
                    {
                        ITbxDataCache disconnect_data = m_nativeMediaChannel as ITbxDataCache;
                        m_disconnecting = true;
                        disconnect_data.Disconnect();
                        m_disconnecting = false;
                    }
                }

				if (m_disposePending)
				{
					//if we were disposed before, but had to wait
					//for disconnect, call it now.
					Dispose(true);
					// Skips NoMoreClients for an object that has just been disposed.
					return;
				}
                if (m_stateConnections == 0)
                {
                    //notify that there are no more clients of this object.
                    OnNoMoreClients();
                }
			}
        }

        protected override void DataSelectionTerminating(object sender, EventArgs e)
        {
            base.DataSelectionTerminating(sender, e);
            OnTerminating(EventArgs.Empty);
        }

        #endregion

        #region standard toolbox notifications

        uint ITbxDataNotifications.StateChanged(ITbxData caller, long startTime, long endTime)
        {
            try
            {
                // Notifications from any other object are ignored, but that caller is still
                // released in finally.
                if (caller == m_nativeMediaChannel)
                {
                    //clear out data so that it is recreated
                    if (m_clipManager != null)
                    {
                        m_clipManager.Dispose();
                        m_clipManager = null;
                    }

                    // Only a change spanning the whole outing re-reads State and Availability
                    // (which also refreshes the caches). A partial range raises only DataChanged.
                    if (startTime == TimeRegion.EntireOuting.Start &&
                        endTime == TimeRegion.EntireOuting.End)
                    {
                        if (m_cachedState != State)
                        {
                            OnStateChanged(new StateChangedEventArgs(this));
                        }
                        if (m_cachedAvailability != Availability)
                        {
                            OnAvailabilityChanged(EventArgs.Empty);
                        }
                    }

					OnDataChanged(m_dataChangedEventArgsHelper.GetDataChangedEventArgs(this, startTime, endTime));

				}
            }
            finally
            {
                // Releases the caller's wrapper on every path, even when a handler or a getter
                // above throws.
                using (new PreventReentrancy())
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(caller))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(caller);
                }
            }
            return HResults.S_OK;
        }

        uint ITbxDataNotifications.Terminating(ITbxData caller)
        {
            try
            {
                if (caller == m_nativeMediaChannel)
                {
                    OnTerminating(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(caller))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(caller);
                }
            }
            return HResults.S_OK;
        }

        /// <summary>
        /// Version 2 callbacks share the version 1 handling so both interfaces behave identically.
        /// </summary>
        uint ITbxDataNotifications2.StateChanged(ITbxData caller, long nStartTime, long nEndTime)
        {
            return ((ITbxDataNotifications)this).StateChanged(caller, nStartTime, nEndTime);
        }

        uint ITbxDataNotifications2.Terminating(ITbxData caller)
        {
            return ((ITbxDataNotifications)this).Terminating(caller);
        }

        uint ITbxDataNotifications2.DataUnavailable(ITbxData caller)
        {
            try
            {
                if (caller == m_nativeMediaChannel)
                {
                    //clear out data so that it is recreated
                    if (m_clipManager != null)
                    {
                        m_clipManager.Dispose();
                        m_clipManager = null;
                    }
                    this.Availability = DataAvailability.NotAvailable;

                    // Raised unconditionally, unlike StateChanged, which compares against the
                    // cached value.
                    OnAvailabilityChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(caller))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(caller);
                }
            }
            return HResults.S_OK;
        }

        #endregion

        #region internal notifications

        uint ITbxInternalDataNotifications.StateChanging(ITbxData caller)
        {
			try
			{
				if (caller == m_nativeMediaChannel)
					OnInternalStateChanging(EventArgs.Empty);
			}
			finally
			{
				using (new PreventReentrancy())
				{
					if (System.Runtime.InteropServices.Marshal.IsComObject(caller))
						System.Runtime.InteropServices.Marshal.ReleaseComObject(caller);
				}
			}
            return HResults.S_OK;
        }

        #endregion
    }
}
