/*
 * Provides an event property factory, a dictionary of named PropertySets, backed by a native COM
 * object wrapped in TbxEventPropertyFactory, and saves its contents through ISerializable. Both
 * constructors create the native object first. The public constructor then links it to a parent,
 * which must itself be a TbxEventPropertyFactory, while the deserialization constructor instead
 * refills property values from the stream and leaves the parent unset. All dictionary members,
 * change events and PropertyChanged subscriptions go straight to the implementation object. Saving
 * writes a version, a count of property sets, and one array of writable properties per set key,
 * and loading reads them back in the same shape.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.ComponentModel;
using System.Threading;
using DordaVio.Toolbox.Integration;
using DordaVio.Toolbox.Integration.Native;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox
{
    [Serializable]
    public sealed class EventPropertyFactory : DataAnalysis.EventPropertyFactory, ISerializable, INotifyPropertyChanged
    {
        /// <summary>
        /// The parent type is checked here and again in Initialise. The native factory must exist
        /// before Initialise, because Initialise links it to the parent's native factory. After
        /// this constructor m_parentSet is true, so any later call to Initialise throws.
        /// </summary>
        public EventPropertyFactory( DataAnalysis.EventPropertyFactory parent )
        {
            if( parent == null )
            {
                throw new ArgumentNullException( "parent" );
            }

            if( !( parent is TbxEventPropertyFactory ) )
            {
                throw new NotSupportedException( "Currently we only support parent Event Property Factories provided by the ADM" );
            }

            CreateNativePropertyFactory();

            Initialise( parent );
        }

        /// <summary>
        /// Rebuilds only the property values. Each stored entry other than Version and Count is
        /// taken as a property set key, and its Property array is written into the set of that name
        /// in the new native factory. The parent is not linked here, so Initialise can still be
        /// called once afterwards.
        /// </summary>
        private EventPropertyFactory( SerializationInfo info, StreamingContext context )
        {
            CreateNativePropertyFactory();

            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // Retrieve and check the version number
            int version = info.GetInt32(m_versionIdentifier);

            // Check version
            if( version > m_version )
            {
                throw new SerializationException( "The version of Lorlaria Toolbox being used to open this object is older than the one used in it's creation" );
            }

            // With m_version and m_version1 both 1, a stored Version of 2 is refused above, a
            // Version of 1 reaches this block, and 0 or less skips it, leaving every set
            // untouched.
            if( version >= m_version1 )
            {
                // Get the number outer dictionary elements
                Int32 count = info.GetInt32( m_countIdentifier );
                SerializationInfoEnumerator enumerator = info.GetEnumerator();

                // Load the property sets in
                while( enumerator.MoveNext() )
                {
                    // Version and Count share the SerializationInfo with the set entries, so they
                    // are skipped by name; every other entry name must be a property set key.
                    if( enumerator.Name == m_versionIdentifier || enumerator.Name == m_countIdentifier )
                    {
                        continue;
                    }

                    PropertySet set = m_propertyFactoryImplementation[ enumerator.Name ];

                    Property[] properties = enumerator.Value as Property[];

                    foreach( Property property in properties )
                    {
                        set.SetPropertyValue( property.Name, property.Value );
                    }

                    count--;
                }
            }
        }

        /// <summary>
        /// The change handler is unhooked before the implementation is disposed, so it can make no
        /// further OnChanged calls on this object. base.Dispose runs in the finally block even if
        /// that disposal throws.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            try
            {
                if (disposing)
                {
                    m_propertyFactoryImplementation.Changed -= PropertyFactoryPropertySetPropertiesChanged;
                    m_propertyFactoryImplementation.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #region DordaVio.DataAnalysis.EventPropertyFactory

        /// <summary>
        /// Links the native factory to the parent's native factory, and can succeed only once per
        /// instance. A repeat call throws InvalidOperationException. A failing HRESULT throws
        /// ArgumentException and leaves the parent unset, so a retry is possible.
        /// </summary>
        public void Initialise( DataAnalysis.EventPropertyFactory parent )
        {
            if( m_parentSet )
            {
                throw new System.InvalidOperationException( "Parent is already set" );
            }

            TbxEventPropertyFactory tbxParent = parent as TbxEventPropertyFactory;

            if( tbxParent == null )
            {
                throw new NotSupportedException( "Currently we only support parent Event Property Factories provided by the ADM" );
            }
            using( new PreventReentrancy() )
            {
                if( HResults.Succeeded( m_propertyFactoryImplementation.NativeEventPropertyFactory.put_LinkedFactory( tbxParent.NativeEventPropertyFactory ) ) )
                {
                    m_parentSet = true;
                }
                else
                {
                    throw new ArgumentException( "Failed to set parent Event Property Factory" );
                }
            }
        }

        /// <summary>
        ///  Creates the native element used to generate properties
        /// </summary>
        private void CreateNativePropertyFactory()
        {
            // A COMException from creating or wrapping the native object is replaced with
            // InvalidOperationException, and its details are dropped. The same COM instance is
            // held by both m_storage and the implementation, and the Changed subscription made
            // here is the one Dispose removes.
            try
            {
                // An STA is requested on whichever thread constructs this. A running thread whose
                // apartment is already set keeps it, and the COM object is created in that apartment.
                Thread.CurrentThread.TrySetApartmentState( ApartmentState.STA );
                using( new PreventReentrancy() )
                {
                    object instance = new EventPropertyFactoryClass();
                    m_storage = new Storage( instance );

                    m_propertyFactoryImplementation = new TbxEventPropertyFactory( instance as ITbxEventPropertyFactory );
                    m_propertyFactoryImplementation.Changed += PropertyFactoryPropertySetPropertiesChanged;
                }
            }
            catch( COMException )
            {
                throw new InvalidOperationException( "Unable to initialise underlying storage" );
            }
        }

        #endregion

        #region DataAnalysis.PropertyFactory overides

        public override RemoveOption CanRemove( string key )
        {
            return m_propertyFactoryImplementation.CanRemove( key );
        }

        public override void Clear()
        {
            m_propertyFactoryImplementation.Clear();
        }

        public override bool ContainsKey( string key )
        {
            return m_propertyFactoryImplementation.ContainsKey( key );
        }

        public override void CopyTo( KeyValuePair<string, PropertySet>[] array, int arrayIndex )
        {
            m_propertyFactoryImplementation.CopyTo( array, arrayIndex );
        }

        public override int Count
        {
            get { return m_propertyFactoryImplementation.Count; }
        }

        public override System.Collections.Generic.ICollection<string> Keys
        {
            get { return m_propertyFactoryImplementation.Keys; }
        }

        public override PropertyFactory<string> Parent
        {
            get
            {
                return m_propertyFactoryImplementation.Parent;
            }
        }

        public override bool Remove( string key )
        {
            return m_propertyFactoryImplementation.Remove( key );
        }

        public override void Revert( string key )
        {
            m_propertyFactoryImplementation.Revert( key );
        }

        public override bool TryGetValue( string key, out PropertySet value )
        {
            return m_propertyFactoryImplementation.TryGetValue( key, out value );
        }

        public override System.Collections.Generic.ICollection<PropertySet> Values
        {
            get { return m_propertyFactoryImplementation.Values; }
        }

        #endregion

        #region DordaVio.DataAnalysis.IPersistent

        protected override void Subscribe()
        {
        }

        protected override void Unsubscribe()
        {
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Re-raises the implementation's item change events by passing the same arguments to this
        /// factory's OnChanged.
        /// </summary>
        private void PropertyFactoryPropertySetPropertiesChanged( object sender, PropertyFactoryItemChangedEventArgs<String> e )
        {
            OnChanged( e );
        }

        #endregion

        /// <summary>
        /// The LinkDemand requires the immediate caller to hold the SerializationFormatter
        /// permission. Each property set is saved under its own key as an array of its properties
        /// whose ReadOnly is false, so read-only values are never written. Count records the number
        /// of sets, including sets whose saved array ends up empty.
        /// </summary>
        [SecurityPermission( SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter )]
        public void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // Add the outer dictionary version
            info.AddValue( m_versionIdentifier, m_version );

            // Add the outer dictionary element count
            Int32 outerKeyCount = m_propertyFactoryImplementation.Count;
            info.AddValue( m_countIdentifier, outerKeyCount );

            // Iterate over the property sets
            foreach (KeyValuePair<String, PropertySet> set in m_propertyFactoryImplementation)
            {
                Property[] properties = new Property[ set.Value.Values.Count ];

                // Get the properties
                set.Value.Values.CopyTo(properties, 0);
                List<Property> savableProperties = new List<Property>();
                foreach (Property p in properties)
                {
                    // Remove any read-only properties
                    if (!p.ReadOnly)
                    {
                        savableProperties.Add(p);
                    }
                }

                properties = new Property[savableProperties.Count];
                savableProperties.CopyTo(properties);

                info.AddValue( set.Key, properties );
            }
        }

        #region DordaVio.DataAnalysis.INotifyPropertyChanged

        /// <summary>
        /// Handlers are attached to the implementation's event rather than stored here, so the
        /// sender they receive is whatever the implementation passes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                m_propertyFactoryImplementation.PropertyChanged += value;
            }
            remove
            {
                m_propertyFactoryImplementation.PropertyChanged -= value;
            }
        }

        #endregion

        #region Private implementation

        /// <summary>
        /// Becomes true once a parent has been linked, and guards Initialise against a second call.
        /// </summary>
        private bool m_parentSet;

        // The implementation to which we delegate
        private TbxEventPropertyFactory m_propertyFactoryImplementation;

        private Storage m_storage;

        // The current persistence version
        private const int m_version = 1;

        // Verion 1 items
        private const int m_version1 = 1;
        /// <summary>
        /// Key under which the set count is stored; when loading, entries with this key or the
        /// version key are not treated as property sets.
        /// </summary>
        private const string m_countIdentifier = "Count";

        // Identifier strings
        private const string m_versionIdentifier = "Version";
        #endregion
	}
}
