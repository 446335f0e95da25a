/*
 * Runs UDP hardware discovery. Initialise picks broadcast addresses from the configured adapters,
 * or from all adapters, and loads fixed devices from a NetworkDevices.xml file in the assembly's
 * folder. Connected then installs InitialDiscovery as the handler that ProcessTimer runs on each
 * tick. Each tick sends one packet of a five-packet sequence through CommsTalker to the current
 * broadcast address, and moves to the next adapter after the fifth packet. Replies come in through
 * ProcessReceived and are recorded as new devices or as address changes. After three full passes,
 * queued devices go to MODTCPListener, and later single passes each start after a five-second
 * wait.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;

using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.DataEntities.Messages.MODBus;
using static Lorrator.Library.DataEntities.Messages.MODBus.DeviceProtocol;
using Lorrator.Library.DataEntities.Messages.Test;
using Lorrator.Library.Hardware;
using Lorrator.Library.Helpers;
using Lorrator.Library.Network;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Lorrator.HardwareDiscoveryProcessor.MessageBusIF;

namespace Lorrator.HardwareDiscoveryProcessor.Controller
{
    internal class HardwareDiscoveryController
    {
        /// <summary>
        /// Passes over all adapters still to run before queued devices are handed to
        /// MODTCPListener. It starts at 3 and SetPeriodic sets it back to 1.
        /// </summary>
        int discoveryCount = 3;
        /// <summary>
        /// Devices waiting for the next NewDevicesDiscovered call. This holds new replies and, when
        /// UseAfterDetection is set, the non-ignored devices from the file.
        /// </summary>
        List<MODBusConnectRequest> discoveredDeviceList = new List<MODBusConnectRequest>();
        /// <summary>
        /// Every known device, including ignored ones from the file. Replies are matched against it
        /// by HardwareAddress plus DeviceID, so a device that is already listed is never queued
        /// again.
        /// </summary>
        List<MODBusConnectRequest> fullDeviceList = new List<MODBusConnectRequest>();
        /// <summary>
        /// Broadcast addresses already used in the current pass. At the end of a pass they are
        /// swapped back into broadcasts.
        /// </summary>
        List<IPAddress> processedBroadcasts = new List<IPAddress>();
        /// <summary>
        /// The first two packets of every sequence send this one shared instance. Its Broadcast is
        /// overwritten on each send.
        /// </summary>
        private HardwareDiscoveryMessage initialMessage = new HardwareDiscoveryMessage()
        {
            Content = new byte[] { 0x01, 0x01, 0x00, 0x00, 0x00, 0xff, 0x00, 0x00 },
            Port = 0xa912
        };

        public static HardwareDiscoveryController Instance { get; private set; }
        public IEventListener EventListener { get; set; }
        public IMODTCPListener MODTCPListener { get; set; }
        /// <summary>
        /// InitialDiscovery sends nothing while this is null.
        /// </summary>
        internal ICommsTalker CommsTalker { get; set; }

        [Conditional("DEBUG")]
        private void RemovePath(ref string dllName)
        {
            int index;
            if ((index = dllName.ToLower().IndexOf("\\modtcpinterface\\bin\\debug")) >= 0)
            {
                dllName = dllName.Remove(index, "\\modtcpinterface\\bin\\debug".Length);
            }
        }

        /// <summary>
        /// Set EventListener and MODTCPListener before calling this, because both are read here.
        /// Call it before Connected, because it fills the broadcasts list that the timer handler
        /// uses.
        /// </summary>
        public void Initialise(HardwareDiscoveryConfiguration configuration)
        {
            this.configuration = configuration;

            IPAddresses ipa = null;

            List<IPv4NIC> NICs = NICHelper.GetUniqueBroadcasts();

            bool namedNICFound = false;
            List<String> usedNICNames = new List<string>();
            // When names are configured, only adapters that match those names are used. If none
            // match, broadcasts stays null, the all-adapter fallback below is skipped because
            // namedNICFound is set, and no discovery packets are ever sent.
            if (configuration.NICs != null && configuration.NICs.Count > 0)
            {
                namedNICFound = true;
                // An exception stops the loop but keeps any addresses already added.
                try
                {
                    foreach (string NIC in configuration.NICs)
                    {
                        IPv4NIC v4NIC;
                        // The names are compared exactly and case-sensitively. A name listed twice
                        // adds its address twice.
                        if ((v4NIC = NICs.FirstOrDefault(f => f.Name == NIC)) != null)
                        {
                            if (broadcasts == null)
                            {
                                broadcasts = new List<IPAddress>();
                            }
                            broadcasts.Add(v4NIC.BroadcastAddress);
                            usedNICNames.Add(v4NIC.Name);
                        }
                        else
                        {
                            if (EventListener != null)
                            {
                                EventListener.ProcessError(new EventErrorMessage() { Text = string.Format("Can not retrieve subnet mask for {0}", NIC) });
                            }
                            continue;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // Fallback that uses every adapter. Adapters that share a broadcast address are used
            // once, logged under the first adapter's name.
            if (!namedNICFound && broadcasts == null && NICs != null && NICs.Count > 0)
            {
                broadcasts = new List<IPAddress>();
                foreach (var NIC in NICs)
                {
                    if (!broadcasts.Contains(NIC.BroadcastAddress))
                    {
                        broadcasts.Add(NIC.BroadcastAddress);
                        usedNICNames.Add(NIC.Name);
                    }
                }
            }

            if (EventListener != null)
            {
                foreach (string NICName in usedNICNames)
                {
                    EventListener.ProcessDebug(new EventDebugMessage() { Text = string.Format("Using NIC '{0}'", NICName) });
                }
            }


            try
            {
                string dllName = Assembly.GetExecutingAssembly().Location;
                // The file name replaces the assembly's file name. For example, dir\Lib.dll gives
                // dir\NetworkDevices.xml. A missing or unreadable file leaves ipa null, and no
                // fixed devices are added.
                string xmlFileName = dllName.Substring(0, dllName.Length - Path.GetFileName(dllName).Length) + "NetworkDevices.xml";
                if (File.Exists(xmlFileName))
                {
                    ipa = IPAddresses.ReadDevices(xmlFileName);
                }
            }
            catch
            {
            }

            // IgnoreList turns off the whole file.
            if (ipa != null && !ipa.IgnoreList)
            {
                foreach (IPAddressInfo info in ipa.IPAddressList)
                {
                    // An entry that throws is skipped, and the remaining entries still load.
                    try
                    {
                        // Automatically add definite hardware devices
                        MODBusConnectRequest device = new MODBusConnectRequest()
                        {
                            Address = info.Hardware.Address,
                            HardwareAddress = info.Hardware.HardwareAddress,
                            DeviceID = info.Hardware.DeviceID,
                            Protocol = info.Hardware.Protocol,
                            AutoDetected = false,
                            SubstituteID = info.SubstituteID
                        };

                        // Ignored entries are stored too, so replies from those devices match as
                        // existing and never lead to a connect request.
                        fullDeviceList.Add(device);

                        if (EventListener != null)
                        {
                            if (info.Ignore)
                            {
                                EventListener.ProcessInfo(new EventInfoMessage() { Text = string.Format("Ignore Device: {0}", info.Hardware.Address) });
                            }
                            else
                            {
                                EventListener.ProcessInfo(new EventInfoMessage() { Text = string.Format("Specified Device: {0}:{1}", info.Hardware.Address, info.Hardware.Protocol) });
                            }
                        }

                        // Without UseAfterDetection, a fixed device is connected at once. With it,
                        // the device waits in the queue for the first hand-over. Ignored devices
                        // are connected on neither path.
                        if (!ipa.UseAfterDetection)
                        {
                            if (MODTCPListener != null && !info.Ignore)
                            {
                                MODTCPListener.ProcessConnectRequest(device);
                            }
                        }
                        else if (!info.Ignore)
                        {
                            discoveredDeviceList.Add(device);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        internal void Stop()
        {
        }

        /// <summary>
        /// This handler and the three below only relay the state of the UDP link to EventListener.
        /// They report at debug, info, error and info level, and do nothing while EventListener is
        /// null.
        /// </summary>
        public void ProcessConnectionInfo(string message)
        {
            if (EventListener != null)
            {
                EventListener.ProcessDebug(new EventDebugMessage() { Text = string.Format("Connection for UDP discovery: {0}", message) });
            }
        }

        public void ProcessConnectionWarning(string reason)
        {
            if (EventListener != null)
            {
                EventListener.ProcessInfo(new EventInfoMessage() { Text = string.Format("Connection to UDP discovery warning: {0}", reason) });
            }
        }

        public void ProcessConnectionFailure(string reason)
        {
            if (EventListener != null)
            {
                EventListener.ProcessError(new EventErrorMessage() { Text = string.Format("Lost connection to UDP discovery: {0}", reason) });
            }
        }

        public void ProcessConnectionClosed()
        {
            if (EventListener != null)
            {
                EventListener.ProcessInfo(new EventInfoMessage() { Text = "Disconnected UDP discovery", });
            }
        }

        /// <summary>
        /// Restarts the sequence at the first packet with no wait. discoveryCount and currentNIC
        /// are kept, so a reconnect partway through a pass stays on the same adapter.
        /// </summary>
        internal void Connected()
        {
            timerCountDown = 0;            
            transmitState = DiscoverTxState.InitialMessage;
            discoveryTimer = new DiscoveryDelegate(InitialDiscovery);
        }


        internal void Disconnected()
        {
            // ProcessTimer does nothing while the handler is null. All other discovery state is
            // kept for the next Connected call.
            discoveryTimer = null;
        }

        /// <summary>
        /// The dynamic argument makes the runtime choose the Visit overload that matches the
        /// message's actual type. A List&lt;MODBusConnectRequest&gt; is processed, a byte[] is
        /// dropped, and any other type reaches the logging overload. Exceptions are logged at debug
        /// level and to Trace.
        /// </summary>
        public void ProcessReceived(object message)
        {
            try
            {
                dynamic msg = message;
                Visit(msg);
            }
            catch (Exception ex)
            {
                string msg = string.Format("Problem during ProcessReceived in Upload discoveryController: {0}", ex.Message);
                if (EventListener != null)
                {
                    EventListener.ProcessDebug(new EventDebugMessage() { Text = msg });
                }
                Trace.WriteLine(msg);
            }
        }

        /// <summary>
        /// Catch-all overload for payload types that no other Visit handles.
        /// </summary>
        void Visit(dynamic payload)
        {
            string msg = string.Format("Hardware Discovery Controller unknown payload: {0}", payload.GetType().Name);
            if (EventListener != null)
            {
                EventListener.ProcessDebug(new EventDebugMessage() { Text = msg });
            }
            Trace.WriteLine(msg);
        }

        void Visit(byte[] payload)
        {
        }

        /// <summary>
        /// For each reply, an unknown HardwareAddress plus DeviceID pair is added to both lists and
        /// connected at the next hand-over. A known device only has its address updated.
        /// </summary>
        void Visit(List<MODBusConnectRequest> payloadList)
        {
            foreach (MODBusConnectRequest payload in payloadList)
            {
                MODBusConnectRequest existing = fullDeviceList.FirstOrDefault(x =>   x.HardwareAddress == payload.HardwareAddress && 
                                                                                     x.DeviceID == payload.DeviceID);
                if (existing == null)
                {
                    fullDeviceList.Add(payload);
                    discoveredDeviceList.Add(payload);

                    string msg = string.Format("Hardware Discovery Controller discovered device : {0}/{1}/{2}", payload.HardwareAddress, payload.Address, payload.DeviceID);

                    if (EventListener != null)
                    {
                        EventListener.ProcessDebug(new EventDebugMessage() { Text = msg });
                    }
                    Trace.WriteLine(msg);
                }
                else
                {
                    // Only network-attached device types track address changes. For example, if an
                    // existing LAN_MODBus entry with address A gets a reply with address B, the
                    // entry becomes B and ProcessAddressChange is sent.
                    switch (existing.DeviceType)
                    {
                        case DeviceType.LAN_RTU:
                        case DeviceType.LAN_MODBus:
                        case DeviceType.WIFI:
                            if (!string.IsNullOrEmpty(payload.Address) && existing.Address != payload.Address)
                            {
                                // Each listener is read once into a local, so the null check and
                                // the call use the same reference.
                                IEventListener listener = EventListener;
                                if (listener != null)
                                {
                                    listener.ProcessDebug(new EventDebugMessage() { Text = String.Format("Hardware Discovery Controller device {0} address changed from {1} to {2}", existing.HardwareAddress, existing.Address, payload.Address) });
                                }
                                // This updates the shared object. A connect request still in the
                                // queue therefore goes out with the new address too.
                                existing.Address = payload.Address;
                                IMODTCPListener dbListener = MODTCPListener;
                                if (dbListener != null)
                                {
                                    dbListener.ProcessAddressChange(new MODBusAddressChangeRequest() { HardwareAddress = existing.HardwareAddress, Address = existing.Address});
                                }
                            }
                            break;
                        
                        case DeviceType.Unknown:
                        default:
                            break;
                    }
                }
            }
        }

        public void ProcessTestMessage(TestMessage message)
        {
            if (EventListener != null)
            {
                EventListener.ProcessDebug(new EventDebugMessage() { Text = string.Format("Hardware Discovery Controller received test message: {0}", message.Message) });
            }
        }

        /// <summary>
        /// The host passes its tick length in milliseconds.
        /// </summary>
        internal void ProcessTimer(int timerIntervalInMilliseconds)
        {
            if (discoveryTimer != null)
                discoveryTimer(timerIntervalInMilliseconds);
        }


        /// <summary>
        /// Milliseconds left before the next packet may be sent. Zero or less means the next tick
        /// sends.
        /// </summary>
        int timerCountDown;
        delegate void DiscoveryDelegate(int timerIntervalInMilliseconds);
        /// <summary>
        /// Tick handler set by Connected and cleared by Disconnected.
        /// </summary>
        DiscoveryDelegate discoveryTimer;

        /// <summary>
        /// Broadcast addresses still to be used in the current pass. It stays null when Initialise
        /// found none.
        /// </summary>
        List<IPAddress> broadcasts;
        /// <summary>
        /// Broadcast address that the current five-packet sequence goes to.
        /// </summary>
        IPAddress currentNIC;

        /// <summary>
        /// Packet that the next sending tick will send.
        /// </summary>
        HardwareDiscoveryController.DiscoverTxState transmitState;

        enum DiscoverTxState
        {
            InitialMessage = 0,
            SecondSend = 1,
            Packet3 = 2,
            Packet4 = 3,
            Packet5 = 4,
        }
        internal HardwareDiscoveryConfiguration configuration;

        // Periodic (timer based) send processing
        internal void InitialDiscovery(int timerIntervalInMilliseconds)
        {
            // The countdown drops by one tick length per tick. For example, 1000 with 250 ms ticks
            // reaches 0 on the fourth tick, and that same tick sends.
            if (timerCountDown > 0)
            {
                timerCountDown -= timerIntervalInMilliseconds;
            }

            if (timerCountDown <= 0)
            {
                if (CommsTalker != null && broadcasts != null)
                {
                    // Takes the next adapter and moves it to processedBroadcasts.
                    if (currentNIC == null)
                    {
                        if (broadcasts.Count > 0)
                        {
                            currentNIC = broadcasts[0];
                            broadcasts.RemoveAt(0);
                            processedBroadcasts.Add(currentNIC);
                        }
                    }
                    if (currentNIC != null)
                    {
                        HardwareDiscoveryMessage message = null;

                        // One packet per tick. Within a pass, adapters follow each other with no
                        // wait between them.
                        switch (transmitState)
                        {
                            case DiscoverTxState.InitialMessage:
                                message = initialMessage;
                                transmitState = DiscoverTxState.SecondSend;
                                break;
                            case DiscoverTxState.SecondSend:
                                message = initialMessage;
                                transmitState = DiscoverTxState.Packet3;
                                break;
                            case DiscoverTxState.Packet3:
                                 message = new HardwareDiscoveryMessage()
                                 {
                                     Content = new byte[] { 0x00, 0x01, 0x00, 0xf6 },
                                     Port = 0x77fe
                                 };
                                transmitState = DiscoverTxState.Packet4;
                                break;
                            case DiscoverTxState.Packet4:
                                 message = new HardwareDiscoveryMessage()
                                 {
                                     Content = new byte[] { 0x00, 0x01, 0x00, 0xf4 },
                                     Port = 0x77fe
                                 };
                                transmitState = DiscoverTxState.Packet5;
                                break;
                            case DiscoverTxState.Packet5:
                                 message = new HardwareDiscoveryMessage()
                                 {
                                     Content = new byte[] { 0x00, 0x00, 0x00, 0xe2 },
                                     Port = 0x77fe,
                                     Broadcast = currentNIC
                                 };
                                transmitState = DiscoverTxState.InitialMessage;
                                // Swapping the lists refills broadcasts for the next pass; the
                                // last packet keeps its adapter, and currentNIC is cleared so the
                                // next pass starts on the first adapter.
                                if (broadcasts.Count == 0)
                                {
                                    // They were all sent ok
                                    broadcasts = processedBroadcasts;
                                    processedBroadcasts = new List<IPAddress>();
                                    currentNIC = null;

                                    // The counter starts at 3. The first and second passes end at
                                    // 2 and 1, each followed by a 1000 ms wait. The third pass
                                    // reaches 0, hands over the queue and calls SetPeriodic, which
                                    // sets the counter to 1, so every later pass ends with a
                                    // hand-over.
                                    if (--discoveryCount == 0)
                                    {
                                        NewDevicesDiscovered();
                                        SetPeriodic();
                                    }
                                    else
                                    {
                                        timerCountDown = 1000;
                                    }
                                }
                                else
                                {
                                    // More to do
                                    currentNIC = null;
                                }
                                break;
                        }

                        if (message != null)
                        {
                            // Packets one to four take currentNIC. The fifth packet keeps its own
                            // Broadcast, because currentNIC may already have been cleared above.
                            message.Broadcast = currentNIC ?? message.Broadcast;
                            CommsTalker.Send(message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends every queued device to MODTCPListener. Only auto-detected devices are logged here,
        /// because fixed devices were logged in Initialise. While MODTCPListener is null nothing is
        /// sent, and SetPeriodic then clears the queue.
        /// </summary>
        internal void NewDevicesDiscovered()
        {
            if (MODTCPListener != null)
            {
                foreach (MODBusConnectRequest device in discoveredDeviceList)
                {
                    MODTCPListener.ProcessConnectRequest(device);
                    if (EventListener != null && device.AutoDetected)
                    {
                        EventListener.ProcessInfo(new EventInfoMessage() { Text = string.Format("Discovered Device: {0}", DeviceHelper.ToString(device)) });
                    }
                }
            }
        }

        /// <summary>
        /// Sets up the repeating single-pass cycle, starting after 5000 ms. Only the queue is
        /// cleared, and fullDeviceList still prevents known devices from being queued again.
        /// </summary>
        void SetPeriodic()
        {
            timerCountDown = 5000;
            transmitState = DiscoverTxState.InitialMessage;
            discoveredDeviceList = new List<MODBusConnectRequest>();
            discoveryCount = 1;
        }

        /// <summary>
        /// The first call creates the instance, and later calls keep it.
        /// </summary>
        public static void CreateInstance()
        {
            if (Instance == null)
            {
                Instance = new HardwareDiscoveryController();
            }
        }
    }
}
