/*
 * Runs the client side of UDP service discovery. It picks the broadcast addresses of the
 * configured network interfaces, sends a discovery request to each one whenever the socket reports
 * connected, and repeats the request on timer ticks until a response arrives.
 * ServiceDiscoveryThread drives a single shared instance: it sets the listener and talker
 * properties, calls Initialise, and then feeds in socket state changes, timer ticks, received
 * payloads and queued actions. Received payloads and actions are routed to a handler by their
 * runtime type. The first response after a request goes to the connection listener and status
 * talker, and when a status talker is set it stops timed resends until a lost-connection action
 * turns them back on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Interfaces;
using Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Messages;
using Lorrator.MODTCPLibrary.Interfaces.Messages;

namespace Lorrator.LPAServiceDiscoveryLibrary.ServiceDiscoveryProcessor.Controller
{
    /// <summary>
    /// Settings shared by the controller and the thread. ListenPort is the local port opened by the
    /// thread and used to build each request packet, TransmitPort is the destination port of
    /// requests, and NICs names the interfaces whose broadcast addresses are used.
    /// </summary>
    public class ServiceDiscoveryConfiguration
    {
        public ushort ListenPort { get; set; }
        public ushort TransmitPort { get; set; }
        /// <summary>
        /// Names are matched exactly against NICHelper.IPv4List; null or empty means the first
        /// listed interface is used.
        /// </summary>
        public List<String> NICs { get; set; }
    }

    class ServiceDiscoveryController
    {
        /// <summary>
        /// Shared instance set by CreateInstance; the thread reaches the controller only through
        /// this field.
        /// </summary>
        internal static ServiceDiscoveryController Instance;

        private ServiceDiscoveryConfiguration configuration;

        /// <summary>
        /// All four collaborators are optional: every use is guarded by a null check, so an unset
        /// one just drops that output.
        /// </summary>
        public IEventListener EventListener { get; set; }
        public ICommsTalker CommsTalker { get; set; }
        public IConnectionListener ConnectionListener { get; set; }
        public IStatusTalker StatusTalker { get; set; }
        
        /// <summary>
        /// Builds the broadcast list. With explicit NICs, each name found in IPv4List adds its
        /// broadcast address, and unknown names are reported as errors; if names were given but
        /// none matched, nothing is added and SendRequest sends no requests. Without NICs, only the
        /// first interface in IPv4List is used. This must run before Connected, because SendRequest
        /// reads configuration.TransmitPort.
        /// </summary>
        public void Initialise(ServiceDiscoveryConfiguration configuration)
        {
            this.configuration = configuration;

            List<Lorrator.Library.Network.IPv4NIC> nicList = Lorrator.Library.Network.NICHelper.IPv4List;
            bool explicitNICs = false;
            List<string> enabledInterfaces = new List<string>();
            if (this.configuration.NICs != null && this.configuration.NICs.Count > 0)
            {
                explicitNICs = true;
                try
                {
                    foreach (string NIC in this.configuration.NICs)
                    {
                        // The comparison is exact and case-sensitive, and the first interface with
                        // that name wins.
                        Lorrator.Library.Network.IPv4NIC interfaceConfig = nicList.FirstOrDefault(f => f.Name == NIC);
                        if (interfaceConfig != null)
                        {
                            if (broadcasts == null)
                            {
                                broadcasts = new List<System.Net.IPAddress>();
                            }
                            broadcasts.Add(interfaceConfig.BroadcastAddress);
                            enabledInterfaces.Add(interfaceConfig.Name);
                        }
                        else if (EventListener != null)
                        {
                            EventListener.ProcessError(new Library.DataEntities.Messages.Events.EventErrorMessage() { Text = string.Format("Can not retrieve subnet mask for {0}", NIC) } );
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // This fallback applies only when no NICs were configured; explicitNICs stops a
            // configured but unmatched list from switching to the first interface.
            if (!explicitNICs && broadcasts == null && nicList != null && nicList.Count > 0)
            {
                broadcasts = new List<System.Net.IPAddress>();
                broadcasts.Add(nicList[0].BroadcastAddress);
                enabledInterfaces.Add(nicList[0].Name);
            }

            if (EventListener != null)
            {
                foreach (string NIC in enabledInterfaces)
                {
                    EventListener.ProcessDebug(new Library.DataEntities.Messages.Events.EventDebugMessage() { Text = string.Format("Using NIC '{0}'", NIC) });
                }
            }
        }

        public void Stop()
        {
        }

        /// <summary>
        /// The thread calls this for every socket status that leaves the socket Connected, so each
        /// such status sends a fresh round of requests.
        /// </summary>
        internal void Connected()
        {
            this.connected = true;

            SendRequest();
        }

        /// <summary>
        /// Sends one request per broadcast address, reusing one request object and changing only
        /// Destination before each Send; this works because Send reads Destination before it
        /// returns. It then restarts the response window: the tick counter goes to 0 and the next
        /// response is accepted. It does nothing while disconnected or without a CommsTalker, and
        /// the counter is then left as it was.
        /// </summary>
        private void SendRequest()
        {
            if (this.connected)
            {
                if (this.CommsTalker != null)
                {
                    ServiceDiscoveryRequestMessage request = new ServiceDiscoveryRequestMessage();

                    request.Port = this.configuration.TransmitPort;

                    // Transmit one message for each network interface
                    if (this.broadcasts != null)
                    {
                        foreach (System.Net.IPAddress ipaddress in this.broadcasts)
                        {
                            request.Destination = ipaddress;
                            this.CommsTalker.Send(request);
                        }
                    }

                    this.responseTimeout = 0;
                    this.expectingResponse = true;
                }
            }
        }

        /// <summary>
        /// Only clears the flag; broadcasts and expectingResponse keep their values.
        /// </summary>
        internal void Disconnected()
        {
            this.connected = false;
        }

        /// <summary>
        /// Timer hook, called on each tick with the thread's Timeout (1000) as the elapsed amount.
        /// Because ResponseTimeout is also 1000, one tick reaches the limit (0 + 1000 &gt;= 1000),
        /// so while broadcastDetect is true a request round goes out on every tick. If SendRequest
        /// does nothing because the socket is down, the counter is not reset, so the next tick
        /// tries again.
        /// </summary>
        internal void ProcessTimer(int id, int timeout)
        {
            if (this.broadcastDetect)
            {
                this.responseTimeout += timeout;
                if (this.responseTimeout >= ResponseTimeout)
                {
                    this.expectingResponse = false;
                    SendRequest();
                }
            }
        }

        /// <summary>
        /// The four connection handlers below only turn socket status text from the thread into
        /// debug, info, error and info events; they change no state.
        /// </summary>
        public void ProcessConnectionInfo(string message)
        {
            if (this.EventListener != null)
            {
                this.EventListener.ProcessDebug(new Library.DataEntities.Messages.Events.EventDebugMessage()
                {
                    Text = string.Format("Connection for UDP service discovery: {0}", message)
                });
            }
        }

        public void ProcessConnectionWarning(string reason)
        {
            if (this.EventListener != null)
            {
                this.EventListener.ProcessInfo(new Library.DataEntities.Messages.Events.EventInfoMessage()
                {
                    Text = string.Format("Connection to UDP service discovery warning: {0}", reason)
                });
            }
        }

        public void ProcessConnectionFailure(string reason)
        {
            if (this.EventListener != null)
            {
                this.EventListener.ProcessError(new Library.DataEntities.Messages.Events.EventErrorMessage()
                {
                    Text = string.Format("Lost connection to UDP service discovery: {0}", reason)
                });
            }
        }

        public void ProcessConnectionClosed()
        {
            if (this.EventListener != null)
            {
                this.EventListener.ProcessInfo(new Library.DataEntities.Messages.Events.EventInfoMessage()
                {
                    Text = "Disconnected UDP service discovery",
                });
            }
        }

        /// <summary>
        /// Limit for the tick time summed in ProcessTimer before the request is repeated;
        /// SendRequest resets the sum to 0.
        /// </summary>
        private const int ResponseTimeout = 1000;
        private int responseTimeout;

        /// <summary>
        /// Set by SendRequest and cleared by the first accepted response or a timed resend, so only
        /// one response per request round is acted on.
        /// </summary>
        private bool expectingResponse;

        private bool connected;

        /// <summary>
        /// True while timed resends are active. It starts true, is cleared when a response is
        /// passed to a StatusTalker, and is set again by LostConnectionToServiceMessage.
        /// </summary>
        private bool broadcastDetect = true;

        /// <summary>
        /// The cast to dynamic picks the VisitNetwork overload from the runtime type, so a
        /// NetworkDiscoveryResponseMessage gets its own handler and any other type falls to the
        /// object overload. Exceptions from dispatch or from a handler are logged and not rethrown.
        /// </summary>
        public void ProcessReceived(object message)
        {
            try
            {
                this.VisitNetwork((dynamic)message);
            }
            catch (Exception e)
            {
                string text = string.Format("Problem during ProcessReceived in Service discovery Controller (network): {0}", e.Message);
                if (this.EventListener != null)
                {
                    this.EventListener.ProcessDebug(new Library.DataEntities.Messages.Events.EventDebugMessage()
                    {
                        Text = text
                    });
                }

                Trace.WriteLine(text);
            }
        }

        /// <summary>
        /// Fallback for payload types without their own overload; it only logs the type name.
        /// </summary>
        private void VisitNetwork(object payload)
        {
            string text = string.Format("Service discovery Controller unknown payload (network): {0}", payload.GetType().Name);

            if (this.EventListener != null)
            {
                this.EventListener.ProcessDebug(new Library.DataEntities.Messages.Events.EventDebugMessage()
                {
                    Text = text
                });
            }

            Trace.WriteLine(text);
        }

        /// <summary>
        /// Ignored unless a request round is waiting, so replies after the first, such as those
        /// from several interfaces or servers, are dropped. Timed resends stop only when a
        /// StatusTalker is there to take the server.
        /// </summary>
        private void VisitNetwork(Library.Discovery.Protocols.NetworkDiscoveryResponseMessage payload)
        {
            if (this.expectingResponse)
            {
                this.expectingResponse = false;

                if (this.ConnectionListener != null)
                {
                    this.ConnectionListener.DiscoveredServiceName(payload.Server);
                }

                if (this.StatusTalker != null)
                {
                    this.broadcastDetect = false;

                    this.StatusTalker.DiscoveredServer(payload);
                }
            }
        }

        /// <summary>
        /// Same runtime-type dispatch as ProcessReceived, used for messages taken from the thread's
        /// action queue.
        /// </summary>
        public void ProcessAction(object message)
        {
            try
            {
                this.VisitAction((dynamic)message);
            }
            catch (Exception e)
            {
                string text = string.Format("Problem during ProcessReceived in Service discovery Controller (action): {0}", e.Message);
                if (this.EventListener != null)
                {
                    this.EventListener.ProcessDebug(new Library.DataEntities.Messages.Events.EventDebugMessage()
                    {
                        Text = text
                    });
                }

                Trace.WriteLine(text);
            }
        }

        private void VisitAction(object payload)
        {
            string text = string.Format("Service discovery Controller unknown payload (action): {0}", payload.GetType().Name);

            if (this.EventListener != null)
            {
                this.EventListener.ProcessDebug(new Library.DataEntities.Messages.Events.EventDebugMessage()
                {
                    Text = text
                });
            }

            Trace.WriteLine(text);
        }

        /// <summary>
        /// Turns timed resends back on and sends a round at once if connected.
        /// </summary>
        private void VisitAction(LostConnectionToServiceMessage payload)
        {
            this.broadcastDetect = true;

            SendRequest();
        }

        /// <summary>
        /// Broadcast addresses filled by Initialise; null means no interface was chosen, and
        /// SendRequest then sends nothing.
        /// </summary>
        private List<System.Net.IPAddress> broadcasts;

        /// <summary>
        /// Creates the shared instance on the first call; later calls keep the existing one.
        /// </summary>
        public static void CreateInstance()
        {
            if (Instance == null)
            {
                Instance = new ServiceDiscoveryController();
            }
        }
    }
}
