/*
 * Wraps a native constant, a single value with no time dimension, as a DataAnalysis Constant. The
 * value is read once and cached until the native side reports a state change or unavailable data
 * through the notification interfaces, which also raise the state, availability and data events.
 * Native notifications are connected only while at least one client is subscribed, and
 * NoMoreClients is raised when the last one leaves. Dispose cooperates with Unsubscribe: a dispose
 * that arrives while the native connection is being torn down is deferred until that teardown has
 * finished.
 */
using System;
using DordaVio.DataAnalysis;
using PiNative = DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    internal class TbxConstant : Constant,
        PiNative.ITbxDataNotifications,
        PiNative.ITbxDataNotifications2
    {
        private int m_nCookie;
        private int m_connections;
        private bool m_isDisposed;
        private PiNative.ITbxConstant m_nativeConstant = null;
        /// <summary>
        /// Availability and state as seen at the last read; StateChanged compares fresh reads
        /// against these so that events are raised only on a real change.
        /// </summary>
        private DataAvailability m_cachedAvailability = DataAvailability.Unknown;
        /// <summary>
        /// True after a successful native get_Data. StateChanged and DataUnavailable clear it, so
        /// the next Data read goes back to the native object.
        /// </summary>
        private bool m_bCached;
        private double m_dValue;
        private DataState m_cachedState;
        private DataChangedEventArgsHelper m_dataChangedEventArgsHelper = new DataChangedEventArgsHelper();

        #region ITbxDataNotifications Members

        uint PiNative.ITbxDataNotifications.StateChanged(
            PiNative.ITbxData caller, 
            long nStartTime, 
            long nEndTime)
        {
            try
            {
                // Notifications from any other native object are ignored, apart from releasing the
                // caller reference in the finally block.
                if (caller == m_nativeConstant)
                {
                    m_bCached = false;
                    // Only a change covering the entire outing can alter the state or
                    // availability. Reading State and Availability here also refreshes the cached
                    // copies for the next comparison. A data-changed event is raised for every
                    // range.
                    if (TimeRegion.EntireOuting.Start == nStartTime && TimeRegion.EntireOuting.End == nEndTime)
                    {
                        if (m_cachedState != this.State)
                        {
                            OnStateChanged(new StateChangedEventArgs(this));
                        }
                        if (m_cachedAvailability != this.Availability)
                        {
                            OnAvailabilityChanged(EventArgs.Empty);
                        }
                    }
                    OnDataChanged(m_dataChangedEventArgsHelper.GetDataChangedEventArgs(this, nStartTime, nEndTime));
                }
            }
            finally
            {
                using (PreventReentrancy h = new PreventReentrancy())
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(caller))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(caller);
                }
            }
            return 0;
        }

        uint PiNative.ITbxDataNotifications.Terminating(PiNative.ITbxData caller)
        {
            try
            {
                // Terminating is raised only for the wrapped constant; the caller reference is
                // released either way.
                if (caller == m_nativeConstant)
                {
                    OnTerminating(EventArgs.Empty);
                }
            }
            finally
            {
                using (PreventReentrancy h = new PreventReentrancy())
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(caller))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(caller);
                }
            }
            return 0;
        }
        #endregion
        #region ITbxDataNotifications2 Members

        uint PiNative.ITbxDataNotifications2.StateChanged(PiNative.ITbxData caller, long nStartTime, long nEndTime)
        {
            return ((PiNative.ITbxDataNotifications)this).StateChanged(caller, nStartTime, nEndTime);
        }

        uint PiNative.ITbxDataNotifications2.Terminating(PiNative.ITbxData caller)
        {
            return ((PiNative.ITbxDataNotifications)this).Terminating(caller);
        }

        uint PiNative.ITbxDataNotifications2.DataUnavailable(PiNative.ITbxData caller)
        {
            try
            {
                if (caller == m_nativeConstant)
                {
                    m_bCached = false;
                    // Availability is reset to Unknown and the event raised unconditionally,
                    // unlike StateChanged, which compares before raising.
                    Availability = DataAvailability.Unknown; 
                    OnAvailabilityChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (PreventReentrancy h = new PreventReentrancy())
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(caller))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(caller);
                }
            }
          return 0;
        }
        #endregion

        private bool m_disconnecting;
        private bool m_disposePending;

        public TbxConstant(DataSelection dataSelection, PiNative.ITbxConstant nativeConstant)
        {
            m_nativeConstant = nativeConstant;
            this.DataSelection = dataSelection;
            DataState initialState = base.State;
        }
        /// <summary>
        /// A constant has no source data to validate, so its state from sources is always Valid.
        /// </summary>
        protected override DataState DetermineStateFromSources()
        {
            return DataState.Valid;
        }

        protected override void Dispose(bool disposing)
        {
            // When called during an unsubscribe in progress, this only records that a dispose is
            // wanted; Unsubscribe carries it out once the native connection is closed.
            m_disposePending = m_disconnecting;
            if (!m_disconnecting)
            {
                base.Dispose(disposing);

                // The native cleanup runs once even if Dispose is called repeatedly, while
                // base.Dispose is still called each time.
                if (!m_isDisposed) // don't dispose more than once
                {
                    m_isDisposed = true;

                    if (m_nativeConstant != null)
                    {
                        // A live connection is closed before the native reference is released,
                        // with m_disconnecting set for the duration.
                        if (m_connections != 0)
                        {
                            m_disconnecting = true;
                            NotificationHelper.UnsubscribeFromObject(m_nativeConstant, ref m_nCookie);
                            m_disconnecting = false;
                        }
                        using (PreventReentrancy h = new PreventReentrancy())
                        {
                            if (System.Runtime.InteropServices.Marshal.IsComObject(m_nativeConstant))
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_nativeConstant);
                        }

                        m_nativeConstant = null;
                    }
                } // if (!m_isDisposed)
            }
        }

        ~TbxConstant()
        {
            Dispose(false);
        }

        public override DataState State 
        { 
            get
            {
                // Returns Invalid once the native constant has been released; the cached state is
                // updated only from a real native read.
                DataState state = DataState.Invalid;
                if (m_nativeConstant != null)
                {
                    using (PreventReentrancy h = new PreventReentrancy())
                    {
                        m_nativeConstant.get_DataState(out state);
                    }
                    m_cachedState = state;
                }
                return state;
            }
        } 

        public override DataAvailability Availability 
        { 
            get
            {
                DataAvailability eDataAvailability = DataAvailability.Unknown;
                if (m_nativeConstant != null)
                {
                    using (PreventReentrancy h = new PreventReentrancy())
                    {
                        // Only native objects exposing ITbxData2 report availability; any other
                        // reads as Unknown.
                        if (m_nativeConstant is PiNative.ITbxData2)
                        {
                            ((PiNative.ITbxData2)m_nativeConstant).get_AvailabilityState(out eDataAvailability);
                        }
                    }
                    m_cachedAvailability = eDataAvailability;
                }
                return eDataAvailability; 
            }
        }

        /// <summary>
        /// A constant covers the whole outing, so the region is fixed and assignments are ignored;
        /// CalculationRegion likewise always reports BetweenCursors.
        /// </summary>
        public override TimeRegion TimeRegion 
        { 
            get
            {
                return TimeRegion.EntireOuting;
            }
            set
            {
            }
        }

        public override CalculationRegionMode CalculationRegion 
        { 
            get
            {
                return CalculationRegionMode.BetweenCursors;
            }
            set
            {
            }
        }

        public override double Data 
        { 
            get
            {
                // If the native read fails, the last value held (0 before any success) is returned
                // and m_bCached stays false, so the read is retried next time.
                if (!m_bCached && m_nativeConstant != null)
                {
                    using (PreventReentrancy h = new PreventReentrancy())
                    {
                        if (PiNative.HResults.Succeeded(m_nativeConstant.get_Data(out m_dValue)))
                            m_bCached = true;
                    }
                }
                return m_dValue;
            }
        }

        public override string Name 
        { 
            get
            {
                string strName = null;
                if (m_nativeConstant != null)
                {
                    using (PreventReentrancy h = new PreventReentrancy())
                    {
                        m_nativeConstant.get_Name(out strName);
                    }
                }
                return strName;
            }
        }

        /// <summary>
        /// You can't get a valid value at an instant of time from this data object. This function always
        /// returns true when the data has been retrievable. A false indicates an unretrievable state, 
        /// so fix that first.
        /// </summary>
        public override bool GetValueAtTime(long nTime, ref double dValue)
        {
            // nTime is ignored; the return value tells whether a value has been read successfully.
            dValue = Data;
            return m_bCached;
        }

        protected override void Subscribe()
        {
            // The first subscriber connects the native constant with this object as the version-2
            // sink; the count tracks further subscribers.
            if (0 == m_connections)
            {
                NotificationHelper.SubscribeToObject(m_nativeConstant, this, typeof(PiNative.ITbxDataNotifications2), ref m_nCookie);
            }
            m_connections++;
        }

        protected override void Unsubscribe()
        {
            m_connections--;
            if (0 == m_connections)
            {
                // m_disconnecting lets any Dispose call made during the native unsubscribe be
                // deferred. After NoMoreClients is raised, a deferred dispose is carried out.
                m_disconnecting = true;
                NotificationHelper.UnsubscribeFromObject(m_nativeConstant, ref m_nCookie);
                m_disconnecting = false;
                OnNoMoreClients();
                if (m_disposePending)
                {
                    Dispose(true);
                }
            }
        }

        /// <summary>
        /// Raised when the subscription count drops back to zero.
        /// </summary>
        internal event EventHandler NoMoreClients;

        protected virtual void OnNoMoreClients()
        {
            if (NoMoreClients != null)
            {
                NoMoreClients(this, EventArgs.Empty);
            }
        }
    }
}
