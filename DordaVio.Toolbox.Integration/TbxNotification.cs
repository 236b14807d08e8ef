using System;
using System.Collections.Generic;
using System.Linq;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    /// This is a non-generic base class for notifications.
    /// We need this because we maintain a collection of
    /// notifications.
    /// </summary>
    abstract class TbxNotificationProxy : IDisposable
    {
        /// <summary>
        /// Adds a cookie for sink.
        /// </summary>
        /// <param name="objSink"></param>
        /// <param name="cookie"></param>
        /// <returns></returns>
        public abstract bool Advise(object objSink, ref int cookie);

        /// <summary>
        /// Removes a cookie and any sink associated with
        /// it.
        /// </summary>
        /// <param name="cookie"></param>
        /// <returns></returns>
        public abstract bool UnAdvise(int cookie);

        #region IDisposable Members

        protected TbxNotificationProxy()
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion
    }

    /// <summary>
    /// Handles notifications for a specified interface (which
    /// should contain just handlers for notifications and nothing
    /// else).
    /// </summary>
    /// <typeparam name="TInterface"></typeparam>
    sealed class TbxNotificationProxy<TInterface> : TbxNotificationProxy
        where TInterface : class
    {
        /// <summary>
        /// Each group owns a disjoint range, so UnAdvise can ask every proxy and only the owner
        /// accepts the cookie. Example: group 1 gives 0x10000..0x1FFFF.
        /// </summary>
        readonly int m_cookieMin;
        readonly int m_cookieMax;
        bool m_isDisposed = false;

        /// <summary>
        /// Keys stay ascending, which GenerateCookie relies on to find the first gap.
        /// </summary>
        private readonly SortedList<int, TInterface> m_sinks = new SortedList<int, TInterface>();

        /// <summary>
        /// Sets the cookie value range based on the cookie group.
        /// </summary>
        /// <param name="cookieGroup"></param>
        public TbxNotificationProxy(short cookieGroup)
        {
            m_cookieMin = cookieGroup << 16;
            m_cookieMax = m_cookieMin + 0xFFFF;
            // Raised after the max is computed, so group 0 issues 1..0xFFFF. Zero is never handed
            // out because it is the failure cookie.
            if (m_cookieMin == 0) ++m_cookieMin;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose (disposing);

            // Check to see if Dispose has already been called.
            if (!m_isDisposed)
            {
                // Don't call Dispose() multiple times
                m_isDisposed = true;

                // Clean-up our sinks
                var allSinks = m_sinks.Values.ToList();
                using(new PreventReentrancy())
                {
                    foreach(TInterface sink in allSinks)
                    {
                        if(System.Runtime.InteropServices.Marshal.IsComObject(sink))
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(sink);
                    }
                }
                m_sinks.Clear();
            }
        }

        /// <summary>
        /// Calls the specified handler for all sinks.
        /// </summary>
        /// <param name="handler"></param>
        public void Fire(System.Action<TInterface> handler)
        {
            // Snapshot, so sinks added or removed by a handler do not break the enumeration.
            var allSinks = m_sinks.Values.ToList();
            using (new PreventReentrancy())
            {
                foreach (TInterface sink in allSinks)
                {
                    // Runtime-callable wrappers and managed sinks alike are invoked.
                    handler(sink);
                }
            }
        }

        public override bool Advise(object objSink, ref int cookie)
        {
            bool success = false;
            if (!m_isDisposed)
            {
                TInterface interface_sink = objSink as TInterface;
                int new_cookie;
                // A sink not implementing TInterface is refused, so the caller moves on to the
                // next proxy.
                if (interface_sink != null && GenerateCookie(out new_cookie))
                {
                    //set the cookie to the appropriate cookie for the sink
                    cookie = new_cookie;

                    // Cannot collide: GenerateCookie returns only a key not already present.
                    m_sinks.Add(cookie, interface_sink);

                    success = true;
                }
            }
            return success;
        }

        public override bool UnAdvise(int cookie)
        {
            TInterface interface_sink;
            bool success = m_sinks.TryGetValue(cookie, out interface_sink);
            if (success && !m_isDisposed)
            {
                m_sinks.Remove(cookie);

                using (new PreventReentrancy())
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(interface_sink))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(interface_sink);
                }
            }

            return success;
        }

        /// <summary>
        /// Generates an appropriate cookie based on the current state
        /// of sinks based on the group passed in.  Returns false if
        /// there are no more entries present for the group.
        /// </summary>
        /// <param name="cookie"></param>
        /// <returns></returns>
        private bool GenerateCookie(out int cookie)
        {
            //moving down the list, each time we use the initial cookie
            //if it is not used by any of the sinks
            cookie = m_cookieMin;
            // Walks keys from the minimum and stops at the first gap. For keys {min, min+1, min+3}
            // it returns min+2; an empty list gives min.
            foreach (int sinkCookie in m_sinks.Keys)
            {
                if (cookie != sinkCookie)
                    break;
                cookie++;
            }
            // A full range leaves cookie at max+1. For group 0x7FFF, min+0xFFFF is int.MaxValue
            // and unchecked ++ wraps negative, which the lower-bound test rejects.
            return (cookie >= m_cookieMin && cookie <= m_cookieMax);
        }
    }

    /// <summary>
    /// Base class for Toolbox Notifications interfaces.
    /// Supports the pattern of distributing
    /// notifications to the appropriate sink.
    /// </summary>
    abstract class TbxNotificationsBase : ITbxNotifications, IDisposable
    {
        /// <summary>
        /// Returns all proxy notification mechanisms for this object.
        /// </summary>
        /// <returns></returns>
        protected abstract IEnumerable<TbxNotificationProxy> GetProxies();

        protected TbxNotificationsBase()
        {
        }

        #region IDisposable Members

        public void Dispose()
        {
            //only make one call to Dispose value successful
            if (!IsDisposed)
            {
                // IsDisposed is still false while the derived Dispose(true) runs.
                Dispose(true);

                IsDisposed = true;
                GC.SuppressFinalize(this);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        protected bool IsDisposed
        {
            get; private set;
        }

        #endregion

        #region ITbxNotifications Members

        public uint Advise(string strIID, object objSink, out int nCookie)
        {
            // The IID is ignored; the sink's runtime type decides which proxy takes it.
            return Advise(objSink, out nCookie);
        }

        public uint QuickAdvise(ref Guid riid, object objSink, out int nCookie)
        {
            return Advise(objSink, out nCookie);
        }

        public uint UnAdvise(int nCookie)
        {
            // Returned when no proxy holds the cookie.
            uint result = HResults.E_INVALIDARG;
            foreach(TbxNotificationProxy itf in GetProxies())
            {
                if(itf.UnAdvise(nCookie))
                {
                    result = HResults.S_OK;
                    break;
                }
            }

            return result;
        }

        #endregion

        private uint Advise(object objSink, out int nCookie)
        {
            // A null sink gets E_POINTER and cookie 0.
            uint result = HResults.E_POINTER;
            nCookie = 0;
            if(objSink != null) //this is invalid but windows doesn't check for it
            {
                result = HResults.E_FAIL; //general advise failure
                
                //go through each interface until one accepts the sink
                int cookie_value = 0;
                // The first proxy in GetProxies order that accepts the sink wins.
                foreach (TbxNotificationProxy itf in GetProxies())
                {
                    if (itf.Advise(objSink, ref cookie_value))
                    {
                        nCookie = cookie_value;
                        result = HResults.S_OK;

                        //no need to call any others
                        break;
                    }
                }

                //if we didn't find something to handle the advise,
                //make sure we release the sink.
                if(HResults.Failed(result))
                {
                    // No proxy kept the sink, so its wrapper reference is released here.
                    using (new PreventReentrancy())
                    {
                        if (System.Runtime.InteropServices.Marshal.IsComObject(objSink))
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(objSink);
                    }
                }
            }
            return result;
        }
    }
}
