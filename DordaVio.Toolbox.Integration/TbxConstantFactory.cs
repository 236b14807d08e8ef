/*
 * Wraps a native COM constant factory as a .NET ConstantFactory, turning its names, constants,
 * icons and states into managed values. Wrapped constants are cached per key until they raise
 * NoMoreClients, the native factory reports them removed, or the factory is disposed. The list of
 * names is cached too, but it is only reused while at least one Subscribe is active, because only
 * then do the notification callbacks clear it when constants are added or removed. Those callbacks
 * raise the matching .NET events and release the COM sender. Most native calls run inside a
 * PreventReentrancy scope.
 */
using System;
using System.Drawing;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using DordaVio.Toolbox.Integration.Native;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    /// Specialization of ConstantFactory.
    /// Exposes COM constant factory in a compatible .NET manner.
    /// </summary>
    internal sealed class TbxConstantFactory : ConstantFactory, ITbxDataFactoryNotifications
    {
        /// <summary>
        /// Set to null on dispose, and each member checks it before calling into native code.
        /// </summary>
        private ITbxConstantFactory m_nativeConstantFactory;
        /// <summary>
        /// Keyed by the key passed to GetData. Entries are removed by constant_NoMoreClients,
        /// ObjectsRemoved and Dispose, and each of these detaches the handler and disposes the
        /// wrapper.
        /// </summary>
        private Dictionary<string, TbxConstant> m_constantCache = new Dictionary<string, TbxConstant>();
        /// <summary>
        /// Count of active Subscribe calls. When it is zero no notifications arrive to clear
        /// m_names, so Keys re-reads the names on every call.
        /// </summary>
        private int m_connections;
        /// <summary>
        /// Filled by SubscribeToObject and passed back to UnsubscribeFromObject.
        /// </summary>
        private int m_cookie;
        /// <summary>
        /// Null means the names must be read again from the native factory.
        /// </summary>
        private ReadOnlyCollection<string> m_names;
        /// <summary>
        /// When false, Dispose only drops the reference and never releases the COM object.
        /// </summary>
        private readonly bool m_ownCOMObject;

#region Constructor & Deconstructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TbxConstantFactory"/> class.
        /// </summary>
        internal TbxConstantFactory(ITbxConstantFactory nativeConstantFactory, bool ownCOMObject)
        {
            m_nativeConstantFactory = nativeConstantFactory;
            m_ownCOMObject = ownCOMObject;
        }

        /// <summary>
        /// Managed cleanup runs only when disposing, because the cache holds managed objects. The
        /// native reference is dropped on both paths, including from the finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // This is raised before the cached constants are disposed.
                base.OnTerminating(EventArgs.Empty);

                m_names = null;

                foreach (TbxConstant constant in m_constantCache.Values)
                {
                    // The handler is detached first so constant_NoMoreClients cannot remove
                    // entries from m_constantCache while it is being enumerated.
                    constant.NoMoreClients -= new EventHandler(constant_NoMoreClients);
                    constant.Dispose();
                }
                m_constantCache.Clear();
            }

            if (m_nativeConstantFactory != null)
            {
                if (m_ownCOMObject)
                {
                    using (new PreventReentrancy())
                    {
                        // The interface may be implemented by a managed object. ReleaseComObject
                        // throws ArgumentException for such objects, so the check is needed.
                        if (Marshal.IsComObject(m_nativeConstantFactory))
                        {
                            Marshal.ReleaseComObject(m_nativeConstantFactory);
                        }
                    }
                }
                m_nativeConstantFactory = null;
            }
        }

        ~TbxConstantFactory()
        {
            Dispose(false);
        }

#endregion

#region ConstantFactory Members

        /// <summary>
        /// Gets the keys.
        /// </summary>
        public override ReadOnlyCollection<string> Keys
        {
            get
            {
                // Example: with no active subscription, two calls to Keys make two native reads;
                // with one, the second call reuses m_names.
                if (m_names == null || m_connections == 0)
                {
                    if (m_nativeConstantFactory != null)
                    {
                        using (new PreventReentrancy())
                        {
                            ITbxDataNames dataNames = null;
                            // If get_Names fails, the previous m_names is returned, which is null
                            // if the names were never read.
                            if (HResults.Succeeded(m_nativeConstantFactory.get_Names(out dataNames)))
                            {
                                int count = 0;
                                dataNames.get_Count(out count);
                                string[] names = new string[count];
                                // The native collection is 1-based. For a count of 3, indexes 1..3
                                // fill slots 0..2, and an item that fails to read leaves a null
                                // slot.
                                for (int i = 1; i <= count; ++i)
                                {
                                    string name = null;
                                    if (HResults.Succeeded(dataNames.Item(i, out name)))
                                    {
                                        names[i - 1] = name;
                                    }
                                }
                                m_names = new ReadOnlyCollection<string>(names);
                            }
                        }
                    }
                }
                return m_names;
            }
        }
        
        /// <summary>
        /// Determines whether the specified key contains key.
        /// </summary>
        /// <param name="key"> The key. </param>
        /// <returns>
        /// <c>true</c> if the specified key contains key; otherwise, <c>false</c>.
        /// </returns>
        public override bool Contains(string key)
        {
            bool exists = false;

            // This is a linear scan with ordinal string equality, and reading Keys may itself
            // trigger a native read.
            ReadOnlyCollection<string> keys = Keys;
            foreach (string keyValue in keys)
            {
                if (keyValue == key)
                {
                    exists = true;
                    break;
                }
            }

            return exists;
        }

        /// <summary>
        /// Gets the constant.
        /// </summary>
        /// <param name="key"> The key. </param>
        /// <returns></returns>
        public override Constant GetData(string key)
        {
            TbxConstant constant = null;

            // Repeated lookups of the same key share one wrapper. The method returns null if the
            // key is not cached and the factory is disposed or GetConstant fails.
            if (m_constantCache.ContainsKey(key))
            {
                constant = (TbxConstant)m_constantCache[key];
            }
            else
            {
                if (m_nativeConstantFactory != null)
                {
                    using (new PreventReentrancy())
                    {
                        ITbxConstant nativeConstant = null;

                        if (HResults.Succeeded(m_nativeConstantFactory.GetConstant(key, out nativeConstant)))
                        {
                            constant = new TbxConstant(DataSelection, nativeConstant);
                            // constant_NoMoreClients removes the entry by constant.Name, so it
                            // relies on that name matching the key used in the Add below.
                            constant.NoMoreClients += new EventHandler(constant_NoMoreClients);
                            m_constantCache.Add(key, constant);
                        }
                    }
                }
            }
            return constant;
        }

        /// <summary>
        /// Runs when a cached constant loses its last client: the wrapper is detached, removed from
        /// the cache and disposed.
        /// </summary>
        private void constant_NoMoreClients(object sender, EventArgs e)
        {
            TbxConstant constant = (TbxConstant)sender;
            constant.NoMoreClients -= new EventHandler(constant_NoMoreClients);
            m_constantCache.Remove(constant.Name);
            constant.Dispose();
        }

        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <param name="key"> The key. </param>
        /// <returns></returns>
        public override Icon GetIcon(string key)
        {
            Icon icon = null;

            if (m_nativeConstantFactory != null)
            {
                using (new PreventReentrancy())
                {
                    IPicture nativeIcon = null;
                    IntPtr handle;
                    // Because of the short-circuit, the handle is only read when GetIcon
                    // succeeded.
                    if (HResults.Succeeded(m_nativeConstantFactory.GetIcon(key, out nativeIcon)) &&
                        HResults.Succeeded(nativeIcon.get_Handle(out handle)))
                    {
                        // Icon.FromHandle does not take ownership of the handle. The clone gives
                        // the caller an icon that does not depend on the native picture staying
                        // alive.
                        icon = (Icon)Icon.FromHandle(handle).Clone();
                    }
                }
            }
            return icon;
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <param name="key"> The key. </param>
        /// <returns></returns>
        public override DataState GetState(string key)
        {
            // Error is returned when the factory is disposed or the lookup fails. This bypasses
            // the cache and asks the native factory on every call.
            DataState state = DataState.Error;

            if (m_nativeConstantFactory != null)
            {
                using (new PreventReentrancy())
                {
                    ITbxConstant nativeConstant = null;

                    if (HResults.Succeeded(m_nativeConstantFactory.GetConstant(key, out nativeConstant)))
                    {
                        nativeConstant.get_DataState(out state);
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// Gets the availability.
        /// </summary>
        /// <param name="key"> The key. </param>
        /// <returns></returns>
        public override DataAvailability GetAvailability(string key)
        {
            DataAvailability availability = DataAvailability.Error;

            if (m_nativeConstantFactory != null)
            {
                using (new PreventReentrancy())
                {
                    ITbxConstant nativeConstant = null;

                    if (HResults.Succeeded(m_nativeConstantFactory.GetConstant(key, out nativeConstant)))
                    {
                        // Only native constants that implement ITbxData2 can report availability;
                        // for others the result stays Error.
                        if (nativeConstant is ITbxData2)
                        {
                            ((ITbxData2)nativeConstant).get_AvailabilityState(out availability);
                        }
                    }
                }
            }
            return availability;
        }

#endregion

#region IFactory Members

        /// <summary>
        /// Subscribe to the native notification mechanism.
        /// </summary>
        protected override void Subscribe()
        {
            // Only the first subscription opens the native connection. Example: two Subscribe
            // calls and one Unsubscribe leave m_connections at 1 and the connection open.
            if (m_connections == 0)
            {
                NotificationHelper.SubscribeToObject(m_nativeConstantFactory, this,
                    typeof(ITbxDataFactoryNotifications), ref m_cookie);
            }

            m_connections++;
        }

        /// <summary>
        /// Unsubscribes from the native notification mechanism.
        /// </summary>
        protected override void Unsubscribe()
        {
            // The native connection is closed only when the last subscriber leaves, using the
            // cookie stored by Subscribe.
            m_connections--;
            if (m_connections == 0)
            {
                NotificationHelper.UnsubscribeFromObject(m_nativeConstantFactory, ref m_cookie);
            }
        }

#endregion

        /// <summary>
        /// Called when data have been changed.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        uint ITbxDataFactoryNotifications.DataChanged(object sender)
        {
            // The finally block releases the sender's COM reference even if a handler throws, and
            // also for senders other than this factory, which are otherwise ignored.
            try
            {
                if (sender == m_nativeConstantFactory)
                {
                    OnDataChanged(EventArgs.Empty);
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(sender))
                    {
                        Marshal.ReleaseComObject(sender);
                    }
                }
            }
            // Zero is returned whether or not the event was raised.
            return 0;
        }

        /// <summary>
        /// Called when new constants are available.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="type"> The type. </param>
        /// <param name="names"> The names. </param>
        uint ITbxDataFactoryNotifications.NewObjectsAvailable(object sender, FactoryType type, ref string[] names)
        {
            try
            {
                // Notifications for other factory types are ignored apart from releasing the
                // sender.
                if (sender == m_nativeConstantFactory &&
                    type == FactoryType.ftConstant)
                {
                    // Clearing the names makes the next Keys call read the updated list.
                    if (m_names != null)
                    {
                        m_names = null;
                    }
                    OnConstantsAdded(new NamesChangedEventArgs<string>(names));
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(sender))
                    {
                        Marshal.ReleaseComObject(sender);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Called when constants have been removed.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="type"> The type. </param>
        /// <param name="names"> The names. </param>
        uint ITbxDataFactoryNotifications.ObjectsRemoved(object sender, FactoryType type, ref string[] names)
        {
            try
            {
                if (sender == m_nativeConstantFactory &&
                    type == FactoryType.ftConstant)
                {
                    if (m_names != null)
                    {
                        m_names = null;
                    }

                    // Removed constants are dropped from the cache before listeners are told. A
                    // GetData call made from a listener therefore goes back to the native factory
                    // instead of returning a wrapper for a removed constant.
                    foreach (string key in names)
                    {
                        TbxConstant cachedConstants;
                        if (m_constantCache.TryGetValue(key, out cachedConstants))
                        {
                            cachedConstants.NoMoreClients -= new EventHandler(constant_NoMoreClients);
                            m_constantCache.Remove(key);
                            cachedConstants.Dispose();
                        }
                    }
                    OnConstantsRemoved(new NamesChangedEventArgs<string>(names));
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(sender))
                    {
                        Marshal.ReleaseComObject(sender);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Called when icons have changed.
        /// </summary>
        /// <param name="sender"> The sender. </param>
        /// <param name="type"> The type. </param>
        /// <param name="names"> The names. </param>
        uint ITbxDataFactoryNotifications.IconChanged(object sender, FactoryType type, ref string[] names)
        {
            try
            {
                // Unlike the add and remove callbacks, this one does not check the factory type
                // before raising the event.
                if (sender == m_nativeConstantFactory)
                {
                    OnIconsChanged(new NamesChangedEventArgs<string>(names));
                }
            }
            finally
            {
                using (new PreventReentrancy())
                {
                    if (Marshal.IsComObject(sender))
                    {
                        Marshal.ReleaseComObject(sender);
                    }
                }
            }
            return 0;
        }
    }
}
