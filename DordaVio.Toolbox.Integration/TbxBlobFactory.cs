/*
 * Wraps a native blob factory behind the managed IDataFactory interface, exposing blob names,
 * blobs, icons and availability, and passing add, modify and remove requests to the native
 * factory. Names and blob wrappers are cached on first request. The native side can report blobs
 * added or removed, and either report drops both caches. A single blob leaves the cache when it
 * reports it has no more clients. Native notifications reach the explicit
 * ITbxDataFactoryNotifications methods only while a handler is attached to one of the public
 * events, because every add and remove accessor shares one subscription count. Each native call
 * runs inside a PreventReentrancy scope.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.ComponentModel;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
	internal class TbxBlobFactory : ITbxDataFactoryNotifications, IDataFactory<string, Blob, byte[]>, INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// Native factory, set to null on disposal. After that, AddNew, Modify, Remove, GetIcon,
		/// GetData and GetAvailability return false, null or NotPermitted without calling out.
		/// </summary>
		private	ITbxBlobFactory m_nativeBlobs;

		#region Construction
	
		internal TbxBlobFactory(ITbxBlobFactory nativeBlobs, Func<DataSelection> getDataSelection)
		{
			m_nativeBlobs = nativeBlobs;
			m_getDataSelection = getDataSelection;
		}

		#endregion

		#region Destruction

		// Public implementation of Dispose pattern callable by consumers.
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		// Finalizer also making use of the Dispose Pattern
		~TbxBlobFactory()
		{
			Dispose(false);
		}

		// Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the 
        // runtime from inside the finalizer and you should not reference 
        // other objects. Only unmanaged resources can be disposed.
		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
				// Terminating is raised before the caches are dropped, so handlers run while names
				// and cached blobs are still in place.
				OnTerminating(EventArgs.Empty);
				// remove all pointers to stuff
				m_cachedNames = null;
				// Disposes every cached blob wrapper, not only the dictionary entries.
				ClearBlobCache();
			}

			//always release unmanaged resources
			if(m_nativeBlobs != null)
			{
				m_nativeBlobs = null;
			}
		}
		#endregion
		#region IDataFactory<string, Blob, byte[]> Members

		/// <summary>
		/// Each wrapper is unhooked before it is disposed, so a NoMoreClients raised during
		/// disposal cannot reach blob_NoMoreClients. That handler removes entries from m_blobCache
		/// while this loop is enumerating it. The dictionary is emptied only after the loop.
		/// </summary>
		private void ClearBlobCache()
		{
			foreach(TbxBlob blob in m_blobCache.Values)
			{
				blob.NoMoreClients -= new System.EventHandler(this.blob_NoMoreClients);
				blob.Dispose();
			}
			m_blobCache.Clear();
		}

		/// <summary>
		/// Returns true for any success HRESULT from the native add, and false once disposed.
		/// </summary>
		public bool AddNew(string name, string guid)
		{
			bool success = false;
			if(m_nativeBlobs != null)
			{
				using (new PreventReentrancy())
				{
					success = HResults.Succeeded(m_nativeBlobs.AddNew(name, guid));
				}
			}
			return success;
		}

		public Icon GetIcon(string name)
		{
			Icon icon = null;
			if(m_nativeBlobs != null)
			{
				using (new PreventReentrancy())
				{
					IPicture picture = null;
					IntPtr ptr;
					// Because && short-circuits, get_Handle is reached only when the native
					// GetIcon succeeded. Either failure leaves icon null.
					if(HResults.Succeeded(m_nativeBlobs.GetIcon(name, out picture)) && HResults.Succeeded(picture.get_Handle(out ptr)))
					{
						// Clone gives the caller an Icon independent of the handle, which stays
						// with the native picture.
						icon = (Icon)Icon.FromHandle(ptr).Clone();
					}
				}
			}
			return icon;
		}

		public bool Modify(string name, byte[] data)
		{
			bool success = false;
			if(m_nativeBlobs != null)
			{
				using (new PreventReentrancy())
				{
					// Unlike AddNew, only an exact S_OK counts as success here, so any other
					// success code returns false.
					success = m_nativeBlobs.Modify(name, ref data) == HResults.S_OK;
				}
			}
			return success;
		}

		public bool Remove(string name)
		{
			bool success = false;
			if(m_nativeBlobs != null)
			{
				using (new PreventReentrancy())
				{
					// Success also needs exactly S_OK, as in Modify.
					success = m_nativeBlobs.Remove(name) == HResults.S_OK;
				}
			}
			return success;
		}
			
		#endregion
		#region ITbxDataFactoryNotifications Members

		/// <summary>
		/// Raises PropertyChanged only when the notice comes from this factory's own native object.
		/// The sender is released in finally even if a handler throws, and S_OK is returned in
		/// every case.
		/// </summary>
		uint ITbxDataFactoryNotifications.DataChanged(object sender)
		{
			try
			{
				if(sender == m_nativeBlobs)
				{
					FireDataChanged();
				}
			}
			finally
			{
				using (new PreventReentrancy())
				{
					if(Marshal.IsComObject(sender))
						Marshal.ReleaseComObject(sender);
				}
			}
			return HResults.S_OK;
		}


		uint ITbxDataFactoryNotifications.NewObjectsAvailable(object sender, FactoryType type, ref string[] names)
		{
			try
			{
				// Only blob-type notices from the own native factory count. Both caches are
				// dropped so the next Keys or GetData call queries the native side again, and then
				// Added carries the new names.
				if(sender == m_nativeBlobs && type == FactoryType.ftBlob)
				{
					if(m_cachedNames != null)
						m_cachedNames = null;
					ClearBlobCache();
					this.OnBlobsAdded(new NamesChangedEventArgs<string>(names));
				}
			}
			finally
			{
				using (new PreventReentrancy())
				{
					if(Marshal.IsComObject(sender))
						Marshal.ReleaseComObject(sender);
				}
			}
			return HResults.S_OK;
		}

		uint ITbxDataFactoryNotifications.ObjectsRemoved(object sender, FactoryType type, ref string[] names)
		{
			try
			{
				// Same invalidation as for added blobs, before Removed is raised with the removed
				// names.
				if(sender == m_nativeBlobs && type == FactoryType.ftBlob)
				{
					if(m_cachedNames != null)
						m_cachedNames = null;
					ClearBlobCache();
					this.OnBlobsRemoved(new NamesChangedEventArgs<string>(names));					
				}
			}
			finally
			{
				using (new PreventReentrancy())
				{
					if(Marshal.IsComObject(sender))
						Marshal.ReleaseComObject(sender);
				}
			}
			return HResults.S_OK;
		}

		uint ITbxDataFactoryNotifications.IconChanged(object sender, FactoryType type, ref string[] names)
		{
			try
			{
				// Unlike the added and removed notices, no factory type check is made here.
				if(sender == m_nativeBlobs)
				{
					this.OnIconsChanged(new NamesChangedEventArgs<string>(names));
				}
			}
			finally
			{
				using (new PreventReentrancy())
				{
					if(Marshal.IsComObject(sender))
						Marshal.ReleaseComObject(sender);
				}
			}
			return HResults.S_OK;
		}

		#endregion
		#region IRchBlobFactory<byte[]> Members

		public bool Contains(string key)
		{
			bool contains = false;
			// Linear, case-sensitive ordinal search over Keys. A slot left null by a failed name
			// fetch matches only a null key.
			foreach(string name in this.Keys)
			{
				if(key == name)
				{
					contains = true;
					break;
				}
			}
			return contains;
		}

		/// <summary>
		/// Supplies the DataSelection on every read. The same delegate is handed to each TbxBlob
		/// created in GetData.
		/// </summary>
		private	Func<DataSelection>	m_getDataSelection;

		public DataSelection DataSelection
		{
			get
			{
				return m_getDataSelection();
			}
			set
			{
				// The selection comes only from the delegate given at construction, so assigning
				// it always throws.
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Blob wrappers, keyed by the key they were requested with. Entries leave through
		/// blob_NoMoreClients, ClearBlobCache or disposal.
		/// </summary>
		private Dictionary<string, TbxBlob> m_blobCache = new Dictionary<string, TbxBlob>();

		/// <summary>
		/// Returns the cached wrapper when present. Otherwise it fetches the native blob, wraps it,
		/// hooks its NoMoreClients and caches it. Returns null when the native lookup fails or the
		/// factory is disposed.
		/// </summary>
		public Blob GetData(string key)
		{
			TbxBlob blob = null;
			if(m_blobCache.ContainsKey(key))
			{
				blob = m_blobCache[key];
			}
			else if(m_nativeBlobs != null)
			{
				ITbxBlob nativeBlob = null;
				using (new PreventReentrancy())
				{
					if(HResults.Succeeded(m_nativeBlobs.GetBlob(key, out nativeBlob)))
					{
						m_getDataSelection();
						blob = new TbxBlob(nativeBlob, m_getDataSelection);
						blob.NoMoreClients += new EventHandler(blob_NoMoreClients);	// have to keep track of blobs and then remove them at the right time.
						m_blobCache.Add(key, blob);
					}
				}
			}
			return blob;
		}

		/// <summary>
		/// Drops a blob once its last client is gone. The removal uses blob.Name, so it finds the
		/// entry only when that name equals the key GetData cached it under.
		/// </summary>
		private void blob_NoMoreClients(object sender, EventArgs e)
		{
			// got to tell the blob factory it's no longer needed
			TbxBlob blob = (TbxBlob) sender;
			blob.NoMoreClients -= new EventHandler(blob_NoMoreClients);
			m_blobCache.Remove(blob.Name);
			blob.Dispose();
		}

		/// <summary>
		/// Valid whenever the key is among the current names, otherwise NotAvailable. No native
		/// state is read.
		/// </summary>
		public DataState GetState(string key)
		{
			DataState state = DataState.NotAvailable;
			if(Contains(key))
			{
				state = DataState.Valid;
			}
			return state;
		}

		/// <summary>
		/// Reads availability straight from the native blob, bypassing m_blobCache. Stays
		/// NotPermitted when the lookup fails or the blob does not implement ITbxData2.
		/// </summary>
		public DataAvailability GetAvailability(string key)
		{
			DataAvailability state = DataAvailability.NotPermitted;
			if(m_nativeBlobs != null)
			{
				using (new PreventReentrancy())
				{
					ITbxBlob nativeBlob = null;
					ITbxData2 data;
					if(HResults.Succeeded(m_nativeBlobs.GetBlob(key, out nativeBlob)) && (data = nativeBlob as ITbxData2) != null)
					{
						data.get_AvailabilityState(out state);
					}
				}
			}
			return state;
		}

		/// <summary>
		/// Null until first read, and null again after any blob-added or blob-removed notice or
		/// disposal.
		/// </summary>
		private ReadOnlyCollection<string>	m_cachedNames = null;

		public ReadOnlyCollection<string> Keys
		{
			get
			{
				if(m_cachedNames == null && m_nativeBlobs != null)
				{
					using (new PreventReentrancy())
					{
						ITbxDataNames names = null;
						if(HResults.Succeeded(m_nativeBlobs.get_Names(out names)))
						{
							int count = 0;
							names.get_Count(out count);
							string[] arrayNames = new string[count];
							// The native name list is indexed from 1. With count 3, Item(1) to
							// Item(3) fill arrayNames[0] to arrayNames[2], and a failed Item
							// leaves its slot null.
							for(int i=1; i<=count; i++)
							{
								string strName;
								if(HResults.Succeeded(names.Item(i, out strName)))
								{
									arrayNames[i-1] = strName;
								}
							}
							m_cachedNames = new ReadOnlyCollection<string>(arrayNames);
						}
					}
				}
				// Null when disposed or when get_Names fails. A failure is not cached, so the next
				// read tries again.
				return m_cachedNames;
			}
		}

		#endregion

		#region INotifyDataChanged<string, Blob, byte[]> Members

		private EventHandler<NamesChangedEventArgs<string>> m_iconsChanged;
		private EventHandler<NamesChangedEventArgs<string>> m_blobsAdded;
		private EventHandler<NamesChangedEventArgs<string>> m_blobsRemoved;
		private EventHandler<NamesChangedEventArgs<string>> m_statusChanged;
		private EventHandler m_terminating;
		/// <summary>
		/// Add calls minus remove calls across all six events. The native sink is attached when the
		/// count goes from 0 to 1 and detached when it returns to 0, and m_cookie identifies that
		/// connection.
		/// </summary>
		private int m_connections = 0;
		private int m_cookie;

		public event EventHandler<NamesChangedEventArgs<string>> IconsChanged
		{
			add
			{
				Subscribe();
				m_iconsChanged += value;
			}
			remove
			{
				Unsubscribe();
				m_iconsChanged -= value;
			}
		}

		public event EventHandler<NamesChangedEventArgs<string>> Added
		{
			add
			{
				Subscribe();
				m_blobsAdded += value;
			}
			remove
			{
				Unsubscribe();
				m_blobsAdded -= value;
			}
		}

		public event EventHandler<NamesChangedEventArgs<string>> Removed
		{
			add
			{
				Subscribe();
				m_blobsRemoved += value;
			}
			remove
			{
				Unsubscribe();
				m_blobsRemoved -= value;
			}
		}

		public event EventHandler<NamesChangedEventArgs<string>> StatusChanged
		{
			add
			{
				Subscribe();
				m_statusChanged += value;
			}
			remove
			{
				Unsubscribe();
				m_statusChanged -= value;
			}
		}

		public event EventHandler Terminating
		{
			add
			{
				Subscribe();
				m_terminating += value;
			}
			remove
			{
				Unsubscribe();
				m_terminating -= value;
			}
		}

		/// <summary>
		/// Counts even when the factory is disposed, which keeps the count in step with
		/// Unsubscribe.
		/// </summary>
		protected void Subscribe()
		{
			if(m_connections == 0 && m_nativeBlobs != null)
				NotificationHelper.SubscribeToObject(m_nativeBlobs, this, typeof(ITbxDataFactoryNotifications), ref m_cookie);
			m_connections++;
		}

		protected void Unsubscribe()
		{
			// The decrement comes before the zero check, so detaching happens on the remove that
			// brings the count back to zero.
			m_connections--;
			if(m_connections == 0 && m_nativeBlobs != null)
				NotificationHelper.UnsubscribeFromObject(m_nativeBlobs, ref m_cookie);
		}

		protected void OnIconsChanged(NamesChangedEventArgs<string> e)
		{
			if(m_iconsChanged != null)
				m_iconsChanged(this, e);
		}

		protected void OnBlobsAdded(NamesChangedEventArgs<string> e)
		{
			if(m_blobsAdded != null)
				m_blobsAdded(this, e);
		}

		protected void OnBlobsRemoved(NamesChangedEventArgs<string> e)
		{
			if(m_blobsRemoved != null)
				m_blobsRemoved(this, e);
		}

		protected void OnStatusChanged(NamesChangedEventArgs<string> e)
		{
			if(m_statusChanged != null)
				m_statusChanged(this, e);
		}

		protected void OnTerminating(EventArgs e)
		{
			if(m_terminating != null)
				m_terminating(this, e);
		}

		#endregion

		#region INotifyPropertyChanged Members

		private PropertyChangedEventHandler m_propertyChanged;

		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				Subscribe();
				m_propertyChanged += value;
			}
			remove
			{
				Unsubscribe();
				m_propertyChanged -= value;
			}
		}

		/// <summary>
		/// Raised with null event args, so handlers receive no property name.
		/// </summary>
		protected void FireDataChanged()
		{
			if(m_propertyChanged != null)
				m_propertyChanged(this, null);
		}
		#endregion
	}
}
