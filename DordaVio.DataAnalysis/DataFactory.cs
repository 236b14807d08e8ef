using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections.ObjectModel;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// Represents a collection of data, each of which has a key. Keys
	/// must be unique. Data types must be objects or disposable objects and must
	/// implement <see cref="IData{TKey, TData}"/>
	/// </summary>
	/// <typeparam name="TKey">The key with which the data is accessible with. 
	/// Must be unique for each object added to the factory</typeparam>
	/// <typeparam name="TValue">The type of the data to be stored</typeparam>
	/// <typeparam name="TData">The type of data supplied by the data objects</typeparam>
	public abstract class DataFactory<TKey, TValue, TData> : IDataFactory<TKey, TValue, TData>
		where TValue : IData<TKey, TData>
		where TKey : IComparable<TKey>, IEquatable<TKey>
	{
		#region Auxillary Types
		/// <summary>
		/// An immutable KeyValuePair data structure containing items of the
		/// specified types.
		/// </summary>
		public struct KeyValuePair
		{
			/// <summary>
			/// The key of the data-object for the factory
			/// </summary>
			private readonly TKey m_key;
			/// <summary>
			/// The data-object for the factory
			/// </summary>
			private readonly TValue m_value;

			/// <summary>
			/// Create a data factory KeyValuePair
			/// </summary>
			/// <param name="key"></param>
			/// <param name="value"></param>
			public KeyValuePair(TKey key, TValue value)
			{
				// For a value-type TKey or TValue this comparison is always false, so only
				// reference or nullable types can be rejected here.
				if (key == null)
				{
					throw new ArgumentNullException("key");
				}
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				this.m_key = key;
				this.m_value = value;
			}
			/// <summary>
			/// Gets the key which uniquely identifies the item in the data factory
			/// </summary>
			public TKey Key
			{
				get {return m_key;}
			}
			/// <summary>
			/// Gets the value stored in the factory in conjunction with the key 
			/// </summary>
			public TValue Value
			{
				get { return m_value;}
			}
		}
		#endregion

		#region Private members

		/// <summary>
		/// Raised when the <see cref="DataSelection"/> has changed
		/// </summary>
		private event EventHandler m_DataSelectionChanged;
		/// <summary>
		/// The icon used by data items
		/// </summary>
		private static Icon s_icon;		
		/// <summary>
		/// The objects provided by the plugin for data to be displayed
		/// </summary>
		private readonly Dictionary<TKey, TValue> m_data = new Dictionary<TKey, TValue>();
		/// <summary>
		/// Data selection object
		/// </summary>
		private DataSelection m_dataSelection;
		/// <summary>
		/// Flag denoting whether the keys have already been requested - used to activate
		/// the <see cref="OnFirstKeysRequest"/> virtual method
		/// </summary>
		private bool m_keysAlreadyRequested;
		/// <summary>
		/// True if the value objects are disposable
		/// </summary>
		private readonly bool m_valueIsDisposable;

		#endregion

		/// <summary>
		/// Create a <see cref="DataFactory{TKey, TValue, TData}"/> instance
		/// </summary>
		protected DataFactory()
		{
			// Determine if objects are disposable and implement IDisposable (always should be true but
			// code added for belts and braces)
			m_valueIsDisposable = (typeof(TValue).GetInterface("IDisposable") != null);
		}

		#region Properties
		/// <summary>
		/// Gets/Sets the icon used to denote data which can be selected in the data-selection display
		/// </summary>
		public static Icon Icon
		{
			// A static field is separate for each closed generic type, so every combination of
			// TKey, TValue and TData has its own icon, shared by all instances of that
			// combination.
			get {return DataFactory<TKey, TValue, TData>.s_icon;}
			set 
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				DataFactory<TKey, TValue, TData>.s_icon = value;				
			}
		}
		#endregion 

		#region Events
		/// <summary>
		/// Handle addition of data objects to this factory
		/// </summary>
		public event EventHandler<NamesChangedEventArgs<TKey>> Added;
		/// <summary>
		/// Handle removal of data objects from this factory
		/// </summary>
		public event EventHandler<NamesChangedEventArgs<TKey>> Removed;
		/// <summary>
		/// Handle termination of the owner (perhaps a plugin)
		/// </summary>
		public event EventHandler Terminating;
		/// <summary>
		/// Handle changes to the icons of the data objects
		/// </summary>
		public event EventHandler<NamesChangedEventArgs<TKey>> IconsChanged;
		/// <summary>
		/// Handle changes to the state of the data-objects 
		/// </summary>
		public event EventHandler<NamesChangedEventArgs<TKey>> StatusChanged;
		/// <summary>
		/// Raised when the data-selection object for the factory changes
		/// </summary>
		public event EventHandler DataSelectionChanged
		{
			add
			{
				m_DataSelectionChanged += value;
			}
			remove
			{
				m_DataSelectionChanged -= value;
			}
		}
		#endregion

		#region Public members
		/// <summary>
		/// Gets the Selection object for marking data. Some plugins will provide mechanisms for 
		/// selecting data by, for example, click and drag. Setting this property, if non-null,
		/// will configure objects to synchronize their selection via this object
		/// </summary>
		/// <remarks>If this is set to null then no data will be selectable. </remarks>
		public virtual DataSelection DataSelection
		{
			get 
			{
				return m_dataSelection;
			}
			set
			{
				// Comparing references means assigning the same selection again neither
				// re-subscribes nor raises DataSelectionChanged.
				if (!ReferenceEquals(value, m_dataSelection))
				{
					if (m_dataSelection != null)
					{
						// Detach from the old selection first so its termination cannot clear the
						// newly assigned one.
						m_dataSelection.Terminating -=
							DataSelectionTerminating;
					}
					m_dataSelection = value;
					if (m_dataSelection != null)
					{
						m_dataSelection.Terminating +=
							DataSelectionTerminating;
					}
					OnDataSelectionChanged(EventArgs.Empty);
				}
			} 
		}
		/// <summary>
		/// Handle termination of the data selection object by the user
		/// </summary>
		/// <param name="sender">The object raising the event</param>
		/// <param name="e">event data</param>
		private void DataSelectionTerminating(object sender, EventArgs e)
		{
			// Going through the property detaches this handler and raises DataSelectionChanged.
			DataSelection = null;
		}
		/// <summary>
		/// Gets a collection of the keys available from the data factory
		/// </summary>
		public ReadOnlyCollection<TKey> Keys
		{
			get
			{
				// Is this is the first time the keys have been retrieved from 
				// the factory
				if (!m_keysAlreadyRequested)
				{
					// The flag is set before the hook runs, so a hook that reads Keys itself does
					// not run the hook again.
					m_keysAlreadyRequested = true;
					OnFirstKeysRequest();
				}

				// Copy all of the keys out of the dictionary
				TKey[] keyArray = new TKey[m_data.Count];
				// Copying into an array makes the returned collection a snapshot that later adds
				// or removals do not change.
				m_data.Keys.CopyTo(keyArray, 0);

				// Create a read only collection of the keys
				return new ReadOnlyCollection<TKey>(keyArray);
			}
		}
		/// <summary>
		/// Gets the icon associated with the data item identified by the key 
		/// supplied.
		/// </summary>
		/// <remarks>The basic class implementation simply returns the icon for the given key.
		/// </remarks>
		/// <param name="key">The key for which data is sought</param>
		/// <returns>The icon corresponding to the key supplied or null</returns>
		public Icon GetIcon(TKey key)
		{
			Icon icon = null;
			// Every present key gets the same shared icon; an unknown key gets null.
			if (m_data.ContainsKey(key))
			{
				icon = Icon;
			}
			return icon;
		}
		/// <summary>
		/// Gets the data object associated with the key supplied
		/// </summary>
		/// <param name="key">The key for which data is sought</param>
		/// <returns>The data corresponding to the key (may be null)</returns>
		public TValue GetData(TKey key)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			TValue data;
			// A missing key leaves data at default(TValue), which is null for reference types.
			m_data.TryGetValue(key, out data);
			return data;
		}
		/// <summary>
		/// Gets whether the object contains an item with the 
		/// specified key
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool Contains(TKey key)
		{
			// Dictionary throws ArgumentNullException for a null key here, unlike GetData and
			// Find, which check it themselves.
			return m_data.ContainsKey(key);
		}
		/// <summary>
		/// Gets the state of the data associated with the key supplied
		/// </summary>
		/// <param name="key">The key for which data is sought</param>
		/// <returns>The state of the corresponding data or 
		/// <see cref="DataState.Unknown"/> if the data does not exist</returns>
		public DataState GetState(TKey key)
		{
			// Missing keys report Unknown rather than throwing.
			DataState outState = DataState.Unknown;
			TValue value;
			if (m_data.TryGetValue(key, out value))
			{
				outState = value.State;
			}
			return outState;
		}
		/// <summary>
		/// Gets the availability of the data associated with the key supplied
		/// </summary>
		/// <param name="key">The key for which data is sought</param>
		/// <returns>The state of the corresponding data or 
		/// <see cref="DataAvailability.Unavailable"/> if the data does not exist</returns>
		public DataAvailability GetAvailability(TKey key)
		{
			DataAvailability availability = DataAvailability.Unavailable;
			TValue value;
			if (m_data.TryGetValue(key, out value))
			{
				availability = value.Availability;
			}
			return availability;
		}
		#endregion

		#region Protected members
		/// <summary>
		/// Called when the first request to retrieve the keys is being made. The basic class
		/// implementation does nothing
		/// </summary>
		protected virtual void OnFirstKeysRequest()
		{
		}
		/// <summary>
		/// Called when the state of a data-object has changed state
		/// </summary>
		/// <param name="sender">The data-object</param>
		/// <param name="e">Event data</param>
		private void DataStatusChanged(object sender, StateChangedEventArgs e)
		{
			IData<TKey, TData> itemData = sender as IData<TKey, TData>;

			// The event reports the item's own Name, not the key it was added under.
			TKey key = itemData.Name;
			if (key != null)
			{
				OnStatusChanged(new NamesChangedEventArgs<TKey>(new TKey[] {key}));
			}
		}
		/// <summary>
		/// Adds one or more keys and values to the data factory (key/values held together in the KeyValuePair struct)
		/// </summary>
		/// <param name="keyValuePairs">A params array of key and values to be stored in the factory.</param>
		/// <remarks>
		/// This method raises the <see cref="Added"/> event once all objects have been added.
		/// </remarks>
		public void Add(params KeyValuePair[] keyValuePairs)
		{
			// Dictionary.Add throws on a key that is already present; pairs added before it stay
			// added and subscribed, and Added is not raised.
			TKey[] newNames = new TKey[keyValuePairs.Length];
			int i = 0;
			foreach(KeyValuePair keyValuePair in keyValuePairs)
			{
				m_data.Add(keyValuePair.Key, keyValuePair.Value);	
				newNames[i] = keyValuePair.Key;
				i++;
				keyValuePair.Value.StateChanged += DataStatusChanged;
			}
			// One Added event covers the whole batch; an empty array still raises it with no
			// names.
			OnDataObjectAdded(new NamesChangedEventArgs<TKey>(newNames));
		}
		/// <summary>
		/// Remove one or more data items from the factory
		/// </summary>
		/// <param name="keys">One or more keys identifying items to remove</param>
		/// <remarks> All removed data objects must implement <see cref="IDisposable"/> </remarks>
		protected void Remove(params TKey[] keys)
		{
			List<TKey> removedKeys = new List<TKey>();
			foreach(TKey key in keys)
			{
				if (key == null)
				{
					// Keys before a null one have already been removed and disposed when this
					// throws, and Removed is not raised for them.
					throw new ArgumentException("one or more keys not set", "keys");
				}
				TValue removedValue;
				if (m_data.TryGetValue(key, out removedValue))
				{
					// Whether values are disposable is decided once, in the constructor, from
					// TValue.
					if (m_valueIsDisposable)
					{
						removedValue.Dispose();
					}
					m_data.Remove(key);
					removedKeys.Add(key);
				}
			}
			// Removed is raised even when no key matched, with an empty name array.
			OnDataObjectRemoved(new NamesChangedEventArgs<TKey>(removedKeys.ToArray()));
		}
		/// <summary>
		/// Clear all existing data associated with the data factory
		/// </summary>
		protected void Clear()
		{
			// A string collection of all of the names
			Dictionary<TKey, TValue>.KeyCollection names = m_data.Keys;
			Dictionary<TKey, TValue>.ValueCollection values = m_data.Values;
			// Nothing is raised when the factory is already empty.
			int numberOfNames = names.Count;
			if (numberOfNames > 0)
			{
				TKey[] allKeys = new TKey[numberOfNames];
				// The key collection is a live view of the dictionary, so the keys are copied
				// before m_data.Clear() or the Removed event would list none.
				names.CopyTo(allKeys, 0);
				
				foreach(TValue value in values)
				{
					// Unsubscribing before disposing stops any state change raised during disposal
					// from coming back as StatusChanged for an item being removed.
					value.StateChanged -= DataStatusChanged;
					value.Dispose();
				}
				m_data.Clear();
				OnDataObjectRemoved(new NamesChangedEventArgs<TKey>(allKeys));
			}
		}
		/// <summary>
		/// Finds the data item identified by the key
		/// </summary>
		/// <param name="key">The key by which the data is required</param>
		/// <returns>The data item or null if it does not exist in the data factory</returns>
		public TValue Find(TKey key)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			TValue outValue;
			m_data.TryGetValue(key, out outValue);
			return outValue;
		}
		/// <summary>
		/// Gets a value indicating whether the factory contains no data items
		/// </summary>
		public bool Empty
		{
			get {return m_data.Count == 0;}
		}
		/// <summary>
		/// Enumerates the keys in the collection, generics version. Not thread safe.
		/// </summary>
		public System.Collections.Generic.IEnumerator<TKey> Enumerator
		{
			// Adding or removing items while this enumerator is in use makes it throw
			// InvalidOperationException.
			get {return m_data.Keys.GetEnumerator();}
		}
		/// <summary>
		/// Called when one or more data objects have been added to the factory
		/// </summary>
		/// <param name="e">The event data</param>
		protected virtual void OnDataObjectAdded(NamesChangedEventArgs<TKey> e)
		{
			if (Added != null)
			{
				Added(this, e);
			}
		}
		/// <summary>
		/// Called when one or more data objects are removed from the factory
		/// </summary>
		/// <param name="e">The event data</param>
		protected virtual void OnDataObjectRemoved(NamesChangedEventArgs<TKey> e)
		{
			if (Removed != null)
			{
				Removed(this, e);
			}
		}
		/// <summary>
		/// Called when the icons for the specified items need be enumerated again
		/// </summary>
		/// <param name="e">Event data specifying items which have both names and a valid data object</param>
		protected virtual void OnIconsChanged(NamesChangedEventArgs<TKey> e)
		{
			if (IconsChanged != null)
			{
				IconsChanged(this, e);
			}
		}

		/// <summary>
		/// Called when the status of the items supplied has changed
		/// </summary>
		/// <param name="e">The event data specifying the changed items</param>
		protected virtual void OnStatusChanged(NamesChangedEventArgs<TKey> e)
		{
			if (StatusChanged != null)
			{
				StatusChanged(this, e);
			}
		}
		/// <summary>
		/// Handle the termination of the factory by informing other objects that we terminated
		/// and also clears all of the data
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnTerminating(EventArgs e)
		{
			if (Terminating != null)
			{
				Terminating(this, EventArgs.Empty);
			}
			// Listeners hear Terminating while the items are still present; Clear then disposes
			// them and raises Removed.
			Clear();
		}
		/// <summary>
		/// Handle the data selection being changed
		/// </summary>
		/// <param name="e">Event data</param>
		protected virtual void OnDataSelectionChanged(EventArgs e)
		{
			if (m_DataSelectionChanged != null)
			{
				m_DataSelectionChanged(this, e);
			}
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Disposes all resources associated with the plugin data factory. This raises
		/// the termination event and clears all of the data, which serves
		/// to dispose the underlying data objects.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Setting null unsubscribes from the selection's Terminating event and raises
				// DataSelectionChanged before any item is touched.
				DataSelection = null;

				OnTerminating(EventArgs.Empty);
			}
		}
		#endregion
	}
}
