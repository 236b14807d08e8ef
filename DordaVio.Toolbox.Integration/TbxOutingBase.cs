/*
 * Adapts a native outing object to the managed Outing API. Wrappers for lap markers, properties,
 * status channel definitions, blobs and constants are built lazily from the native object, cached,
 * and rebuilt after native change notifications or factory termination. Blob and constant factory
 * events are forwarded to the Outing event methods. Native notifications are subscribed with a
 * reference count, and each callback releases the caller object it is handed. The data selection
 * is resolved through the owning task's TbxDataSelections, falling back to the other tasks of that
 * task's ADM.
 */
using System;
using System.Threading.Tasks;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration
{
    internal abstract class TbxOutingBase : 
        Outing,
        ITbxOutingNotifications2,
        ITbxOutingNotifications
    {
        /// <summary>
        /// Native outing; the channel, events, blob and constant factory interfaces are reached by
        /// casting this one object.
        /// </summary>
        ITbxOuting4 m_nativeOuting;
        TbxConstantFactory m_constantFactory;
        /// <summary>
        /// Lazily created wrappers below stay null until first access and are disposed in
        /// Dispose(true).
        /// </summary>
        LapMarkers m_lapMarkers;
        TbxBlobFactory m_blobs;
        TbxStatusChannelDefinitions m_statusDefs;
        DordaVio.DataAnalysis.OutingProperties m_properties;
        /// <summary>
        /// Connection cookie filled in by SubscribeToObject and handed back to
        /// UnsubscribeFromObject.
        /// </summary>
        int m_cookie = 0;
        /// <summary>
        /// Number of Subscribe calls not yet matched by Unsubscribe; the native connection exists
        /// only while this is above zero.
        /// </summary>
        int m_connections = 0;
        /// <summary>
        /// Task whose DataSelections resolves this outing's selection; the DataSelection getter and
        /// setter may replace it.
        /// </summary>
        DordaVio.DataAnalysis.Task m_task;

        protected TbxOutingBase(DordaVio.DataAnalysis.Task task, ITbxOuting4 nativeOuting)
        {
            m_nativeOuting = nativeOuting;
            m_task = task;
        }

        /// <summary>
        /// All cleanup happens only when disposing is true; a finalizer call does nothing here
        /// beyond the base call in finally.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    using (new PreventReentrancy())
                    {
                        if (m_lapMarkers != null)
                        {
                            m_lapMarkers.Dispose();
                            m_lapMarkers = null;
                        }

                        if (m_statusDefs != null)
                        {
                            m_statusDefs.Dispose();
                            m_statusDefs = null;
                        }

                        if (m_properties != null)
                        {
                            m_properties.Dispose();
                            m_properties = null;
                        }

                        m_task = null;

                        // The clear helpers raise removed events for every known name before
                        // unhooking, so listeners drop those names.
                        ClearBlobs();
                        ClearConstants();
                    }

                    // The native outing is released last, after the child wrappers that were built
                    // from it have been disposed.
                    if (m_nativeOuting != null)
                    {
                        if (Marshal.IsComObject(m_nativeOuting))
                        {
                            Marshal.ReleaseComObject(m_nativeOuting);
                        }
                        m_nativeOuting = null;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void ClearBlobs()
        {
            if (m_blobs != null)
            {
                // Every current key is reported removed first, then all five handlers are detached
                // so the factory cannot call back into this outing after it is disposed.
                this.OnBlobsRemoved(new DordaVio.DataAnalysis.NamesChangedEventArgs<string>(m_blobs.Keys));
                m_blobs.Added -= new EventHandler<NamesChangedEventArgs<string>>(OnBlobsAdded);
                m_blobs.IconsChanged -= new EventHandler<NamesChangedEventArgs<string>>(OnBlobsIconsChanged);
                m_blobs.Removed -= new EventHandler<NamesChangedEventArgs<string>>(OnBlobsRemoved);
                m_blobs.StatusChanged -= new EventHandler<NamesChangedEventArgs<string>>(OnBlobsStatusChanged);
                m_blobs.Terminating -= new EventHandler(OnBlobsTerminating);
                m_blobs.Dispose();
                m_blobs = null;
            }
        }

        private void ClearConstants()
        {
            if (m_constantFactory != null)
            {
                this.OnConstantsRemoved(new DordaVio.DataAnalysis.NamesChangedEventArgs<string>(m_constantFactory.Keys));
                m_constantFactory.Added -= new EventHandler<NamesChangedEventArgs<string>>(OnConstantsAdded);
                m_constantFactory.IconsChanged -= new EventHandler<NamesChangedEventArgs<string>>(OnConstantsIconsChanged);
                m_constantFactory.Removed -= new EventHandler<NamesChangedEventArgs<string>>(OnConstantsRemoved);
                m_constantFactory.StatusChanged -= new EventHandler<NamesChangedEventArgs<string>>(OnConstantsStatusChanged);
                m_constantFactory.Terminating -= new EventHandler(OnConstantsTerminating);
                m_constantFactory.Dispose();
                m_constantFactory = null;
            }
        }

        public override LapMarkers LapMarkers
        {
            get 
            {
                // If the native outing does not implement ITbxLapMarkers the result stays null,
                // and the check is repeated on every access.
                if ((m_lapMarkers == null) && (m_nativeOuting != null))
                {
                    using (new PreventReentrancy())
                    {
                        if (m_nativeOuting is ITbxLapMarkers)
                        {
                            m_lapMarkers = new TbxLapMarkers((ITbxLapMarkers)m_nativeOuting);
                        }
                    }
                }

                return m_lapMarkers;
            }
        }

        public override DordaVio.DataAnalysis.OutingProperties Properties
        {
            get 
            {
                if ((m_properties == null) && (m_nativeOuting != null))
                {
                    using (new PreventReentrancy())
                    {
                        ITbxPropertySet nativeProperties;
                        // Only S_OK counts here; any other code leaves the cache null, so the next
                        // access asks again.
                        if (m_nativeOuting.get_OutingInformation(out nativeProperties) == HResults.S_OK)
                        {
                            m_properties = new TbxOutingProperties(nativeProperties);
                        }
                    }
                }
                return m_properties;
            }
        }

        public override DordaVio.DataAnalysis.StatusChannelDefinitions StatusChannelDefinitions
        {
            get 
            { 
                if ((m_statusDefs == null) && (m_nativeOuting != null))
                {
                    using (new PreventReentrancy())
                    {
                        ITbxStatusChannelDefinitions nativeDefs;
                        // Any success code is accepted here, unlike the S_OK check for properties.
                        if (HResults.Succeeded(m_nativeOuting.get_StatusChannelDefinitions(out nativeDefs)))
                        {
                            m_statusDefs = new TbxStatusChannelDefinitions(nativeDefs);
                        }
                    }
                }

                return m_statusDefs;
            }
        }

        /// <summary>
        /// Returns the native value as is, or an empty string once the native outing is released.
        /// </summary>
        public override string Source
        {
            get 
            {
                string src;
                if (m_nativeOuting != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeOuting.get_Source(out src);
                    }
                }
                else
                {
                    src = string.Empty;
                }
                return src;
            }
        }

        public override Guid Type
        {
            get 
            {
                // Stays an all-zero Guid when released or when the native call fails; a returned
                // string not in Guid format makes the Guid constructor throw FormatException.
                Guid guid = new Guid();
                if (m_nativeOuting != null)
                {
                    using (new PreventReentrancy())
                    {
                        string guidString;
                        if (HResults.Succeeded(m_nativeOuting.get_TypeGUID(out guidString)))
                        {
                            guid = new Guid(guidString);
                        }
                    }
                }
                return guid;
            }
        }

        public override string Caption
        {
            // Returns the native caption, or an empty string once the native outing is released.
            get {
                string result;
                if (m_nativeOuting != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeOuting.get_Caption(out result);
                    }
                }
                else
                {
                    result = string.Empty;
                }
                return result;
            }
        }

        /// <summary>
        /// Looks the native selection up in the current task first; if not found there, every task
        /// of that task's ADM is tried, and the matching task is adopted as m_task so later reads
        /// look there first. Returns null when no task holds it. The task's DataSelections must be
        /// a TbxDataSelections for the casts to succeed.
        /// </summary>
        public override DataSelection DataSelection
        {
            get
            {
                DataSelection dataSelection = null;
                if (m_nativeOuting != null)
                {
                    using (new PreventReentrancy())
                    {
                        ITbxChannelFactory nativeFactory = m_nativeOuting as ITbxChannelFactory;
                        ITbxDataSelection nativeDataSelection = null;
                        if (HResults.Succeeded(nativeFactory.get_DataSelection(out nativeDataSelection))
                            && !((TbxDataSelections)m_task.DataSelections).TryGetDataSelectionForInterface(
                                nativeDataSelection,
                                out dataSelection))
                        {
                            foreach(var task in m_task.ADM.Tasks)
                            {
                                if (((TbxDataSelections)task.DataSelections).TryGetDataSelectionForInterface(
                                    nativeDataSelection,
                                    out dataSelection))
                                {
                                    m_task = task;
                                    break;
                                }
                            }
                        }
                    }
                }
                return dataSelection;
            }

            // Does nothing once released. Only a TbxDataSelection is accepted; its native
            // selection is pushed to the channel factory and then to the events, blob and constant
            // factories when the native outing implements them, and m_task becomes the selection's
            // task so the getter looks there first.
            set
            {
                if (m_nativeOuting != null)
                {
                    TbxDataSelection tbxSelection = value as TbxDataSelection;
                    if (tbxSelection == null)
                    {
                        throw new NotSupportedException(
                            "Only Lorlaria Toolbox implementations of Data Selections are supported with the release.");
                    }

                    using (new PreventReentrancy())
                    {
                        ITbxDataSelection nativeSelection = (ITbxDataSelection)tbxSelection.NativeDataSelection;

                        (m_nativeOuting as ITbxChannelFactory).put_DataSelection(nativeSelection);

                        var eventFactory = m_nativeOuting as ITbxEventsFactory;
                        if (eventFactory != null)
                        {
                            eventFactory.put_DataSelection(nativeSelection);
                        }

                        var blobFactory = m_nativeOuting as ITbxBlobFactory;
                        if (blobFactory != null)
                        {
                            blobFactory.put_DataSelection(nativeSelection);
                        }

                        var constantFactory = m_nativeOuting as ITbxConstantFactory;
                        if (constantFactory != null)
                        {
                            constantFactory.put_DataSelection(nativeSelection);
                        }
                    }
                    m_task = tbxSelection.Task;
                }
            }
        }

        public override bool ReplaceProperties
        {
            get
            {
                // Returns false once the native outing is released.
                bool replaceProps = false;
                if (m_nativeOuting != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeOuting.get_ReplaceProperties(out replaceProps);
                    }
                }
                return replaceProps;
            }
        }

        public override void Refresh()
        {
            if (m_nativeOuting != null)
            {
                using (new PreventReentrancy())
                {
                    m_nativeOuting.Refresh();
                }
            }
        }

        /// <summary>
        /// Exposes the held native outing; null after Dispose.
        /// </summary>
        internal ITbxOuting2 NativeOuting
        {
            get { return m_nativeOuting; }
        }

        /// <summary>
        /// Example: two Subscribe calls make one native connection and leave m_connections at 2;
        /// the first Unsubscribe drops it to 1 and keeps the connection, the second reaches 0 and
        /// disconnects.
        /// </summary>
        protected override void Subscribe()
        {
            if (m_connections == 0)
            {
                NotificationHelper.SubscribeToObject(
                    m_nativeOuting,
                    this,
                    typeof(ITbxOutingNotifications2),
                    ref m_cookie);
            }

            m_connections++;
        }

        protected override void Unsubscribe()
        {
            m_connections--;
            if (m_connections == 0)
            {
                NotificationHelper.UnsubscribeFromObject(m_nativeOuting, ref m_cookie);
            }
        }

        /// <summary>
        /// Acts only when the caller is this outing's own native object: cached properties are
        /// disposed so the next Properties read fetches fresh ones, then InformationChanged is
        /// raised. The finally block releases the caller object even if a handler throws.
        /// </summary>
        uint ITbxOutingNotifications.InformationChanged(ITbxOuting caller)
        {
            try
            {
                if (caller == m_nativeOuting)
                {
                    if (m_properties != null)
                    {
                        m_properties.Dispose();
                        m_properties = null;
                    }

                    this.OnInformationChanged(EventArgs.Empty);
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

        /// <summary>
        /// Success flag is not used; the callback only releases the caller object it was given.
        /// </summary>
        uint ITbxOutingNotifications.CreationComplete(ITbxOuting caller, bool bSuccess)
        {
            using (new PreventReentrancy())
            {
                if (Marshal.IsComObject(caller))
                {
                    Marshal.ReleaseComObject(caller);
                }
            }
            return HResults.S_OK;
        }

        /// <summary>
        /// Both notification interfaces share one implementation, so behaviour stays identical
        /// whichever interface the native side calls.
        /// </summary>
        uint ITbxOutingNotifications2.InformationChanged(ITbxOuting caller)
        {
            return ((ITbxOutingNotifications)this).InformationChanged(caller);
        }

        uint ITbxOutingNotifications2.CreationComplete(ITbxOuting caller, bool bSuccess)
        {
            return ((ITbxOutingNotifications)this).CreationComplete(caller, bSuccess);
        }

        /// <summary>
        /// Same pattern as InformationChanged, but it drops the cached status channel definitions
        /// so the next read rebuilds them.
        /// </summary>
        uint ITbxOutingNotifications2.StatusChannelDefinitionsChanged(ITbxOuting caller)
        {
            try
            {
                if (caller == m_nativeOuting)
                {
                    if (m_statusDefs != null)
                    {
                        m_statusDefs.Dispose();
                        m_statusDefs = null;
                    }

                    this.OnStatusChannelDefinitionsChanged(EventArgs.Empty);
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

        /// <summary>
        /// Creates the blob factory once, when the native outing implements ITbxBlobFactory. It is
        /// given a delegate rather than a value, so it reads this outing's DataSelection at the
        /// time it calls the delegate, not at construction.
        /// </summary>
        void GetBlobFactory()
        {
            if ((m_blobs == null) && (m_nativeOuting != null))
            {
                ITbxBlobFactory blobFactory = m_nativeOuting as ITbxBlobFactory;
                if (blobFactory != null)
                {
                    m_blobs = new TbxBlobFactory(
                        blobFactory, 
                        () => 
                        { 
                            return this.DataSelection; 
                        });
                    m_blobs.Added += new EventHandler<NamesChangedEventArgs<string>>(OnBlobsAdded);
                    m_blobs.IconsChanged += new EventHandler<NamesChangedEventArgs<string>>(OnBlobsIconsChanged);
                    m_blobs.Removed += new EventHandler<NamesChangedEventArgs<string>>(OnBlobsRemoved);
                    m_blobs.StatusChanged += new EventHandler<NamesChangedEventArgs<string>>(OnBlobsStatusChanged);
                    m_blobs.Terminating += new EventHandler(OnBlobsTerminating);
                }
            }
        }

        private void OnBlobsRemoved(object sender, NamesChangedEventArgs<string> e)
        {
            this.OnBlobsRemoved(e);
        }

        private void OnBlobsAdded(object sender, NamesChangedEventArgs<string> e)
        {
            this.OnBlobsAdded(e);
        }

        private void OnBlobsIconsChanged(object sender, NamesChangedEventArgs<string> e)
        {
            this.OnBlobIconsChanged(e);
        }

        private void OnBlobsStatusChanged(object sender, NamesChangedEventArgs<string> e)
        {
            this.OnBlobsStatusChanged(e);
        }

        /// <summary>
        /// Termination drops the factory, and the next blob access recreates it through
        /// GetBlobFactory.
        /// </summary>
        private void OnBlobsTerminating(object sender, EventArgs e)
        {
            ClearBlobs();
        }

        /// <summary>
        /// Returns an empty collection, not null, when the native outing has no blob factory.
        /// </summary>
        protected override ReadOnlyCollection<string> BlobNames
        {
            get 
            { 
                GetBlobFactory();

                ReadOnlyCollection<string> keys = null;

                if (m_blobs != null)
                {
                    keys = m_blobs.Keys;
                }
                else
                {
                    keys = new ReadOnlyCollection<string>(new string[0]);
                }
                
                return keys;
            }
        }

        /// <summary>
        /// Linear scan with string ==, which is ordinal and case-sensitive: "Lap" does not match
        /// "lap".
        /// </summary>
        protected override bool ContainsBlob(string key)
        {
            bool result = false;
            GetBlobFactory();
            if (m_blobs != null)
            {
                foreach(var k in m_blobs.Keys)
                {
                    if (k == key)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        protected override Blob GetBlob(string key)
        {
            Blob blob = null;
            GetBlobFactory();
            if (m_blobs != null)
            {
                blob = m_blobs.GetData(key);
            }
            return blob;
        }

        protected override Icon GetBlobIcon(string key)
        {
            Icon icon = null;

            GetBlobFactory();
            if (m_blobs != null)
            {
                icon = m_blobs.GetIcon(key);
            }

            return icon;
        }

        /// <summary>
        /// Falls back to Renovating when there is no factory or no blob for the key; the fetched
        /// blob is disposed after its state is read.
        /// </summary>
        protected override DataState GetBlobState(string key)
        {
            DataState state = DataState.Renovating;
            GetBlobFactory();
            if (m_blobs != null)
            {
                using (var blob = GetBlob(key))
                {
                    if (blob != null)
                    {
                        state = blob.State;
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// Falls back to Unknown under the same conditions, and disposes the fetched blob in the
        /// same way.
        /// </summary>
        protected override DataAvailability GetBlobAvailability(string key)
        {
            DataAvailability availability = DataAvailability.Unknown;
            GetBlobFactory();
            if (m_blobs != null)
            {
                using (var blob = GetBlob(key))
                {
                    if (blob != null)
                    {
                        availability = blob.Availability;
                    }
                }
            }
            return availability;
        }

        /// <summary>
        /// Mirrors GetBlobFactory for constants; the factory is created once, when the native
        /// outing implements ITbxConstantFactory.
        /// </summary>
        private void GetConstantFactory()
        {
            if ((m_constantFactory == null) && (m_nativeOuting != null))
            {
                ITbxConstantFactory nativeFactory = m_nativeOuting as ITbxConstantFactory;
                if (nativeFactory != null)
                {
                    m_constantFactory = new TbxConstantFactory(nativeFactory, false);
                    m_constantFactory.Added += new EventHandler<NamesChangedEventArgs<string>>(OnConstantsAdded);
                    m_constantFactory.IconsChanged += new EventHandler<NamesChangedEventArgs<string>>(OnConstantsIconsChanged);
                    m_constantFactory.Removed += new EventHandler<NamesChangedEventArgs<string>>(OnConstantsRemoved);
                    m_constantFactory.StatusChanged += new EventHandler<NamesChangedEventArgs<string>>(OnConstantsStatusChanged);
                    m_constantFactory.Terminating += new EventHandler(OnConstantsTerminating);
                }
            }
        }

        /// <summary>
        /// Termination drops the factory, and the next constant access recreates it.
        /// </summary>
        private void OnConstantsTerminating(object sender, EventArgs e)
        {
            ClearConstants();
        }

        private void OnConstantsStatusChanged(object sender, NamesChangedEventArgs<string> e)
        {
            this.OnConstantsStatusChanged(e);
        }

        private void OnConstantsRemoved(object sender, NamesChangedEventArgs<string> e)
        {
            this.OnConstantsRemoved(e);
        }

        private void OnConstantsIconsChanged(object sender, NamesChangedEventArgs<string> e)
        {
            this.OnConstantIconsChanged(e);
        }

        private void OnConstantsAdded(object sender, NamesChangedEventArgs<string> e)
        {
            this.OnConstantsAdded(e);
        }

        /// <summary>
        /// Returns an empty collection, not null, when no constant factory is available.
        /// </summary>
        protected override ReadOnlyCollection<string> ConstantNames
        {
            get 
            { 
                GetConstantFactory();

                ReadOnlyCollection<string> keys = null;

                if (m_constantFactory != null)
                {
                    keys = m_constantFactory.Keys;
                }
                else
                {
                    keys = new ReadOnlyCollection<string>(new string[0]);
                }
                
                return keys;
            }
        }

        /// <summary>
        /// Same ordinal linear scan over names as ContainsBlob.
        /// </summary>
        protected override bool ContainsConstant(string key)
        {
            bool result = false;
            GetConstantFactory();
            if (m_constantFactory != null)
            {
                foreach (var k in m_constantFactory.Keys)
                {
                    if (k == key)
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        protected override Constant GetConstant(string key)
        {
            Constant constant = null;
            GetConstantFactory();
            if (m_constantFactory != null)
            {
                constant = m_constantFactory.GetConstant(key);
            }
            return constant;
        }

        protected override Icon GetConstantIcon(string key)
        {
            Icon icon = null;

            GetConstantFactory();
            if (m_constantFactory != null)
            {
                icon = m_constantFactory.GetIcon(key);
            }

            return icon;
        }

        /// <summary>
        /// Falls back to Renovating when no constant is found; the fetched constant is disposed
        /// after its state is read.
        /// </summary>
        protected override DataState GetConstantState(string key)
        {
            DataState state = DataState.Renovating;
            GetConstantFactory();
            if (m_constantFactory != null)
            {
                using (var constant = GetConstant(key))
                {
                    if (constant != null)
                    {
                        state = constant.State;
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// Falls back to Unknown when no constant is found; the fetched constant is disposed after
        /// reading.
        /// </summary>
        protected override DataAvailability GetConstantAvailability(string key)
        {
            DataAvailability availability = DataAvailability.Unknown;
            GetConstantFactory();
            if (m_constantFactory != null)
            {
                using (var constant = GetConstant(key))
                {
                    if (constant != null)
                    {
                        availability = constant.Availability;
                    }
                }
            }
            return availability;
        }
    }
}
