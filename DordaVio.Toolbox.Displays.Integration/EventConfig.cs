/*
 * Wraps a COM events-configuration object and caches four name lists from it: events, exclusions,
 * inclusions and filter contents. Each list is fetched on first read and dropped when the object
 * sends the matching change notification. Initialise must be called with the object before any
 * property is read, and it subscribes this instance as the object's notification sink. Dispose
 * unsubscribes when a connection is held and disposes the cached lists, while the finalizer only
 * clears the object reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DordaVio.Toolbox.Integration;
using DordaVio.Toolbox.Integration.Native;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Displays.Integration
{
    public sealed class EventConfig :
        IDisposable,
        ITbxEventsConfigNotifications
    {
        ITbxEventsConfig m_ocx;
        /// <summary>
        /// Filled by SubscribeToObject through ref and handed back to UnsubscribeFromObject to end
        /// that same connection.
        /// </summary>
        int m_cookie;
        /// <summary>
        /// Counts Subscribe calls not yet matched by Unsubscribe; the native connection is made
        /// only on the step from 0 to 1 and removed only on the step from 1 to 0.
        /// </summary>
        int m_connectionCount;
        /// <summary>
        /// For each cached list, null means not fetched yet or dropped by a change notification,
        /// and the next property read fetches it again.
        /// </summary>
        TbxDynamicEventDataNames m_inclusions = null;
        TbxDynamicEventDataNames m_exclusions = null;
        TbxDynamicEventDataNames m_events = null;
        TbxEventDataNames m_filteredEvents = null;

        /// <summary>
        /// Constuctor
        /// </summary>
        public EventConfig() { }

        /// <summary>
        /// Disposer
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposer worker method
        /// </summary>
        /// <param name="disposing">True to release managed data as well, when called from Dispose</param>
        void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Deal with managed disposal
                if (m_connectionCount > 0 && m_ocx != null)
                {
                    Unsubscribe();
                }
                if (m_inclusions != null)
                {
                    m_inclusions.Dispose();
                    m_inclusions = null;
                }
                if (m_exclusions != null)
                {
                    m_exclusions.Dispose();
                    m_exclusions = null;
                }
                if (m_events != null)
                {
                    m_events.Dispose();
                    m_events = null;
                }
                if (m_filteredEvents != null)
                {
                    m_filteredEvents.Dispose();
                    m_filteredEvents = null;
                }
            }
            // Runs on both paths, but the finalizer path only drops the reference; it does not
            // unsubscribe or touch the cached lists, because those managed objects may already
            // have been finalized.
            if (m_ocx != null)
            {
                m_ocx = null;
            }
        }
        /// <summary>
        /// Destructor
        /// </summary>
        ~EventConfig()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gets the master list of possible events
        /// </summary>
        public IList<string> Events
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Events", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // If get_Events fails, the field stays null, null is returned, and the next read
                // tries again.
                if (m_events == null)
                {
                    ITbxDynDataNames names = null;
                    if (HResults.Succeeded(m_ocx.get_Events(out names)))
                    {
                        m_events = new TbxDynamicEventDataNames(names);
                    }
                }
                return m_events;
            }
        }
        public IList<string> Exclusions
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Exclusions", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                if (m_exclusions == null)
                {
                    ITbxDynDataNames names = null;
                    if (HResults.Succeeded(m_ocx.get_Exclusions(out names)))
                    {
                        m_exclusions = new TbxDynamicEventDataNames(names);
                    }
                }
                return m_exclusions;
            }
        }
        public IList<string> Inclusions
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Inclusions", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                if (m_inclusions == null)
                {
                    ITbxDynDataNames names = null;
                    if (HResults.Succeeded(m_ocx.get_Inclusions(out names)))
                    {
                        m_inclusions = new TbxDynamicEventDataNames(names);
                    }
                }
                return m_inclusions;
            }
        }
        public IList<string> FilterContents
        {
            get
            {
                if (m_ocx == null)
                {
                    throw new System.Windows.Forms.AxHost.InvalidActiveXStateException("Events", System.Windows.Forms.AxHost.ActiveXInvokeKind.PropertyGet);
                }
                // Unlike the other three lists, this one comes back as ITbxDataNames and is
                // wrapped in TbxEventDataNames, but it is cached and dropped the same way.
                if (m_filteredEvents == null)
                {
                    ITbxDataNames names = null;
                    if (HResults.Succeeded(m_ocx.get_FilterContents(out names)))
                    {
                        m_filteredEvents = new TbxEventDataNames(names);
                    }
                }
                return m_filteredEvents;
            }
        }

        #region Internal Implementation

        /// <summary>
        /// Initialisation
        /// </summary>
        /// <param name="ocx">The reference to the implementing object</param>
        internal void Initialise(ITbxEventsConfig ocx)
        {
            // Passing null or the object already held does nothing, so calling Initialise again
            // with the same object does not add a second subscription.
            if (ocx != null && ocx != m_ocx)
            {
                // A new control replaces one that has been released, and its connection went with
                // it, so the old one is not called.
                m_connectionCount = 0;
                m_ocx = ocx;
                // The count was just set to 0, so this call makes the native connection and leaves
                // the count at 1.
                Subscribe();
            }
        }

        #endregion
        #region ITbxEventsConfigNotifications

        uint ITbxEventsConfigNotifications.EventsChanged(ITbxControl caller)
        {
            // Releases the caller's COM wrapper at once so the notification keeps no reference to
            // it; the check is needed because ReleaseComObject throws for objects that are not COM
            // objects.
            if (Marshal.IsComObject(caller))
            {
                Marshal.ReleaseComObject(caller);
            }
            // Drops the cached events so the next Events read fetches the new list; returning 0
            // reports success to the COM caller.
            if (m_events != null)
            {
                m_events.Dispose();
                m_events = null;
            }
            return 0;
        }
        uint ITbxEventsConfigNotifications.ExclusionsChanged(ITbxControl caller)
        {
            // Same pattern as EventsChanged, applied to the exclusions cache.
            if (Marshal.IsComObject(caller))
            {
                Marshal.ReleaseComObject(caller);
            }
            if (m_exclusions != null)
            {
                m_exclusions.Dispose();
                m_exclusions = null;
            }
            return 0;
        }
        uint ITbxEventsConfigNotifications.InclusionsChanged(ITbxControl caller)
        {
            // Same pattern as EventsChanged, applied to the inclusions cache.
            if (Marshal.IsComObject(caller))
            {
                Marshal.ReleaseComObject(caller);
            }
            if (m_inclusions != null)
            {
                m_inclusions.Dispose();
                m_inclusions = null;
            }
            return 0;
        }
        uint ITbxEventsConfigNotifications.FilterContentsChanged(ITbxControl caller)
        {
            // Same pattern as EventsChanged, applied to the filter contents cache.
            if (Marshal.IsComObject(caller))
            {
                Marshal.ReleaseComObject(caller);
            }
            if (m_filteredEvents != null)
            {
                m_filteredEvents.Dispose();
                m_filteredEvents = null;
            }
            return 0;
        }

        /// <summary>
        /// Connect to the Source(Tbx).OLE events
        /// </summary>
        void Subscribe()
        {
            // With the count at 0 the sink is connected and the count becomes 1; a further call
            // only raises it to 2, and two Unsubscribe calls are then needed to disconnect.
            if (m_connectionCount == 0)
            {
                NotificationHelper.SubscribeToObject(
                    m_ocx,
                    this,
                    typeof(ITbxEventsConfigNotifications),
                    ref m_cookie);
            }
            m_connectionCount++;
        }
        /// <summary>
        /// Disconnect from the Source(Tbx).OLE events
        /// </summary>
        void Unsubscribe()
        {
            // With the count at 2, the first call leaves it at 1 and keeps the connection; the
            // second reaches 0 and disconnects using the stored cookie.
            m_connectionCount--;
            if (m_connectionCount == 0)
            {
                NotificationHelper.UnsubscribeFromObject(
                    m_ocx,
                    ref m_cookie);
            }
        }

        #endregion
    }
}
