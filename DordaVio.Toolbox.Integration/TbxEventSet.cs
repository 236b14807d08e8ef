/*
 * Adapts a native event set to the EventSet model. Events are fetched lazily: GetEvents walks from
 * the native set to its iterator and event collection and sizes a sparse array, and the indexer
 * fills each slot with a TbxEvent wrapper on first access. The array is exposed through
 * ReadOnlyCollectionWithEvents, whose ItemRequested event routes enumeration back through the
 * indexer, so both paths fill the same cache. Two counters control the native links: Subscribe and
 * Unsubscribe register a notification sink, while SubscribeData and UnsubscribeData also Connect
 * and Disconnect the native data cache, and NoMoreClients is raised when both counters reach zero.
 * Native callbacks discard the cached events, raise the managed events and release the caller
 * reference they receive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    /// TbxEventSet is a class that implements EventSet by wrapping native EventSet interface.
    /// </summary>
    internal class TbxEventSet : EventSet, ITbxDataNotifications, ITbxDataNotifications2
    {
        #region Private Fields

        /// <summary>
        /// Set on the first full disposal so that the native unsubscribe, disconnect and release
        /// happen at most once.
        /// </summary>
        private bool m_isDisposed;
        private ITbxEventSet m_nativeEventSet;
        /// <summary>
        /// Iterator and collection obtained by GetEvents; both are released and nulled by
        /// ClearEvents, which forces a fresh fetch on the next access.
        /// </summary>
        private ITbxEventsIterator m_nativeEventsIterator;
        private ITbxEvents m_nativeEvents;
        /// <summary>
        /// Number of SubscribeData calls not yet matched by UnsubscribeData; Connect happens on the
        /// step from 0 to 1 and Disconnect on the step from 1 to 0.
        /// </summary>
        private int m_connectionsData;
        /// <summary>
        /// Number of active Subscribe calls, including the ones SubscribeData makes, so while calls
        /// are balanced it is at least m_connectionsData.
        /// </summary>
        private int m_stateConnections;
        /// <summary>
        /// Registration cookie returned by SubscribeToObject and handed back to
        /// UnsubscribeFromObject.
        /// </summary>
        private int m_stateCookie;
        /// <summary>
        /// One slot per native event, null until the indexer creates the wrapper; null as a whole
        /// when nothing has been fetched.
        /// </summary>
        private Event[] m_events;
        private ReadOnlyCollectionWithEvents<Event> m_readOnlyEvents;
        /// <summary>
        /// Last values read by the State and Availability getters; StateChanged compares them with
        /// fresh reads to decide whether to raise the change events.
        /// </summary>
        private DataState m_cachedState;
        private DataAvailability m_cachedAvailability = DataAvailability.NotAvailable;
        private readonly DataChangedEventArgsHelper m_dataChangedEventArgsHelper = new DataChangedEventArgsHelper();
        /// <summary>
        /// True only while Disconnect on the native data cache is running, so a Dispose arriving in
        /// that window is deferred.
        /// </summary>
        private bool m_disconnecting;
        /// <summary>
        /// Records a Dispose that was deferred during Disconnect; UnsubscribeData performs it once
        /// Disconnect has returned.
        /// </summary>
        private bool m_disposePending;

        #endregion Private Fields

        #region Ctor, Finalize, Dispose

        /// <summary>
        /// The base receives an empty provider array; all data comes from the native set passed in
        /// here.
        /// </summary>
        internal TbxEventSet(DataSelection dataSelection, ITbxEventSet nativeEventSet)
            : base(new DataProvider[0])
        {
            this.m_nativeEventSet = nativeEventSet;
            this.DataSelection = dataSelection;

            //cachae a few properties for now, and hop on and monitor if 
            //anything changes.
            DataState initialState = base.State;
        }

        /// <summary>
        /// There are no source providers to combine, so this reports Valid; the State property
        /// reads the native state directly instead.
        /// </summary>
        protected override DataState DetermineStateFromSources()
        {
            return DataState.Valid;
        }

        public override object Clone()
        {
            throw new NotImplementedException();
        }

        #endregion Ctor, Finalize, Dispose

        #region Public Properties

        /// <summary>
        /// Unlike TbxEvent, this returns null rather than an empty string once the native set has
        /// been released.
        /// </summary>
        public override string Name
        {
            get
            {
                string retValue = null;
                if (this.m_nativeEventSet != null)
                {
                    using (new PreventReentrancy())
                    {
                        this.m_nativeEventSet.get_Name(out retValue);
                    }
                }
                return retValue;
            }
        }

        /// <summary>
        /// Triggers the lazy fetch, so the count reflects the native collection; it is 0 when the
        /// fetch failed or after disposal.
        /// </summary>
        public override int Count
        {
            get
            {
                GetEvents();
                return (m_events != null ? m_events.Length : 0);
            }
        }

        /// <summary>
        /// Looks up the cache first and creates a wrapper only for an empty slot; the stored
        /// wrapper is reused by later reads and disposed by ClearEvents.
        /// </summary>
        public override Event this[int index]
        {
            get
            {
                GetEvents();
                Event retValue = m_events[index];
                if (retValue == null && m_nativeEvents != null)
                {
                    using (new PreventReentrancy())
                    {
                        ITbxEvent nativeEvent;
                        // The native collection is 1-based, so managed index 0 requests native
                        // item 1; any result other than S_OK leaves the slot null and it is tried
                        // again on the next access.
                        if (m_nativeEvents.get_Item(index + 1, out nativeEvent) == HResults.S_OK)
                        {
                            retValue = new TbxEvent(nativeEvent);
                            m_events[index] = retValue;
                        }
                    }
                }
                return retValue;
            }
        }

        public override TimeRegion TimeRegion
        {
            //EventSets can only be returned for the entire outing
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
            //EventSets don't work with calculation regions, so always return old entire outing
            get
            {
                return CalculationRegionMode.EntireOuting;
            }
            set
            {
            }
        }

        public override IList<Event> Data
        {
            get
            {
                // The returned list is the ItemRequested-raising wrapper over m_events, so reading
                // items through it fills the cache; it is null when GetEvents could not fetch.
                GetEvents();
                return m_readOnlyEvents;
            }
        }

        public override DataState State
        {
            get
            {
                // NotValid is returned, and the cache left unchanged, when the native set has been
                // released.
                DataState retValue = DataState.NotValid;
                if (m_nativeEventSet != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeEventSet.get_DataState(out retValue);
                    }
                    // Every read refreshes the cached state that StateChanged compares against.
                    m_cachedState = retValue;
                }
                return retValue;
            }
        }

        public override DataAvailability Availability
        {
            get
            {
                var retValue = DataAvailability.NotAvailable;
                if (m_nativeEventSet != null)
                {
                    using (new PreventReentrancy())
                    {
                        // Availability is only known when the native object also implements
                        // ITbxData2; otherwise NotAvailable is returned and the cached value is
                        // not touched.
                        var data2 = m_nativeEventSet as ITbxData2;
                        if (data2 != null)
                        {
                            data2.get_AvailabilityState(out retValue);
                            m_cachedAvailability = retValue;
                        }
                    }
                }
                return retValue;
            }
        }
        #endregion Public Properties

        #region Protected Methods and Properties

        protected override void Dispose(bool disposing)
        {
            // If a Disconnect call is on the stack, the request is only recorded here and
            // UnsubscribeData calls Dispose(true) after Disconnect returns.
            m_disposePending = m_disconnecting;
            if (!m_disconnecting)
            {
                base.Dispose(disposing);

                if (!m_isDisposed)
                {
                    m_isDisposed = true;

                    // Managed wrappers and the data selection are dropped only on explicit
                    // disposal; the finalizer path skips them but still releases the native set
                    // below.
                    if (disposing)
                    {
                        ClearEvents();
                        DataSelection = null;
                    }

                    if (m_nativeEventSet != null)
                    {
                        // Steps run in this order: unregister the sink, disconnect the data cache
                        // if still connected, then release the COM object.
                        if (m_stateConnections != 0)
                        {
                            NotificationHelper.UnsubscribeFromObject(m_nativeEventSet, ref m_stateCookie);
                        }
                        using (new PreventReentrancy())
                        {
                            if (m_connectionsData != 0)
                            {
                                var dataCache = (ITbxDataCache)m_nativeEventSet;
                                // The flag brackets Disconnect so a Dispose call arriving during
                                // it is deferred instead of running again.
                                m_disconnecting = true;
                                dataCache.Disconnect();
                                m_disconnecting = false;
                            }
                            if (Marshal.IsComObject(m_nativeEventSet))
                            {
                                Marshal.ReleaseComObject(m_nativeEventSet);
                            }
                        }
                        m_nativeEventSet = null;
                    }
                }
            }
        }

        ~TbxEventSet()
        {
            Dispose(false);
        }

        protected override void Subscribe()
        {
            // Only the first subscriber registers the sink; two Subscribe calls give one
            // registration and a count of 2.
            if (m_stateConnections == 0)
            {
                NotificationHelper.SubscribeToObject(m_nativeEventSet, this,
                    typeof(ITbxDataNotifications2), ref m_stateCookie);
            }
            m_stateConnections++;
        }

        protected override void Unsubscribe()
        {
            // When the last subscriber leaves, the cached events are cleared because no sink
            // remains to invalidate them on later state changes.
            m_stateConnections--;
            if (m_stateConnections == 0)
            {
                ClearEvents();
                NotificationHelper.UnsubscribeFromObject(m_nativeEventSet, ref m_stateCookie);
                // NoMoreClients waits while data connections remain; UnsubscribeData raises it in
                // that case.
                if (m_connectionsData == 0)
                {
                    OnNoMoreClients();
                }
            }
        }

        protected override void SubscribeData()
        {
            // The sink is registered before Connect so notifications caused by connecting are
            // received.
            Subscribe();

            if (m_connectionsData == 0)
            {
                using (new PreventReentrancy())
                {
                    ((ITbxDataCache)m_nativeEventSet).Connect();
                }
            }

            m_connectionsData++;
        }

        protected override void UnsubscribeData()
        {
            // Trace for one SubscribeData followed by this call: Unsubscribe drops the state count
            // to 0 but sees a data count of 1 and raises nothing; the data count then drops to 0,
            // Disconnect runs, and the check below raises NoMoreClients once.
            Unsubscribe();

            m_connectionsData--;
            if (m_connectionsData == 0)
            {
                if (m_nativeEventSet != null)
                {
                    using (new PreventReentrancy())
                    {
                        var dataCache = (ITbxDataCache)m_nativeEventSet;
                        m_disconnecting = true;
                        dataCache.Disconnect();
                        m_disconnecting = false;
                    }
                }

                // A Dispose deferred during Disconnect is carried out now instead of raising
                // NoMoreClients.
                if (m_disposePending)
                {
                    Dispose(true);
                }
                else if (m_stateConnections == 0)
                {
                    OnNoMoreClients();
                }
            }
        }

        protected override void DataSelectionTerminating(object sender, EventArgs e)
        {
            // Selection termination is forwarded to listeners as this set terminating.
            base.DataSelectionTerminating(sender, e);
            OnTerminating(EventArgs.Empty);
        }

        private void ReadOnlyEventsItemRequestedHandler(object source,
            ReadOnlyCollectionWithEvents<Event>.ItemRequestedEventArgs e)
        {
            // The result is discarded; reading through the indexer fills the requested slot before
            // the collection reads m_list[index].
            Event retValue = this[e.Index];
        }
        #endregion Protected Methods and Properties

        #region Private Methods and Properties

        private void GetEvents()
        {
            // Runs only when no native collection is held, so the chain is fetched once per cache
            // lifetime and again after ClearEvents.
            if (m_nativeEvents == null && m_nativeEventSet != null)
            {
                uint hr;
                using (new PreventReentrancy())
                {
                    // get_Data must return exactly S_OK, while the later steps accept any success
                    // code.
                    hr = m_nativeEventSet.get_Data(out m_nativeEventsIterator);
                    if (hr == HResults.S_OK)
                    {
                        hr = m_nativeEventsIterator.get_Events(out m_nativeEvents);
                        if (HResults.Succeeded(hr))
                        {
                            int events;
                            hr = m_nativeEvents.get_Count(out events);
                            if (HResults.Succeeded(hr))
                            {
                                // The array starts with every slot null; wrappers are created on
                                // demand by the indexer.
                                m_events = new Event[events];
                                m_readOnlyEvents = new ReadOnlyCollectionWithEvents<Event>(m_events);
                                m_readOnlyEvents.ItemRequested += ReadOnlyEventsItemRequestedHandler;
                            }
                        }
                    }
                }
                // On a failed step, whatever was obtained so far is released; hr holds the result
                // of the last step that ran.
                if (HResults.Failed(hr))
                {
                    ClearEvents();
                }
            }
        }

        /// <summary>
        /// Disposes each wrapper created so far, detaches the handler, then releases the native
        /// collection and iterator; each step checks for null, so a call with nothing cached does
        /// nothing.
        /// </summary>
        private void ClearEvents()
        {
            if (m_events != null)
            {
                int count = m_events.Length;
                for (int i = 0; i < count; i++)
                {
                    if (m_events[i] != null)
                    {
                        m_events[i].Dispose();
                    }
                }
                m_readOnlyEvents.ItemRequested -= ReadOnlyEventsItemRequestedHandler;
                m_readOnlyEvents = null;
                m_events = null;
            }

            using (new PreventReentrancy())
            {
                if (m_nativeEvents != null)
                {
                    if (Marshal.IsComObject(m_nativeEvents))
                    {
                        Marshal.ReleaseComObject(m_nativeEvents);
                    }
                    m_nativeEvents = null;
                }
                if (m_nativeEventsIterator != null)
                {
                    if (Marshal.IsComObject(m_nativeEventsIterator))
                    {
                        Marshal.ReleaseComObject(m_nativeEventsIterator);
                    }
                    m_nativeEventsIterator = null;
                }
            }
        }

        /// <summary>
        /// Raised when both the state and data connection counts reach zero.
        /// </summary>
        internal event EventHandler NoMoreClients;

        protected virtual void OnNoMoreClients()
        {
            if (NoMoreClients != null)
            {
                NoMoreClients(this, EventArgs.Empty);
            }
        }

        #endregion Private Methods and Properties

        #region ITbxDataNotifications and ITbxDataNotifications2 members

        uint ITbxDataNotifications.StateChanged(ITbxData caller, long nStartTime, long nEndTime)
        {
            try
            {
                // Callbacks about other objects are ignored, but the finally block releases the
                // received reference either way, even if a handler throws.
                if (ReferenceEquals(caller, m_nativeEventSet))
                {
                    // Any reported change makes the cached events stale, whatever the time range.
                    ClearEvents();

                    // State and availability are checked again only when the change covers the
                    // entire outing.
                    if (nStartTime == TimeRegion.EntireOuting.Start &&
                        nEndTime == TimeRegion.EntireOuting.End)
                    {
                        // The left operand is read first, so the old cached value is compared with
                        // a fresh read, and that read also stores the new value for the next
                        // comparison.
                        if (m_cachedState != State)
                        {
                            OnStateChanged(new StateChangedEventArgs(this));
                        }
                        if (m_cachedAvailability != Availability)
                        {
                            OnAvailabilityChanged(EventArgs.Empty);
                        }
                    }

                    // Data change is reported for every callback on this set, with the native
                    // start and end times passed to the helper.
                    OnDataChanged(m_dataChangedEventArgsHelper.GetDataChangedEventArgs(this,
                        nStartTime, nEndTime));
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return HResults.S_OK;
        }

        uint ITbxDataNotifications.Terminating(ITbxData caller)
        {
            // Termination is reported only for this set; the received reference is released in
            // every case.
            try
            {
                if (ReferenceEquals(caller, m_nativeEventSet))
                {
                    OnTerminating(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(caller))
                    {
                        Marshal.ReleaseComObject(caller);
                    }
                }
            }
            return HResults.S_OK;
        }

        uint ITbxDataNotifications2.StateChanged(ITbxData caller, long nStartTime, long nEndTime)
        {
            // Both notification interfaces share one implementation, so a callback behaves the
            // same whichever interface the native side uses.
            return ((ITbxDataNotifications)this).StateChanged(caller, nStartTime, nEndTime);
        }

        uint ITbxDataNotifications2.Terminating(ITbxData caller)
        {
            return ((ITbxDataNotifications)this).Terminating(caller);
        }

        uint ITbxDataNotifications2.DataUnavailable(ITbxData caller)
        {
            // Stale events are dropped before listeners are told that the data is no longer
            // available.
            if (ReferenceEquals(caller, m_nativeEventSet))
            {
                ClearEvents();
                Availability = DataAvailability.NotAvailable;
                OnAvailabilityChanged(EventArgs.Empty);
            }

            using (new PreventReentrancy())
            {
                if (Marshal.IsComObject(caller))
                {
                    Marshal.ReleaseComObject(caller);
                }
            }

            return HResults.S_OK;
        }
        #endregion ITbxDataNotifications and ITbxDataNotifications2 members

        /// <summary>
        /// Read-only list over another list. Every read through the generic indexer raises
        /// ItemRequested before reading the item, and enumeration, the non-generic indexer and
        /// non-generic CopyTo into non-T arrays all go through that indexer. Contains, IndexOf,
        /// Count and generic CopyTo read the list directly and raise nothing. Every mutating member
        /// throws NotSupportedException.
        /// </summary>
        [DebuggerDisplay("Count = {Count}")]
        [ComVisible(false)]
        internal class ReadOnlyCollectionWithEvents<T> : IList<T>, IList
        {
            //members
            private IList<T> m_list;

            private object m_syncRoot;

            //ctor
            public ReadOnlyCollectionWithEvents(IList<T> list)
            {
                if (list == null)
                {
                    throw new ArgumentNullException("list");
                }

                m_list = list;
            }

            #region event handling

            public event EventHandler<ItemRequestedEventArgs> ItemRequested;

            internal class ItemRequestedEventArgs : EventArgs
            {
                private int m_nIndex;

                public ItemRequestedEventArgs(int index)
                {
                    m_nIndex = index;
                }

                public int Index
                {
                    get { return m_nIndex; }
                }
            };

            #endregion event handling

            #region IList members

            int IList<T>.IndexOf(T item)
            {
                return m_list.IndexOf(item);
            }

            void IList<T>.Insert(int index, T item)
            {
                throw new NotSupportedException("Collection is read only");
            }

            void IList<T>.RemoveAt(int index)
            {
                throw new NotSupportedException("Collection is read only");
            }

            T IList<T>.this[int index]
            {
                get
                {
                    if (ItemRequested != null)
                    {
                        // Raised before the read so a handler can fill the slot that is about to
                        // be returned.
                        ItemRequested(this, new ItemRequestedEventArgs(index));
                    }
                    return m_list[index];
                }
                set { throw new NotSupportedException("Collection is read only"); }
            }

            #endregion IList members

            #region ICollection members

            void ICollection<T>.CopyTo(T[] array, int index)
            {
                // Copies straight from the backing list without raising ItemRequested, so slots
                // never requested are copied as they are.
                m_list.CopyTo(array, index);
            }

            void ICollection<T>.Add(T item)
            {
                throw new NotSupportedException("Collection is read only");
            }

            void ICollection<T>.Clear()
            {
                throw new NotSupportedException("Collection is read only");
            }

            bool ICollection<T>.Contains(T item)
            {
                return m_list.Contains(item);
            }

            int ICollection<T>.Count
            {
                get { return m_list.Count; }
            }

            bool ICollection<T>.IsReadOnly
            {
                get { return true; }
            }

            bool ICollection<T>.Remove(T item)
            {
                throw new NotSupportedException("Collection is read only");
            }

            #endregion ICollection members

            #region IEnumerable members

            IEnumerator<T> IEnumerable<T>.GetEnumerator()
            {
                // The count is read once at the start, and each item is yielded through the
                // event-raising indexer.
                int count = m_list.Count;
                for (int i = 0; i < count; i++)
                {
                    yield return ((IList<T>)this)[i];
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                int count = m_list.Count;
                for (int i = 0; i < count; i++)
                {
                    yield return ((IList<T>)this)[i];
                }
            }

            #endregion IEnumerable members

            #region ICollection members

            void ICollection.CopyTo(Array array, int index)
            {
                if (array == null)
                {
                    throw new ArgumentNullException("array");
                }
                if (array.Rank != 1)
                {
                    throw new ArgumentException("array is multidimensional.", "array");
                }
                if (array.GetLowerBound(0) != 0)
                {
                    throw new ArgumentException("array is not zero based.", "array");
                }
                if (index < 0)
                {
                    throw new ArgumentOutOfRangeException("index", "index is less than 0.");
                }
                // Example: a destination of length 5 with index 3 leaves room for 2 items, so a
                // collection of 3 throws.
                if ((array.Length - index) < ((ICollection<T>)this).Count)
                {
                    throw new ArgumentException("The number of elements in the source collection is greater " +
                                                "than the available space from index to the end of the destination array.",
                        "array");
                }

                // An exact T[] destination is filled by the list directly, bypassing
                // ItemRequested.
                if (array is T[])
                {
                    m_list.CopyTo((T[])array, index);
                }
                else
                {
                    Type targetType = array.GetType().GetElementType();
                    Type sourceType = typeof(T);
                    // Element types must be related in one direction or the other, and only
                    // reference-type object arrays are accepted below.
                    if (!(targetType.IsAssignableFrom(sourceType) || sourceType.IsAssignableFrom(targetType)))
                    {
                        throw new ArgumentException("Invalid array type", "array");
                    }

                    object[] objects = array as object[];
                    if (objects == null)
                    {
                        throw new ArgumentException("Invalid array type", "array");
                    }

                    int count = m_list.Count;
                    try
                    {
                        for (int i = 0; i < count; i++)
                        {
                            objects[index++] = ((IList<T>)this)[i];
                        }
                    }
                    catch (ArrayTypeMismatchException)
                    {
                        throw new ArgumentException("Invalid array type", "array");
                    }
                }
            }

            bool ICollection.IsSynchronized
            {
                get { return false; }
            }

            object ICollection.SyncRoot
            {
                get
                {
                    if (m_syncRoot == null)
                    {
                        // The backing list's own root is reused when it has one; otherwise
                        // CompareExchange makes concurrent first callers agree on a single new
                        // object.
                        var collection = m_list as ICollection;
                        if (collection != null)
                        {
                            m_syncRoot = collection.SyncRoot;
                        }
                        else
                        {
                            System.Threading.Interlocked.CompareExchange(ref m_syncRoot, new object(), null);
                        }
                    }

                    return m_syncRoot;
                }
            }

            int ICollection.Count
            {
                get { return m_list.Count; }
            }

            #endregion ICollection members

            #region IList members

            int IList.Add(object value)
            {
                throw new NotSupportedException("Collection is read only");
            }

            void IList.Clear()
            {
                throw new NotSupportedException("Collection is read only");
            }

            bool IList.Contains(object value)
            {
                bool retValue = false;
                if (IsCompatibleObject(value))
                {
                    retValue = ((ICollection<T>)this).Contains((T)value);
                }
                return retValue;
            }

            int IList.IndexOf(object value)
            {
                int retValue = -1;
                if (IsCompatibleObject(value))
                {
                    retValue = ((IList<T>)this).IndexOf((T)value);
                }
                return retValue;
            }

            void IList.Insert(int index, object value)
            {
                throw new NotSupportedException("Collection is read only");
            }

            bool IList.IsFixedSize
            {
                get { return true; }
            }

            bool IList.IsReadOnly
            {
                get { return true; }
            }

            void IList.RemoveAt(int index)
            {
                throw new NotSupportedException("Collection is read only");
            }

            void IList.Remove(object value)
            {
                throw new NotSupportedException("Collection is read only");
            }

            object IList.this[int index]
            {
                get { return ((IList<T>)this)[index]; }
                set { throw new NotSupportedException("Collection is read only"); }
            }

            #endregion IList members

            private static bool IsCompatibleObject(object value)
            {
                // Null counts as compatible only when T is a reference type; for T Event, null
                // gives true, and for a value type it gives false.
                return ((value is T) || ((value == null) && (typeof(T).IsValueType == false)));
            }
        }
    }
}
