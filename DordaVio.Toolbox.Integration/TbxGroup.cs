/*
 * Wraps a native group of names as a Group. Name, count, item lookup, add and remove are forwarded
 * to the native object on each call, with managed 0-based indices converted to the native 1-based
 * ones, and they fall back to empty results or do nothing once the native group has been released.
 * Subscribe registers this object as an ITbxGroupNotifications2 sink on the first call, and
 * Unsubscribe removes it on the last. Notifications about the wrapped group become the managed
 * change, rename, add and remove events, and every callback releases the group reference it
 * receives.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    internal sealed class TbxGroup : Group, ITbxGroupNotifications2
    {
        private ITbxGroup m_nativeGroup;
        /// <summary>
        /// Balanced Subscribe count; the sink is registered on the step from 0 to 1 and removed on
        /// the step from 1 to 0.
        /// </summary>
        private int m_nConnections;
        /// <summary>
        /// Cookie from SubscribeToObject, needed to unregister.
        /// </summary>
        private int m_nCookie;

        internal TbxGroup(ITbxGroup group)
        {
            m_nativeGroup = group;
        }

        #region Disposing

        /// <summary>
        /// Base disposal runs first; clearing the field makes later calls no-ops and turns every
        /// forwarding member into a fallback.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (m_nativeGroup != null)
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(m_nativeGroup))
                    {
                        Marshal.ReleaseComObject(m_nativeGroup);
                    }
                }
                m_nativeGroup = null;
            }
        }

        ~TbxGroup()
        {
            Dispose(false);
        }
        #endregion Disposing

        internal ITbxGroup NativeGroup
        {
            // Returns null after disposal.
            get { return m_nativeGroup; }
        }

        #region Group Public Properties

        public override string Name
        {
            get
            {
                string retValue = string.Empty;
                if (m_nativeGroup != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeGroup.get_Name(out retValue);
                    }
                }
                return retValue;
            }
            // Ignored once the native group has been released.
            set
            {
                if (m_nativeGroup != null)
                {
                    using (new PreventReentrancy())
                    {
                        m_nativeGroup.put_Name(value);
                    }
                }
            }
        }

        public override int Count
        {
            get
            {
                int retValue = 0;
                if (m_nativeGroup != null)
                {
                    using (new PreventReentrancy())
                    {
                        // Stays 0 after disposal or if the native call leaves it unset.
                        m_nativeGroup.get_Count(out retValue);
                    }
                }
                return retValue;
            }
        }

        #endregion Group Public Properties

        #region Group Public Methods

        public override string this[int index]
        {
            get
            {
                string retValue = string.Empty;
                if (m_nativeGroup != null)
                {
                    using (new PreventReentrancy())
                    {
                        // The native list is 1-based, so index 0 requests native item 1.
                        m_nativeGroup.Item(index + 1, out retValue);
                    }
                }
                return retValue;
            }
        }

        protected override void Add(string item)
        {
            if (m_nativeGroup != null)
            {
                using (new PreventReentrancy())
                {
                    // Does nothing once the native group has been released.
                    m_nativeGroup.Add(item);
                }
            }
        }

        protected override void Remove(int index)
        {
            if (m_nativeGroup != null)
            {
                using (new PreventReentrancy())
                {
                    // Converts the managed 0-based index, so index 2 removes native item 3.
                    m_nativeGroup.Remove(index + 1);
                }
            }
        }

        #endregion Group Public Methods

        #region ITbxGroupNotifications2 Members

        uint ITbxGroupNotifications2.ContentsChanged(ITbxGroup group)
        {
            try
            {
                // Notifications about other groups raise nothing, but the finally block releases
                // the received reference either way, even when a handler throws.
                if (ReferenceEquals(group, m_nativeGroup))
                {
                    OnChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(group))
                    {
                        Marshal.ReleaseComObject(group);
                    }
                }
            }
            return HResults.S_OK;
        }

        uint ITbxGroupNotifications2.NameChanged(ITbxGroup group)
        {
            try
            {
                if (ReferenceEquals(group, m_nativeGroup))
                {
                    OnRenamed(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(group))
                    {
                        Marshal.ReleaseComObject(group);
                    }
                }
            }
            return HResults.S_OK;
        }

        uint ITbxGroupNotifications2.QueryRemove(ITbxGroup group)
        {
            // Raises no managed event; it only releases the received reference and answers S_OK.
            using (new PreventReentrancy())
            {
                if (Marshal.IsComObject(group))
                {
                    Marshal.ReleaseComObject(group);
                }
            }
            return HResults.S_OK;
        }

        uint ITbxGroupNotifications2.Removing(ITbxGroup group)
        {
            using (new PreventReentrancy())
            {
                if (Marshal.IsComObject(group))
                {
                    Marshal.ReleaseComObject(group);
                }
            }
            return HResults.S_OK;
        }

        uint ITbxGroupNotifications2.ItemRemoved(ITbxGroup group, string strName)
        {
            try
            {
                // The item name passed in is not forwarded; listeners receive empty event
                // arguments.
                if (ReferenceEquals(group, m_nativeGroup))
                {
                    OnRemoved(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(group))
                    {
                        Marshal.ReleaseComObject(group);
                    }
                }
            }
            return HResults.S_OK;
        }

        uint ITbxGroupNotifications2.ItemAdded(ITbxGroup group, string strName)
        {
            try
            {
                // As with removal, the added name is dropped and listeners get empty arguments.
                if (ReferenceEquals(group, m_nativeGroup))
                {
                    OnAdded(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(group))
                    {
                        Marshal.ReleaseComObject(group);
                    }
                }
            }
            return HResults.S_OK;
        }

        #endregion ITbxGroupNotifications2 Members

        #region Private methods

        protected override void Subscribe()
        {
            // Only the first subscriber registers the sink; later calls just raise the count.
            if (m_nConnections == 0)
            {
                NotificationHelper.SubscribeToObject(m_nativeGroup, this,
                    typeof(ITbxGroupNotifications2), ref m_nCookie);
            }
            m_nConnections++;
        }

        protected override void Unsubscribe()
        {
            m_nConnections--;
            // The sink is removed only when the last subscriber leaves.
            if (m_nConnections == 0)
            {
                NotificationHelper.UnsubscribeFromObject(m_nativeGroup, ref m_nCookie);
            }
        }
        #endregion Private methods
    }
}
