/*
 * Single stack of EventHandler delegates, all run when the app domain unloads or the process
 * exits. The static constructor creates the one instance, and its constructor subscribes to both
 * events. AddHandler pushes under a shared lock after preparing the delegate, so it can run later
 * inside a constrained region. Because a Stack enumerates from the top, handlers run in reverse
 * order of registration. Handlers are never removed, so each may run once per event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using System.Security;

namespace b
{
    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// Guards both AddHandler and SingletonDomainUnload, so registration cannot change the
        /// stack while it is being enumerated.
        /// </summary>
        private static object @lock = new object();
        internal static ModuleUninitializer _ModuleUninitializer;

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockWasTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockWasTaken);
                // Prepares the delegate now so that calling it at unload needs no further
                // compilation.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally
            {
                if (lockWasTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler eventHandler = new EventHandler(SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += eventHandler;
            AppDomain.CurrentDomain.ProcessExit += eventHandler;
        }

        [PrePrepareMethod]
        [SecurityCritical]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            IEnumerator enumerator;
            bool lockWasTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockWasTaken);
                // Enumeration starts from the most recently pushed handler; an exception thrown by
                // a handler stops the remaining ones, and the lock is still released in the
                // finally.
                enumerator = this.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    ((EventHandler)enumerator.Current)(source, arguments);
                }
            }
            finally
            {
                if (lockWasTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
    }
}
