using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
	/// <summary>
	/// Abstract class that wraps a property set to provide a <see cref="PropertySet"/>
	/// interface to it.
	/// </summary>
	/// <typeparam name="TKey">Address type of the property set.</typeparam>
	abstract class TbxPropertySet<TKey> : PropertySet, ITbxPropertySetNotifications2, ITbxPropertySetNotifications
	{
		#region Data
		TKey m_name;
		ITbxPropertySet m_nativeProperties;
		ITbxPropertySet2 m_nativeProperties2;
		/// <summary>
		/// Full cache of every property, built from the native set on demand. Null means stale, and
		/// GetPropertiesIfDirty reloads it before the next use.
		/// </summary>
		Dictionary<string, Property> m_propertyWrappers;
		/// <summary>
		/// Per-key cache used only by TryGetValue while the full cache is null and the native set
		/// supports ITbxPropertySet2, so one lookup does not load every property. It is dropped
		/// whenever the full cache is rebuilt or the native data changes.
		/// </summary>
		Dictionary<string, Property> m_individuallyObtainedPropertyWrappers;
		/// <summary>
		/// Subscription count. The native connection opens on the first Subscribe and closes when
		/// the count returns to zero; m_cookie identifies that connection.
		/// </summary>
		int m_connections = 0;
		int m_cookie = 0;
		#endregion
		#region Constructor/Destructor
		/// <summary>
		/// Creates a <see cref="TbxPropertySet{T}"/>.
		/// </summary>
		/// <param name="name">Address of the property set.</param>
		/// <param name="nativeProperties">The native properties to wrap.</param>
		public TbxPropertySet(TKey name, ITbxPropertySet nativeProperties)
		{
			m_nativeProperties = nativeProperties;
			// Null when the native object lacks the second interface, and TryGetValue then loads
			// the full set instead.
			m_nativeProperties2 = nativeProperties as ITbxPropertySet2;
			m_name = name;
		}
		/// <summary>
		/// Destroys a <see cref="TbxPropertySet{T}"/>.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// The native release and disposal of the wrappers happen only on explicit
				// disposal. The finalizer path only calls the base.
				if (disposing)
				{
					CleanUp();
				}
			}
			finally
			{
				// This is in finally so the base always disposes, even if releasing the native
				// object throws.
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Destroys a <see cref="TbxPropertySet{T}"/>.
		/// </summary>
		~TbxPropertySet()
		{
			Dispose(false);
		}
		private void CleanUp()
		{
			
			if (m_nativeProperties != null)
			{
				using (PreventReentrancy pr = new PreventReentrancy())
				{
					if (Marshal.IsComObject(m_nativeProperties))
					    Marshal.ReleaseComObject(m_nativeProperties);
				}
				// Both fields refer to the same runtime wrapper. Nulling them makes the null
				// checks in the operations below skip the native calls.
				m_nativeProperties = null;
				m_nativeProperties2 = null;
			}
			CleanUp(ref m_propertyWrappers);
			CleanUp(ref m_individuallyObtainedPropertyWrappers);
		}
		#endregion
		#region Operations
		/// <summary>
		/// Clears the property set of all properties.
		/// </summary>
		public override void Clear()
		{
			// The keys are copied first because Remove deletes from m_propertyWrappers, and
			// deleting while enumerating its live key collection throws.
			GetPropertiesIfDirty();
			string[] keys = new string[m_propertyWrappers.Keys.Count];
			m_propertyWrappers.Keys.CopyTo(keys,0);

			foreach (string key in keys)
				Remove(key);
		}

		/// <summary>
		/// Removes a property with the given key from the property set.
		/// </summary>
		/// <param name="key">Key of the property to remove.</param>
		/// <returns><c>true</c> if the property was removed.</returns>
		public override bool Remove(string key)
		{
			bool retval = false;
			if (m_nativeProperties != null)
			{
				using (PreventReentrancy pr = new PreventReentrancy())
				{
					// Zero means the native removal succeeded, and only then is the cached wrapper
					// disposed and dropped. Any other result leaves both sides unchanged and
					// returns false.
					if (m_nativeProperties.Remove(key) == 0)
					{
						Property cached;
						if (m_propertyWrappers != null && m_propertyWrappers.TryGetValue(key, out cached))
						{
							IDisposable dispValue = cached.Value as IDisposable;
							if (dispValue != null)
								dispValue.Dispose();
							m_propertyWrappers.Remove(key);
						}
						retval = true;
					}
				}
			}
			return retval;
		}

		/// <summary>
		/// Adds a property with the given value to this property set.
		/// </summary>
		/// <param name="key">Key of the property to add.</param>
		/// <param name="property">Property to add.</param>
		protected override void AddProperty(string key, Property property)
		{
			if (m_nativeProperties != null)
			{
				using (PreventReentrancy pr = new PreventReentrancy())
				{
					TbxProperty[] props = { new TbxProperty
					                      	{ strName = property.Name,
					                      	  objValue = this.ConvertType(key, property.Value, true),
											  bReadOnly = property.ReadOnly}
									      };
					// Only the native set is written here; neither local cache is touched.
					m_nativeProperties.put_Properties(props);
				}
			}
		}

		/// <summary>
		/// Checks if the property set contains a given property key.
		/// </summary>
		/// <param name="key">Property key that we're seeking.</param>
		/// <returns><c>true</c> if the property set contains the specified property.</returns>
		public override bool ContainsKey(string key)
		{
			GetPropertiesIfDirty();
			return m_propertyWrappers.ContainsKey(key);
		}

		/// <summary>
		/// Copies the elements of the <see cref="PropertySet"/> into the specified array.
		/// </summary>
		/// <param name="array">Array to copy to.</param>
		/// <param name="arrayIndex">Starting index in the array.</param>
		public override void CopyTo(KeyValuePair<string, Property>[] array, int arrayIndex)
		{
			GetPropertiesIfDirty();
			((ICollection<KeyValuePair<string, Property>>)m_propertyWrappers).CopyTo(array, arrayIndex);
		}
		/// <summary>
		/// Number of elements in the property set.
		/// </summary>
		public override int Count
		{
			get
			{
				GetPropertiesIfDirty();
				return m_propertyWrappers.Count;
			}
		}

		/// <summary>
		/// Internal-only property set operation that puts a property value directly, without
		/// slowing anything down by doing additional probing or type checks.
		/// </summary>
		/// <param name="key">Key of property to change.</param>
		/// <param name="value">New value to put for property.</param>
		protected override void InternalSetPropertyValue(string key, object value)
		{
			if (m_nativeProperties != null)
			{
				using (PreventReentrancy pr = new PreventReentrancy())
				{
					m_nativeProperties.PutPropertyValue(key,
					                                    this.ConvertType(key, value, true));
				}
			}
		}
		#endregion
		#region Type conversion
		private object ConvertType(string name, object value, bool isPut)
		{
			object retval = value;
			if (isPut)
			{
				// Colors go to the native side as Win32 RGB integers with alpha dropped, e.g.
				// Color.FromArgb(255, 0, 0) becomes 0x000000FF (255). Enums go as their int value,
				// and unboxing to int only succeeds for int-based enums.
				if (value.GetType() == typeof(Color))
					retval = ColorTranslator.ToWin32((Color)value);
				else if (value.GetType().IsEnum)
					retval = (int)value;
			}
			else
			{
				// On read, a value is converted back only when the subclass maps the name to a
				// type. A null type returns the value unchanged.
				Type typeNeeded = GetPropertyTypeFromName(name);
				if (typeNeeded != null)
				{
					if (typeNeeded == typeof(Color))
						retval = ColorTranslator.FromWin32((int)value);
					else if (typeNeeded.IsEnum)
						retval = Enum.ToObject(typeNeeded, value);
					else if (typeNeeded == typeof(ChannelMetrics) && Marshal.IsComObject(value))
						retval = new TbxChannelMetrics((ITbxChannelMetrics)value);
				}
			}
			return retval;
		}

		/// <summary>
		/// Returns the managed type for a property name, or null when no conversion applies.
		/// </summary>
		protected abstract Type GetPropertyTypeFromName(string name);
		#endregion
		#region Dictionary proxy functions


		/// <summary>
		/// Keys used in the property set.
		/// </summary>
		public override ICollection<string> Keys
		{
			get
			{
				GetPropertiesIfDirty();
				return m_propertyWrappers.Keys;
			}
		}


		/// <summary>
		/// Gets a property's value.
		/// </summary>
		/// <param name="key">Key of property we're seeking.</param>
		/// <param name="value">Retrieved value is stored here if the property is found.</param>
		/// <returns><c>true</c> if a property by that name was found.</returns>
		public override bool TryGetValue(string key, out Property value)
		{
			bool retval = false;
			value = null;

			// A loaded full cache is used as is, with no native call.
			if (m_propertyWrappers != null)
			{
				retval = m_propertyWrappers.TryGetValue(key, out value);
			}
			else if (m_nativeProperties2 != null)
			{
				// Per-key path: check the per-key cache first, then ask the native set for just
				// this property and cache the new wrapper.
				if (m_individuallyObtainedPropertyWrappers != null)
					retval = m_individuallyObtainedPropertyWrappers.TryGetValue(key, out value);
				else
					retval = false;
				if (!retval)
				{
					// The property is not cached yet, so we need to get the value and create
					// the property wrapper.
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						TbxProperty property;
						// Any other result leaves value null and returns false, with nothing
						// cached.
						if (m_nativeProperties2.GetProperty(key, out property) == (uint)HRESULT.S_OK)
						{
							retval = true;
							value = new PropertyWrapper(key,
							                            this.ConvertType(key, property.objValue, false),
							                            property.bReadOnly);
							// Save the value we just created.
							if (m_individuallyObtainedPropertyWrappers == null)
								m_individuallyObtainedPropertyWrappers = new Dictionary<string, Property>();
							m_individuallyObtainedPropertyWrappers.Add(key, value);
						}
					}
				}
			}
			else
			{
				// The native side has no per-key lookup, so the whole set is loaded.
				GetPropertiesIfDirty();
				retval = m_propertyWrappers.TryGetValue(key, out value);
			}


			return retval;
		}



		/// <summary>
		/// Values contained in the property set.
		/// </summary>
		public override ICollection<Property> Values
		{
			get
			{
				GetPropertiesIfDirty();
				return m_propertyWrappers.Values;
			}
		}

		/// <summary>
		/// Gets a property value by indexing it by name.
		/// </summary>
		/// <param name="key">Property name.</param>
		/// <returns>Property value with the matching name.</returns>
		public override Property this[string key]
		{
			get
			{
				GetPropertiesIfDirty();
				// A missing key throws KeyNotFoundException, as with Dictionary.
				return m_propertyWrappers[key];
			}
			set
			{
				if (key == null)
					throw new ArgumentNullException("key");
				if (m_nativeProperties != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						uint retval = m_nativeProperties.PutPropertyValue(
						    key, this.ConvertType(key, value.Value, true));

						// Each known native failure code becomes an ArgumentException naming the
						// parameter concerned. Unknown codes get a generic one.
						if (retval != (uint)HRESULT.S_OK)
						{
							switch (retval)
							{
								case HResults.E_INVALIDARG:
									throw new ArgumentException(
									    "value could not be persisted into the property set",
									    "value");
								case HResults.DISP_E_TYPEMISMATCH:
									throw new ArgumentException(
									    "It is not possible to change the type of this property to the " +
									    "one passed", "value");
								case HResults.E_ACCESSDENIED:
									throw new ArgumentException("property is read-only", "key");
								default:
									throw new ArgumentException("value");
							}
						}
					}
				}
			}
		}
		internal TKey Name
		{
			get
			{ return m_name; }
		}
		/// <summary>
		/// The per-key cache is discarded first, so only one cache is ever live. The full set is
		/// then fetched in one native call, but only when the full cache is null. With no native
		/// object the cache becomes empty, so Count is 0 and ContainsKey is false.
		/// </summary>
		private void GetPropertiesIfDirty()
		{
			CleanUp(ref m_individuallyObtainedPropertyWrappers);
			if (m_propertyWrappers == null)
			{
				if (m_nativeProperties != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						TbxProperty[] props;

						m_nativeProperties.get_Properties(out props);

						m_propertyWrappers = new Dictionary<string, Property>(props.Length);
						foreach (TbxProperty prop in props)
						{
							object value = this.ConvertType(prop.strName, prop.objValue, false);
							m_propertyWrappers.Add(prop.strName,
							                       new PropertyWrapper(prop.strName, value,
							                                           prop.bReadOnly));
						}
					}
				}
				else
					m_propertyWrappers = new Dictionary<string, Property>();
			}
		}

		protected override void Subscribe()
		{
			// Only the first subscriber opens the native connection; later calls just count.
			if (m_connections == 0)
			{
				NotificationHelper.SubscribeToObject(m_nativeProperties, this,
				                                     typeof(ITbxPropertySetNotifications2), ref m_cookie);
			}

			m_connections++;
		}

		protected override void Unsubscribe()
		{
			// The connection closes only when the last subscriber leaves.
			m_connections--;
			if (m_connections == 0)
			{
				NotificationHelper.UnsubscribeFromObject(m_nativeProperties, ref m_cookie);
			}
		}
		#endregion

		#region ITbxPropertySetNotifications Members

		uint DordaVio.Toolbox.Integration.Native.ITbxPropertySetNotifications.DataChanged(
			DordaVio.Toolbox.Integration.Native.ITbxPropertySet caller, string strPropName)
		{
			try
			{
				// Notifications from any other object are ignored. A match discards both caches,
				// so the next read reloads from the native set.
				if (caller == m_nativeProperties)
				{
					CleanUp(ref m_propertyWrappers);
					CleanUp(ref m_individuallyObtainedPropertyWrappers);
					// Fire a changed event for the specific property
					OnChanged(new System.ComponentModel.PropertyChangedEventArgs(
					              strPropName));
				}
			}
			finally
			{
				// The caller reference handed to this callback is released in every case,
				// including when OnChanged throws.
				using (PreventReentrancy pr = new PreventReentrancy())
				{
					if (Marshal.IsComObject(caller))
						Marshal.ReleaseComObject(caller);
				}
			}
			// Always reports success to the native caller.
			return 0;
		}

		private void CleanUp(ref Dictionary<string, Property> propertyWrappers)
		{
			if (propertyWrappers != null)
			{
				foreach (Property p in propertyWrappers.Values)
				{
					IDisposable d = p.Value as IDisposable;
					if (d != null)
						d.Dispose();
				}
				// Nulling through ref marks the cache stale for GetPropertiesIfDirty.
				propertyWrappers = null;
			}
		}
		#endregion
		#region ITbxPropertySetNotifications2 Members

		uint ITbxPropertySetNotifications2.DataChanged(ITbxPropertySet caller, string strPropName)
		{
			return ((ITbxPropertySetNotifications)this).DataChanged(caller, strPropName);
		}


		uint ITbxPropertySetNotifications2.Terminating(string strKeyname)
		{
			// The native side is shutting down, so the whole wrapper is disposed, which releases
			// the native object and both caches.
			Dispose();
			return 0;
		}

		#endregion

		/// <summary>
		/// Immutable snapshot of one property. A new value appears only by creating a new wrapper
		/// on reload.
		/// </summary>
		internal class PropertyWrapper : Property
		{
			[ExcludeFromCodeCoverage]
			internal PropertyWrapper(string name, object value, bool readOnly)
			{
				this.Name = name;
				this.Value = value;
				ReadOnly = readOnly;
			}

			public override string Name
			{
				get;
			}

			public override object Value
			{
				get;
			}

			public override bool ReadOnly
			{
				get;
				
			}

		}
	}

	internal class TbxChannelPropertySet : TbxPropertySet<QuantifiedName>
	{
		public TbxChannelPropertySet(QuantifiedName quantifiedName, ITbxPropertySet nativeProperties)
			: base(quantifiedName, nativeProperties)
		{
		}

		protected override Type GetPropertyTypeFromName(string name)
		{
			Type retval = null;

			StandardChannelProperty? propName = null;
			try
			{
				// Names the factory does not recognise throw ArgumentOutOfRangeException and are
				// treated as non-standard, giving null.
				propName = ChannelPropertyFactory.GetStandardPropertyNameFromDisplayName(
					name);
			}
			catch (ArgumentOutOfRangeException)
			{
				/* Ignore the exception, the name is non-standard */
			}
			// Id and DisplayName stay unconverted even though they are standard properties.
			if (propName.HasValue &&
			    propName.Value != StandardChannelProperty.Id &&
			    propName.Value != StandardChannelProperty.DisplayName)
			{
				retval = ChannelPropertyFactory.GetStandardPropertyType(propName.Value);
			}
			
			return retval;

		}
	}
	internal class TbxEventSetPropertySet : TbxPropertySet<string>
	{
		#region Constructor/Destructor
		/// <summary>
		/// Creates a Toolbox event set property set.
		/// </summary>
		/// <param name="name">Type of event set.</param>
		/// <param name="nativeProperties">The native properties to wrap.</param>
		public TbxEventSetPropertySet(string name, ITbxPropertySet nativeProperties) : base(name, nativeProperties)
		{
		}
		#endregion

		protected override Type GetPropertyTypeFromName(string name)
		{
			Type retval = null;

			StandardEventProperty? propName = null;
			try
			{
				propName = EventPropertyFactory.GetStandardPropertyNameFromDisplayName(
					name);
			}
			catch (ArgumentOutOfRangeException)
			{
				/* Ignore the exception, the name is non-standard */
			}
			// Every standard event property gets its factory type; unknown names give null.
			if (propName.HasValue)
			{
				retval = EventPropertyFactory.GetStandardPropertyType(propName.Value);
			}

			return retval;
		}
	}
}
