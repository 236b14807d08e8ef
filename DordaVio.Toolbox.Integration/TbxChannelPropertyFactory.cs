using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

using DordaVio.Toolbox.Integration.Native;

using IMoniker = System.Runtime.InteropServices.ComTypes.IMoniker;
using DVASPECT = System.Runtime.InteropServices.ComTypes.DVASPECT;
using ADVF = System.Runtime.InteropServices.ComTypes.ADVF;

namespace DordaVio.Toolbox.Integration
{
    using DataAnalysis;

    /// <summary>
    /// Wrapper for <see cref="ChannelPropertyFactoryClass"/>.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification="Disposed in base class")]
    [SuppressMessage("Microsoft.Design", "CA1049:TypesThatOwnNativeResourcesShouldBeDisposable", Justification="Disposed in base class")]
    sealed class TbxChannelPropertyFactory : ChannelPropertyFactory,
        ITbxChannelPropertyFactoryNotifications3,
        ITbxChannelPropertyFactoryNotifications2,
        ITbxChannelPropertyFactoryNotifications,
        IAdviseSink,
        INotifyPropertyChanged
    {
        /// <summary>
        /// The native channel property factory.
        /// </summary>
        private ITbxChannelPropertyFactory4 m_nativeChannelPropertyFactory;
        /// <summary>
        /// The number of connections to the channel property factory.
        /// </summary>
        private int m_connections;
        /// <summary>
        /// The cookie identifying the channel property factory notification subscriber.
        /// </summary>
        private int m_cookie;
        /// <summary>
        /// The cookie identifying the data change subscriber.
        /// </summary>
        private uint m_dataChangedCookie;
        /// <summary>
        /// The cache of <see cref="TbxChannelPropertySet"/>, keyed on <see cref="QuantifiedName"/>.
        /// </summary>
        private Dictionary<QuantifiedName, TbxChannelPropertySet> m_propertyCache = new Dictionary<QuantifiedName, TbxChannelPropertySet>();
        /// <summary>
        /// A value indicating whether we are in the middle of a dispose.
        /// </summary>
        private bool m_disposing;
        /// <summary>
        /// The subscribers to the change of the channels with metrics enabled.
        /// </summary>
        private EventHandler<EventArgs> m_channelsWithMetricsEnabledChanged;

        internal TbxChannelPropertyFactory( )
        {
            // The CLSID is read from the GuidAttribute on ChannelPropertyFactoryClass, and the
            // object is created through Activator. Indexing [0] throws if that attribute is ever
            // removed.
            Type toolboxStorageType = Type.GetTypeFromCLSID(new Guid(((GuidAttribute)typeof(ChannelPropertyFactoryClass).GetCustomAttributes(typeof(GuidAttribute), false)[0]).Value));

            // Every native call in this class is made inside a PreventReentrancy scope. New native
            // calls should follow the same pattern.
            using(new PreventReentrancy( ))
            {
                Object factory = Activator.CreateInstance(toolboxStorageType);

                // The cast throws InvalidCastException if the created object does not expose
                // ITbxChannelPropertyFactory4. In that case Initialise never runs.
                this.m_nativeChannelPropertyFactory = (ITbxChannelPropertyFactory4)factory;

                // The Storage step only runs for objects that support IPersistStorage. Others skip
                // it.
                IPersistStorage storage = factory as IPersistStorage;
                if(storage != null)
                {
                    new Storage(storage);
                }
            }
            // Initialise is called after the scope above has closed, because it opens its own
            // PreventReentrancy scope.
            this.Initialise( );
        }

        /// <summary>
        /// Wraps an existing native factory. Dispose releases it if it is a COM wrapper, so the
        /// caller should not release the same reference again.
        /// </summary>
        internal TbxChannelPropertyFactory(ITbxChannelPropertyFactory4 nativeChannelPropertyFactory)
        {
            this.m_nativeChannelPropertyFactory = nativeChannelPropertyFactory;
            this.Initialise( );
        }

        /// <summary>
        /// Registers this object as an IAdviseSink on the native data object, so OnDataChange
        /// raises PropertyChanged. A native object without IOleDataObject is not advised at all.
        /// </summary>
        private void Initialise()
        {
            using( new PreventReentrancy() )
            {
                IOleDataObject dataObject = this.m_nativeChannelPropertyFactory as IOleDataObject;
                if (dataObject!=null)
                {
                    FORMATETC pFormatetc;
                    // Asks for CF_TEXT content over the whole object (lindex -1). With tymed 0 and
                    // ADVF_NODATA, no data travels with the notification, so only its arrival
                    // matters.
                    pFormatetc.cfFormat = HResults.CF_TEXT;
                    pFormatetc.ptd      = IntPtr.Zero;
                    pFormatetc.dwAspect = (uint)DVASPECT.DVASPECT_CONTENT;
                    pFormatetc.lindex   = -1;
                    pFormatetc.tymed    = 0;
                    // The cookie is written into m_dataChangedCookie for the OleDUnadvise call in
                    // Dispose.
                    dataObject.OleDAdvise( ref pFormatetc, (uint)ADVF.ADVF_NODATA, this, ref this.m_dataChangedCookie );
                }
            }
        }

        /// <summary>
        /// Disposes the managed and unmanaged resources.
        /// </summary>
        /// <param name="disposing"><c>True</c> if managed objects should be disposed; otherwise 
        /// <c>false</c> if only unmanaged resources should be disposed. (From 
        /// <see cref="Object.Finalize()"/> - finalisers are called during garbage collection and 
        /// therefore only unmanaged code should be executed.)</param>
        /// <remarks>Calls <see cref="IDisposable.Dispose()"/> on managed objects.</remarks>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // m_disposing stops a nested Dispose call from walking the cache again while it is
                // being released. It is reset afterwards so that the native release block below
                // still runs.
                if( disposing && !this.m_disposing )
                {
                    //  Release cached PropertySet's.
                    this.m_disposing = true;

                    foreach(TbxChannelPropertySet propertySet in this.m_propertyCache.Values)
                    {
                        propertySet.Changed -= this.ChannelPropertiesChanged;

                        propertySet.Dispose();
                    }
                    this.m_disposing = false;
                }
                // This block runs on both the explicit and the finaliser path. It unadvises and
                // releases the native factory at most once, because the field is null afterwards.
                if(!this.m_disposing)
                {
                    this.m_disposing = true;

                    using( new PreventReentrancy() )
                    {
                        //  Disconnect notifications.
                        IOleDataObject dataObject = this.m_nativeChannelPropertyFactory as IOleDataObject;
                        // The data advise is removed while the native object is still referenced,
                        // using the cookie stored by Initialise.
                        if (dataObject!=null)
                            dataObject.OleDUnadvise(this.m_dataChangedCookie);

                        //  Release this COM object.
                        if(this.m_nativeChannelPropertyFactory != null)
                        {
                            // Only runtime callable wrappers are released. A managed object passed
                            // to the second constructor is just dropped.
                            if(Marshal.IsComObject(this.m_nativeChannelPropertyFactory))
                            {
                                Marshal.ReleaseComObject(this.m_nativeChannelPropertyFactory);
                            }
                            // Once the field is null, the members guarded by null checks fall back
                            // to their defaults: empty collections, zero, null or false.
                            this.m_nativeChannelPropertyFactory = null;
                        }
                    }
                    this.m_disposing = false;
                }
            }

                // Call the disposal the base class.
            finally
            {
                // The base class is disposed in a finally block so that it still runs if a native
                // call above throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        /// <remarks>Called by the finaliser, hence should not call <see cref="IDisposable.Dispose"/> 
        /// due to the non-deterministic order of garbage collection.</remarks>
        ~TbxChannelPropertyFactory()
        {
            // Call the virtual for custom dispose.
            this.Dispose(false);
        }

        #region Properties
        /// <summary>
        /// Gets the native channel property factory
        /// </summary>
        internal ITbxChannelPropertyFactory4 NativeChannelPropertyFactory
        {
            get
            {
                return this.m_nativeChannelPropertyFactory;
            }
        }
        #endregion
        #region INotQuantifiableDictionaryFactory Overridden Methods
        /// <summary>
        /// Gets the <see cref="QuantifiedName"/> keys of the <see cref="PropertyFactory{QuantifiedName}"/>.
        /// </summary>
        /// <value>An <see cref="ICollection{T}"/> containing the keys of the 
        /// <see cref="PropertyFactory{QuantifiedName}"/>.</value>
        /// <remarks>
        /// The <see cref="ICollection{T}"/> returned is a static copy; 
        /// changes to the <see cref="PropertyFactory{QuantifiedName}"/> are not reflected in the key 
        /// Collection.
        /// </remarks>
        public override ICollection<QuantifiedName> Keys
        {
            get
            {
                ICollection<QuantifiedName> keys = new List<QuantifiedName>();
                if(this.m_nativeChannelPropertyFactory != null)
                {
                    using(new PreventReentrancy())
                    {
                        ITbxDataNames nativeNames = null;
                        int nativeCount;
                        if(HResults.Succeeded( this.m_nativeChannelPropertyFactory.get_ChannelNames(out nativeNames) ) &&
                           HResults.Succeeded(nativeNames.get_Count(out nativeCount)))
                        {
                            // Native name lists are indexed from OneBasedIndexingStart over
                            // nativeCount items. For example, with a start of 1 and a count of 3,
                            // the indices are 1, 2 and 3.
                            for(int index = HResults.OneBasedIndexingStart;
                                index < (nativeCount + HResults.OneBasedIndexingStart);
                                index++)
                            {
                                string nativeName;
                                // A name whose fetch fails is skipped, so the result can hold
                                // fewer than nativeCount keys.
                                if(HResults.Succeeded(nativeNames.Item(index, out nativeName)))
                                {
                                    keys.Add(new QuantifiedName(nativeName));
                                }
                            }
                        }
                    }
                }
                return keys;
            }
        }

        /// <summary>
        /// Gets the number of <see cref="PropertySet"/>s in the <see cref="PropertyFactory{QuantifiedName}"/>.
        /// </summary>
        /// <value>The number of <see cref="PropertySet"/>s contained in the 
        /// <see cref="PropertyFactory{QuantifiedName}"/>.</value>
        public override int Count
        {
            get
            {
                int count = 0;
                if(this.m_nativeChannelPropertyFactory != null)
                {
                    using(new PreventReentrancy())
                    {
                        ITbxDataNames nativeNames = null;
                        if(HResults.Succeeded(this.m_nativeChannelPropertyFactory.get_ChannelNames(out nativeNames)))
                        {
                            HResults.Failed(nativeNames.get_Count(out count));
                        }
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Gets the <see cref="PropertySet"/>s in the <see cref="PropertyFactory{QuantifiedName}"/>.
        /// </summary>
        /// <value>An <see cref="ICollection{T}"/> containing the <see cref="PropertySet"/>s of the
        /// <see cref="PropertyFactory{QuantifiedName}"/>.</value>
        /// <remarks>
        /// The <see cref="ICollection{T}"/> returned is a static copy; 
        /// changes to the <see cref="PropertyFactory{QuantifiedName}"/> are not reflected in the
        /// <see cref="PropertySet"/>s Collection.
        /// </remarks>
        public override ICollection<PropertySet> Values
        {
            get
            {
                ICollection<PropertySet> values = new List<PropertySet>();
                if(this.m_nativeChannelPropertyFactory != null)
                {
                    using(new PreventReentrancy())
                    {
                        ITbxDataNames nativeNames = null;
                        int nativeCount;
                        if(HResults.Succeeded(this.m_nativeChannelPropertyFactory.get_ChannelNames(out nativeNames)) &&
                           HResults.Succeeded(nativeNames.get_Count(out nativeCount)))
                        {
                            for(int index = HResults.OneBasedIndexingStart;
                                index < (nativeCount + HResults.OneBasedIndexingStart);
                                index++)
                            {
                                string nativeName;
                                if(HResults.Succeeded(nativeNames.Item(index, out nativeName)))
                                {
                                    PropertySet propertySet;
                                    // Going through TryGetValue means entries share the cached
                                    // wrappers. A name whose native Get fails contributes a null
                                    // entry.
                                    this.TryGetValue(new QuantifiedName(nativeName), out propertySet);
                                    values.Add(propertySet);
                                }
                            }
                        }
                    }
                }
                return values;
            }
        }

        /// <summary>
        /// Gets the linked parent <see cref="PropertyFactory{QuantifiedName}"/>.
        /// </summary>
        /// <value>The parent <see cref="PropertyFactory{QuantifiedName}"/>.</value>
        public override PropertyFactory<QuantifiedName> Parent
        {
            get
            {
                ITbxChannelPropertyFactory nativePropertyFactory = null;
                if(this.m_nativeChannelPropertyFactory != null)
                {
                    using(new PreventReentrancy())
                    {
                        this.m_nativeChannelPropertyFactory.get_LinkedFactory(out nativePropertyFactory);                        
                    }
                }
                // Every read builds a new wrapper, and that wrapper advises the native object
                // again in Initialise.
                return new TbxChannelPropertyFactory((ITbxChannelPropertyFactory4)nativePropertyFactory);
            }
        }

        /// <summary>
        /// Returns a static copy built on each read. An empty list comes back when the native
        /// factory is gone or the list cannot be read.
        /// </summary>
        public ICollection<QuantifiedName> ChannelsWithMetricsEnabled
        {
            get
            {
                ICollection<QuantifiedName> channelsWithEnabledMetrics = new List<QuantifiedName>();
                if (this.m_nativeChannelPropertyFactory != null)
                {
                    using (new PreventReentrancy())
                    {
                        ITbxDataNames nativeNames = null;
                        int nativeCount;
                        if (HResults.Succeeded(this.m_nativeChannelPropertyFactory.get_ChannelsWithMetricsEnabled(out nativeNames)) &&
                           HResults.Succeeded(nativeNames.get_Count(out nativeCount)))
                        {
                            for (int index = HResults.OneBasedIndexingStart;
                                index < (nativeCount + HResults.OneBasedIndexingStart);
                                index++)
                            {
                                string nativeName;
                                if (HResults.Succeeded(nativeNames.Item(index, out nativeName)))
                                {
                                    channelsWithEnabledMetrics.Add(new QuantifiedName(nativeName));
                                }
                            }
                        }
                    }
                }
                return channelsWithEnabledMetrics;
            }
        }

        /// <summary>
        /// Each added handler counts one connection and each removed handler drops one. The native
        /// notifications stay connected while the count is above zero.
        /// </summary>
        public event EventHandler<EventArgs> ChannelsWithMetricsEnabledChanged
        {
            add
            {
                this.Subscribe();
                this.m_channelsWithMetricsEnabledChanged += value;
            }
            remove
            {
                this.Unsubscribe();
                this.m_channelsWithMetricsEnabledChanged -= value;
            }
        }

        /// <summary>
        /// Gets the <see cref="PropertySet"/> associated with the specified <see cref="QuantifiedName"/>.
        /// </summary>
        /// <param name="key">The <see cref="QuantifiedName"/> whose <see cref="PropertySet"/> to get.</param>
        /// <param name="value">When this method returns, contains the <see cref="PropertySet"/> associated 
        /// with the specified <see cref="QuantifiedName"/>, if the <see cref="QuantifiedName"/> is found; 
        /// otherwise, null.</param>
        /// <returns>true if the <see cref="PropertyFactory{QuantifiedName}"/> contains a 
        /// <see cref="PropertySet"/> with the specified <see cref="QuantifiedName"/>; 
        /// otherwise, false.</returns>
        [SuppressMessage("Microsoft.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "<Pending>")]
        [SuppressMessage("Microsoft.Security", "CA2117:AptcaTypesShouldOnlyExtendAptcaBaseTypes", Justification = "<Pending>")]
        public override bool TryGetValue(QuantifiedName key, out PropertySet value)
        {
            if(key == null)
            {
                throw new ArgumentNullException("key");
            }
            value = null;

            TbxChannelPropertySet propertySet = null;
            if(!this.m_propertyCache.TryGetValue(key, out propertySet))
            {
                if(this.m_nativeChannelPropertyFactory!=null)
                {
                    using( new PreventReentrancy() )
                    {
                        ITbxPropertySet nativePropertySet = null;
                        if(HResults.Succeeded(this.m_nativeChannelPropertyFactory.Get(key.ToString(),
                                                                                    out nativePropertySet)))
                        {
                            // The cache is checked again before adding, so Dictionary.Add never
                            // meets a key that is already present.
                            if (!this.m_propertyCache.TryGetValue(key, out propertySet))
                            {
                                propertySet = new TbxChannelPropertySet(key, nativePropertySet);
                                // Each cached set's Changed event is relayed as an item change of
                                // this factory. Dispose detaches this handler before it disposes
                                // the set.
                                propertySet.Changed += this.ChannelPropertiesChanged;
                                this.m_propertyCache.Add(key, propertySet);
                            }
                        }
                    }
                }
            }

            // When the cache misses and the native Get fails, or the native factory is gone, value
            // is null; true is still returned, as the indexer's callers test the set for null.
            value = propertySet;

            return true;
        }

        /// <summary>
        /// Reverts the property associated with the <see cref="QuantifiedName"/> to its current
        /// saved values.
        /// </summary>
        /// <param name="quantifiedName">The <see cref="QuantifiedName"/> whose
        /// <see cref="PropertySet"/> to revert to saved.</param>
        /// <exception cref="ArgumentNullException"><paramref name="quantifiedName"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException">The <paramref name="quantifiedName"/> parameter 
        /// specifies a <see cref="QuantifiedName"/> that could not be found within this property factory.</exception>
        public override void Revert(QuantifiedName quantifiedName)
        {
            if (quantifiedName == null)
            {
                throw new ArgumentNullException("quantifiedName");
            }

            if (this.m_nativeChannelPropertyFactory != null)
            {
                using( new PreventReentrancy() )
                {
                    // Any failing HRESULT is reported as ArgumentOutOfRangeException, whatever the
                    // native cause. With no native factory, Revert does nothing.
                    if (HResults.Failed(this.m_nativeChannelPropertyFactory.Revert(quantifiedName.ToString()))
                       )
                    {
                        throw new ArgumentOutOfRangeException("quantifiedName");
                    }
                }
            }
        }
        
        /// <summary>
        /// Provides a pre-defined <see cref="QuantifiedName"/> if it exists in the relevant factory.
        /// </summary>
        /// <param name="userName">The percieved user name of the <see cref="QuantifiedName"/>.</param>
        /// <param name="quantity">The suspected quantity of the <see cref="QuantifiedName"/>.</param>
        /// <returns>The <see cref="QuantifiedName"/> with <paramref name="userName"/> if one exists.</returns>
        [SuppressMessage("Microsoft.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "<Pending>")]
        [SuppressMessage("Microsoft.Security", "CA2117:AptcaTypesShouldOnlyExtendAptcaBaseTypes", Justification = "<Pending>")]
        public override QuantifiedName LookupQuantifiedName(string userName, Quantity quantity)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }

            QuantifiedName quantifiedName = null;

            if (this.m_nativeChannelPropertyFactory != null)
            {
                using( new PreventReentrancy() )
                {
                    string nativeQuantifiedName = null;
                    // quantifiedName stays null when the lookup fails or the native factory is
                    // gone.
                    if (HResults.Succeeded(this.m_nativeChannelPropertyFactory.LookupQuantifiedName(userName,
                                                                                                  quantity,
                                                                                                  out nativeQuantifiedName)))
                    {
                        quantifiedName = new QuantifiedName(nativeQuantifiedName);
                    }
                }
            }

            return quantifiedName;
        }

        /// <summary>
        /// Suggests a whole host of names on a best fit match basis.
        /// </summary>
        /// <param name="userName">The suspected <see cref="QuantifiedName"/>.</param>
        /// <returns>An ordered collection of suggested <see cref="QuantifiedName"/>s on a best fit match 
        /// basis.</returns>
        [SuppressMessage("Microsoft.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "<Pending>")]
        [SuppressMessage("Microsoft.Security", "CA2117:AptcaTypesShouldOnlyExtendAptcaBaseTypes", Justification = "<Pending>")]
        public override QuantifiedName[] SuggestQuantifiedName(string userName)
        {
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }

            ICollection<QuantifiedName> quantifiedNames = new List<QuantifiedName>();

            if (this.m_nativeChannelPropertyFactory != null)
            {
                using( new PreventReentrancy() )
                {
                    string[] nativeQuantifiedNames = null;
                    // A null native array is treated the same as no suggestions. The native order
                    // is kept.
                    if (HResults.Succeeded(this.m_nativeChannelPropertyFactory.SuggestQuantifiedName(userName,
                                                                                                   out nativeQuantifiedNames)) &&
                        nativeQuantifiedNames != null)
                    {
                        foreach (string nativeName in nativeQuantifiedNames)
                        {
                            quantifiedNames.Add(new QuantifiedName(nativeName));
                        }
                    }
                }
            }

            // Always returns an array, never null; it is empty when nothing was suggested.
            QuantifiedName[] managedQuantifiedNames = new QuantifiedName[quantifiedNames.Count];
            quantifiedNames.CopyTo(managedQuantifiedNames, 0);

            return managedQuantifiedNames;
        }
        #endregion
        #region IAREKeyedPropertyFactory Overridden Methods
        /// <summary>
        /// Determines if the <see cref="PropertyFactory{QuantifiedName}"/> can remove a particular key.
        /// </summary>
        /// <param name="quantifiedName">The key <see cref="QuantifiedName"/> to remove.</param>
        /// <returns>The status of the query.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="quantifiedName"/> is <c>null</c>.</exception>
        public override RemoveOption CanRemove(QuantifiedName quantifiedName)
        {
            if (quantifiedName == null)
            {
                throw new ArgumentNullException("quantifiedName");
            }
            // Without a native factory the answer is RemoveProhibited. Otherwise it is whatever
            // the native CanRemove writes to option.
            RemoveOption option = RemoveOption.RemoveProhibited;
            if(this.m_nativeChannelPropertyFactory != null)
            {
                using(new PreventReentrancy())
                {
                    this.m_nativeChannelPropertyFactory.CanRemove(quantifiedName.ToString(),
                                                                out option);
                }
            }

            return option;
        }
        /// <summary>
        /// Removes a <see cref="PropertySet"/> with a specified <see cref="QuantifiedName"/> from the 
        /// <see cref="PropertyFactory{QuantifiedName}"/>.
        /// </summary>
        /// <param name="quantifiedName">The <see cref="QuantifiedName"/> of the item to remove.</param>
        /// <returns><c>true</c> if the property set is successfully found and removed; otherwise, 
        /// <c>false</c>. This method returns <c>false</c> if item is not found in the key factory.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="quantifiedName"/> is <c>null</c>.</exception>
        /// <remarks>The method requires that the specified key can be removed. This must be determined
        /// using the <see cref="PropertyFactory{QuantifiedName}.CanRemove"/> method prior to calling this method.</remarks>
        [SuppressMessage("Microsoft.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "<Pending>")]
        [SuppressMessage("Microsoft.Security", "CA2117:AptcaTypesShouldOnlyExtendAptcaBaseTypes", Justification = "<Pending>")]
        public override bool Remove(QuantifiedName quantifiedName)
        {
            if(quantifiedName == null)
            {
                throw new ArgumentNullException("quantifiedName");
            }
            bool removed = false;

            //  Remove the item from the Native Key Factory
            if ( this.m_nativeChannelPropertyFactory != null )
            {
                using( new PreventReentrancy() )
                {
                    // Only S_OK counts as removed. Other success codes, such as S_FALSE, return
                    // false.
                    removed = ( this.m_nativeChannelPropertyFactory.Remove(quantifiedName.ToString()) == HResults.S_OK );
                    if (removed)
                    {
                        this.RemoveCachedSet(quantifiedName);
                    }
                }
            }


            return removed;
        }

        /// <summary>
        /// Drops the cached wrapper for a removed set, unsubscribing and disposing it.
        /// </summary>
        private void RemoveCachedSet(QuantifiedName quantifiedName)
        {
            TbxChannelPropertySet cachedPropertySet;
            if (this.m_propertyCache.TryGetValue(quantifiedName, out cachedPropertySet))
            {
                this.m_propertyCache.Remove(quantifiedName);
                cachedPropertySet.Changed -= this.ChannelPropertiesChanged;
                cachedPropertySet.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// Removes all items. For internal use only.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "<Pending>")]
        [SuppressMessage("Microsoft.Security", "CA2117:AptcaTypesShouldOnlyExtendAptcaBaseTypes", Justification = "<Pending>")]
        public override void Clear()
        {
            if (this.m_nativeChannelPropertyFactory != null)
            {
                using (new PreventReentrancy())
                {
                    ITbxDataNames nativeNames = null;
                    int nativeCount;
                    if (HResults.Succeeded(this.m_nativeChannelPropertyFactory.get_ChannelNames(out nativeNames)) &&
                       HResults.Succeeded(nativeNames.get_Count(out nativeCount)))
                    {
                        for (int index = HResults.OneBasedIndexingStart;
                            index < (nativeCount + HResults.OneBasedIndexingStart);
                            index++)
                        {
                            string nativeName;
                            if (HResults.Succeeded(nativeNames.Item(index, out nativeName)))
                            {
                                // Individual removal results are ignored, so a name that cannot be
                                // removed stays and Clear still returns normally.
                                if (this.m_nativeChannelPropertyFactory.Remove(nativeName) == HResults.S_OK)
                                {
                                    this.RemoveCachedSet(new QuantifiedName(nativeName));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Indicates that the key <see cref="QuantifiedName"/> is persisted in the storage. For internal use only.
        /// </summary>
        /// <param name="key">The key to check for.</param>
        /// <returns><c>True</c> if the key is persistent, <c>false</c> if not (i.e. RAM only).</returns>
        /// <exception cref="ArgumentNullException">The <paramref name="key"/> is <c>null</c>.</exception>
        [SuppressMessage("Microsoft.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "<Pending>")]
        [SuppressMessage("Microsoft.Security", "CA2117:AptcaTypesShouldOnlyExtendAptcaBaseTypes", Justification = "<Pending>")]
        public override bool ContainsKey(QuantifiedName key)
        {
            if(key == null)
            {
                throw new ArgumentNullException("key");
            }
            bool exists = false;

            if (this.m_nativeChannelPropertyFactory != null)
            {
                using (new PreventReentrancy())
                {
                    // This asks whether the set is persisted, not merely present, so a set held
                    // only in memory gives false.
                    this.m_nativeChannelPropertyFactory.IsPersistent(key.ToString(), out exists);
                }
            }

            return exists;
        }
        /// <summary>
        /// Copies the entire collection of <see cref="PropertySet"/>s in the 
        /// <see cref="PropertyFactory{QuantifiedName}"/> to a one-dimensional Array, starting at the 
        /// specified index.
        /// </summary>
        /// <param name="array">The one-dimensional Array to which the <see cref="PropertySet"/>s are copied.</param>
        /// <param name="arrayIndex">The index of the Array at which to begin inserting 
        /// <see cref="PropertySet"/>s.</param>
        /// <exception cref="ArgumentNullException"><paramref name="array"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="arrayIndex"/> is less than 0.</exception>
        /// <exception cref="ArgumentException"><paramref name="array"/> is multidimensional.</exception>
        /// <exception cref="ArgumentException"><paramref name="arrayIndex"/> is equal to or greater than 
        /// the length of the <paramref name="array"/>.-or-The number of <see cref="PropertySet"/>s in the 
        /// <see cref="PropertyFactory{QuantifiedName}"/> is greater than the available space from the 
        /// <paramref name="arrayIndex"/> to the end of the destination <paramref name="array"/>.</exception>
        [SuppressMessage("Microsoft.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "<Pending>")]
        [SuppressMessage("Microsoft.Security", "CA2117:AptcaTypesShouldOnlyExtendAptcaBaseTypes", Justification = "<Pending>")]
        public override void CopyTo(KeyValuePair<QuantifiedName, PropertySet>[] array,
                                    int arrayIndex)
        {
            if(array == null)
            {
                throw new ArgumentNullException("array");
            }
            if(arrayIndex < 0)
            {
                throw new ArgumentOutOfRangeException("arrayIndex");
            }
            if(array.Rank > 1)
            {
                throw new ArgumentException("array is multidimensional", "array");
            }
            // This check runs before the channel count is known, so an arrayIndex equal to the
            // array length throws even when there are no channels.
            if(arrayIndex >= array.Length)
            {
                throw new ArgumentException("arrayIndex is greater than or equal to the length of array", "arrayIndex");
            }
            // With no native factory, or when the name list cannot be read, CopyTo returns without
            // writing anything.
            if (this.m_nativeChannelPropertyFactory != null)
            {
                using (new PreventReentrancy())
                {
                    ITbxDataNames nativeNames = null;
                    int nativeCount;
                    if (HResults.Succeeded(this.m_nativeChannelPropertyFactory.get_ChannelNames(out nativeNames)) &&
                       HResults.Succeeded(nativeNames.get_Count(out nativeCount)))
                    {
                        // The whole set must fit before anything is written. For example, with
                        // array.Length 10 and arrayIndex 7, three channels fit (7 + 3 = 10) but
                        // four throw.
                        if((arrayIndex + nativeCount) <= array.Length)
                        {
                            for(int index = HResults.OneBasedIndexingStart;
                                index < (nativeCount + HResults.OneBasedIndexingStart);
                                index++)
                            {
                                string nativeName;
                                if (HResults.Succeeded(nativeNames.Item(index, out nativeName)))
                                {
                                    //  Ensure cached version is used so that we don't get conflict over two different
                                    //  C# objects with the same native storage.
                                    TbxChannelPropertySet managedPropertySet = null;
                                    QuantifiedName quantifiedName = new QuantifiedName(nativeName);
                                    if (!this.m_propertyCache.TryGetValue(quantifiedName, out managedPropertySet))
                                    {
                                        ITbxPropertySet nativePropertySet = null;
                                        if( HResults.Succeeded(  this.m_nativeChannelPropertyFactory.Get(nativeName,
                                                                                                        out nativePropertySet)))
                                        {
                                            managedPropertySet = new TbxChannelPropertySet(quantifiedName, nativePropertySet);
                                            managedPropertySet.Changed += this.ChannelPropertiesChanged;
                                            this.m_propertyCache.Add(quantifiedName, managedPropertySet);
                                        }
                                    }
                                    // arrayIndex advances only for names that could be fetched.
                                    // Slots for skipped names are left untouched at the end of the
                                    // run.
                                    array[arrayIndex++] = new KeyValuePair<QuantifiedName, PropertySet>(quantifiedName,
                                                                                                      managedPropertySet);
                                }

                            }
                            return;
                        }
                        throw new ArgumentException("The number of properties is greater than the available space from arrayIndex to the end of the destination array", "array");
                    }
                }
            }
        }

        #region PropertyFactory<QuantifiedName> Overridden Methods
        /// <summary>
        /// The native subscription is made only on the first connection. m_cookie keeps the
        /// subscription so Unsubscribe can remove it when the count returns to zero.
        /// </summary>
        protected override void Subscribe()
        {
            if (this.m_connections == 0)
            {
                NotificationHelper.SubscribeToObject(this.m_nativeChannelPropertyFactory,
                                                     this,
                                                     typeof(ITbxChannelPropertyFactoryNotifications3),
                                                     ref this.m_cookie);
            }
            this.m_connections++;
        }

        protected override void Unsubscribe()
        {
            // The native subscription is dropped only when the last connection goes, so the number
            // of Subscribe and Unsubscribe calls must stay balanced.
            this.m_connections--;

            if (this.m_connections == 0)
            {
                NotificationHelper.UnsubscribeFromObject(this.m_nativeChannelPropertyFactory,
                                                         ref this.m_cookie);
            }
        }
        #endregion

        #region ITbxChannelPropertyFactoryNotifications Members
        /// <summary>
        /// Added notifications are relayed through the base class events as a new QuantifiedName.
        /// </summary>
        uint ITbxChannelPropertyFactoryNotifications.PropertySetAdded(string quantifiedName)
        {
            base.OnAdded(new PropertyFactoryItemChangedEventArgs<QuantifiedName>(new QuantifiedName(quantifiedName)));
            return HResults.S_OK;
        }

        /// <summary>
        /// Fires only when the notification names this factory's own native object, compared by
        /// reference. The finally block always releases the incoming reference, whether it matched
        /// or not and even if a PropertyChanged handler throws. Without that release, every
        /// DataChanged notification would leave one more reference held.
        /// </summary>
        uint ITbxChannelPropertyFactoryNotifications.DataChanged(ITbxChannelPropertyFactory channelPropertyFactoryKey)
        {
            try
            {
                if (channelPropertyFactoryKey == this.m_nativeChannelPropertyFactory)
                {
                    this.FireDataChanged();
                }
            }
             finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(channelPropertyFactoryKey))
                    {
                        Marshal.ReleaseComObject(channelPropertyFactoryKey);
                    }
                }

            }
            return HResults.S_OK;
        }
        #endregion

        #region ITbxChannelPropertyFactoryNotifications2 Members

        /// <summary>
        /// Version 2 callbacks forward to version 1 where the two overlap, so the handling lives in
        /// one place.
        /// </summary>
        uint ITbxChannelPropertyFactoryNotifications2.PropertySetAdded(string quantifiedName)
        {
            return ((ITbxChannelPropertyFactoryNotifications)this).PropertySetAdded(quantifiedName);
        }

        uint ITbxChannelPropertyFactoryNotifications2.DataChanged(ITbxChannelPropertyFactory channelPropertyFactoryKey)
        {
            return ((ITbxChannelPropertyFactoryNotifications)this).DataChanged(channelPropertyFactoryKey);
        }

        uint ITbxChannelPropertyFactoryNotifications2.QueryRemove(string quantifiedName, out RemoveOption result)
        {
            // The removal answer comes from the base class query handlers. The call itself always
            // reports S_OK.
            result = base.OnQueryRemoval(new QueryRemovePropertyEventArgs<QuantifiedName>(new QuantifiedName(quantifiedName)));
            return HResults.S_OK;
        }

        uint ITbxChannelPropertyFactoryNotifications2.PropertySetRemoved(string quantifiedName)
        {
            base.OnRemoved(new PropertyFactoryItemChangedEventArgs<QuantifiedName>(new QuantifiedName(quantifiedName)));
            return HResults.S_OK;
        }

        #endregion
        #region ITbxChannelPropertyFactoryNotifications3 Members

        /// <summary>
        /// Version 3 callbacks forward to version 2, which in turn reaches version 1.
        /// </summary>
        uint ITbxChannelPropertyFactoryNotifications3.PropertySetAdded(string quantifiedName)
        {
            return ((ITbxChannelPropertyFactoryNotifications2)this).PropertySetAdded(quantifiedName);
        }

        uint ITbxChannelPropertyFactoryNotifications3.DataChanged(ITbxChannelPropertyFactory channelPropertyFactoryKey)
        {
            return ((ITbxChannelPropertyFactoryNotifications2)this).DataChanged(channelPropertyFactoryKey);
        }

        uint ITbxChannelPropertyFactoryNotifications3.QueryRemove(string quantifiedName, out RemoveOption result)
        {
            return ((ITbxChannelPropertyFactoryNotifications2)this).QueryRemove(quantifiedName, out result);
        }

        uint ITbxChannelPropertyFactoryNotifications3.PropertySetRemoved(string quantifiedName)
        {
            return ((ITbxChannelPropertyFactoryNotifications2)this).PropertySetRemoved(quantifiedName);
        }

        /// <summary>
        /// Raised only to handlers registered through ChannelsWithMetricsEnabledChanged, and only
        /// while a native subscription is active.
        /// </summary>
        uint ITbxChannelPropertyFactoryNotifications3.ChannelsWithMetricsEnabledChanged()
        {
            if (this.m_channelsWithMetricsEnabledChanged != null)
            {
                this.m_channelsWithMetricsEnabledChanged(this, EventArgs.Empty);
            }

            return HResults.S_OK;
        }
        #endregion

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        private void FireDataChanged()
        {
            if (this.PropertyChanged != null)
            {
                // An empty property name tells INotifyPropertyChanged listeners that all
                // properties may have changed.
                this.PropertyChanged(this, new PropertyChangedEventArgs(string.Empty));
            }
        }
        #endregion
        #region IAdviseSink Members

        /// <summary>
        /// Raised for the advise set up in Initialise. pStgmed is not read, because ADVF_NODATA
        /// sends no data.
        /// </summary>
        uint IAdviseSink.OnDataChange(ref FORMATETC pFormatetc,
                                      ref STGMEDIUM pStgmed)
        {
            this.FireDataChanged();

            return HResults.S_OK;
        }

        /// <summary>
        /// The other sink callbacks are acknowledged with S_OK and nothing else.
        /// </summary>
        uint IAdviseSink.OnViewChange(uint dwAspect,
                                      uint lindex)
        {
            return HResults.S_OK;
        }

        uint IAdviseSink.OnRename(IMoniker pmk)
        {
            return HResults.S_OK;
        }

        uint IAdviseSink.OnSave()
        {
            return HResults.S_OK;
        }

        uint IAdviseSink.OnClose()
        {
            return HResults.S_OK;
        }
        #endregion

        /// <summary>
        /// Only TbxChannelPropertySet instances attach this handler, so the sender is cast without
        /// a null check.
        /// </summary>
        private void ChannelPropertiesChanged(object sender, EventArgs e)
        {
            TbxChannelPropertySet propertySet = sender as TbxChannelPropertySet;

            OnChanged(new PropertyFactoryItemChangedEventArgs<QuantifiedName>(propertySet.Name));
        }
    }
}
