// Part of the stand-in for the native analysis host's shared-state store and channel property
// store (compiled into DordaVio.Toolbox.Integration in place of the zero-CLSID [ComImport]
// placeholders): the ITbxNotifications connection point those host objects offer, through which
// DordaVio.Toolbox.Integration's NotificationHelper advises a sink of their notification interface.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// The sinks advised on a host object, by cookie.
    /// </summary>
    internal abstract class NotificationSource : ITbxNotifications
    {
        private const uint E_NOINTERFACE = 0x80004002;
        private static int s_lastCookie;
        private readonly Type m_sinkType;
        private readonly Dictionary<int, object> m_sinks;

        /// <param name="sinkType">The notification interface the object calls.</param>
        /// <param name="sinks">The sinks to call: the object's own, or those shared by every
        /// object of a store the process holds once.</param>
        protected NotificationSource(Type sinkType, Dictionary<int, object> sinks)
        {
            m_sinkType = sinkType;
            m_sinks = sinks;
        }

        public uint Advise(string strIID, object objSink, out int nCookie)
        {
            Guid iid = new Guid(strIID);
            return QuickAdvise(ref iid, objSink, out nCookie);
        }

        public uint QuickAdvise(ref Guid riid, object objSink, out int nCookie)
        {
            nCookie = 0;
            if (riid != m_sinkType.GUID || !m_sinkType.IsInstanceOfType(objSink))
            {
                return E_NOINTERFACE;
            }
            nCookie = ++s_lastCookie;
            m_sinks.Add(nCookie, objSink);
            return HResults.S_OK;
        }

        public uint UnAdvise(int nCookie)
        {
            return m_sinks.Remove(nCookie) ? HResults.S_OK : HResults.OLE_E_NOCONNECTION;
        }

        /// <summary>
        /// Calls each sink advised now; a sink may unadvise while it is called.
        /// </summary>
        protected void Notify<TSink>(Action<TSink> call)
        {
            foreach (TSink sink in m_sinks.Values.OfType<TSink>().ToList())
            {
                call(sink);
            }
        }
    }
}
