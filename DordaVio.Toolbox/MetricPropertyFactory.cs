namespace DordaVio.Toolbox
{
    using DordaVio.DataAnalysis;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using System.Security.Permissions;

    /// <summary>
    /// This class is a property set factory that is able to generate property sets for data streams.
    /// </summary>
    /// <remarks>
    /// Changes made to this class will be saved between invocations of PI when the Sync Session ends.
    /// </remarks>
    [Serializable()]
    public sealed class MetricPropertyFactory : DordaVio.DataAnalysis.MetricPropertyFactory, ISerializable, INotifyPropertyChanged
    {
        /// <summary>
        /// Raise this when the saved layout changes. Data written with a higher version is refused
        /// on load.
        /// </summary>
        private const int s_currentVersion = 2;
        
        private const string s_versionIdentifier = "Version";

        private const string s_isGlobalIdentifier = "IsGlobal";

        private static readonly UnitsDatabase s_unitsDatabase = new UnitsDatabase();
        
        /// <summary>
        /// Computed once; proxy_Changed reads each proxy's key under this name.
        /// </summary>
        private static readonly string s_tagNameProperty = GetStandardPropertyDisplayName(StandardMetricProperty.TagName);

        private readonly bool m_isGlobal;
        
        private DordaVio.DataAnalysis.MetricPropertyFactory m_parent;

        /// <summary>
        /// Local overrides only. Count, Keys and serialization see just these.
        /// </summary>
        private Dictionary<QuantifiedName, MetricPropertySet> m_propertySets = new Dictionary<QuantifiedName, MetricPropertySet>();

        /// <summary>
        /// Holds one proxy per key handed out, including keys that only forward to the parent.
        /// Values and CopyTo can therefore hold more entries than Count.
        /// </summary>
        private Dictionary<QuantifiedName, PropertySet> m_proxies = new Dictionary<QuantifiedName, PropertySet>();

        /// <summary>
        /// Constructs a MetricPropertyFactory that is global (reads and writes to application level persistent configuration)
        /// </summary>
        public MetricPropertyFactory()
            : base()
        {
            this.m_isGlobal = true;
        }

        /// <summary>
        /// Constructs a MetricPropertyFactory that reads and writes to it's parent
        /// </summary>
        /// <param name="parent">
        /// A reference to the parent factory to use to serve properties.
        /// </param>
        public MetricPropertyFactory(DordaVio.DataAnalysis.MetricPropertyFactory parent)
            : base()
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            m_parent = parent;
            // These subscriptions keep this instance reachable from the parent until Dispose or
            // Initialise removes them.
            m_parent.Removed += this.m_parent_Removed;
            m_parent.QueryRemoval += this.m_parent_QueryRemoval;
        }

        /// <summary>
        /// Internal, deserailization constructor.  This constructor is only here to deserialize an instance previously serialized from a factory that does not have a parent.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        private MetricPropertyFactory(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            var version = info.GetInt32(s_versionIdentifier);
            if (version > s_currentVersion)
            {
                throw new SerializationException("The version of Lorlaria Toolbox being used to open this object is older than the one used in it's creation");
            }

            // Version 0 data yields an empty factory, because nothing past the version is read.
            if (version > 0)
            {
                // Entries are read by position, not by name. This relies on the enumerator
                // returning them in the order GetObjectData added them: version, then the flag
                // (from version 2), then one entry per property set.
                var enumerator = info.GetEnumerator();

                // start by skipping the version
                enumerator.MoveNext();

                if (version >= 2)
                {
                    // now check the is global flag
                    enumerator.MoveNext();
                    // Version 1 data carries no flag entry, so for such data m_isGlobal keeps its
                    // default of false.
                    this.m_isGlobal = (bool)enumerator.Value;
                }

                while (enumerator.MoveNext())
                {
                    // The entry name is the key's ToString text. It must parse back into an equal
                    // QuantifiedName, or the override is restored under a different key.
                    var key = new QuantifiedName(enumerator.Name);
                    MetricPropertySet value = (MetricPropertySet)enumerator.Value;

                    this.m_propertySets.Add(key, value);

                    // yes, the proxy does have a small performance penalty, but it makes sure that deserailization of this item is consitient with deserailization as a child (and also doesn't skip validation)
                    var proxy = new PropertySetProxy<QuantifiedName>(key, value, this.OnGetLocalPropertySet);
                    proxy.Changed += this.proxy_Changed;
                    this.m_proxies.Add(key, proxy);
                }
            }
        }
        
        /// <summary>
        /// Configures this factory to be a child factory in parent.
        /// </summary>
        /// <param name="parent">The parent of this factory</param>
        public void Initialise(DordaVio.DataAnalysis.MetricPropertyFactory parent)
        {
            if (this.m_isGlobal)
            {
                // A global factory never has a parent. Only instances from the parent constructor,
                // or deserialized with the flag false, can be re-parented.
                throw new InvalidOperationException("Parent must not be set on global object");
            }

            // Handlers are moved from the old parent to the new one. Passing null just detaches.
            if (parent != this.m_parent)
            {
                if (this.m_parent != null)
                {
                    this.m_parent.Removed -= this.m_parent_Removed;
                    this.m_parent.QueryRemoval -= this.m_parent_QueryRemoval;
                }

                this.m_parent = parent;

                if (this.m_parent != null)
                {
                    this.m_parent = parent;
                    this.m_parent.Removed += this.m_parent_Removed;
                    this.m_parent.QueryRemoval += this.m_parent_QueryRemoval;
                }
            }
        }


        /// <summary>
        /// Disposes this resource
        /// </summary>
        /// <param name="disposing">True if managed resources should also be disposed as well as native ones, false otherwise</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && m_parent != null)
                {
                    // The parent's events hold references to this instance, so unhooking them is
                    // what lets it be collected while the parent lives.
                    this.m_parent.Removed -= this.m_parent_Removed;
                    this.m_parent.QueryRemoval -= this.m_parent_QueryRemoval;
                    this.m_parent = null;
                }
            }
            finally
            {
                // Runs even if unhooking throws.
                base.Dispose(disposing);
            }
        }
        
        /// <summary>
        /// Returns the quantified name for a given name string
        /// </summary>
        /// <param name="userName"> The raw display name</param>
        /// <param name="quantity">The quantity</param>
        /// <returns>
        /// A quantified name that can be a key for this factory with a display name set
        /// </returns>
        public override QuantifiedName LookupQuantifiedName(string userName, Quantity quantity)
        {
            // An empty name is rejected too, with the same exception type as null.
            if (String.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("userName");
            }

            string quantityString = s_unitsDatabase.QuantityDesc(quantity);
            if (quantityString != null && userName.EndsWith(quantityString))
            {
                // Strips a trailing quantity description so names with and without it map to one
                // key. Example: a 12-character name ending in a 5-character description keeps its
                // first 7 characters.
                userName = userName.Remove(userName.Length - quantityString.Length);
            }

            return new QuantifiedName(userName, quantity);
        }

        /// <summary>
        /// Suggests a possible quantified name given a string
        /// </summary>
        /// <param name="userName">The user name to suggest quantified name for</param>
        /// <returns>An array of matching quantified names</returns>
        public override QuantifiedName[] SuggestQuantifiedName(string userName)
        {
            QuantifiedName[] ret = null;

            // With a parent, the answer comes entirely from it; this factory's own sets are not
            // consulted.
            if (this.m_parent != null)
            {
                ret = this.m_parent.SuggestQuantifiedName(userName);
            }
            else
            {
                List<QuantifiedName> possibleMatches = new List<QuantifiedName>();
                foreach (MetricPropertySet item in this.m_propertySets.Values)
                {
                    var propertySet = (MetricPropertySet)item;
                    // Exact, case-sensitive comparison of raw display names.
                    if (propertySet.RawDisplayName == userName)
                    {
                        possibleMatches.Add(propertySet.KeyName);
                    }
                }

                // always make sure we return at least the default item
                if (possibleMatches.Count == 0)
                {
                    // With no parent, at least one entry is always returned, using Length as the
                    // fallback quantity.
                    possibleMatches.Add(new QuantifiedName(userName, Quantity.Length));
                }

                ret = new QuantifiedName[possibleMatches.Count];
                possibleMatches.CopyTo(ret);
            }

            return ret;
        }

        /// <summary>
        /// Determines whether an item can be removed
        /// </summary>
        /// <param name="key">The name who can potentially be removed</param>
        /// <returns>The removal option for the item</returns>
        public override RemoveOption CanRemove(QuantifiedName key)
        {
            RemoveOption option = RemoveOption.Remove;

            // Keys without a local override can always be removed. Overridden ones are put to
            // QueryRemoval listeners, and their answer is returned.
            if (this.m_propertySets.ContainsKey(key))
            {
                option = base.OnQueryRemoval(new QueryRemovePropertyEventArgs<QuantifiedName>(key));
            }

            return option;
        }

        /// <summary>
        /// Clears all values overriden by this .   This method will cause changes events to be raised.
        /// </summary>
        public override void Clear()
        {
            // Keys are copied before clearing so Removed can be raised for each after the sets are
            // gone and disposed. Handlers therefore see the final, empty state.
            var keys = new List<QuantifiedName>(this.m_propertySets.Keys);

            foreach (var key in keys)
            {
                PropertySet proxy;
                if (this.m_proxies.TryGetValue(key, out proxy))
                {
                    proxy.Changed -= proxy_Changed;
                    this.m_proxies.Remove(key);
                    proxy.Dispose();
                }
            }

            foreach (var item in this.m_propertySets.Values)
            {
                item.Dispose();
            }

            this.m_propertySets.Clear();

            foreach (var item in keys)
            {
                this.OnRemoved(new PropertyFactoryItemChangedEventArgs<QuantifiedName>(item));
            }

            // An empty property name follows the INotifyPropertyChanged convention that all
            // properties may have changed.
            this.OnDataChanged(new PropertyChangedEventArgs(string.Empty));
        }

        /// <summary>
        /// Determines if the key has been overriden
        /// </summary>
        /// <param name="key">The key to check</param>
        /// <returns>True if the key has been overriden, false otherwise</returns>
        public override bool ContainsKey(QuantifiedName key)
        {
            return this.m_propertySets.ContainsKey(key);
        }

        /// <summary>
        /// Copies property sets from this factory to an array
        /// </summary>
        /// <param name="array">The array to copy into</param>
        /// <param name="arrayIndex">The index to start copying into the array from</param>
        public override void CopyTo(KeyValuePair<QuantifiedName, PropertySet>[] array, int arrayIndex)
        {
            ((System.Collections.Generic.ICollection<KeyValuePair<QuantifiedName, PropertySet>>)this.m_proxies).CopyTo(array, arrayIndex);
        }
        
        /// <summary>
        /// Gets the number of property sets overriden by this factory
        /// </summary>
        public override int Count
        {
            get { return this.m_propertySets.Count; }
        }

        /// <summary>
        /// Gets the keys for all overriden property sets
        /// </summary>
        public override System.Collections.Generic.ICollection<QuantifiedName> Keys
        {
            get { return this.m_propertySets.Keys; }
        }

        /// <summary>
        /// Gets the parent of this property factory
        /// </summary>
        public override PropertyFactory<QuantifiedName> Parent
        {
            get { return this.m_parent; }
        }

        /// <summary>
        /// Removes an overriden property set, returning this factory to the parent's state (if any)
        /// </summary>
        /// <param name="key">The key to remove</param>
        /// <returns>True if the key was removed succesfully, false otherwise</returns>
        public override bool Remove(QuantifiedName key)
        {
            MetricPropertySet local;
            // An unknown key throws instead of returning false, so true is the only value ever
            // returned.
            if (!this.m_propertySets.TryGetValue(key, out local))
            {
                throw new ArgumentOutOfRangeException("key");
            }

            // remove the propert set
            this.m_propertySets.Remove(key);

            // remove the proxy
            var proxy = m_proxies[key];
            // Every local set is expected to have a proxy; the indexer above throws
            // KeyNotFoundException otherwise.
            proxy.Changed -= proxy_Changed;
            m_proxies.Remove(key);
            proxy.Dispose();

            // if the property set just removed was embellished, set all other sets 
            // with the same raw name to not be embellished
            if (local.Embellished)
            {
                MetricPropertySet other = null;
                foreach (MetricPropertySet propertySet in this.m_propertySets.Values)
                {
                    var metricPropertySet = propertySet as MetricPropertySet;
                    if (metricPropertySet.Embellished && metricPropertySet.RawDisplayName == local.RawDisplayName)
                    {
                        if (other == null)
                        {
                            other = metricPropertySet;
                        }
                        else
                        {
                            other = null;
                            break;
                        }
                    }
                }

                if (other != null)
                {
                    other.Embellished = false;
                }
            }

            //// cleanup our old overriden object
            local.Dispose();

            this.OnRemoved(new PropertyFactoryItemChangedEventArgs<QuantifiedName>(key));

            this.OnDataChanged(new PropertyChangedEventArgs(string.Empty));
            return true;
        }

        /// <summary>
        /// Reverts an overriden entry back to defaults
        /// </summary>
        /// <param name="key">The key to revert</param>
        public override void Revert(QuantifiedName key)
        {
            PropertySet newPropertySet = null;

            // With a parent, reverting drops the local override and the proxy reads the parent's
            // set again. A key with no override does nothing and raises no events.
            if (this.m_parent != null)
            {
                MetricPropertySet local;
                if (this.m_propertySets.TryGetValue(key, out local))
                {
                    // remove the propert set
                    this.m_propertySets.Remove(key);

                    //// cleanup our old overriden object
                    local.Dispose();

                    newPropertySet = this.m_parent[key];
                }
            }
            else
            {
                MetricPropertySet local;
                // Without a parent there is nothing to fall back to. The entry is replaced by a
                // fresh set holding defaults, and the key stays present.
                if (!this.m_propertySets.TryGetValue(key, out local))
                {
                    throw new ArgumentOutOfRangeException("key");
                }

                // cleanup our old overriden object
                local.Dispose();

                local = new MetricPropertySet(key);
                this.m_propertySets[key] = local;

                newPropertySet = local;
            }

            if (newPropertySet != null)
            {
                var proxy = ((PropertySetProxy<QuantifiedName>)this.m_proxies[key]);
                // The handler is detached while RealObject is swapped, so no Changed the proxy
                // raises during the swap reaches proxy_Changed. A single Changed is raised below
                // instead.
                proxy.Changed -= this.proxy_Changed;
                proxy.RealObject = newPropertySet;
                proxy.Changed += this.proxy_Changed;

                this.OnDataChanged(new PropertyChangedEventArgs(string.Empty));

                this.OnChanged(new PropertyFactoryItemChangedEventArgs<QuantifiedName>(key));
            }
        }

        /// <summary>
        /// Gets or sets the overriden property sets
        /// </summary>
        /// <param name="key">The key to get or set for</param>
        /// <returns>The value of the property set.  If the property set does not exist in this factory false is returned.</returns>
        /// <remarks>
        /// Writing with this method causes this factory to be considered overriden.   
        /// 
        /// Due to this method writing overriden values, a "dynamic" object is used for true in-memory storage of property values.  
        /// This dynamic object should be considered transparent to the consumer.  (The dynamic object property is used to allow serialization to occur without the consumer knowing how this happens and removes the requirement of the consumer needing to serialize his/her changes to the in-memory dynamic object or a copy thereof.)
        /// It is not guaranteed that the in-memory representation of the object will be preserved, nor is it guaranteed that the instance of the property set will be preserved (as it may / may not serialize.)   
        /// This has implications with regards to setting in-memory properties, a write to metadata is not guaranteed to be retained so please always read property values using this method and do not cache property sets returned by this method.
        /// </remarks>
        public override bool TryGetValue(QuantifiedName key, out PropertySet value)
        {
            if (!m_proxies.TryGetValue(key, out value))
            {
                // With a parent, a key the parent lacks leaves value null and the method returns
                // false. Nothing is cached in that case.
                if (m_parent != null)
                {
                    PropertySet parentValue;
                    if (this.m_parent.TryGetValue(key, out parentValue))
                    {
                        // The proxy reads through to the parent's set. A local copy is made only
                        // when the proxy asks OnGetLocalPropertySet for one.
                        value = new PropertySetProxy<QuantifiedName>(key, parentValue, this.OnGetLocalPropertySet);
                        value.Changed += proxy_Changed;
                        m_proxies.Add(key, value);
                    }
                }
                else
                {
                    // Without a parent, an unknown key is created on first read. This branch
                    // always succeeds, and a plain lookup can add an entry and raise Added.
                    value = CreateLocalPropertySet(key, false);
                    value = new PropertySetProxy<QuantifiedName>(key, value, this.OnGetLocalPropertySet);
                    value.Changed += proxy_Changed;
                    m_proxies.Add(key, value);

                    // Raised only after the proxy is stored, so handlers that look the key up
                    // again find it.
                    this.OnAdded(new PropertyFactoryItemChangedEventArgs<QuantifiedName>(key));
                    this.OnDataChanged(new PropertyChangedEventArgs(string.Empty));
                }
            }
            return value != null;
        }

        /// <summary>
        /// Gets all of the overriden property sets associated with this factory
        /// </summary>
        public override System.Collections.Generic.ICollection<PropertySet> Values
        {
            get { return m_proxies.Values; }
        }

        /// <summary>
        /// Determines if the specified overriden property set can be reverted to parent
        /// </summary>
        /// <param name="key">The key of the item to check for</param>
        /// <returns>True if the key exists in this factory and the values are actually overriden, false otherwise</returns>
        public bool CanRevert(QuantifiedName key)
        {
            bool canRevert = false;

            MetricPropertySet local;
            if (this.m_propertySets.TryGetValue(key, out local))
            {
                // Any local override counts here, since removing it hands the key back to the
                // parent.
                if (this.m_parent != null)
                {
                    // all property sets that match the factory need to be removed
                    canRevert = true;
                } 
                else
                {
                    // Without a parent, the baseline is a fresh set of defaults. The result is
                    // true only when at least one default-backed property differs from it.
                    var parent = new MetricPropertySet(key);

                    foreach (string name in parent.Keys)
                    {
                        if (!parent[name].Value.Equals(local[name].Value))
                        {
                            canRevert = true;
                            break;
                        }
                    }
                }
            }
            return canRevert;
        }
        
        /// <summary>
        /// Override of ISerializable.GetObjectData
        /// </summary>
        /// <param name="info">
        /// </param>
        /// <param name="context">
        /// </param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (null == info)
            {
                throw new ArgumentNullException("info");
            }

            // Keep this order in step with the deserialization constructor, which reads entries by
            // position.
            info.AddValue(s_versionIdentifier, s_currentVersion);
            info.AddValue(s_isGlobalIdentifier, this.m_isGlobal);
            foreach (var item in this.m_propertySets)
            {
                // SerializationInfo rejects a name already added. Two keys with the same text, or
                // a key whose text is "Version" or "IsGlobal", would make saving throw.
                info.AddValue(item.Key.ToString(), item.Value);
            }
        }

        /// <summary>
        /// Signals a change in the configuration has occurred
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnDataChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }

        }

        // the query removal of our owned items is controlled by our parent
        private void m_parent_QueryRemoval(object sender, QueryRemovePropertyEventArgs<QuantifiedName> e)
        {
            // allow us to be removed with the parent
            base.OnQueryRemoval(new QueryRemovePropertyEventArgs<QuantifiedName>(e.Key, e.RemoveOption));
        }

        private void m_parent_Removed(object sender, PropertyFactoryItemChangedEventArgs<QuantifiedName> e)
        {
            // normally we only need to forward this event, but we need to be a little smart if our parent removes an item we own
            if (this.m_propertySets.ContainsKey(e.Key))
            {
                // Captured before Remove, which takes the set out of the dictionary and raises
                // Removed itself, so the event is not forwarded again below.
                var local = this.m_propertySets[e.Key];
                this.Remove(e.Key);

                var possibleMatches = this.m_parent.SuggestQuantifiedName(local.RawDisplayName);
                // Once the parent's item is gone, a raw name the parent now suggests only once no
                // longer needs embellishing on the local copy.
                if (possibleMatches.Length == 1 && this.m_propertySets.ContainsKey(possibleMatches[0]))
                {
                    this.m_propertySets[possibleMatches[0]].Embellished = false;
                }
            }
            else
            {
                PropertySet proxy;
                if (this.m_proxies.TryGetValue(e.Key, out proxy))
                {
                    proxy.Changed -= proxy_Changed;
                    this.m_proxies.Remove(e.Key);
                    proxy.Dispose();
                }

                // Keys without a local override are forwarded as they come. Their cached proxies
                // are dropped first, so the removed parent set is no longer served.
                this.OnRemoved(e);
            }
        }

        private void proxy_Changed(object sender, EventArgs e)
        {
            // The key is read back from the proxy's tag-name property rather than captured, so one
            // handler serves every proxy.
            var tag = ((PropertySetProxy<QuantifiedName>)sender).GetPropertyValue(s_tagNameProperty) as QuantifiedName;

            this.OnChanged(new PropertyFactoryItemChangedEventArgs<QuantifiedName>(tag));
        }

        /// <summary>
        /// Reserved.  Used internally to resume listening to changes from a parent document, if one is listened to.  
        /// </summary>
        protected override void Subscribe()
        {
        }

        /// <summary>
        /// Reserved.  Used internally to pause listening to  changes from a parent document, if one is listened to.
        /// </summary>
        protected override void Unsubscribe()
        {
        }

        /// <summary>
        /// This function is used by the changed event of the property set proxies to ensure that any parent
        /// changes are preserved as well as making a copy of the proopery set and embellished the name when the user is making
        /// a change to a property set that has not been changed locally
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private PropertySet OnGetLocalPropertySet(QuantifiedName key)
        {
            PropertySet value;

            // Once a local set exists it is reused, so repeated writes through a proxy go to the
            // same copy.
            var found = this.m_propertySets.TryGetValue(key, out MetricPropertySet local);
            if ((found == false) || local == null)
            {
                // copy it
                value = this.CreateLocalPropertySet(key);
            }
            else
            {
                value = local;
            }
            return value;
        }

        /// <summary>
        /// Creates a local property set
        /// </summary>
        /// <param name="key">The key to use to create the property set</param>
        /// <param name="fireChangeEvents">True if change events should be fired, false, otherwise</param>
        /// <returns>The created local property set</returns>
        private PropertySet CreateLocalPropertySet(QuantifiedName key, bool fireChangeEvents = true)
        {
            // no local copy yet?  lets build one and insert it into the list
            MetricPropertySet value = null;
            if (this.m_parent != null)
            {
                value = new MetricPropertySet(key, this.m_parent[key]);

                var suggestions = this.m_parent.SuggestQuantifiedName(value.RawDisplayName);
                // Any count other than one, including zero, means the raw name is ambiguous in the
                // parent, so the display name is embellished.
                if (suggestions.Length != 1)
                {
                    value.Embellished = true;
                }
            }
            else
            {
                value = new MetricPropertySet(key);

                foreach (var item in this.m_propertySets.Values)
                {
                    // Only the first clash found is marked here. Further sets with this raw name
                    // are left as they are.
                    if (item.RawDisplayName == value.RawDisplayName)
                    {
                        item.Embellished = true;
                        value.Embellished = true;
                        break;
                    }
                }
            }
            // Dictionary.Add throws on a key already present, so callers must reach here only for
            // a key with no local set.
            this.m_propertySets.Add(key, value);

            if (fireChangeEvents)
            {
                this.OnAdded(new PropertyFactoryItemChangedEventArgs<QuantifiedName>(key));
                this.OnDataChanged(new PropertyChangedEventArgs(string.Empty));
            }
            return value;
        }
    }
}
