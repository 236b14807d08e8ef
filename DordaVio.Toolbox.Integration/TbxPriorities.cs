namespace DordaVio.Toolbox.Integration
{
    using System.Collections.Generic;

    using DordaVio.DataAnalysis;
    using DordaVio.Toolbox.Integration.Native;

    /// <summary>
    /// This class represents a collection of stop the control priorities.
    /// </summary>
    internal sealed class TbxPriorities : Priorities
    {
        #region Fields

        /// <summary>
        /// The native priorities COM interface.
        /// </summary>
        private ITbxPriorities m_nativePriorities;

        /// <summary>
        /// A map from native <see cref="ITbxPriority"/> object to 
        /// <see cref="TbxPriority"/> object.
        /// </summary>
        private Dictionary<ITbxPriority, Priority> m_priorities;

        /// <summary>
        /// The number of subscribed connections to <see cref="m_nativePriorities"/>.
        /// </summary>
        private int m_nConnections;

        /// <summary>
        /// The native connection cookie associated with the Priority object.
        /// </summary>
        private int m_nCookie;

        #endregion

        /// <summary>
        /// Initializes a new instance of the TbxPriorities class.
        /// </summary>
        /// <param name="nativePriorities">The native priorities object.</param>
        internal TbxPriorities(ITbxPriorities nativePriorities)
        {
            m_nativePriorities = nativePriorities;
            // One wrapper is cached per native priority, so repeated lookups return the same
            // Priority object, and the handlers and state attached to it persist.
            m_priorities = new Dictionary<ITbxPriority, Priority>();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, 
        /// or resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            // Cached wrappers release their priority references before the collection's own
            // reference is released.
            Clear();

            if (m_nativePriorities != null)
            {
                using (new PreventReentrancy())
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(m_nativePriorities))
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(m_nativePriorities);
                    }
                }

                m_nativePriorities = null;
            }
        }

        /// <summary>
        /// Clears the priorities.
        /// </summary>
        internal void Clear()
        {
            // Every cached wrapper is disposed, including those supplied through Add. A Priority
            // obtained from this collection must not be used after Clear.
            foreach (Priority priority in m_priorities.Values)
            {
                priority.Dispose();
            }

            m_priorities.Clear();
        }

        /// <summary>
        /// Gets the number of priorities defined in the system.
        /// </summary>
        /// <value>
        /// the number of stop the control priorities defined in the system or 
        /// -1 if the priorities are unavailable.
        /// </value>
        public override int Count
        {
            get
            {
                // -1 means there is no native collection, which keeps "unavailable" distinct from
                // an empty collection (0).
                int count = -1;

                if (m_nativePriorities != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativePriorities.get_Count(out count);
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// Gets or sets the background color for the default priority.
        /// </summary>
        /// <value>
        /// A <see cref="System.Drawing.Color"/> representing the default priority background color.
        /// </value>
        public override System.Drawing.Color DefaultBackgroundColor
        {
            get
            {
                int color = 0;

                if (m_nativePriorities != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativePriorities.get_DefaultBackColour(out color);
                    }
                }

                return System.Drawing.ColorTranslator.FromOle(color);
            }
            set
            {
                if (m_nativePriorities != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativePriorities.put_DefaultBackColour(System.Drawing.ColorTranslator.ToOle(value));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the foreground color for the default priority.
        /// </summary>
        /// <value>
        /// A <see cref="System.Drawing.Color"/> representing the default priority foreground color.
        /// </value>
        public override System.Drawing.Color DefaultForegroundColor
        {
            get
            {
                int color = 0;

                if (m_nativePriorities != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativePriorities.get_DefaultForeColour(out color);
                    }
                }

                return System.Drawing.ColorTranslator.FromOle(color);
            }
            set
            {
                if (m_nativePriorities != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativePriorities.put_DefaultForeColour(System.Drawing.ColorTranslator.ToOle(value));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the indexed member of the collection.
        /// </summary>
        /// <value>
        /// The <see cref="Priority"/> object corresponding to <b>index</b>.
        /// </value>
        /// <param name="index">The index of the object.</param>
        public override Priority this[int index]
        {
            get
            {
                Priority priority = null;

                using (new PreventReentrancy())
                {
                    ITbxPriority nativePriority = null;

                    // The public index is 0-based and the native one 1-based: this[0] reads native
                    // item 1. Only an exact S_OK counts; any other code yields null.
                    if (m_nativePriorities.Item(index + 1, out nativePriority) == HResults.S_OK)
                    {
                        // The dictionary compares interface references, so a hit needs the same
                        // runtime wrapper instance for the native priority.
                        if (m_priorities.ContainsKey(nativePriority))
                        {
                            priority = m_priorities[nativePriority];
                        }
                        else
                        {
                            priority = new TbxPriority(nativePriority);
                            m_priorities.Add(nativePriority, priority);
                        }
                    }
                }

                return priority;
            }
        }

        /// <summary>
        /// Gets a value representing the maximum length of auto text 
        /// that can be displayed for <see cref="Priority"/> objects.
        /// </summary>
        /// <value>
        /// The maximum length of auto text that can be displayed for 
        /// <see cref="Priority"/> objects.
        /// </value>
        public override int Maximum
        {
            get
            {
                int maximum = 0;

                if (m_nativePriorities != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativePriorities.get_Maximum(out maximum);
                    }
                }

                return maximum;
            }
        }

        /// <summary>
        /// Returns an ITbxPriority object based on the supplied unique identifier.
        /// </summary>
        /// <param name="id">The unique identifier by which to search.</param>
        /// <returns>
        /// The <see cref="Priority"/> object with the specified <b>id</b> 
        /// -or-
        /// <b>null</b> if the priority object is unavailable.
        /// </returns>
        public override Priority ItemById(int id)
        {
            Priority priority = null;
            ITbxPriority nativePriority = null;

            // Only an exact S_OK counts; any other code yields null. A found priority is wrapped
            // and cached just as in the indexer.
            if (m_nativePriorities.ItemByID(id, out nativePriority) == HResults.S_OK)
            {
                if (m_priorities.ContainsKey(nativePriority))
                {
                    priority = m_priorities[nativePriority];
                }
                else
                {
                    priority = new TbxPriority(nativePriority);
                    m_priorities.Add(nativePriority, priority);
                }
            }

            return priority;
        }

        /// <summary>
        /// Adds a new priority object.
        /// </summary>
        /// <param name="id">A unique identifier.</param>
        /// <param name="priority">The <see cref="Priority"/> object.</param>
        public override void Add(int id, Priority priority)
        {
            // Only TbxPriority instances carry a native object, so any other Priority type is
            // ignored without error.
            if (m_nativePriorities != null && priority is TbxPriority)
            {
                ITbxPriority nativePriority = ((TbxPriority)priority).NativePriority;

                using (new PreventReentrancy())
                {
                    m_nativePriorities.AddNew(id, nativePriority);
                }

                // Dictionary.Add throws ArgumentException if the same native priority is already
                // cached, for example when the same wrapper is added twice. From here on, Clear
                // and Dispose dispose the added wrapper.
                m_priorities.Add(nativePriority, priority);
            }
        }

        /// <summary>
        /// Removes a priority from the collection.
        /// </summary>
        /// <param name="id">The Unique identifier of a priority.</param>
        public override void Remove(int id)
        {
            if (m_nativePriorities != null)
            {
                using (new PreventReentrancy())
                {
                    ITbxPriority nativePriority = null;

                    // The native object is looked up before the Toolbox removes it, so the cached
                    // wrapper can still be found and dropped. The dropped wrapper is not disposed,
                    // and whoever holds it keeps it.
                    if (m_nativePriorities.ItemByID(id, out nativePriority) == HResults.S_OK)
                    {
                        m_priorities.Remove(nativePriority);
                    }
                }

                // Native removal is requested even when no priority with this id was found.
                m_nativePriorities.Remove(id);
            }
        }

        /// <summary>
        /// Subscribes to any events that this object is interested in.
        /// </summary>
        protected override void Subscribe()
        {
            // Subscriptions are reference-counted. Only the first subscriber opens the native
            // connection, and the cookie is kept for the last Unsubscribe.
            if (m_nConnections == 0)
            {
                NotificationHelper.SubscribeToObject(
                    m_nativePriorities,
                    this,
                    typeof(ITbxPriorities),
                    ref m_nCookie);
            }

            m_nConnections++;
        }

        /// <summary>
        /// Unsubscribes from any events that this object is interested in.
        /// </summary>
        protected override void Unsubscribe()
        {
            // Calls must pair one-to-one with Subscribe. The connection closes only when the count
            // returns to exactly zero.
            m_nConnections--;

            if (m_nConnections == 0)
            {
                NotificationHelper.UnsubscribeFromObject(m_nativePriorities, ref m_nCookie);
            }
        }
    }
}
