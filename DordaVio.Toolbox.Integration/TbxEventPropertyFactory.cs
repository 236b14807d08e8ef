using System;
using System.Collections.Generic;
using DordaVio.Toolbox.Integration.Native;
using DordaVio.DataAnalysis;
using System.ComponentModel;
using System.Collections;
using System.Runtime.InteropServices;
using DVASPECT = System.Runtime.InteropServices.ComTypes.DVASPECT;
using TYMED = System.Runtime.InteropServices.ComTypes.TYMED;
using ADVF = System.Runtime.InteropServices.ComTypes.ADVF;


namespace DordaVio.Toolbox.Integration
{
	/// <summary>
	/// Managed wrapper class for ITbxEventPropertyFactory object.
	/// </summary>
	internal sealed class TbxEventPropertyFactory : EventPropertyFactory, ITbxEventPropertyFactoryNotifications, IAdviseSink, INotifyPropertyChanged
	{
		private ITbxEventPropertyFactory m_nativeEventPropertyFactory;
		private int m_connections = 0;
		private int m_cookie = 0;
		private uint m_dataChangedCookie;
		private bool m_disposing = false;


		/// <summary>
		/// Wrappers cached by name. Each has Changed subscribed so its changes surface through
		/// OnChanged, and Dispose unsubscribes and disposes them.
		/// </summary>
		private Dictionary<string, TbxEventSetPropertySet> m_propertyCache = new Dictionary<string, TbxEventSetPropertySet>();


		/// <summary>
		/// Default Contructor
		/// </summary>
		internal TbxEventPropertyFactory()
		{
			// The COM class is resolved from the GuidAttribute on EventPropertyFactoryClass.
			Type comtype = Type.GetTypeFromCLSID(new Guid(((GuidAttribute)typeof(EventPropertyFactoryClass).GetCustomAttributes(typeof(GuidAttribute), false)[0]).Value));
			using (new PreventReentrancy())
			{
				object factory = Activator.CreateInstance(comtype);
				m_nativeEventPropertyFactory = (ITbxEventPropertyFactory)factory;
				// A Storage is built over the factory's IPersistStorage when it has one; the
				// Storage object is not kept.
				IPersistStorage p = factory as IPersistStorage;
				if (p != null)
				{
					// Set the property bag for the graph
					Storage property = new Storage(p);
				}
			}
			Initialise();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="nativeEventPropertyFactory">Native COM ITbxEventPropertyFactory object</param>
		internal TbxEventPropertyFactory(ITbxEventPropertyFactory nativeEventPropertyFactory)
		{
			m_nativeEventPropertyFactory = nativeEventPropertyFactory;
			Initialise();
		}

		/// <summary>
		/// Registers this object as an OLE advise sink, so OnDataChange raises PropertyChanged. The
		/// cookie is kept for OleDUnadvise in Dispose. Factories without IOleDataObject get no
		/// data-change advice.
		/// </summary>
		private void Initialise()
		{
			using (new PreventReentrancy())
			{
				// Subscribe this class to events on the toolbox property group folder
				IOleDataObject folderdataobject = null;
				folderdataobject = m_nativeEventPropertyFactory as IOleDataObject;
				if (folderdataobject != null)
				{
					FORMATETC cfetc;
					cfetc.cfFormat = 1;
					cfetc.ptd = System.IntPtr.Zero;
					cfetc.dwAspect = (UInt32)DVASPECT.DVASPECT_CONTENT;
					// lindex -1 selects all content. TYMED_NULL together with ADVF_NODATA asks for
					// notification only, with no data passed.
					cfetc.lindex = -1;
					cfetc.tymed = (UInt32)TYMED.TYMED_NULL;
					folderdataobject.OleDAdvise(ref cfetc, (UInt32)ADVF.ADVF_NODATA, this, ref m_dataChangedCookie);
				}
			}
		}

		/// <summary>
		/// Called when the object is recovering memory because of a call it the Dispose() method
		/// </summary>
		/// <param name="disposing">A value of false indicates that the call originated from the destructor.</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// Managed cleanup runs only when disposing. m_disposing is set while it runs.
				if (disposing && !m_disposing)
				{
					m_disposing = true;

					// Cache is being cleared
					foreach (TbxEventSetPropertySet propertyset in m_propertyCache.Values)
					{
						propertyset.Changed -= new EventHandler(Changed);
						propertyset.Dispose();
					}
					m_disposing = false;
				}


				// Unadvise and COM release run on both the dispose and finalizer paths.
				if (!m_disposing)
				{
					m_disposing = true;
					using (new PreventReentrancy())
					{
						IOleDataObject folderdataobject = null;
						folderdataobject = m_nativeEventPropertyFactory as IOleDataObject;
						if (folderdataobject != null)
						{
							folderdataobject.OleDUnadvise(m_dataChangedCookie);
						}
						if (m_nativeEventPropertyFactory != null)
						{
							if (Marshal.IsComObject(m_nativeEventPropertyFactory))
								Marshal.ReleaseComObject(m_nativeEventPropertyFactory);
							m_nativeEventPropertyFactory = null;
						}
					}

					m_disposing = false;
				}
			}
			finally 
			{
				// The base class is disposed even if unadvise or release throws.
				base.Dispose(disposing);
			}
		}


		/// <summary>
		/// The destructor for TbxEventProperties that will be called when the object is Finalized
		/// </summary>
		~TbxEventPropertyFactory()
		{
			Dispose(false);
		}

		#region IEventPropertyFactory Members

		internal ITbxEventPropertyFactory NativeEventPropertyFactory
		{
			get
			{
				return m_nativeEventPropertyFactory;
			}
		}


		/// <summary>
		/// The names of the event properties
		/// </summary>
		public override System.Collections.Generic.ICollection<string> Keys
		{
			get 
			{
				List<string> names = new List<string>();

				// The names collection is one-based. Names whose Item call fails are skipped, and
				// the list is empty once the factory is released.
				if (m_nativeEventPropertyFactory != null)
				{
					using (new PreventReentrancy())
					{
						ITbxDataNames ptbxdatanames = null;
						int count;
						if (m_nativeEventPropertyFactory.get_EventNames(out ptbxdatanames) == 0 &&
							ptbxdatanames.get_Count(out count) == 0)
						{
							for (int i = 1 ; i <= count ; i++)
							{
								string item;
								if (ptbxdatanames.Item(i, out item) == 0)
								{
									names.Add(item);
								}
							}
						}
					}
				}
				
				return names;
			}	
		}

		/// <summary>
		/// The number of elements contained in the PropertyFactory
		/// </summary>
		public override int Count
		{
			get 
			{
				// Stays 0 when the factory is released or get_EventNames fails.
				int nCount = 0;

				if (m_nativeEventPropertyFactory != null)
				{
					using (new PreventReentrancy())
					{
						ITbxDataNames ptbxdatanames = null;
						if (HResults.Succeeded(m_nativeEventPropertyFactory.get_EventNames(out ptbxdatanames)))
							HResults.Failed(ptbxdatanames.get_Count(out nCount));
					}
				}

				return nCount;
			}
		}

		/// <summary>
		/// An ICollection containing the values of all PropertySets.
		/// </summary>	
		public override ICollection<PropertySet> Values
		{
			get 
			{
                List<PropertySet> propertySets = new List<PropertySet>();

				if (m_nativeEventPropertyFactory != null)
				{
					using (new PreventReentrancy())
					{
						ITbxDataNames ptbxdatanames = null;
						int count;
                        PropertySet value = null;

					    // Try to get the data names, and the count. These will only fail if there are no property sets.
                        if (HResults.Succeeded(m_nativeEventPropertyFactory.get_EventNames(out ptbxdatanames)) &&
                            HResults.Succeeded(ptbxdatanames.get_Count(out count)))
						{
	                        // Loop through all properties, getting the propertyset and adding to the list
						    for (int i = 1 ; i <= count ; i++)
						    {
							    string item;
							    if (HResults.Succeeded(ptbxdatanames.Item(i, out item)))
							    {
								    // Values goes through TryGetValue, so entries are the cached
								    // wrappers. A name that cannot be fetched adds a null entry.
								    TryGetValue(item, out value);
    								
								    propertySets.Add(value);
							    }
						    }
						}
					}
				}
                
                return propertySets;
			}	
		}

		/// <summary>
		/// The parent PropertyFactory that this child belongs to.
		/// </summary>		
		public override PropertyFactory<string> Parent
		{
			get
			{
				ITbxEventPropertyFactory parentFactory = null;
				if (m_nativeEventPropertyFactory != null)
				{
					using (new PreventReentrancy())
					{
						m_nativeEventPropertyFactory.get_LinkedFactory(out parentFactory);
					}
				}

				// A new wrapper is created on every call, and each one advises separately. A null
				// linked factory gives a wrapper with no native factory.
				return new TbxEventPropertyFactory(parentFactory);
			}
		
		}

		/// <summary>
		/// Determines whether the object contains an element with the specified key.
		/// </summary>
		/// <param name="key">The key to locate in the Object.</param>
		/// <param name="value">When this method returns, contains the value associated with the specified key, if the key is found; otherwise, a null contains the Object. This parameter is passed uninitialized.</param>
		/// <returns>True if the Object contains an element with the specified key; otherwise,false</returns>
		public override bool TryGetValue(string key, out PropertySet value)
		{
			if (key == null)
				throw new ArgumentNullException("key");

            value = null;

			// First see if the property set is in our local store.
			TbxEventSetPropertySet propertyset = null;
			// The cache is checked first, and the native Get runs only for unknown names. Failed
			// lookups are not cached, so they are retried on the next call.
			if (!m_propertyCache.TryGetValue(key, out propertyset))
			{
				if (m_nativeEventPropertyFactory != null)
				{
					using (new PreventReentrancy())
					{
						ITbxPropertySet ptbxpropertyset = null;
						if (HResults.Succeeded(m_nativeEventPropertyFactory.Get(key, out ptbxpropertyset)))
						{
							propertyset = new TbxEventSetPropertySet(key, ptbxpropertyset);
							propertyset.Changed += new EventHandler(Changed);
							m_propertyCache.Add(key, propertyset);
						}
					}
				}
			}
            value = propertyset;
		    return true;
		}

		/// <summary>
		/// Reverts the specified event set to the settings they were when the experiment was saved.
		/// </summary>
		/// <param name="keyName">The name of the event property set.</param>
		public override void Revert(string keyName)
      {
			if (keyName == null)
				throw new ArgumentNullException("keyName");

			if (m_nativeEventPropertyFactory != null)
			{
				using (new PreventReentrancy())
				{
					if (HResults.Failed(m_nativeEventPropertyFactory.Revert(keyName.ToString())))
						throw new ArgumentOutOfRangeException("keyName");
				}
			}
		}

		/// <summary>
		/// Can the event set be removed?
		/// </summary>
		/// <param name="keyName">The key of the event property set</param>
		/// <returns>A RemoveOption which is Allow if the event set can be removed, Protected if it can not be removed, or Hidden if the event set should not be shown. </returns>
		public override RemoveOption CanRemove(string keyName)
		{
			if (keyName == null)
				throw new ArgumentNullException("keyName");

			// Protected is the answer when the factory has been released.
			RemoveOption result = RemoveOption.Protected;
			if (m_nativeEventPropertyFactory != null)
			{
				using (new PreventReentrancy())
				{
					m_nativeEventPropertyFactory.CanRemove(keyName.ToString(), out result);
				}
			}

			return result;
		}

		/// <summary>
		/// Remove an EventPropertyFactory with the specified key from the EventPropertyGroupFactory.
		/// </summary>
		/// <param name="keyName">The key of the event property set.</param>
		/// <returns>true if the event set is successfully removed otherwise false.</returns>	
		public override bool Remove(string keyName)
		{
			if (keyName == null)
				throw new ArgumentNullException("keyName");

			bool result = false;

			if (m_nativeEventPropertyFactory != null)
			{
				using (new PreventReentrancy())
				{
					// Only S_OK (0) counts as removed; any other code gives false.
					result = (m_nativeEventPropertyFactory.Remove(keyName.ToString()) == 0);
					if (result)
						RemoveCachedSet(keyName);
				}
			}

			return result;
		}

        /// <summary>
        /// Remove all event sets that belong to the property group
        /// </summary>
        public override void Clear()
        {
            if (m_nativeEventPropertyFactory != null)
            {
                using (new PreventReentrancy())
                {
                    ITbxDataNames ptbxdatanames = null;
                    int count;
                    // Try to get the data names, and the count. These will only fail if there are no property sets.
                    if (HResults.Succeeded(m_nativeEventPropertyFactory.get_EventNames(out ptbxdatanames)) &&
                        HResults.Succeeded(ptbxdatanames.get_Count(out count)))
                    {
                        // Loop through all properties
                        for (int i = 1; i <= count; i++)
                        {
                            string item;
                            if (HResults.Succeeded(ptbxdatanames.Item(i, out item)))
                            {
                                if (HResults.Succeeded(m_nativeEventPropertyFactory.Remove(item)))
                                    RemoveCachedSet(item);
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Determines whether the Object contains an element with the specified key.
		/// </summary>
		/// <param name="key">The key to locate in the Object.</param>
		/// <returns>True if the Object contains an element with the specified key; otherwise,false</returns>
		public override bool ContainsKey(string key)
		{
			if (key == null)
				throw new ArgumentNullException("key");

			bool result = false;
			if (m_nativeEventPropertyFactory != null)
			{
				using (new PreventReentrancy())
				{
					// Presence is decided by IsPersistent, so a key counts only when the native
					// factory reports it persistent. Returns false after release.
					m_nativeEventPropertyFactory.IsPersistent(key.ToString(), out result);
				}
			}
			return result;
		}


		/// <summary>
		/// Copies all of the event property sets, with their names, contained in the PropertyFactory to an array, starting at a particular array index.
		/// </summary>
		/// <param name="array">The array the property sets are added to.</param>
		/// <param name="arrayIndex">The index of the array to start adding the property sets.</param>
		public override void CopyTo(KeyValuePair<string, PropertySet>[] array, int arrayIndex)
		{
			if (array == null)
				throw new ArgumentNullException("array");
			else if (arrayIndex < 0)
				throw new ArgumentOutOfRangeException("arrayIndex");
			else if (array.Rank != 1)
				throw new ArgumentException("array is multidimensional", "array");
			else if (arrayIndex >= array.Length)
				throw new ArgumentException("arrayIndex is greater than or equal to the length of array", "arrayIndex");

			if (m_nativeEventPropertyFactory != null)
			{
				using (new PreventReentrancy())
				{
					ITbxDataNames ptbxdatanames = null;
					int count;
				    // Try to get the data names, and the count. These will only fail if there are no property sets.
				    if (HResults.Succeeded(m_nativeEventPropertyFactory.get_EventNames(out ptbxdatanames)) &&
					    HResults.Succeeded(ptbxdatanames.get_Count(out count)))
					{
						// The whole set must fit; for example, 3 sets at index 2 need a length of
						// at least 5. Names are one-based, so slot i lands at arrayIndex + i - 1.
						if ((arrayIndex + count) <= array.Length)
						{
							for (int i = 1 ; i <= count ; i++)
							{
								string item;
						        if (HResults.Succeeded(ptbxdatanames.Item(i, out item)))
								{
 									// First see if the property set is in our local store.
									TbxEventSetPropertySet propertyset = null;
									if (!m_propertyCache.TryGetValue(item, out propertyset))
									{
										ITbxPropertySet ptbxpropertyset = null;
										if (HResults.Succeeded(m_nativeEventPropertyFactory.Get(item, out ptbxpropertyset)))
										{
											propertyset = new TbxEventSetPropertySet(item, ptbxpropertyset);
											propertyset.Changed += new EventHandler(Changed);
											m_propertyCache.Add(item, propertyset);
										}
									}

									array[arrayIndex + i - 1] = new KeyValuePair<string, PropertySet>(item, propertyset);
								}
							}
							return;
						}
						else
						{
							throw new ArgumentException("The number of properties is greater than the available space from arrayIndex to the end of the destination array", "array");
						}
					}
				}
			}
		}
		#endregion

		#region ITbxEventPropertyFactoryNotifications Members

		/// <summary>
		/// Notification handlers return 0 (S_OK) to the native caller.
		/// </summary>
		uint ITbxEventPropertyFactoryNotifications.PropertySetAdded(string keyName)
		{
			OnAdded(new PropertyFactoryItemChangedEventArgs<string>(keyName));
			return 0;
		}

		uint ITbxEventPropertyFactoryNotifications.PropertySetRemoved(string keyName)
		{
			OnRemoved(new PropertyFactoryItemChangedEventArgs<string>(keyName));
			return 0;
		}

		uint ITbxEventPropertyFactoryNotifications.DataChanged(ITbxEventPropertyFactory eventPropertyFactoryKey)
		{
			try
			{
				// Only changes to this wrapper's own factory raise PropertyChanged. The passed
				// reference is released in finally whether or not it matches.
				if (eventPropertyFactoryKey == m_nativeEventPropertyFactory)
				{
					FireDataChanged();
				}
			}
			finally
			{
				using(new PreventReentrancy())
				{
					if (Marshal.IsComObject(eventPropertyFactoryKey))
						Marshal.ReleaseComObject(eventPropertyFactoryKey);
				}
			}
			return 0;
		}

		uint ITbxEventPropertyFactoryNotifications.QueryRemove(string keyName, out RemoveOption result)
		{
			result = OnQueryRemoval(new QueryRemovePropertyEventArgs<string>(keyName));
			return 0;
		}


		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		
		private void FireDataChanged()
		{
			if (PropertyChanged != null)
			{
				// An empty property name tells listeners that all properties may have changed.
				PropertyChanged(this, new PropertyChangedEventArgs(String.Empty));
			}
		}

		#endregion
		#region IAdviseSink Members

		uint IAdviseSink.OnDataChange(ref  FORMATETC pFormatetc,ref   STGMEDIUM pStgmed)
		{
			FireDataChanged();
			return 0;
		}

		uint IAdviseSink.OnViewChange(uint dwAspect, uint lindex)
		{
			return 0;
		}

		uint IAdviseSink.OnRename(System.Runtime.InteropServices.ComTypes.IMoniker pmk)
		{
			return 0;
		}

		uint IAdviseSink.OnSave()
		{
			return 0;
		}

		uint IAdviseSink.OnClose()
		{
			return 0;
		}
		#endregion

		/// <summary>
		/// Reference-counted: the native connection is made on the first Subscribe and dropped when
		/// the count returns to 0. The cookie is kept for unsubscribing.
		/// </summary>
		protected override void Subscribe()
		{
			if (m_connections == 0)
			{
				NotificationHelper.SubscribeToObject(m_nativeEventPropertyFactory, this, typeof(ITbxEventPropertyFactoryNotifications), ref m_cookie);
			}
			++m_connections;
		}

		protected override void Unsubscribe()
		{
			--m_connections;
			if (m_connections == 0)
			{
				// Unsubscribe this class from events on the toolbox property group factory
				NotificationHelper.UnsubscribeFromObject(m_nativeEventPropertyFactory, ref m_cookie);
			}
		}

        /// <summary>
        /// Drops the cached wrapper for a removed set, unsubscribing and disposing it.
        /// </summary>
        private void RemoveCachedSet(string key)
        {
            TbxEventSetPropertySet propertyset = null;
            if (m_propertyCache.TryGetValue(key, out propertyset))
            {
                m_propertyCache.Remove(key);
                propertyset.Changed -= new EventHandler(Changed);
                propertyset.Dispose();
            }
        }

        /// <summary>
        /// Called when the property of a TbxEventProperty object is changed.
        /// </summary>
		private void Changed(object sender, EventArgs e)
        {
            TbxEventSetPropertySet propertyset = sender as TbxEventSetPropertySet;
            // Changed is only attached to TbxEventSetPropertySet instances, so the sender's Name
            // is used as the key.
            OnChanged(new PropertyFactoryItemChangedEventArgs<string>(propertyset.Name));
        }
	}
}
