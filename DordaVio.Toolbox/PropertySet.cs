using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Security.Permissions;

using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox
{
    /// <summary>
    /// Provides a root implementation for the various PropertySet realisations that underly ApplicationState 
    /// and its children.
    /// </summary>
    /// <typeparam name="TKey">An IComparable derived type to use as a unique key for the set.</typeparam>
    /// <remarks>This implementation serializes itself using SerializationInfo, and requires a derived class to
    /// provide the info for <see cref="KeyName"/> and <see cref="DisplayName"/> serialized as <see cref="string"/>
    /// values into the appropriate identifiers. It can serialize any other arbitrary <see cref="Property.Value"/>
    /// however.
    /// </remarks>
    internal abstract class PropertySet<TKey> : PropertySet, ISerializable where TKey : class
    {
        /// <summary>
        /// Private field for storing property objects.
        /// </summary>
        private readonly Dictionary<string, Property> m_properties = new Dictionary<string, Property>();
        /// <summary>
        /// Written into every saved set under the "Version" entry; the deserialising constructor
        /// refuses data whose version is higher than this, so raise it only when the saved layout
        /// changes.
        /// </summary>
        private const int s_version = 1; // Version represents the most recently supported implementation.
        private TKey m_keyName;
        private string m_displayName;
        private const string s_versionIdentifier = "Version";

        protected abstract string TagNameIdentifier
        {
            get;
        }

        protected abstract string DisplayNameIdentifier
        {
            get;
        }

        /// <summary>
        /// Used to get the identifiers that will be installed as defaults in this object during construction.
        /// </summary>
        /// <returns>An array of identifiers.</returns>
        protected abstract string[] GetDefaultIdentifiers();

        /// <summary>
        /// Gets the value of the default property with the given name.
        /// </summary>
        /// <param name="name">Name of the default property</param>
        /// <returns>Zero length default values should be encoded as a null object.</returns>
        protected abstract object GetDefault(string name);

        /// <summary>
        /// Returns a value indicating whether the default property with the given name
        /// is considered read-only.
        /// </summary>
        /// <param name="name">Name of the default property.</param>
        /// <returns>Values returned from this method should be constant across all instances of this object
        /// for a given name.</returns>
        protected abstract bool IsDefaultReadOnly(string name);
        
        /// <summary>
        /// Initialises a new instance of this object with a given <see cref="KeyName"/> and <see cref="RawDisplayName"/>
        /// </summary>
        /// <param name="key">The unique identifier for this instance of this object.</param>
        /// <param name="rawDisplayName">The display name used for this object.</param>
        protected PropertySet(TKey key, string rawDisplayName)
        {
            // The key and display name must be assigned before CreateDefaults runs, because it
            // stores m_keyName under the tag identifier.
            m_keyName = key;
            m_displayName = rawDisplayName;
            // CreateDefaults calls abstract members, so derived overrides run before the derived
            // constructor body and must not rely on fields that body sets.
            this.CreateDefaults();
        }

        /// <summary>
        /// Initialises a new instance of this object with the key and properties from another instance.
        /// </summary>
        /// <param name="key">The unique identifier for this instance of this object.</param>
        /// <param name="rawDisplayName">The display name used for this object.</param>
        /// <param name="copyFrom">An instance of this object implementation that should have it's 
        /// properties copied to the source.</param>
        /// <remarks>Only mutable <see cref="Property.Value"/>s are copied from the source object.</remarks>
        protected PropertySet(TKey key, string rawDisplayName, PropertySet copyFrom) 
            : this(key, rawDisplayName)
        {
            // Each non-read-only entry of the source is written into the matching entry of this set,
            // or added as a new entry when this set's defaults do not install that name.
            foreach (Property p in copyFrom.Values)
            {
                //  Only copy values into property sets that aren't read-only.
                if (!p.ReadOnly)
                {
                    Property existing;
                    if (m_properties.TryGetValue(p.Name, out existing))
                    {
                        ((RealProperty)existing).SetValue(p.Value);
                    }
                    else
                    {
                        m_properties[p.Name] = new RealProperty(p);
                    }
                }
            }
        }
        /// <summary>
        /// Initialises a new instance of this object from a previously serialised instance.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"/> instance from a previously serialised instance of this object.</param>
        /// <param name="context">A <see cref="StreamingContext"/> that was used during the serialisation of the object.</param>
        protected PropertySet(SerializationInfo info, StreamingContext context)
        {
            #region Ensure we have _something_ to work with
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            #endregion
            #region Versioning
            // Ensures that this implementation does not try to parse
            // info setup by a future version of Lorlaria Toolbox
            int expectedVersion = info.GetInt32(s_versionIdentifier);
            // A stream written by a newer implementation is refused rather than half-read; older
            // or equal versions are accepted.
            if (expectedVersion > s_version)
            {
                throw new SerializationException("The version of Lorlaria Toolbox being used to open this object is older than the one used in it's creation");
            }
            #endregion
            // A version of zero or less passes the check above but reads nothing, leaving the set
            // with no entries at all, not even defaults.
            if (expectedVersion >= 1)
            {
                // The "as" cast yields null instead of throwing when the stored value is not a
                // TKey.
                m_keyName = info.GetValue(this.TagNameIdentifier, typeof(TKey)) as TKey;
                m_displayName = info.GetString(this.DisplayNameIdentifier);
                // Defaults go in before the stored entries are copied in, so any saved value
                // overrides its default.
                CreateDefaults();

                // Now move all (presumably) other properties into the object.
                SerializationInfoEnumerator e = info.GetEnumerator();
                while(e.MoveNext())
                {
                    // Every stored entry, including Version, the tag name and the display name,
                    // comes back read-only when the matching default is read-only, and writable
                    // otherwise.
                    Property existing;
                    bool readOnly = m_properties.TryGetValue(e.Name, out existing) && existing.ReadOnly;
                    m_properties[e.Name] = new RealProperty(e.Name, readOnly, e.Value);
                }
            }
        }
        /// <summary>
        /// Assures that the object has all default properties created and assigned.
        /// </summary>
        /// <remarks>If a default property, the Name then the object will not create a new
        /// instance of the property.</remarks>
        private void CreateDefaults()
        {
            // Ensures that our object has the correct values initialised to the default
            // so that there are not group incompatibility issues created with regards to Properties.

            // Note: That properties can be overridden by serialization.

            // Add some default properties. These can be overidden later.
            if(!m_properties.ContainsKey(s_versionIdentifier))
            {
                // The Version entry is guarded because a restored entry may already exist, while
                // the Add calls below throw ArgumentException when their name is already present.
                m_properties.Add(s_versionIdentifier, new RealProperty(s_versionIdentifier, true, s_version));
            }
            
            // Stores m_keyName, which may be null, under the tag identifier as a read-only entry.
            m_properties.Add(TagNameIdentifier, new RealProperty(TagNameIdentifier, true, m_keyName));

            foreach(string name in GetDefaultIdentifiers())
            {
                // Default identifiers must be unique and must not be "Version" or the tag
                // identifier, or Add throws.
                m_properties.Add(name, new RealProperty(name, IsDefaultReadOnly(name), GetDefault(name)));
            }
        }

        /// <summary>
        /// Gets the uninterpreted display name for this object.
        /// </summary>
        /// <remarks>Subsequent calls to this property may answer different values.</remarks>
        internal string RawDisplayName
        {
            get
            {
                return m_displayName;
            }
        }

        /// <summary>
        /// Gets the unique Id for this object.
        /// </summary>
        /// <remarks>Subsequent calls to this property must answer the same value until the object is disposed.</remarks>
        internal TKey KeyName
        {
            get
            {
                return m_keyName;
            }
        }

        /// <summary>
        /// Afterwards the set holds only Version, the tag name and the defaults; any stored
        /// display-name entry or added entry is gone.
        /// </summary>
        public override void Clear()
        {
            // Ensure we clear all (including Version, TagName) before installing the defaults.
            m_properties.Clear();
            // The dictionary is emptied first so that the unguarded Add calls in CreateDefaults
            // cannot throw on names already present.
            CreateDefaults();

            OnChanged(EventArgs.Empty);
        }

        public override bool Remove(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            
            bool returnValue = false;
            Property p;
            // A missing or read-only name returns false and raises no Changed event.
            if (m_properties.TryGetValue(name, out p) && !p.ReadOnly)
            {
                //  Determine if this is a default value and prohibit it from being removed, it is delegated to the base
                //  implementation for resetting to the default value or ignoring if none exists.
                object defaultValue = GetDefault(name);
                // A null default means the name is not a default with a value, so the entry is
                // deleted outright. A default with a value is reset to that value instead, so the
                // name stays present and Remove still returns true.
                if (defaultValue == null)
                {
                    returnValue = m_properties.Remove(name);
                }
                else
                {
                    SetPropertyValue(name, defaultValue);
                    returnValue = true;
                }
            }
            if (returnValue)
            {
                OnChanged(EventArgs.Empty);
            }
            return returnValue;
        }

        /// <summary>
        /// An existing entry is updated in place and a new entry is added as a copy, yet neither
        /// path raises Changed, unlike InternalSetPropertyValue.
        /// </summary>
        protected override void AddProperty(string key, Property property)
        {
            //	Validate
            if(key == null)
            {
                throw new ArgumentNullException("key");
            }
            //  Adding a property must require that the property is identical to the key.
            if (key == property.Name)
            {
                //	Action
                if(m_properties.ContainsKey(key))
                {
                    RealProperty c = m_properties[key] as RealProperty;

                    //  Prevents adding or changing these values from consumers of this object.
                    if(c.ReadOnly)
                    {
                        // This check runs before the type check, so a read-only entry is refused
                        // even when the new value has the same type.
                        throw new ArgumentException("Read-only properties cannot be changed", "key");
                    }
                    else if(PropertySet.TypesCompatible(property.Value, c.Value))
                    {
                        (m_properties[key] as RealProperty).SetValue(property.Value);
                    }
                    else
                    {
                        throw new ArgumentException("Property cannot be changed to an incompatible type", "property");
                    }
                }
                else
                {
                    // Will not add read-only properties.
                    if(property.ReadOnly)
                    {
                        throw new ArgumentException("Read-only properties cannot be added", "key");
                    }
                    // A RealProperty copy is stored so that later changes go through SetValue on
                    // the set's own object rather than on the caller's instance.
                    m_properties.Add(key, new RealProperty(property));
                }
            }
            else
            {
                throw new ArgumentException("key and property name must be identical", "key");
            }
        }

        public override bool ContainsKey(string key)
        {
            if (key == null)
            {
                throw new System.ArgumentNullException("key");
            }
            return m_properties.ContainsKey(key);
        }

        public override void CopyTo(KeyValuePair<string, Property>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, Property>>)m_properties).CopyTo(array, arrayIndex);
        }
        public override int Count
        {
            get
            {
                return m_properties.Count;
            }
        }

        /// <summary>
        /// Null is refused, so setting a value can never remove an entry; removal goes only through
        /// Remove.
        /// </summary>
        protected override void InternalSetPropertyValue(string key, object value)
        {
            // Preconditions:

            //	If key does not exist, value is being set to null.
            if(key == null)
            {
                throw new ArgumentNullException("key");
            }

            //	They want to overwrite an existing key with a null value,
            //	which is not allowed. As a result there is no difference between
            //	Add and Remove (which also assigns null).
            if(value == null)
            {
                throw new ArgumentNullException("value");
            }

            // If property exists, check for types.
            Property property;
            if(TryGetValue(key, out property))
            {
                #region Assuming success, raise changed.
                RealProperty rp = (RealProperty)property;
                // Changed fires only when the value actually differs by Equals, so writing the
                // same value again is silent. The existing property's ReadOnly flag is not checked
                // on this path.
                if (rp.Value == null || !(rp.Value.Equals(value)))
                {
                    rp.SetValue(value);
                    OnChanged(EventArgs.Empty);
                }
                #endregion
            }
            else
            {
                #region Assuming success, raise changed.
                // A new key becomes a writable entry.
                m_properties[key] = new RealProperty(key, false, value);
                OnChanged(EventArgs.Empty);
                #endregion
            }
        }

        /// <summary>
        /// Keys and Values return the live dictionary collections, so they reflect later changes,
        /// and enumerating them while the set changes throws.
        /// </summary>
        public override ICollection<string> Keys
        {
            get
            {
                return m_properties.Keys;
            }
        }

        public override bool TryGetValue(string key, out Property value)
        {
            if (key == null)
            {
               throw new ArgumentNullException("key");
            }
            return m_properties.TryGetValue(key, out value);
        }

        public override ICollection<Property> Values
        {
            get
            {
                return m_properties.Values;
            }
        }

        public override Property this[string key]
        {
            get
            {
                // Get read-only properties.
                if(key == null)
                {
                    throw new ArgumentNullException("key");
                }
                return m_properties[key];
            }
            // Unlike InternalSetPropertyValue, this setter never raises Changed.
            set
            {
                if(key == null)
                {
                    throw new ArgumentNullException("key");
                }
                //  Adding a property must require that the property is identical to the key.
                if (key == value.Name)
                {
                    //	Action
                    Property temp;
                    if(!m_properties.TryGetValue(key, out temp))
                    {
                        if(value.ReadOnly)
                        {
                            //  Refuse to add a read-only value when 'Add'ing a new property.
                            throw new ArgumentException("Adding read-only properties is not supported", "key");
                        }
                        m_properties[key] = new RealProperty(value);
                        return;
                    }

                    RealProperty existingProperty = temp as RealProperty;
                    //  Read-Only properties cannot be set, if they are not then try to coerce the 
                    //  new value into the existing if types are compatible.
                    if(!existingProperty.ReadOnly)
                    {
                        // If the types are incompatible the setter throws, as AddProperty does in
                        // the same case.
                        if(TypesCompatible(value.Value, existingProperty.Value))
                        {
                            existingProperty.SetValue(value.Value);
                            return;
                        }
                        throw new ArgumentException("Property cannot be changed to an incompatible type", "value");
                    }
                    else
                    {
                        throw new ArgumentException("Property is read-only", "key");
                    }
                }
                else
                {
                    throw new System.ArgumentException("Property name and key must be identical", "key");
                }
            }
        }
        #region ISerializable Members

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            #region Ensure parameters
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            #endregion

            // Ensure at least the default tokens are serialized.
            if(!m_properties.ContainsKey(s_versionIdentifier))
            {
                // Version and the tag name are normally always present because CreateDefaults
                // installs them; these fallbacks cover a set whose entries were removed some other
                // way.
                info.AddValue(s_versionIdentifier, s_version);
            }
            if(!m_properties.ContainsKey(TagNameIdentifier))
            {
                info.AddValue(TagNameIdentifier, m_keyName);
            }

            if (!m_properties.ContainsKey(DisplayNameIdentifier))
            {
                // The display name is written from the field only when no entry of that name
                // exists, so a stored entry overrides it; this keeps the same name from being
                // added twice, which AddValue would reject.
                info.AddValue(DisplayNameIdentifier, m_displayName);
            }

            // Manually serialize all Property objects.
            foreach (Property p in m_properties.Values)
            {
                // Every value must itself be serialisable by the formatter in use, or the save
                // fails for the whole set.
                info.AddValue(p.Name, p.Value);
            }
        }

        #endregion

        #region Subscription Overrides

        /// <summary>
        /// The set raises its own Changed event directly, so it has no inner source to attach to.
        /// </summary>
        protected override void Subscribe()
        {
            // Not necessary.
        }

        protected override void Unsubscribe()
        {
            // Not necessary.
        }

        #endregion

        #region RealProperty

        /// <summary>
        /// The concrete property type held by the set; only the owning set may change its value.
        /// </summary>
        protected internal sealed class RealProperty : Property
        {
            private string m_name;
            private bool m_readOnly;
            private object m_value;

            internal RealProperty(string name, bool readOnly, object value)
            {
                m_name = name;
                m_readOnly = readOnly;
                m_value = value;
            }

            internal RealProperty(Property property)
                : this(property.Name, property.ReadOnly, property.Value)
            {
            }

            public override string Name
            {
                get
                {
                    return m_name;
                }
            }

            public override bool ReadOnly
            {
                get
                {
                    return m_readOnly;
                }
            }

            public override object Value
            {
                get
                {
                    return m_value;
                }
            }

            /// <summary>
            /// Only code in this assembly can call this, so outside callers change values only
            /// through the owning set's checked paths.
            /// </summary>
            internal void SetValue(object value)
            {
                m_value = value;
            }
        }

        #endregion
    }
}
