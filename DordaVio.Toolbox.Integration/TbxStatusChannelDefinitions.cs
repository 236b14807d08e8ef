using System;
using System.Collections.Generic;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    /// A wrapper for ITbxStatusChannelDefinitions objects.
    /// </summary>
    internal sealed class TbxStatusChannelDefinitions : StatusChannelDefinitions,
        ITbxOutingNotifications2, ITbxOutingNotifications
    {
        //
        // NOTE: Access to m_nativeDefs must be wrapped in a
        // PreventReentrancy block.
        //

        /// <summary>
        /// Reference to the native ITbxStatusChannelDefinitions object that
        /// we're wrapping.
        /// </summary>
        private ITbxStatusChannelDefinitions m_nativeDefs;

        /// <summary>
        /// Number of listeners using this source of notifications from the
        /// underlying COM object.
        /// </summary>
        private int m_nConnections;

        /// <summary>
        /// Dispatcher cookie value.
        /// </summary>
        private int m_nCookie;

        /// <summary>
        /// Array of definitions.
        /// </summary>
        private TbxStatusChannelDefinition[] m_aDefinitions;

        /// <summary>
        /// Dictionary that allows lookup into the m_aDefinitions array using
        /// the Name as the key.
        /// </summary>
        private Dictionary<QuantifiedName, int> m_nameLookup;

        /// <summary>
        /// Construct a new TbxStatusChannelDefinitions object.
        /// </summary>
        /// <param name="nativeDefs">Cannot be null.</param>
        internal TbxStatusChannelDefinitions(
            ITbxStatusChannelDefinitions nativeDefs
            )
        {
            // Nothing is read from the native object here. Definitions and the name lookup are
            // built on first use.
            m_nativeDefs = nativeDefs;
        }

        /// <summary>
        /// Dispose the object.
        /// </summary>
        /// <param name="disposing">
        /// true if called from IDispose.Dispose; false if called from the
        /// finalizer.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (m_aDefinitions != null)
                {
                    foreach (TbxStatusChannelDefinition definition in m_aDefinitions)
                    {
                        if (null != definition)
                            definition.Dispose();
                    }
                    m_aDefinitions = null;
                }
                m_nameLookup = null;
            }
            // Once cleared, Subscribe, Unsubscribe and GetDefinitions all skip the native object.
            if (null != m_nativeDefs)
            {
                m_nativeDefs = null;
            }
        }

        /// <summary>
        /// TbxStatusChannelDefinitions finaliser.
        /// </summary>
        ~TbxStatusChannelDefinitions()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gets the number of elements in the collection.
        /// </summary>
        public override int Count
        {
            // Builds the wrappers on first use. The count includes slots whose native fetch
            // failed.
            get { GetDefinitions(); return null == m_aDefinitions ? 0 : m_aDefinitions.Length; }
        }

        /// <summary>
        /// Determines whether the status channel definitions collection contains a specific value.
        /// </summary>
        /// <param name="item">The key-value pair of the definition to search for.</param>
        /// <returns>True if and only if item is in the collection.</returns>
        public override bool Contains(KeyValuePair<QuantifiedName, StatusChannelDefinition> item)
        {
            GetKeyNameLookup();
            int nIndex;
            // object.Equals compares by reference unless StatusChannelDefinition overrides Equals.
            // A matching name alone is not enough.
            return m_nameLookup.TryGetValue(item.Key, out nIndex)
                && object.Equals(m_aDefinitions[nIndex], item.Value);
        }


        /// <summary>
        /// Determines whether the status channel definitions collection contains a specific key.
        /// </summary>
        /// <param name="key">The key to locate in this definitions collection.</param>
        /// <returns>True if the key is found.</returns>
        public override bool ContainsKey(QuantifiedName key)
        {
            // if a dictionary is already available then we can just use it.
            bool bFound = false;
            // A linear scan is used so the dictionary is not built just for one query. Both paths
            // report a name present if any definition carries it.
            if (m_nameLookup == null)
            {
                GetDefinitions();
                if (m_aDefinitions != null)
                {
                    foreach (TbxStatusChannelDefinition definition in m_aDefinitions)
                    {
                        if (null != definition && definition.Name == key)
                        {
                            bFound = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                bFound = m_nameLookup.ContainsKey(key);
            }
            return bFound;
        }

        /// <summary>
        /// Populates an array with the definition KeyValuePairs held in this
        /// object, starting from the specified index in the target array.
        /// </summary>
        /// <param name="array">The array to populate.</param>
        /// <param name="arrayIndex">The zero-based index in the target array at
        /// which copying should being.</param>
        public override void CopyTo(KeyValuePair<QuantifiedName, StatusChannelDefinition>[] array, int arrayIndex)
        {
            if (null == array) throw new ArgumentNullException("array");
            GetKeyNameLookup();
            // The dictionary holds one entry per distinct name, with no null slots. Only those
            // entries are written, in dictionary enumeration order.
            foreach (KeyValuePair<QuantifiedName, int> entry in m_nameLookup)
            {
                array[arrayIndex] = new KeyValuePair<QuantifiedName, StatusChannelDefinition>(
                    entry.Key,
                    m_aDefinitions[entry.Value]
                    );
                arrayIndex++;
            }
        }

        /// <summary>
        /// Gets the collection of definition Name objects of this
        /// status channel definitions.
        /// </summary>
        public override ICollection<QuantifiedName> Keys
        {
            get
            {
                ICollection<QuantifiedName> retval = null;
                // if the dictionary is available just pass back its keys
                // collection
                if (m_nameLookup == null)
                {
                    // Without the dictionary, duplicate names appear once per definition. With it,
                    // each name appears once, so the result depends on which was built first.
                    GetDefinitions();
                    retval = new List<QuantifiedName>();
                    if (null != m_aDefinitions)
                    {
                        foreach (TbxStatusChannelDefinition definition in m_aDefinitions)
                        {
                            if (null != definition)
                                retval.Add(definition.Name);
                        }
                    }
                }
                else
                {
                    // The dictionary's own key collection is returned, not a copy, and it cannot
                    // be modified through ICollection.
                    retval = m_nameLookup.Keys;
                }
                return retval;
            }
        }

        /// <summary>
        /// Attempts to retrieve the definition from the
        /// status channel definitions collection which corresponds to the
        /// specified name of a status channel.
        /// </summary>
        /// <param name="key">The name of the status channel from which to
        /// retrieve the definition.</param>
        /// <param name="value">When this function returns, the status channel definition
        /// associated with the specified name, if the name was found; otherwise,
        /// the default value for the type of the value parameter.
        /// This parameter is passed uninitialised.</param>
        /// <returns>True if the StatusChannelDefinitions collection contains an
        /// element with the specified key; otherwise, false.</returns>
        public override bool TryGetValue(
            QuantifiedName key,
            out StatusChannelDefinition value
            )
        {
            bool bRetval = false;
            GetKeyNameLookup();
            value = null;
            int nIndex;
            if (m_nameLookup.TryGetValue(key, out nIndex))
            {
                value = m_aDefinitions[nIndex];
                bRetval = true;
            }
            return bRetval;
        }

        /// <summary>
        /// Gets the collection of definition objects of this
        /// status channel definitions.
        /// </summary>
        public override ICollection<StatusChannelDefinition> Values
        {
            get
            {
                GetDefinitions();
                List<StatusChannelDefinition> retval = null;
                if (null != m_aDefinitions)
                {
                    retval = new List<StatusChannelDefinition>(m_aDefinitions);
                }
                else
                {
                    retval = new List<StatusChannelDefinition>();
                }
                return retval;
            }
        }

        /// <summary>
        /// Subscribes to events from the underlying COM object, allowing
        /// events from it to be translated to .NET events and passed back to
        /// the wrapping parent.
        /// </summary>
        protected override void Subscribe()
        {
            // The native connection is made only for the first listener. Later listeners only
            // raise the count.
            if (m_nConnections == 0 && null != m_nativeDefs)
            {
                NotificationHelper.SubscribeToObject(
                    m_nativeDefs,
                    this,
                    typeof(ITbxOutingNotifications2),
                    ref m_nCookie
                    );
            }
            ++m_nConnections;
        }

        /// <summary>
        /// Unsubscribes from the event source for the underyling COM object.
        /// </summary>
        protected override void Unsubscribe()
        {
            // The native connection is removed only when the last listener leaves.
            --m_nConnections;
            if (m_nConnections == 0 && null != m_nativeDefs)
            {
                NotificationHelper.UnsubscribeFromObject(
                    m_nativeDefs,
                    ref m_nCookie
                    );
            }
        }

        /// <summary>
        /// Retrieves the definitions from the native object and constructs
        /// wrappers around them, storing the wrappers in m_aDefinitions.
        /// </summary>
        private void GetDefinitions()
        {
            // If there is no native object or get_Count fails, m_aDefinitions stays null and the
            // next call tries again.
            if (null == m_aDefinitions)
            {
                if (null != m_nativeDefs)
                {
                    using (new PreventReentrancy())
                    {
                        int iCount = 0;
                        if (HResults.Succeeded(m_nativeDefs.get_Count(out iCount)))
                        {
                            m_aDefinitions = new TbxStatusChannelDefinition[iCount];
                            for (int i = 0; i < iCount; i++)
                            {
                                ITbxStatusChannelDefinition nativeDef = null;
                                // Toolbox uses 1-based indexing
                                if (HResults.Succeeded(m_nativeDefs.get_StatusChannelDefinition(i + 1, out nativeDef)))
                                {
                                    // A slot stays null when fetching that definition fails.
                                    m_aDefinitions[i] = new TbxStatusChannelDefinition(nativeDef);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ensures that the key-name lookup is initialized.
        /// </summary>
        private void GetKeyNameLookup()
        {
            if (null == m_nameLookup)
            {
                // Maps each name to its index in m_aDefinitions, so lookups reuse the existing
                // wrappers.
                m_nameLookup = new Dictionary<QuantifiedName, int>();
                GetDefinitions();
                if (m_aDefinitions != null)
                {
                    int nLength = m_aDefinitions.Length;
                    for (int i = 0; i < nLength; i++)
                    {
                        // Slots whose native fetch failed are left out of the lookup.
                        if (null != m_aDefinitions[i])
                        {
                            QuantifiedName bsDefName = m_aDefinitions[i].Name;
                            // With duplicate names, the first definition in native order wins.
                            if (!m_nameLookup.ContainsKey(bsDefName))
                            {
                                m_nameLookup[bsDefName] = i;
                            }
                        }
                    }
                }
            }
        }

        #region ITbxOutingNotifications2 Members

        uint ITbxOutingNotifications2.InformationChanged(
            ITbxOuting caller
            )
        {
            // Both interface versions share one implementation, so there is a single place for
            // filtering and releasing the caller.
            return ((ITbxOutingNotifications)this).InformationChanged(
                caller
                );
        }

        uint ITbxOutingNotifications2.CreationComplete(
            ITbxOuting caller,
            bool bSuccess
            )
        {
            return ((ITbxOutingNotifications)this).CreationComplete(
                caller,
                bSuccess
                );
        }

        uint ITbxOutingNotifications2.StatusChannelDefinitionsChanged(
            ITbxOuting caller
            )
        {
            try
            {
                // Only notifications from the wrapped object raise an event. Others are ignored,
                // but their caller is still released.
                if (caller == m_nativeDefs)
                    OnDefinitionsChanged(EventArgs.Empty);
            }
            finally
            {
                // The RCW created for the caller argument is released in finally, so it is freed
                // even if an event handler throws.
                using (new PreventReentrancy())
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(caller))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(
                            caller
                            );
                }
            }
            // S_OK is returned whenever the handlers complete, including when the caller is not
            // the wrapped object.
            return HResults.S_OK;
        }

        #endregion

        #region ITbxOutingNotifications Members

        uint ITbxOutingNotifications.InformationChanged(ITbxOuting caller)
        {
            try
            {
                // Notifications from any other source are ignored apart from releasing the caller.
                if (caller == m_nativeDefs)
                    OnInformationChanged(EventArgs.Empty);
            }
            finally
            {
                // Released in finally so a throwing handler does not leave the caller's RCW alive.
                using (new PreventReentrancy())
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(caller))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(
                            caller
                            );
                }
            }
            return HResults.S_OK;
        }

        uint ITbxOutingNotifications.CreationComplete(ITbxOuting caller, bool bSuccess)
        {
            try
            {
                // bSuccess is passed on unchanged in the event arguments.
                if (caller == m_nativeDefs)
                    OnCreated(new StatusChannelCreatedEventArgs(bSuccess));
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    // A managed caller is not a COM object and is left alone.
                    if (System.Runtime.InteropServices.Marshal.IsComObject(caller))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(
                            caller
                            );
                }
            }
            return HResults.S_OK;
        }

        #endregion
    }
}
