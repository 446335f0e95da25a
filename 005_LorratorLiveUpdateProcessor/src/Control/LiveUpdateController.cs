/*
 * Central singleton that turns routed bus messages and socket events into outgoing work. Test
 * messages, accept failures, connections, disconnections and listener start-up become debug, info
 * or error event messages for the event listener. New database results are pushed to the send
 * listener. Both listeners and the configuration are injected by LiveUpdateThread when its worker
 * starts, and each method skips its work while the matching listener is null, so calls made before
 * that wiring are dropped.
 */
using System;
using System.Net;

using ALRITRA.Library.Threading.Sockets;

using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.DataEntities.Messages.Test;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.Interfaces.Messages;



namespace Lorrator.LiveUpdateProcessor.Control
{
    internal class LiveUpdateController
    {
        /// <summary>
        /// Created lazily on first use of Instance and then shared by the router, the thread and
        /// the connections.
        /// </summary>
        private static LiveUpdateController instance;

        /// <summary>
        /// Read only for Port in the listener start messages, and stays null until Initialise runs.
        /// </summary>
        private LiveUpdateConfiguration configuration;

        public IEventListener EventListener { get; set; }
        public ISendListener SendListener { get; set; }

        public static LiveUpdateController Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LiveUpdateController();
                }
                return instance;
            }
        }

        public void ProcessTestMessage(TestMessage message)
        {
            if (this.EventListener != null)
            {
                this.EventListener.ProcessDebug(new EventDebugMessage()
                {
                    Text = string.Format("LiveUpdate processor received test message: {0}", message.Message)
                });
            }
        }

        /// <summary>
        /// Passes the whole DatabaseNewResults object, unchanged, to the send listener for every
        /// client; with no listener the results are dropped.
        /// </summary>
        public void ProcessNewResults(DatabaseNewResults message)
        {
            if (this.SendListener != null)
            {
                this.SendListener.SendToAllClients(message);
            }
        }

        /// <summary>
        /// Must run before either StartListener overload, since both read configuration.Port.
        /// </summary>
        public void Initialise(LiveUpdateConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public void Stop()
        {

        }

        internal void ConnectionClosed(EndPoint remote)
        {
        }

        internal void AcceptFailed(AcceptFailedMessage payload)
        {
            if (this.EventListener != null)
            {
                EventListener.ProcessError(new EventErrorMessage()
                {
                    Text = "Failed to acception connection. " + payload.Reason
                });
            }
        }

        internal void ConnectionFrom(EndPoint remoteEndPoint)
        {
            if (this.EventListener != null)
            {
                EventListener.ProcessInfo(new EventInfoMessage()
                {
                    Text = "LiveUpdate connection from " + remoteEndPoint.ToString()
                });
            }
        }

        /// <summary>
        /// A remote close is reported at error level, whereas a new connection is reported as info.
        /// </summary>
        internal void DisconnectedFrom(EndPoint remoteEndPoint)
        {
            if (this.EventListener != null)
            {
                EventListener.ProcessError(new EventErrorMessage()
                {
                    Text = "LiveUpdate disconnection from " + remoteEndPoint.ToString()
                });
            }
        }

        internal void StartListener()
        {
            if (this.EventListener != null)
            {
                EventListener.ProcessInfo(new EventInfoMessage()
                {
                    Text = String.Format("LiveUpdate listening on port {0}", this.configuration.Port)
                });
            }
        }

        /// <summary>
        /// Only the port is reported; the exception text is not included in the message.
        /// </summary>
        internal void StartListener(Exception ex)
        {
            if (this.EventListener != null)
            {
                EventListener.ProcessError(new EventErrorMessage()
                {
                    Text = String.Format("Live Update failed to listen on port {0}.", this.configuration.Port)
                });
            }
        }
    }
}
