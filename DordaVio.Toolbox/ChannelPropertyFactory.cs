using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Threading;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox
{
    /// <summary>
    /// Public Interface to the Channel Property Factory 
    /// </summary>
    [Serializable]
    public sealed class ChannelPropertyFactory : DordaVio.DataAnalysis.ChannelPropertyFactory, ISerializable, INotifyPropertyChanged
    {
        private bool m_parentSet;
        private TbxChannelPropertyFactory m_propertyFactoryImplementation;
        private Storage m_storage;
        /// <summary>
        /// Written with every save; a reader refuses any stream whose version is higher than this.
        /// </summary>
        private const int m_version = 1;
        private const int m_version1 = 1;
        private const string m_countIdentifier = "Count";
        private const string m_versionIdentifier = "Version";

        /// <summary>
        /// Creates a new instance of a property factory that derives from the parent, and serializes
        /// missing or unnamed properties.
        /// </summary>
        /// <param name="parent">Parent for the property factory</param>
        public ChannelPropertyFactory(DordaVio.DataAnalysis.ChannelPropertyFactory parent)
        {
            // Only a native-backed parent can be linked, since the link is made between the two
            // native factories.
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            if (!(parent is TbxChannelPropertyFactory))
            {
                throw new NotSupportedException("Currently we only support parent Channel Property Factories provided by the ADM");
            }
            // The native factory must exist before Initialise, which writes the link into it.
            CreateNativePropertyFactory();
            Initialise(parent);
        }

        /// <summary>
        /// The native factory is built before the null check, so a null info still leaves a created
        /// native object behind.
        /// </summary>
        private ChannelPropertyFactory(SerializationInfo info, StreamingContext context)
        {
            CreateNativePropertyFactory();

            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // it is much easier than serialization to just get back all of the relevant values
            // and push them all into the native implementation since interop gets complex
            // and this is not a performance critical path
            int expectedVersion = info.GetInt32(m_versionIdentifier);
            // A stream written by a newer build is refused, not read in part.
            if (expectedVersion > m_version)
            {
                throw new SerializationException("The version of Lorlaria Toolbox being used to open this object is older than the one used in it's creation");   
            }

            // Version 1 and any later version up to m_version are read with the same layout.
            if (expectedVersion >= m_version1)
            {
                // get the number of properties
                int propertyCount = info.GetInt32(m_countIdentifier);

                // iterate over all quantified names and find the proeprty sets for them
                var entryEnumerator = info.GetEnumerator();
                while (entryEnumerator.MoveNext())
                {
                    // Only entries holding a Property array are property sets; the scalar Version
                    // and Count entries fall out here.
                    Property[] properties = entryEnumerator.Value as Property[];
                    if (properties == null)
                    {
                        // the version and count entries hold no properties
                        continue;
                    }

                    // The entry name is the ToString of the saved key, rebuilt here into a
                    // QuantifiedName.
                    QuantifiedName name = new QuantifiedName(entryEnumerator.Name);

                    // set all of the property values
                    PropertySet propertySet = m_propertyFactoryImplementation[name];
                    foreach (Property property in properties)
                    {
                        propertySet.SetPropertyValue(property.Name, property.Value);
                    }
                    --propertyCount;
                }
            }
        }

        /// <summary>
        /// Cleans up any resources being used.
        /// </summary>
        /// <param name="disposing">A <see cref="System.Boolean">Boolean</see> value.</param>
        protected override void Dispose(bool disposing)
        {
            // The finally makes base disposal run even if native disposal throws.
            try
            {
                if (disposing)
                {
                    // disconnect before disposing
                    m_propertyFactoryImplementation.Changed -= PropertyFactoryPropertySetPropertiesChanged;
                    m_propertyFactoryImplementation.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Provides the object with it's initial parent
        /// IE the real channel property factory itself
        /// </summary>
        /// <param name="parent"></param>
        public void Initialise(DordaVio.DataAnalysis.ChannelPropertyFactory parent)
        {
            // The parent can be linked only once; a second call throws even with the same parent.
            if (m_parentSet)
            {
                throw new InvalidOperationException("Parent is already set");
            }
            var parentNative = parent as TbxChannelPropertyFactory;
            if (parentNative == null)
            {
                throw new NotSupportedException(
                    "Currently we only support parent Channel Property Factories provided by the ADM");
            }

            // Linking is done with reentrancy blocked, so change notifications raised by the
            // native call do not come back in mid-link.
            using (new PreventReentrancy())
            {
                // m_parentSet is set only on a successful HRESULT; a failure leaves the object
                // unlinked and throws.
                if (HResults.Succeeded(m_propertyFactoryImplementation.NativeChannelPropertyFactory.put_LinkedFactory(parentNative.NativeChannelPropertyFactory)))
                {
                    m_parentSet = true;
                    return;
                }

                throw new ArgumentException("Failed to set parent Channel Property Factory");
            }
        }

        /// <summary>
        /// Creates the underlying ChannelPropertyFactory object
        /// </summary>
        private void CreateNativePropertyFactory()
        {
            try
            {
                // The calling thread is put into a single-threaded apartment before the COM object
                // is made; this has effect only if the thread's apartment is not yet fixed.
                Thread.CurrentThread.TrySetApartmentState(ApartmentState.STA);
                ChannelPropertyFactoryClass nativeFactory = new ChannelPropertyFactoryClass();
                m_storage = new Storage(nativeFactory);
                // Storage and the managed wrapper share one native factory object.
                m_propertyFactoryImplementation = new TbxChannelPropertyFactory((ITbxChannelPropertyFactory4)nativeFactory);
                // Native changes are passed on through OnChanged as this object's own Changed
                // event.
                m_propertyFactoryImplementation.Changed += PropertyFactoryPropertySetPropertiesChanged;
            }
            catch (COMException)
            {
                // Any COM failure here becomes an InvalidOperationException, and its original
                // exception is dropped.
                throw new InvalidOperationException("Unable to initialise underlying storage");
            }
        }

        /// <summary>
        /// Default lookup asks toolbox to create something if it doesn't exist
        /// </summary>
        /// <param name="userName">User defined name for the quantified name</param>
        /// <param name="quantity">Quantity we'll be interested in - and that it should use for deriving properties</param>
        /// <returns>
        /// A QuantifiedName based upon the input parameters, that can be used as an index to return this entry
        /// in the future
        /// </returns>
        public override QuantifiedName LookupQuantifiedName(string userName, Quantity quantity)
        {
            return m_propertyFactoryImplementation.LookupQuantifiedName(userName, quantity);
        }

        /// <summary>
        /// Called by InteractiveAgent.  Allows quantified names to suggest that they know more about an interesting
        /// object than we will guess from a simple user named string
        /// </summary>
        /// <param name="userName">User defined name e.g. "rotor.Source.Pressure"</param>
        /// <returns>
        /// An array of QuantifiedName objects - ordered by relevance, that the interactive agent can
        /// link to for future data display.
        /// </returns>
        public override QuantifiedName[] SuggestQuantifiedName(string userName)
        {
            return m_propertyFactoryImplementation.SuggestQuantifiedName(userName);
        }

        public override RemoveOption CanRemove(QuantifiedName key)
        {
            return m_propertyFactoryImplementation.CanRemove(key);
        }

        public override void Clear()
        {
            m_propertyFactoryImplementation.Clear();
        }

        public override bool ContainsKey(QuantifiedName key)
        {
            return m_propertyFactoryImplementation.ContainsKey(key);
        }

        public override void CopyTo(KeyValuePair<QuantifiedName, PropertySet>[] array, int arrayIndex)
        {
            m_propertyFactoryImplementation.CopyTo(array, arrayIndex);
        }

        public override int Count
        {
            get { return m_propertyFactoryImplementation.Count; }
        }

        public override ICollection<QuantifiedName> Keys
        {
            get { return m_propertyFactoryImplementation.Keys; }
        }

        public override PropertyFactory<QuantifiedName> Parent
        {
            get { return m_propertyFactoryImplementation.Parent; }
        }

        public override bool Remove(QuantifiedName key)
        {
            return m_propertyFactoryImplementation.Remove(key);
        }

        public override void Revert(QuantifiedName key)
        {
            m_propertyFactoryImplementation.Revert(key);
        }

        public override bool TryGetValue(QuantifiedName key, out PropertySet value)
        {
            return m_propertyFactoryImplementation.TryGetValue(key, out value);
        }

        public override ICollection<PropertySet> Values
        {
            get { return m_propertyFactoryImplementation.Values; }
        }

        /// <summary>
        /// Left empty, since change events come through the Changed handler hooked at creation.
        /// </summary>
        protected override void Subscribe()
        {
        }

        protected override void Unsubscribe()
        {
        }

        void PropertyFactoryPropertySetPropertiesChanged(object sender, PropertyFactoryItemChangedEventArgs<QuantifiedName> e)
        {
            OnChanged(e);
        }

        #region Implementation of ISerializable

        /// <summary>
        /// Adds an internal item to version and count identifiers then calls into the property factory itself
        /// to add the items within that to the serialization info structure given
        /// </summary>
        /// <param name="info">Info we're serializing into</param>
        /// <param name="context">Context in which serialization is taking place</param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // add the version so that we can support upgrades if we need to
            info.AddValue(m_versionIdentifier, m_version);
            info.AddValue(m_countIdentifier, m_propertyFactoryImplementation.Count);

            // now we write some information about each property set contained within us
            foreach(KeyValuePair<QuantifiedName, PropertySet> entry in m_propertyFactoryImplementation)
            {
                // get all of the values that are writable
                Property[] allProperties = new Property[entry.Value.Values.Count];
                entry.Value.Values.CopyTo(allProperties, 0);
                List<Property> writableProperties = new List<Property>();
                foreach (Property property in allProperties)
                {
                    // Read-only properties are derived from defaults or the parent, so only
                    // writable settings are saved and restored.
                    if (!property.ReadOnly)
                    {
                        writableProperties.Add(property);
                    }
                }

                Property[] allWritableProperties = new Property[writableProperties.Count];
                writableProperties.CopyTo(allWritableProperties);

                // grab all the properties as an enumerable, and write them as something we can read
                // it is my understanding that key will be the ToString() of the key itself - any
                // overrides would not have any effect in this method
                info.AddValue(entry.Key.ToString(), allWritableProperties);
            }
        }

        #endregion

        #region Implementation of INotifyPropertyChanged

        /// <summary>
        /// A hook to subscribe to the native object property changed events
        /// this means we must not keep a copy of the C# object around - too many surprises might
        /// occur
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Subscribers are stored on the inner factory, so handlers added here are raised with
            // that object as sender.
            add { m_propertyFactoryImplementation.PropertyChanged += value; }
            remove { m_propertyFactoryImplementation.PropertyChanged -= value; }
        }

        #endregion
    }
}
