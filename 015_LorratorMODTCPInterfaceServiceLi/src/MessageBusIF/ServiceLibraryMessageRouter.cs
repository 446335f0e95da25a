/*
 * Chooses a controller handler from the payload's runtime type. The caller casts the payload to
 * dynamic, so the most specific Visit overload is picked at run time. Any type without its own
 * overload lands in Visit(Object), which only writes a trace line.
 */
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.MODTCPInterfaceServiceLibrary.Controller;
using System;
using System.Diagnostics;

namespace Lorrator.MODTCPInterfaceServiceLibrary.MessageBusIF
{
    class ServiceLibraryMessageRouter
    {
        public ServiceLibraryMessageRouter()
        {
        }

        internal void Visit(Object payload)
        {
            Trace.WriteLine("Service Library Message Router has unknown payload : " + payload.GetType().ToString());
        }

        /// <summary>
        /// Relies on ServiceLibraryController.Instance having been created by the thread's start
        /// delegate.
        /// </summary>
        internal void Visit(EventDebugMessage payload)
        {
            ServiceLibraryController.Instance.ProcessDebug(payload);
        }

        internal void Visit(EventInfoMessage payload)
        {
            ServiceLibraryController.Instance.ProcessInfo(payload);
        }

        internal void Visit(EventErrorMessage payload)
        {
            ServiceLibraryController.Instance.ProcessError(payload);
        }
    }
}
