using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
	// Outing properties proxy
	internal sealed class OutingPropertiesProxy : OutingProperties
	{
		// Fields
		private DataSelection m_dataSelection;
		private Outing m_outing;
		/// <summary>
		/// This is null whenever there is no outing, and every member checks it before forwarding.
		/// </summary>
		private OutingProperties m_outingProperties;
		/// <summary>
		/// This is the number of consumers. Handlers are attached to the outing only while it is
		/// above zero.
		/// </summary>
		private int m_connections;
		/// <summary>
		/// It records whether the data selection handler was attached, so Dispose does not detach
		/// one that never was.
		/// </summary>
		private bool m_subscribedToDataSelection;

		// Constructor
		public OutingPropertiesProxy(DataSelection dataSelection)
		{
            // Cache fields
            m_dataSelection = dataSelection;
			// There are no consumers yet, so no outing handler is attached until the first
			// Subscribe.
			GetOuting();
		}

		// Dispose
		protected override void Dispose(bool disposing)
		{
			// Do base class
			base.Dispose(disposing);

			// Check disposing
			if (disposing)
			{
				// Clear outing
				// This will terminate our subscription to the outing
				ClearOuting();

				// Unsubscribe from the data selection
				UnsubscribeFromDataSelection();

				// Clear out data selection
				m_dataSelection = null;
			}
		}

		// Subscribe
		protected override void Subscribe()
		{
			// Check if this is our first consumer
			if (m_connections == 0)
			{
				// Subscribe to outing
				SubscribeToOuting();

				// Subscribe to data selection
				SubscribeToDataSelection();
			}

			// Up the connection count
			m_connections++;
		}

		// Unsubscribe
		protected override void Unsubscribe()
		{
			// Down the connection count
			m_connections--;

			// Check if there are no more consumers
			if (m_connections == 0)
			{
                // Unsubscribe from outing
                UnsubscribeFromOuting();

				// Unsubscribe from data selection
				UnsubscribeFromDataSelection();
			}
		}

		// SubscribeToOuting
		private void SubscribeToOuting()
		{
			// Check outing
			if (m_outing != null)
			{
				// Subscribe to outing
				m_outing.InformationChanged += OutingInfoChanged;
			}
		}

		// UnsubscribeFromOuting
		private void UnsubscribeFromOuting()
		{
			// Check outing
			if (m_outing != null)
			{
				// Unsubscribe from outing
				m_outing.InformationChanged -= OutingInfoChanged;
			}
		}

		// SubscribeToDataSelection
		private void SubscribeToDataSelection()
		{
			// Check data selection
			if (m_dataSelection != null)
			{
				// Subscribe to data selection
				m_dataSelection.OutingChanged += DataSelectionOutingChanged;
                m_dataSelection.OutingChanged += DataSelectionOutingChanged;

				// Update
				m_subscribedToDataSelection = true;
			}
		}

		// UnsubscribeFromDataSelection
		private void UnsubscribeFromDataSelection()
		{
			// Check data selection
			if (m_dataSelection != null && m_subscribedToDataSelection)
			{
				// Update
				m_subscribedToDataSelection = false;

				// Unsubscribe from data selection
				m_dataSelection.OutingChanged -= DataSelectionOutingChanged;
				m_dataSelection.OutingChanged -= DataSelectionOutingChanged;
			}
		}

		// OutingInfoChanged
		private void OutingInfoChanged(object sender, EventArgs e)
		{
			// Fetch new properties
			m_outingProperties = m_outing.Properties;

			// Notify our own consumers
			OnPropertiesChanged(EventArgs.Empty);
		}

		// GetOuting
		private void GetOuting()
		{
			// Clear out old one
			ClearOuting();

			// Check data selection
			if (m_dataSelection != null)
			{
				// Get new outing
				m_outing = m_dataSelection.Outing;

				// Check outing
				if (m_outing != null)
				{
					// Check that we need to receive notifications
					if (m_connections > 0)
					{
						// Subscribe to outing
						SubscribeToOuting();
					}

					// Fetch properties from outing
					m_outingProperties = m_outing.Properties;
				}
			}
		}

        // ClearOuting
        private void ClearOuting()
        {
            // Clear properties
            m_outingProperties = null;

            // Check that we are receiving notifications
            if (m_connections > 0)
            {
                // Unsubscribe from outing
                UnsubscribeFromOuting();
            }

            // Clear outing
            m_outing = null;
        }

        // DataSelectionTerminating
        private void DataSelectionTerminating(object sender, EventArgs e)
        {
            // Cascade termination
            Dispose();
        }

        // DataSelectionOutingChanged
        private void DataSelectionOutingChanged(object sender, EventArgs e)
		{
			// Fetch new properties
			GetOuting();

			// Notify consumers
			OnPropertiesChanged(EventArgs.Empty);
		}

		// ContainsKey
        public override bool ContainsKey(StandardOutingProperty key)
        {
            // Check properties
            bool answer = false;
            if(m_outingProperties != null)
            {
                answer = m_outingProperties.ContainsKey(key);
            }

            // Done
            return answer;
        }

        // TryGetValue
        public override bool TryGetValue(StandardOutingProperty key, out object value)
        {
            // Check properties
            bool answer = false;
            value = null;
            if(m_outingProperties != null)
            {
                answer = m_outingProperties.TryGetValue(key, out value);
            }

            // Done
            return answer;
        }

        // Contains
        public override bool Contains(KeyValuePair<StandardOutingProperty, object> item)
        {
            bool answer = false;
            if(m_outingProperties != null)
            {
                answer = m_outingProperties.Contains(item);
            }
            return answer;
        }

        // CopyTo
        public override void CopyTo(KeyValuePair<StandardOutingProperty, object>[] array, int arrayIndex)
        {
            if(m_outingProperties != null)
            {
                m_outingProperties.CopyTo(array, arrayIndex);
            }
        }

        // IsReadOnly
        public override bool IsReadOnly
        {
            get
            {
                // A proxy without an outing reports itself as read-only.
                bool answer = true;
                if(m_outingProperties != null)
                {
                    answer = m_outingProperties.IsReadOnly;
                }
                return answer;
            }
        }

        // Keys
        public override ICollection<StandardOutingProperty> Keys
        {
            get
            {
                ICollection<StandardOutingProperty> answer;
                if(m_outingProperties != null)
                {
                    answer = m_outingProperties.Keys;
                }
                else
                {
                    // With no outing, a new empty array is returned. As an ICollection it is
                    // read-only.
                    answer = new StandardOutingProperty[0];
                }
                return answer;
            }
        }

        // Values
        public override ICollection<object> Values
        {
            get
            {
                ICollection<object> answer;
                if(m_outingProperties != null)
                {
                    answer = m_outingProperties.Values;
                }
                else
                {
                    answer = new object[0];
                }
                return answer;
            }
        }

        // this[]
        public override object this[StandardOutingProperty key]
        {
            get
            {
                object answer = null;
                if(m_outingProperties != null)
                {
                    answer = m_outingProperties[key];
                }
                else
                {
                    // Unlike the other members, the indexer throws when there is no outing instead
                    // of returning an empty result.
                    throw new KeyNotFoundException("Proxy not connected to a real outing.");
                }
                return answer;
            }
            set
            {
                if(m_outingProperties != null)
                {
                    m_outingProperties[key] = value;
                }
                else
                {
                    // Setting a value also needs an outing, because there is nowhere to store it.
                    throw new KeyNotFoundException("Proxy not connected to a real outing.");
                }
            }
        }

        // Count
        public override int Count
        {
            get
            {
                int answer = 0;
                if(m_outingProperties != null)
                {
                    answer = m_outingProperties.Count;
                }
                return answer;
            }
        }
	}

	// By using an instance of this class with a using construct it is
	// possible to disable msg loop execution while a native COM call is
	// executing.
	public class PreventReentrancy : IDisposable
	{
		// BlockingNotifySynchronizationContext
		private class BlockingNotifySynchronizationContext : SynchronizationContext
		{
			// Imports
#pragma warning disable 1591
			[DllImport("kernel32.dll")]
			static extern int WaitForMultipleObjectsEx(int nCount, [MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.SysInt, SizeParamIndex=0)] IntPtr[] lpHandles, bool bWaitAll, int dwMilliseconds, bool bAlertable);
#pragma warning restore 1591

			// Constructor
			public BlockingNotifySynchronizationContext(SynchronizationContext wrapped)
			{
				// Inform base class that Wait will be called
				SetWaitNotificationRequired();

				// Cache fields
				this.Wrapped = wrapped;
			}

			// Wrapped
			public SynchronizationContext Wrapped { get; set; }

			// CreateCopy
			public override SynchronizationContext CreateCopy()
			{
				// Copies share the same wrapped context, so posts from a copy still reach the
				// original dispatcher.
				return new BlockingNotifySynchronizationContext(Wrapped);
			}

			// Post
			public override void Post(SendOrPostCallback callback, object state)
			{
				// Check if we have an inner context
				if (this.Wrapped != null)
				{
					// Let it do it
					Wrapped.Post(callback, state);
				}
				else
				{
					// Leave it to base class
					base.Post(callback, state);
				}
			}

			// Send
			public override void Send(SendOrPostCallback callback, object state)
			{
				// Check if we have an inner context
				if (this.Wrapped != null)
				{
					// Let it do it
					Wrapped.Send(callback, state);
				}
				else
				{
					// Leave it to base class
					base.Send(callback, state);
				}
			}

			// Wait
			public override int Wait(IntPtr[] waitHandles, bool waitAll, int millisecondsTimeout)
			{
				// Force timeout to alertable
				return WaitForMultipleObjectsEx(waitHandles.Length, waitHandles, waitAll, (millisecondsTimeout == 1 ? 0 : millisecondsTimeout), true);
			}
		}

		// Fields
		private static BlockingNotifySynchronizationContext s_blockingContext;
		/// <summary>
		/// This count is shared by all instances, not kept per thread. The blocking context is
		/// installed only when the count goes from 0 to 1 and restored only when it returns to 0,
		/// so nested uses only adjust the count. An instance that is never disposed leaves the
		/// blocking context installed.
		/// </summary>
		private static int s_refCount;

		// Constructor
		public PreventReentrancy()
		{
			// Cache fields
			s_refCount++;

			// Check refcount
			if (s_refCount == 1)
			{
				// Check blocking context
				if (s_blockingContext == null)
				{
					// Create blocking context
					s_blockingContext = new BlockingNotifySynchronizationContext(SynchronizationContext.Current);
				}
				else
				{
					// Update synchronization context
					s_blockingContext.Wrapped = SynchronizationContext.Current;
				}

				// Use blocking context
				SynchronizationContext.SetSynchronizationContext(s_blockingContext);
			}
		}

		// Dispose
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		// Worker dispose
		void Dispose(bool disposing)
		{
			// Check disposing
			if (disposing)
			{
				// Decrease refcount
				s_refCount--;

				// If refcount is 0, restore current context to what was orginally there
				// Unless some widget outside already changed it on us
				if (s_refCount == 0 && SynchronizationContext.Current == s_blockingContext)
				{
					// Wrapped is the context that was current when the outermost instance was
					// created.
					SynchronizationContext.SetSynchronizationContext(s_blockingContext.Wrapped);
				}
			}
		}
	}

	/////////////////////////////////////////////////////////////////////////////////////////////////////////////

	internal sealed class StatusChannelDefinitionsProxy : StatusChannelDefinitions
	{
		// Fields
		private DataSelection m_ds;
		private Outing m_outing;
		private StatusChannelDefinitions m_definitions;
		private int m_connections;

		// Constructor
		public StatusChannelDefinitionsProxy(DataSelection ds)
		{
			// Cache fields
			m_ds = ds;
			// The connection count is zero here, so the definitions are fetched without attaching
			// any handlers.
			GetOuting();
		}

		// Dispose
		protected override void Dispose(bool disposing)
		{
			// Do base class
			base.Dispose(disposing);

			// Check disposing
			if (disposing)
			{
				// Clear outing
				// This will terminate our subscription to the outing
				ClearOuting();

				// Clear out data selection
				m_ds = null;
			}
		}

		// Count
		public override int Count
		{
			get
			{
				int answer = 0;
				if (m_definitions != null)
					answer = m_definitions.Count;
				return answer;
			}
		}

		// Keys
		public override ICollection<QuantifiedName> Keys
		{
			get
			{
				ICollection<QuantifiedName> answer = null;
				// A new empty list is returned each time there are no definitions.
				if (m_definitions != null)
					answer = m_definitions.Keys;
				else
					answer = new List<QuantifiedName>();
				return answer;
			}
		}

		// Values
		public override ICollection<StatusChannelDefinition> Values
		{
			get
			{
				ICollection<StatusChannelDefinition> answer = null;
				if (m_definitions != null)
					answer = m_definitions.Values;
				else
					answer = new List<StatusChannelDefinition>();
				return answer;
			}
		}

		// ContainsKey
		public override bool ContainsKey(QuantifiedName key)
		{
			bool answer = false;

			if (m_definitions != null)
				answer = m_definitions.ContainsKey(key);

			return answer;
		}

		// TryGetValue
		public override bool TryGetValue(QuantifiedName key, out StatusChannelDefinition value)
		{
			bool answer = false;
			value = null;

			if (m_definitions != null)
				answer = m_definitions.TryGetValue(key, out value);

			return answer;
		}

		// Contains
		public override bool Contains(KeyValuePair<QuantifiedName, StatusChannelDefinition> item)
		{
			bool answer = false;

			if (m_definitions != null)
				answer = m_definitions.Contains(item);

			return answer;
		}

		// CopyTo
		public override void CopyTo(KeyValuePair<QuantifiedName, StatusChannelDefinition>[] array, int arrayIndex)
		{
			if (m_definitions != null)
				m_definitions.CopyTo(array, arrayIndex);
		}

		// GetOuting
		private void GetOuting()
		{
			// Clear out old one
			ClearOuting();

			// Check data selection
			if (m_ds != null)
			{
				// Get new outing
				m_outing = m_ds.Outing;

				// Check outing
				if (m_outing != null)
				{
					// Check that we need to receive notifications
					if (m_connections > 0)
					{
						// Subscribe to outing
						SubscribeToOuting();
					}

					// Fetch definitions from outing
					GetDefinitions();
				}
			}
		}

		// ClearOuting
		private void ClearOuting()
		{
			// Unsubscribe from outing
			if (m_connections > 0)
			{
				// Handlers are attached only while there are consumers, so detaching is skipped
				// otherwise.
				UnsubscribeFromOuting();
			}

			// Clear outing
			m_outing = null;

			// Clear definitions
			ClearDefinitions();
		}

		// GetDefinitions
		private void GetDefinitions()
		{
			// Clear out old ones
			ClearDefinitions();

			// Check outing
			if (m_outing != null)
			{
				// Get new definitions
				m_definitions = m_outing.StatusChannelDefinitions;

				// Check that we need to receive notifications
				if (m_connections > 0)
				{
					// Subscribe to definitions
					SubscribeToDefinitions();
				}
			}
		}

		// ClearDefinitions
		private void ClearDefinitions()
		{
			// Unsubscribe from definitions
			if (m_connections > 0)
			{
				// This follows the same rule as for the outing: detach only if handlers were
				// attached.
				UnsubscribeFromDefinitions();
			}

			// Clear definitions
			m_definitions = null;
		}

		// Subscribe
		protected override void Subscribe()
		{
			// Check if this is the first connection
			if (m_connections == 0)
			{
				// Check data selection
				if (m_ds != null)
				{
					// Subscribe to data selection
					m_ds.Terminating += OnDSTerminating;
					// Terminating disposes this proxy, and OutingChanged re-fetches the outing and
					// definitions.
					m_ds.OutingChanged += OnOutingChanged;
				}

				// Subscribe to outing
				SubscribeToOuting();

				// Subscribe to definitions
				SubscribeToDefinitions();
			}

			// Up connection count
			m_connections++;
		}

		// SubscribeToOuting
		private void SubscribeToOuting()
		{
			// Subscribe to outing definition inval
			if (m_outing != null)
				m_outing.StatusChannelDefinitionsChanged += OnOutingDefinitionsChanged;
		}

		// SubscribeToDefinitions
		private void SubscribeToDefinitions()
		{
			// Subscribe to definitions
			if (m_definitions != null)
			{
				// Subscribe to events
				m_definitions.Terminating += OnDefinitionsTerminating;
				m_definitions.DefinitionsChanged += OnDefinitionsChanged;
			}
		}

		// Unsubscribe
		protected override void Unsubscribe()
		{
			// Down connection count
			m_connections--;

			// Check if this is the last connection
			if (m_connections == 0)
			{
				// Unsubscribe from definitions
				UnsubscribeFromDefinitions();

				// Unsubscribe from outing
				UnsubscribeFromOuting();

				// Check data selection
				if (m_ds != null)
				{
					// Unsubscribe from data selection
					m_ds.Terminating -= OnDSTerminating;
					// The data selection is detached last, reversing the order used in Subscribe.
					m_ds.OutingChanged -= OnOutingChanged;
				}
			}
		}

		// UnsubscribeFromOuting
		private void UnsubscribeFromOuting()
		{
			// Unsubscribe from outing definition inval
			if (m_outing != null)
				m_outing.StatusChannelDefinitionsChanged -= OnOutingDefinitionsChanged;
		}

		// UnsubscribeFromDefinitions
		private void UnsubscribeFromDefinitions()
		{
			// Unsubscribe from definitions
			if (m_definitions != null)
			{
				// Unsubscribe from all events
				m_definitions.Terminating -= OnDefinitionsTerminating;
				m_definitions.DefinitionsChanged -= OnDefinitionsChanged;
			}
		}

		// OnDefinitionsTerminating
		private void OnDefinitionsTerminating(object sender, EventArgs e)
		{
			// Clear out old definitions
			ClearDefinitions();
			// After the definitions terminate, the proxy reads as empty until the outing supplies
			// new ones.
			OnDefinitionsChanged(EventArgs.Empty);
		}

		// OnDefinitionsChanged
		private void OnDefinitionsChanged(object sender, EventArgs e)
		{
			OnDefinitionsChanged(EventArgs.Empty);
		}

		// OnDSTerminating
		private void OnDSTerminating(object sender, EventArgs e)
		{
			// Termination of the data selection cascades into disposing this proxy.
			Dispose();
		}

		// OnOutingChanged
		private void OnOutingChanged(object sender, EventArgs e)
		{
			// Fetch new definitions
			GetOuting();
			// The new outing and definitions are in place before consumers are notified.
			OnDefinitionsChanged(EventArgs.Empty);
		}

		// OnOutingDefinitionsChanged
		private void OnOutingDefinitionsChanged(object sender, EventArgs e)
		{
			// Fetch new definitions
			GetDefinitions();
			// Only the definitions are replaced, and the subscription to the outing is kept.
			OnDefinitionsChanged(EventArgs.Empty);
		}

		// Terminate
		internal void Terminate()
		{
			// Just do base class
			OnTerminating(EventArgs.Empty);
		}
	}

	/////////////////////////////////////////////////////////////////////////////////////////////////////////////

	internal sealed class TbxBitFieldDefinition : BitFieldDefinition
	{
		private ITbxBitFieldDefinition m_nativeDef;
		private string m_strName;
		private bool m_bHaveProperties;
		private string m_strAbbreviatedName;
		private uint m_nBitMask;
		private string m_strDefaultText;
		private System.Drawing.Color m_defaultColour;
		private TbxBitFieldDefinitionEntry[] m_aEntries;

		// Constructor
		internal TbxBitFieldDefinition(ITbxBitFieldDefinition nativeDef)
		{
			m_nativeDef = nativeDef;

			// Grab name (name never changes)
			using (new PreventReentrancy())
			{
				// Only the name is fetched eagerly, and the rest are loaded lazily by
				// GetProperties.
				nativeDef.get_Name(out m_strName);
			}
		}

		// Dispose
		public override void Dispose()
		{
			// Release def
			if (m_nativeDef != null)
			{
				using (new PreventReentrancy())
				{
					if (Marshal.IsComObject(m_nativeDef))
						Marshal.ReleaseComObject(m_nativeDef);
				}

				// Clear
				m_nativeDef = null;
			}

			// Dispose of entries
			if (m_aEntries != null)
			{
				int nCount = m_aEntries.Length;
				for (int i = 0; i < nCount; i++)
				{
					if (m_aEntries[i] != null)
					{
						m_aEntries[i].Dispose();
						m_aEntries[i] = null;
					}
				}

				// Clear
				m_aEntries = null;
			}

			// Skip finalization
			GC.SuppressFinalize(this);
		}

		// Finalizer
		~TbxBitFieldDefinition()
		{
		}

		// Name
		public override string Name
		{
			get { return m_strName; }
		}

		// AbbreviatedName
		public override string AbbreviatedName
		{
			get { GetProperties(); return m_strAbbreviatedName; }
		}

		// BitMask
		public override uint BitMask
		{
			get { GetProperties(); return m_nBitMask; }
		}

		// DefaultText
		public override string DefaultText
		{
			get { GetProperties(); return m_strDefaultText; }
		}

		// DefaultColor
		public override System.Drawing.Color DefaultColor
		{
			get { GetProperties(); return m_defaultColour; }
		}

		// Count
		public override int Count
		{
			// The count is 0 when the native count could not be read.
			get { GetProperties(); if (m_aEntries == null) return 0; return m_aEntries.Length; }
		}

		// GetProperties
		private void GetProperties()
		{
			// The properties are fetched once on first use. The flag is set even if some calls
			// fail, and those values keep their defaults: null strings, a zero mask, an empty
			// colour and a null entry array.
			if (!m_bHaveProperties)
			{
				// Get abbreviated name
				using (new PreventReentrancy())
				{
					m_nativeDef.get_AbbreviatedName(out m_strAbbreviatedName);

					// Get bitmask
					int bitmask = 0;
					if (HResults.Succeeded(m_nativeDef.get_BitMask(out bitmask)))
						m_nBitMask = (uint)bitmask;

					// Get text
					m_nativeDef.get_DefaultText(out m_strDefaultText);

					// Get colour
					int colour = 0;
					if (HResults.Succeeded(m_nativeDef.get_DefaultColour(out colour)))
						m_defaultColour = System.Drawing.ColorTranslator.FromOle(colour);

					// Get count
					int nCount = 0;
					if (HResults.Succeeded(m_nativeDef.get_Count(out nCount)))
					{
						// Allocate array
						m_aEntries = new TbxBitFieldDefinitionEntry[nCount];

						// Populate
						for (int i = 0; i < nCount; i++)
						{
							// Get entry
							ITbxBitFieldDefinitionEntry nativeEntry = null;
							// Native entries are numbered from 1, so array slot i holds entry i +
							// 1. A failed fetch leaves that slot null.
							if (HResults.Succeeded(m_nativeDef.get_BitFieldDefinitionEntry(i + 1, out nativeEntry)))
							{
								// Wrap
								m_aEntries[i] = new TbxBitFieldDefinitionEntry(nativeEntry);
							}
						}
					}
				}

				// Dont grab again
				m_bHaveProperties = true;
			}
		}

		// Contains
		public override bool Contains(KeyValuePair<string, BitFieldDefinitionEntry> item)
		{
			bool bOk = false;

			// Get properties
			GetProperties();

			// Look
			if (m_aEntries != null)
			{
				foreach (TbxBitFieldDefinitionEntry entry in m_aEntries)
				{
					// Check text
					if (entry != null && entry.Text == item.Key)
					{
						// Check colour
						if (entry.Color == item.Value.Color)
						{
							// Check value
							if (entry.Value == item.Value.Value)
							{
								bOk = true;
							}
						}

						// Done
						break;
					}
				}
			}

			// Done
			return bOk;
		}

		// ContainsKey
		public override bool ContainsKey(string key)
		{
			bool bOk = false;

			// Get properties
			GetProperties();

			// Look
			if (m_aEntries != null)
			{
				foreach (TbxBitFieldDefinitionEntry entry in m_aEntries)
				{
					// Check text
					if (entry != null && entry.Text == key)
					{
						bOk = true;
						break;
					}
				}
			}

			// Done
			return bOk;
		}

		// CopyTo
		public override void CopyTo(KeyValuePair<string, BitFieldDefinitionEntry>[] array, int arrayIndex)
		{
			// Check parameters
			if (array == null)
				throw new ArgumentNullException("array");

			if (array.Rank != 1)
				throw new ArgumentException("array must have a rank of 1", "array");

			if (arrayIndex < 0)
				throw new ArgumentException("arrayIndex is negative", "arrayIndex");

			// Get properties
			GetProperties();

			// Copy over
			if (m_aEntries != null)
			{
				// The size check runs only when entries exist, so with none nothing is checked or
				// copied.
				if (array.Length < (arrayIndex + m_aEntries.Length))
					throw new ArgumentException("array is not large enough to contain all elements", "array");

				foreach (TbxBitFieldDefinitionEntry entry in m_aEntries)
				{
					if (entry == null)
						continue;
					// The key is the entry text, so entries with duplicate text give separate
					// pairs.
					array[arrayIndex] = new KeyValuePair<string, BitFieldDefinitionEntry>(entry.Text, entry);
					arrayIndex++;
				}
			}
		}

		// Keys
		public override ICollection<string> Keys
		{
			get
			{
				// Get properties
				GetProperties();

				// A new list is built on every call, so changing it does not affect the
				// definition.
				List<string> keys = new List<string>();

				// Look
				if (m_aEntries != null)
				{
					foreach (TbxBitFieldDefinitionEntry entry in m_aEntries)
					{
						if (entry != null)
							keys.Add(entry.Text);
					}
				}

				// Done
				return keys;
			}
		}

		// TryGetValue
		public override bool TryGetValue(string key, out BitFieldDefinitionEntry value)
		{
			bool bOk = false;
			value = null;

			// Get properties
			GetProperties();

			// Look
			if (m_aEntries != null)
			{
				foreach (TbxBitFieldDefinitionEntry entry in m_aEntries)
				{
					// Check text
					if (entry != null && entry.Text == key)
					{
						value = entry;
						bOk = true;
						break;
					}
				}
			}

			// Done
			return bOk;
		}

		// Values
		public override ICollection<BitFieldDefinitionEntry> Values
		{
			get
			{
				// Grab properties
				GetProperties();

				List<BitFieldDefinitionEntry> values = null;

				// Copy over
				if (m_aEntries != null)
				{
					// Allocate array
					values = new List<BitFieldDefinitionEntry>(m_aEntries);
				}
				else
				{
					values = new List<BitFieldDefinitionEntry>();
				}

				// Done
				return values;
			}
		}
	}

	/////////////////////////////////////////////////////////////////////////////////////////////////////////////

	internal sealed class TbxBitFieldDefinitionEntry : BitFieldDefinitionEntry
	{
		private ITbxBitFieldDefinitionEntry m_nativeEntry;
		private string m_strText;
		private uint m_nValue;
		private System.Drawing.Color m_colour;

		// Constructor
		internal TbxBitFieldDefinitionEntry(ITbxBitFieldDefinitionEntry nativeEntry)
		{
			m_nativeEntry = nativeEntry;

			// Grab information
			using (new PreventReentrancy())
			{
				nativeEntry.get_Text(out m_strText);

				// Get value
				int value = 0;
				if (HResults.Succeeded(nativeEntry.get_Value(out value)))
					m_nValue = (uint)value;

				// Get colour
				int colour = 0;
				// This is an OLE colour, and it keeps the default empty colour if the call fails.
				if (HResults.Succeeded(nativeEntry.get_Colour(out colour)))
					m_colour = System.Drawing.ColorTranslator.FromOle(colour);
			}
		}

		// Dispose
		public override void Dispose()
		{
			// Release entry
			if (m_nativeEntry != null)
			{
				using (new PreventReentrancy())
				{
					// Check object
					if (Marshal.IsComObject(m_nativeEntry))
						Marshal.ReleaseComObject(m_nativeEntry);
				}

				// Clear
				m_nativeEntry = null;
			}

			// Skip finalization
			GC.SuppressFinalize(this);
		}

		// Finalizer
		~TbxBitFieldDefinitionEntry()
		{
		}

		// Text
		public override string Text
		{
			get { return m_strText; }
		}

		// Value
		public override uint Value
		{
			get { return m_nValue; }
		}

		// Color
		public override System.Drawing.Color Color
		{
			get { return m_colour; }
		}
	}

    /////////////////////////////////////////////////////////////////////////////////////////////////////////////

	internal class TbxBlob : Blob, ITbxBlobNotifications, ITbxBlobNotifications2
	{
		// Fields
		private ITbxBlob m_nativeBlob;
		private Func<DataSelection> m_getDataSelection;
		private int m_connections;
		/// <summary>
		/// The cookie is filled in by SubscribeToObject and is needed to end that subscription.
		/// </summary>
		private int m_cookie;
        /// <summary>
        /// This is updated only by the State getter and is compared in DataChanged to detect a
        /// change.
        /// </summary>
        private DataState m_cachedState;
		private string m_checksum;
        private DataChangedEventArgsHelper m_dataChangedEventArgsHelper = new DataChangedEventArgsHelper();
        /// <summary>
        /// It starts as Immediate to match the getter's default, so a blob without ITbxBlob2 never
        /// reports an availability change.
        /// </summary>
        private DataAvailability m_cachedAvailability = DataAvailability.Immediate;
        private bool m_isDisposed;

		// Constructor
        internal TbxBlob(ITbxBlob nativeBlob, Func<DataSelection> getDataSelection)
        {
				// Cache fields
			    m_nativeBlob = nativeBlob;
                m_getDataSelection = getDataSelection;
        }

		// Dispose
		protected override void Dispose(bool disposing)
		{
			// Do base class
			base.Dispose(disposing);
            // Dispose and the finalizer both come here. The flag makes the unsubscribe and release
            // run at most once.
            if(!m_isDisposed)
            {
                m_isDisposed = true;

			    if (m_nativeBlob != null)
			    {
				    // Check if we need to unsubscribe
				    if (m_connections != 0)
				    {
					    // Unsubscribe
					    NotificationHelper.UnsubscribeFromObject(m_nativeBlob, ref m_cookie);
				    }

				    // Release blob
				    using (new PreventReentrancy())
				    {
					    // ReleaseComObject accepts only runtime-callable wrappers, so a managed
					    // implementation of ITbxBlob is skipped here.
					    if (Marshal.IsComObject(m_nativeBlob))
						    Marshal.ReleaseComObject(m_nativeBlob);
				    }

				    // Clear
				    m_nativeBlob = null;
			    }
            }
		}

		// Finalizer
		~TbxBlob()
		{
			// Dispose of unmanaged resources
			Dispose(false);
		}

		// Name
		public override string Name
		{
			get
			{
				string name = null;

				if (m_nativeBlob != null)
				{
					using (new PreventReentrancy())
					{
						m_nativeBlob.get_Name(out name);
					}
				}

				// Done
				return name;
			}
		}

		// Guid
		public override string Guid
		{
			get
			{
				string guid = null;

				if (m_nativeBlob != null)
				{
					using (new PreventReentrancy())
					{
						m_nativeBlob.get_Guid(out guid);
					}
				}

				// Done
				return guid;
			}
		}

		// Data
		public override byte[] Data
		{
			get
			{
				byte[] data = null;

				if (m_nativeBlob != null)
				{
					using (new PreventReentrancy())
					{
						m_nativeBlob.get_Data(out data);
					}
				}

				// Done
				return data;
			}
		}

        // DataSelection
        public override DataSelection DataSelection
        {
            get
            {
                // The data selection is resolved on every read rather than stored, and the setter
                // discards its value.
                return m_getDataSelection();
            }
            set
            {
            }
        }

		// State
        public override DataState State
        {
            get
            {
				// The state is HasData whenever a native blob is held and NoData once it has been
				// released.
				DataState state = DataState.NoData;
				if(m_nativeBlob != null)
				{
					state = DataState.HasData;
                    m_cachedState = state;
				}

				// Done
				return state;
            }
        }

		// Availability
        public override DataAvailability Availability
        {
            get
            {
				// Check state
                DataAvailability answer = DataAvailability.Immediate;

                using (new PreventReentrancy())
                {
                    if (m_nativeBlob is ITbxBlob2 blob2)
                    {
                        blob2.get_AvailabilityState(out answer);
                        m_cachedAvailability = answer;
                    }
                }

				// Done
                return answer;
            }
        }

		// Subscribe
		protected override void Subscribe()
		{
			// Check connection count
			if (m_connections == 0)
			{
				// Subscribe
				NotificationHelper.SubscribeToObject(m_nativeBlob, this, typeof(ITbxBlobNotifications2), ref m_cookie);
			}

			// Up connection count
			m_connections++;
		}

		// Unsubscribe
		protected override void Unsubscribe()
		{
			// Down connection count
			m_connections--;

			// Last one out shuts off the lights
			if (m_connections == 0)
			{
				// Stop receiving notifications
				NotificationHelper.UnsubscribeFromObject(m_nativeBlob, ref m_cookie);

				// Notify base
				OnNoMoreClients();
			}
		}

		// NoMoreClients
		internal event EventHandler NoMoreClients;
		/// <summary>
		/// This runs after native notifications have been stopped for the last consumer.
		/// </summary>
		protected virtual void OnNoMoreClients()
		{
			if (NoMoreClients != null)
				NoMoreClients(this, EventArgs.Empty);
		}
        
        // DataChanged
		uint ITbxBlobNotifications.DataChanged(ITbxBlob caller)
		{
			try
			{
				// Check blob
				if (caller == m_nativeBlob)
				{
					// Notify consumers
                    if (m_cachedState != this.State)
                    {
                        OnStateChanged(new StateChangedEventArgs(this));
                    }
                    // As with State, the old cached availability is read first, and then the
                    // getter refreshes the cache. A read of Availability anywhere else also
                    // updates the cache, so a change seen there is not reported again here.
                    if (m_cachedAvailability != this.Availability)
                    {
                        OnAvailabilityChanged(EventArgs.Empty);
                    }

					// Calcalate checksum of data
					string checksum = null;
					if (Data != null)
					{
						// Disposing the reader also disposes the memory stream.
						using (BinaryReader reader = new BinaryReader(new MemoryStream(Data)))
						{
							checksum = CalcChecksum(reader);
						}
					}

					// Check if changed
					if (m_cachedAvailability != DataAvailability.Unavailable && checksum != m_checksum)
					{
						m_checksum = checksum;
						OnDataChanged(m_dataChangedEventArgsHelper.GetDataChangedEventArgs(this));
                    }
 				}
			}
			finally
			{
				// Release caller
				using (new PreventReentrancy())
				{
					// The caller reference is released in finally whether or not it matched our
					// blob and even if a handler throws. Every notification hands us a reference
					// that must be given back.
					if (Marshal.IsComObject(caller))
						Marshal.ReleaseComObject(caller);
				}
			}

			// Done
			return 0;
        }

		// Terminating
		uint ITbxBlobNotifications.Terminating(ITbxBlob caller)
		{
			try
			{
				// Check blob
				if (caller == m_nativeBlob)
				{
					// Notify consumers
					OnTerminating(EventArgs.Empty);
				}
			}
			finally
			{
				// Release caller
				using (new PreventReentrancy())
				{
					if (Marshal.IsComObject(caller))
						Marshal.ReleaseComObject(caller);
				}
			}

			// Done
			return 0;
		}

		// DataChanged
		uint ITbxBlobNotifications2.DataChanged(ITbxBlob caller)
		{
			// The v2 notifications forward to the v1 handlers, so both paths behave the same.
			return ((ITbxBlobNotifications)this).DataChanged(caller);
		}

		// Terminating
		uint ITbxBlobNotifications2.Terminating(ITbxBlob caller)
		{
			return ((ITbxBlobNotifications)this).Terminating(caller);
		}

		// DataUnavailable
		uint ITbxBlobNotifications2.DataUnavailable(ITbxBlob caller)
		{
			try
			{
				// Check blob
				if (caller == m_nativeBlob)
				{
					// Notify consumers
					OnAvailabilityChanged(EventArgs.Empty);
				}
			}
			finally
			{
				// Release caller
				using (new PreventReentrancy())
				{
					if (Marshal.IsComObject(caller))
						Marshal.ReleaseComObject(caller);
				}
			}

			// Done
			return 0;
		}

		// Checksum calcultor
		private static string CalcChecksum(BinaryReader reader)
		{
			byte[] hashCode;

			// Create hash generator
			using (SHA256Managed sha = new SHA256Managed())
			{
				// Read in blob
				// Note use of fully managed version, as we don't need compatibilty
				reader.BaseStream.Position = 0;
				// The position is reset before hashing so the whole stream is covered, and reset
				// again after so the reader is left at the start.
				hashCode = sha.ComputeHash(reader.BaseStream);
				reader.BaseStream.Position = 0;
			}

			// Translate hash
			return BitConverter.ToString(hashCode).Replace("-", string.Empty);
		}
	}
}
