namespace DordaVio.Toolbox.Integration
{
    using System;
    using System.Collections.Generic;

    using DordaVio.DataAnalysis;
    using DordaVio.Toolbox.Integration.Native;

    /// <summary>
    /// A class that represents the properties associated with an outing.
    /// </summary>
    /// <remarks>
    /// This class is based upon the Toolbox's ITbxPropertySet interface.
    /// </remarks>
    internal sealed class TbxOutingProperties : OutingProperties
    {
        #region Fields

        /// <summary>
        /// The <see cref="ITbxPropertySet"/> COM interface.
        /// </summary>
        private ITbxPropertySet m_nativeProperties;

        /// <summary>
        /// A <b>TbxProperty</b> array that contains the available outing properties.
        /// </summary>
        private TbxProperty[] m_properties;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the TbxOutingProperties class.
        /// </summary>
        /// <param name="nativeProperties">The outing properties.</param>
        public TbxOutingProperties(ITbxPropertySet nativeProperties)
        {
            // A null set is accepted: Count is then 0, the indexer throws KeyNotFoundException,
            // and Contains, ContainsKey and TryGetValue return false.
            m_nativeProperties = nativeProperties;
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing">
        /// True when called by managed code; false when called by native code.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The try/finally makes sure base.Dispose always runs, even if releasing the COM
            // object throws.
            try
            {
                // The cached array is cleared only on the managed path; from the finalizer it is
                // simply left for the collector.
                if (disposing)
                {
                    m_properties = null;
                }

                // The COM reference is released on both paths, so a finalized wrapper still drops
                // its hold on the Toolbox property set.
                if (m_nativeProperties != null)
                {
                    using (new PreventReentrancy())
                    {
                        // Marshal.ReleaseComObject throws ArgumentException for an object that is
                        // not a COM object, such as a managed implementation of ITbxPropertySet.
                        if (System.Runtime.InteropServices.Marshal.IsComObject(m_nativeProperties))
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(m_nativeProperties);
                        }
                    }

                    // With the field null, a second Dispose does nothing and every lookup treats
                    // the property set as unavailable.
                    m_nativeProperties = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Destructs the object.
        /// </summary>
        ~TbxOutingProperties()
        {
            Dispose(false);
        }

        #endregion

        #region IDictionary<StandardOutingProperty, object> Members

        /// <summary>
        /// Gets the number of elements contained in the dictionary.
        /// </summary>
        /// <value>
        /// The number of elements contained in the dictionary.
        /// </value>
        public override int Count
        {
            // Counts only the standard properties kept by the Properties filter, not every
            // property the Toolbox reports. The first access fetches and caches the list.
            get
            {
                int nCount = 0;
                TbxProperty[] properties = Properties;

                if (properties != null)
                {
                    nCount = properties.Length;
                }

                return nCount;
            }
        }

        /// <summary>
        /// Gets the element with the specified standard outing property from the dictionary.
        /// </summary>
        /// <value>
        /// The element with the specified standard outing property from the dictionary.
        /// </value>
        /// <param name="property">The standard outing property of the element to get.</param>
        /// <exception cref="System.Collections.Generic.KeyNotFoundException">
        /// <b>property</b> does not exist in the collection.
        /// </exception>
        public override object this[StandardOutingProperty property]
        {
            get
            {
                object value = null;
                // The value is read from the Toolbox on every call, while Values, Keys and CopyTo
                // use the snapshot cached by Properties. The two can disagree if the value changes
                // in the Toolbox after the snapshot was taken.
                string name = DetermineRawPropertyName(property);

                if (name != null)
                {
                    TbxProperty[] properties = Properties;

                    if (m_nativeProperties != null)
                    {
                        using (new PreventReentrancy())
                        {
                            // The HRESULT is not checked here. A failed read returns whatever the
                            // out parameter holds instead of throwing; TryGetValue is the lookup
                            // that reports failure.
                            m_nativeProperties.GetPropertyValue(name, out value);
                        }
                    }
                    else
                    {
                        // A disposed or null-backed set reports every key as missing.
                        throw new KeyNotFoundException("Property not available");
                    }
                }
                else
                {
                    // An enum value with no mapping in DetermineRawPropertyName is treated as an
                    // unknown key.
                    throw new KeyNotFoundException("Unknown property requested");
                }

                return value;
            }
        }

        /// <summary>
        /// Determines whether the dictionary contains a specific standard outing property and value.
        /// </summary>
        /// <param name="item">The object to locate in the collection.</param>
        /// <returns>
        /// true if <b>item</b> is found in the collection; otherwise, false.
        /// </returns>
        public override bool Contains(KeyValuePair<StandardOutingProperty, object> item)
        {
            bool contains = false;
            object value = null;
            string name = DetermineRawPropertyName(item.Key);

            if (name != null)
            {
                TbxProperty[] properties = Properties;

                if (m_nativeProperties != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeProperties.GetPropertyValue(name, out value);
                    }

                    // object.Equals compares boxed values, so type must match as well as value. A
                    // stored Int32 5 does not equal an Int16 5, and the result is false.
                    contains = object.Equals(value, item.Value);
                }
            }

            return contains;
        }

        /// <summary>
        /// Determines whether the dictionary contains a specific standard outing property.
        /// </summary>
        /// <param name="key">The standard outing property to locate in the collection.</param>
        /// <returns>
        /// true if the collection contains an element with the specified standard outing property; 
        /// otherwise, false.
        /// </returns>
        public override bool ContainsKey(StandardOutingProperty key)
        {
            object value = null;
            // Presence means the Toolbox returned a non-null value. A property that exists but
            // holds null reports false, while TryGetValue reports true for it.
            string name = DetermineRawPropertyName(key);

            if (name != null)
            {
                TbxProperty[] properties = Properties;

                if (m_nativeProperties != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeProperties.GetPropertyValue(name, out value);
                    }
                }
            }

            return value != null;
        }

        /// <summary>
        /// Copies the elements of the dictionary to an <see cref="System.Array"/>, starting at a 
        /// particular <see cref="System.Array"/> index.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional Array that is the destination of the 
        /// <see cref="KeyValuePair{TKey,TValue}"/> objects copied from the dictionary. 
        /// The <see cref="System.Array"/> must have zero-based indexing.
        /// </param>
        /// <param name="arrayIndex">
        /// The zero-based index in <b>array</b> at which copying begins.
        /// </param>
        public override void CopyTo(KeyValuePair<StandardOutingProperty, object>[] array, int arrayIndex)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            if (arrayIndex < 0)
            {
                throw new ArgumentOutOfRangeException("arrayIndex");
            }

            if (array.Rank != 1)
            {
                throw new ArgumentException("array is multidimensional", "array");
            }

            // This check does not depend on how many properties exist. An arrayIndex equal to
            // array.Length is always rejected, so an empty array throws even when nothing would be
            // copied.
            if (array.Length <= arrayIndex)
            {
                throw new ArgumentException("arrayIndex is equal to or greater than the length of array", "arrayIndex");
            }

            TbxProperty[] properties = Properties;

            // Example: array.Length 10 and arrayIndex 7 leave 3 free slots, so 4 standard
            // properties throw here before anything is written.
            if ((array.Length - arrayIndex) < properties.Length)
            {
                throw new ArgumentException(
                    "The number of elements in the source ICollection is greater than the available space from arrayIndex to the end of the destination array",
                    "array");
            }

            int index = arrayIndex;
            
            foreach (TbxProperty property in properties)
            {
                // DeterminePropertyFromName throws for names it does not know. This cannot happen
                // here only while its name list matches IsStandardOutingProperty, which filtered
                // the snapshot.
                array[index] = new KeyValuePair<StandardOutingProperty, object>(
                    DeterminePropertyFromName(property.strName),
                    property.objValue);

                index++;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the the dictionary is read-only.
        /// </summary>
        /// <value>
        /// true if the interface is read-only; otherwise, false.
        /// </value>
        public override bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets an <see cref="System.Collections.Generic.ICollection{TKey}"/> containing the 
        /// standard outing properties of the dictionary.
        /// </summary>
        /// <value>
        /// An <see cref="System.Collections.Generic.ICollection{TKey}"/> containing the standard 
        /// outing properties of the dictionary.
        /// </value>
        public override ICollection<StandardOutingProperty> Keys
        {
            get
            {
                StandardOutingProperty[] properties = null;
                TbxProperty[] rawProperties = Properties;

                if (rawProperties != null)
                {
                    // A new array is built on each call, in the Toolbox's order, so callers cannot
                    // alter the cached snapshot through it.
                    properties = new StandardOutingProperty[rawProperties.Length];
                    uint index = 0;

                    foreach (TbxProperty property in rawProperties)
                    {
                        properties[index] = DeterminePropertyFromName(property.strName);
                        index++;
                    }
                }
                else
                {
                    properties = new StandardOutingProperty[0];
                }

                return properties;
            }
        }

        /// <summary>
        /// Gets the value associated with the specified standard outing property.
        /// </summary>
        /// <param name="key">The standard outing property to locate.</param>
        /// <param name="value">
        /// When this method returns, the value associated with the specifed key, if the key is found; 
        /// otherwise, the default value for the type of the <b>value</b> parameter. 
        /// This parameter is passed uninitialized.
        /// </param>
        /// <returns>
        /// true if the dictionary contains an element with the specified standard outing property; 
        /// otherwise, false.
        /// </returns>
        public override bool TryGetValue(StandardOutingProperty key, out object value)
        {
            bool retrieved = false;

            value = null;

            string name = DetermineRawPropertyName(key);

            if (name != null)
            {
                TbxProperty[] properties = Properties;

                if (m_nativeProperties != null)
                {
                    using (new PreventReentrancy())
                    {
                        // Success is judged by the HRESULT alone, so a successful read of a null
                        // value still returns true.
                        retrieved = HResults.Succeeded(m_nativeProperties.GetPropertyValue(name, out value));
                    }
                }
            }

            return retrieved;
        }

        /// <summary>
        /// Gets an <see cref="System.Collections.Generic.ICollection{TValue}"/> containing the 
        /// values in the dictionary.
        /// </summary>
        /// <value>
        /// An <see cref="System.Collections.Generic.ICollection{TValue}"/> containing the values 
        /// in the dictionary.
        /// </value>
        public override ICollection<object> Values
        {
            get
            {
                object[] values = null;
                TbxProperty[] properties = Properties;

                if (properties != null)
                {
                    values = new object[properties.Length];
                    uint index = 0;

                    foreach (TbxProperty property in properties)
                    {
                        // Values come from the snapshot taken when the cache was built, not from a
                        // fresh native read.
                        values[index] = property.objValue;
                        index++;
                    }
                }
                else
                {
                    values = new object[0];
                }

                return values;
            }
        }

        #endregion

        #region OutingProperties Members

        /// <summary>
        /// Subscribes to any events that this object is interested in.
        /// </summary>
        /// <remarks>
        /// For this object, we're not really interested in any events.
        /// </remarks>
        protected override void Subscribe()
        {
        }

        /// <summary>
        /// Unsubscribes from any events that this object is interested in.
        /// </summary>
        /// <remarks>
        /// For this object, we're not really interested in any events.
        /// </remarks>
        protected override void Unsubscribe()
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Determines the raw property name associated with the specified standard outing property.
        /// </summary>
        /// <param name="property">The standard outing property.</param>
        /// <returns>The raw outing property name.</returns>
        private string DetermineRawPropertyName(StandardOutingProperty property)
        {
            // These strings must match the Toolbox's property names exactly, including case and
            // spacing. The same set appears in DeterminePropertyFromName and
            // IsStandardOutingProperty, and all three must change together.
            switch (property)
            {
                case StandardOutingProperty.CarName:
                    return "Car name";

                case StandardOutingProperty.CreateDate:
                    return "Create date";

                case StandardOutingProperty.DatasetType:
                    return "Dataset type";

                case StandardOutingProperty.DriverComment:
                    return "Driver comment";

                case StandardOutingProperty.DriverName:
                    return "Driver name";

                case StandardOutingProperty.EngineTest:
                    return "Engine test";

                case StandardOutingProperty.FastLapNumber:
                    return "Fast lap number";

                case StandardOutingProperty.FastLapTime:
                    return "Fast lap time";

                case StandardOutingProperty.FirstLapNumber:
                    return "First lap number";

                case StandardOutingProperty.LastLapNumber:
                    return "Last lap number";

                case StandardOutingProperty.LongComment:
                    return "Long comment";

                case StandardOutingProperty.OutingNumber:
                    return "Outing number";

                case StandardOutingProperty.SessionNumber:
                    return "Session number";

                case StandardOutingProperty.ShortComment:
                    return "Short comment";

                case StandardOutingProperty.SystemDetails:
                    return "System details";

                case StandardOutingProperty.TimeZone:
                    return "Time zone";

                case StandardOutingProperty.TrackName:
                    return "Track name";

                case StandardOutingProperty.UTCDifference:
                    return "UTC difference";

                default:
                    // Null tells callers that the property has no Toolbox name; they treat it as
                    // an unknown key.
                    return null;
            }
        }

        /// <summary>
        /// Determines the standard outing property associated with the given raw property name.
        /// </summary>
        /// <param name="name">The raw name of the outing property.</param>
        /// <returns>The standard outing property.</returns>
        private StandardOutingProperty DeterminePropertyFromName(string name)
        {
            switch (name)
            {
                case "Car name":
                    return StandardOutingProperty.CarName;

                case "Create date":
                    return StandardOutingProperty.CreateDate;

                case "Dataset type":
                    return StandardOutingProperty.DatasetType;

                case "Driver comment":
                    return StandardOutingProperty.DriverComment;

                case "Driver name":
                    return StandardOutingProperty.DriverName;

                case "Engine test":
                    return StandardOutingProperty.EngineTest;

                case "Fast lap number":
                    return StandardOutingProperty.FastLapNumber;

                case "Fast lap time":
                    return StandardOutingProperty.FastLapTime;

                case "First lap number":
                    return StandardOutingProperty.FirstLapNumber;

                case "Last lap number":
                    return StandardOutingProperty.LastLapNumber;

                case "Long comment":
                    return StandardOutingProperty.LongComment;

                case "Outing number":
                    return StandardOutingProperty.OutingNumber;

                case "Session number":
                    return StandardOutingProperty.SessionNumber;

                case "Short comment":
                    return StandardOutingProperty.ShortComment;

                case "System details":
                    return StandardOutingProperty.SystemDetails;

                case "Time zone":
                    return StandardOutingProperty.TimeZone;

                case "Track name":
                    return StandardOutingProperty.TrackName;

                case "UTC difference":
                    return StandardOutingProperty.UTCDifference;

                default:
                    // Reaching this means a name passed IsStandardOutingProperty but has no case
                    // here.
                    throw new ArgumentOutOfRangeException("name");
            }
        }

        /// <summary>
        /// Determines whether the specified property should be exposed in our standard-outing-property-dictionary.
        /// </summary>
        /// <param name="name">The name of the outing property.</param>
        /// <returns>
        /// true if the outing property should be exposed; otherwise, false.
        /// </returns>
        private bool IsStandardOutingProperty(string name)
        {
            bool isStandard = false;

            // The string switch is case-sensitive, so "car name" is not standard. A null name
            // falls through and yields false.
            switch (name)
            {
                case "Car name":
                case "Driver comment":
                case "Driver name":
                case "Create date":
                case "Engine test":
                case "Dataset type":
                case "Long comment":
                case "Fast lap number":
                case "Last lap number":
                case "Fast lap time":
                case "Outing number":
                case "Short comment":
                case "First lap number":
                case "Session number":
                case "System details":
                case "UTC difference":
                case "Time zone":
                case "Track name":
                    isStandard = true;
                    break;
            }

            return isStandard;
        }

        /// <summary>
        /// Gets the collection of outing properties.
        /// </summary>
        /// <value>
        /// A <b>TbxProperty</b> array holding the outing properties.
        /// </value>
        private TbxProperty[] Properties
        {
            get
            {
                // The filtered list is fetched once and reused. After Dispose the field is null
                // again, and a rebuild finds no native set and caches an empty array.
                if (m_properties == null)
                {
                    if (m_nativeProperties != null)
                    {
                        using (new PreventReentrancy())
                        {
                            TbxProperty[] allProperties;

                            // A failed fetch caches an empty array, so the native call is not
                            // retried for the life of this object.
                            if (HResults.Succeeded(m_nativeProperties.get_Properties(out allProperties)))
                            {
                                List<TbxProperty> standardProperties = new List<TbxProperty>();

                                foreach (TbxProperty property in allProperties)
                                {
                                    if (IsStandardOutingProperty(property.strName))
                                    {
                                        standardProperties.Add(property);
                                    }
                                }

                                // The result keeps the Toolbox's order and any duplicate names it
                                // returns. A duplicate appears twice in Keys and counts twice in
                                // Count.
                                m_properties = new TbxProperty[standardProperties.Count];
                                standardProperties.CopyTo(m_properties);
                            }
                            else
                            {
                                m_properties = new TbxProperty[0];
                            }
                        }
                    }
                    else
                    {
                        m_properties = new TbxProperty[0];
                    }
                }

                return m_properties;
            }
        }

        #endregion
    }
}
