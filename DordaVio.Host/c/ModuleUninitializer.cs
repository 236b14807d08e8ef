using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

namespace c
{
    /// <summary>
    /// Class used during unloading to call the static destructors capturing the 
    /// logic from the _DomainUnload in crtlib.c.
    /// </summary>
    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// One lock shared by every registration and by the unload walk, so a handler cannot be
        /// pushed while the handlers are being called.
        /// </summary>
        private static object @lock = new object();

        /// <summary>
        /// Add a static destructor to the set of unloading event handlers.
        /// </summary>
        /// <param name="handler">Address of the static destructor to be called</param>
        [SecuritySafeCritical]
        internal void AddHandler(System.EventHandler handler)
        {
            bool lockTaken = false;
            // Each constrained region is prepared before its try begins, so the finally that
            // releases the lock can still run when memory is short or the thread is aborted.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // Prepares the handler ahead of time, so calling it while the domain unloads does
                // not need new compilation.
                RuntimeHelpers.PrepareDelegate(handler);
                // The object is a Stack, so handlers run in the reverse of the order they were
                // added: the last one added runs first.
                Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        /// <summary>
        /// A singleton instance accessed via static method from static constructors 
        /// when they are run.
        /// </summary>
        internal static ModuleUninitializer _ModuleUninitializer;

        /// <summary>
        /// Static constructor ensures that the singleton exists prior to running
        /// static constructor during module initialization.
        /// </summary>
        [SecurityCritical]
        static ModuleUninitializer()
        {
            // Building the singleton here means the unload hooks are attached before any static
            // constructor can register a handler.
            _ModuleUninitializer = new ModuleUninitializer();
        }

        /// <summary>
        /// Private constructor for singleton object attaches the _DomainUnload handler 
        /// to the AppDomain.DomainUnload and ExitProcess events.
        /// </summary>
        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            System.EventHandler domainUnloadHandler = new System.EventHandler(this.SingletonDomainUnload);
            // The same handler is attached to DomainUnload and ProcessExit, so clean-up runs
            // whether the domain unloads or the process ends.
            System.AppDomain.CurrentDomain.DomainUnload += domainUnloadHandler;
            System.AppDomain.CurrentDomain.ProcessExit += domainUnloadHandler;
        }
        
        /// <summary>
        /// Uninitializes the module call all the static destructors.
        /// </summary>
        /// <param name="source">Source of the event.</param>
        /// <param name="arguments">Event arguments.</param>
        [SecurityCritical]
        [PrePrepareMethod]
        private void SingletonDomainUnload(object source, System.EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // The foreach leaves the handlers in the stack, so if both events fire the
                // handlers run a second time. A handler that throws stops the ones after it, and
                // the lock is still released.
                foreach (System.EventHandler unloadEvent in this)
                {
                    unloadEvent(source, arguments);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
    }
}
