/*
 * Forwards each PropertySet operation to a target set held in m_realObject. Operations that change
 * contents (adding, clearing, setting a value, removing, indexer assignment) first ask the
 * delegate for the set that belongs to m_key and switch the target to it through RealObject. Reads
 * use the current target, which is the constructor's set until the first write. The subscriber
 * count, shared by Subscribe, Unsubscribe, the RealObject setter and Dispose, decides whether the
 * Changed handler is attached to the target, and that handler passes the target's changes on
 * through OnChanged.
 */
using System;
using System.Collections.Generic;

using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox
{
    /// <summary>
    /// A proxy class that delegates to a real <see cref="PropertySet"/> instance.
    /// </summary>
    /// <remarks>The current implementation does not dispose it's target when it is disposed.</remarks>
    internal sealed class PropertySetProxy<TKey> : PropertySet
    {
        #region Internal Types

        /// <summary>
        /// Called with m_key on every write to get the set that should receive it; the result
        /// replaces the current target.
        /// </summary>
        internal delegate PropertySet GetLocalPropertySetDelegate<T>(T key);

        #endregion
        
        private PropertySet m_realObject;
        /// <summary>
        /// Delegate provided by consumer to LocalPropertyStore to instantiate a new instance
        /// of our encapsulated object for use on a new-thread.
        /// </summary>
        private readonly GetLocalPropertySetDelegate<TKey> m_getLocalPropertySet;
        
        /// <summary>
        /// We track the number of subscribers to our real object so that we may
        /// subscribe once and unsubscribe when we're no longer interested. This reduces 
        /// event handling overhead, especially in the local store.
        /// </summary>
        private int m_subscriberCount;

        /// <summary>
        /// Represents our index, used for obtaining our live instance in the thread context.
        /// </summary>
        private readonly TKey m_key;

        internal PropertySetProxy(TKey key, PropertySet properties, GetLocalPropertySetDelegate<TKey> getLocalPropertySet)
        {
            // For a value-type TKey this comparison is never true, so only reference-type keys can
            // fail here.
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }
            if (getLocalPropertySet == null)
            {
                throw new ArgumentNullException("getLocalPropertySet");
            }
            this.m_key = key;
            this.m_realObject = properties;
            this.m_getLocalPropertySet = getLocalPropertySet;
        }

        /// <summary>
        /// Drops the target without disposing it; the handler is detached only when a subscriber
        /// count above zero means it was attached.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && m_realObject != null)
                {
                    if (m_subscriberCount > 0)
                    {
                        m_realObject.Changed -= new EventHandler(m_realObject_Changed);
                    }
                    m_realObject = null;
                }
            }
            finally
            {
                // Runs in finally so the base cleanup happens even if detaching the handler
                // throws.
                base.Dispose(disposing);
            }
        }
        #region PropertySet Overrides

        protected override void AddProperty(string key, Property property)
        {
            // Refreshing the target first makes the change land in the set the delegate returns
            // now; if that is a different set, the RealObject setter moves the handler and raises
            // a change before the write.
            RealObject = m_getLocalPropertySet.Invoke(m_key);
            RealObject.Add(new KeyValuePair<string, Property>(key, property));
        }

        public override void Clear()
        {
            RealObject = m_getLocalPropertySet.Invoke(m_key);
            RealObject.Clear();
        }

        public override bool ContainsKey(string key)
        {
            // Reads do not call the delegate, so they see the target chosen by the last write, or
            // the constructor's set before any write.
            return RealObject.ContainsKey(key);
        }

        public override void CopyTo(KeyValuePair<string, Property>[] array, int arrayIndex)
        {
            RealObject.CopyTo(array, arrayIndex);
        }

        public override int Count
        {
            get
            {
                return RealObject.Count;
            }
        }

        protected override void InternalSetPropertyValue(string key, object value)
        {
            RealObject = m_getLocalPropertySet.Invoke(m_key);
            RealObject.SetPropertyValue(key, value);
        }

        public override ICollection<string> Keys
        {
            get
            {
                return RealObject.Keys;
            }
        }

        public override bool Remove(string key)
        {
            RealObject = m_getLocalPropertySet.Invoke(m_key);
            return RealObject.Remove(key);
        }

        public override bool TryGetValue(string key, out Property value)
        {
            return RealObject.TryGetValue(key, out value);
        }

        public override ICollection<Property> Values
        {
            get
            {
                return RealObject.Values;
            }
        }

        public override Property this[string key]
        {
            get
            {
                return RealObject[key];
            }
            set
            {
                RealObject = m_getLocalPropertySet.Invoke(m_key);
                RealObject[key] = value;
            }
        }
        #endregion

        #region Sumbscription Overrides

        protected override void Subscribe()
        {
            // Example: two Subscribe calls give counts 1 and 2 and attach only on the first; two
            // Unsubscribe calls give 1 and 0 and detach only on the second.
            m_subscriberCount++;
            // With no target nothing is attached now; the RealObject setter attaches later because
            // the count is already positive.
            if (m_subscriberCount == 1 && m_realObject != null)
            {
                m_realObject.Changed += new EventHandler(m_realObject_Changed);
            }
        }

        protected override void Unsubscribe()
        {
            m_subscriberCount--;
            if (m_subscriberCount == 0 && m_realObject != null)
            {
                m_realObject.Changed -= new EventHandler(m_realObject_Changed);
            }
        }

        #endregion

        /// <summary>
        /// A new target has the handler moved from the old one to it only while the count is
        /// positive, then OnChanged is called because the proxy's contents may now differ.
        /// </summary>
        internal PropertySet RealObject
        {
            get
            {
                return m_realObject;
            }
            set
            {
                // Assigning the same reference does nothing, so repeated writes that get the same
                // set back from the delegate raise no extra change notifications.
                if (value != this.m_realObject)
                {
                    if (this.m_realObject != null && m_subscriberCount > 0)
                    {
                        m_realObject.Changed -= new EventHandler(m_realObject_Changed);
                    }
                    m_realObject = value;
                    if (m_realObject != null && m_subscriberCount > 0)
                    {
                        m_realObject.Changed += new EventHandler(m_realObject_Changed);
                    }
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        private void m_realObject_Changed(object sender, EventArgs e)
        {
            // The target's EventArgs are passed through unchanged.
            OnChanged(e);
        }
    }
}
