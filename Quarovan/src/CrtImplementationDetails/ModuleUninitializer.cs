using System;
using System.Threading;
using System.Security;
using System.Security.Permissions;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

namespace CrtImplementationDetails {
    /// <summary>
    /// Derives from Stack so that enumeration yields handlers newest first, which gives the LIFO
    /// order on unload.
    /// </summary>
    class ModuleUninitializer : System.Collections.Stack {
        /// <summary>
        /// One lock guards both registering and running handlers, so a handler added during unload
        /// waits until the run ends.
        /// </summary>
        static object @lock = new object();

        static internal ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

        [System.Security.SecuritySafeCritical]
        internal void AddHandler(System.EventHandler handler) {
            bool lockTaken = false;
            try {
                // Marks the following try as a constrained region so the finally that releases the
                // lock runs even under thread aborts.
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // Prepares the handler ahead of time so calling it at unload needs no JIT work.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally {
                // Release only when Enter actually took the lock, or Exit would throw.
                if (lockTaken) Monitor.Exit(@lock);
            }
        }

        [System.Security.SecuritySafeCritical]
        ModuleUninitializer() {
            // This object relies on the application lifetime for the executing
            // assembly.  In order to rely on the applications lifetime, handlers
            // are called on each DomainUnload and ProcessExit.  This is done because
            // there isn't a special callback for executing assembly unload.  Instead,
            // simply multiplex on ProcessExit and DomainUnload for this assembly in
            // all domains.
            EventHandler handler = new EventHandler(SingletonDomainUnload);
            // Subscribed to both events, so a handler may run twice when a domain unloads and then
            // the process exits.
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [System.Security.SecurityCritical]
        [System.Runtime.ConstrainedExecution.PrePrepareMethod]
        void SingletonDomainUnload(object source, EventArgs arguments) {
            bool lockTaken = false;
            try {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // call all the callbacks in LIFO order
                foreach (EventHandler handler in this) {
                    handler(source, arguments);
                }
            }
            finally {
                if (lockTaken) Monitor.Exit(@lock);
            }
        }
    }
}
