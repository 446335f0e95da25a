/*
 * Keeps one ConnectionControl per field device and routes every comms callback, database notice
 * and request to the matching one, reporting progress to whichever listeners have been set.
 * Callbacks from the comms layer carry an opaque userData object, which GetControl resolves back
 * to its ConnectionControl. Connect requests that arrive before ProcessDatabaseAvailable are
 * queued and replayed in arrival order once the database is reported available. Initialise must
 * run before any connect request, because creating a connection reads the stored configuration.
 * The single shared instance is reached through Instance, so all callers share the same connection
 * list and pending queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using Lorrator.MODTCP.MODTCPProcessor.MessageBusIF;

using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.Library.Interfaces.Messages.Test;
using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.Library.DataEntities.Messages.MODBus;

using Lorrator.Library.DataEntities.Messages.Test;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.Interfaces.Messages.Status;

using System.Runtime.Remoting.Messaging;
using Lorrator.MODTCPLibrary.DataEntites.Messages.LP;
using static Lorrator.StatusLibrary.DataEntities.DeviceID;
using Lorrator.Library.DataEntities.Configuration;
using Lorrator.Library.Interfaces.Devices;
using Lorrator.Library.Helpers;
using Lorrator.LPACommandLibrary;

using static Lorrator.Library.DataEntities.Messages.MODBus.DeviceProtocol;

namespace Lorrator.MODTCP.MODTCPProcessor.Control
{
    internal class MODTCPController : ITest, IDatabaseInterface
    {
        /// <summary>
        /// Every managed connection; it is searched by address, hardware address and identifier,
        /// and ProcessTimer ticks them in the order they were added.
        /// </summary>
        private List<ConnectionControl> allConnections = new List<ConnectionControl>();

        /// <summary>
        /// Connect requests received while databaseAvailable is false, drained front first by
        /// ProcessDatabaseAvailable.
        /// </summary>
        private List<MODBusConnectRequest> allPendingConnectionRequests = new List<MODBusConnectRequest>();
      
        /// <summary>
        /// Backing field for Instance, created on first access.
        /// </summary>
        private static MODTCPController instance;
        public IDatabaseListener DatabaseListener { get; set; }

        private MODTCPConfiguration configuration;
        internal static bool FromConsole { get; private set; }

        /// <summary>
        /// Decides whether ProcessConnectRequest acts now or queues the request; it only ever
        /// changes from false to true.
        /// </summary>
        private bool databaseAvailable = false;

        /// <summary>
        /// The configuration is kept for later connect requests, which read Path and RTUReadTimeout
        /// from it.
        /// </summary>
        public void Initialise(MODTCPConfiguration configuration)
        {
            FromConsole = configuration.FromConsole;
            this.configuration = configuration;
        }

  
        /// <summary>
        /// Forwards the same tick to each connection so each one can run its own timeouts.
        /// </summary>
        public void ProcessTimer(DateTime now, int elapsedMilliseconds)
        {
            foreach (var control in allConnections)
            {
                control.ProcessTimer(now, elapsedMilliseconds);
            }
        }

        public void Stop()
        {
        }

        /// <summary>
        /// With no device info only the message is logged; otherwise the address and protocol of
        /// the device are appended. Nothing is logged when no EventListener is set.
        /// </summary>
        public void ProcessConnectionInfo(string message, NetworkDeviceInfo networkDeviceInfo)
        {
            if (EventListener != null)
            {
                if (networkDeviceInfo == null)
                {
                    EventListener.ProcessDebug(new EventDebugMessage { Text = string.Format("{0}", message) });
                }
                else

                    EventListener.ProcessDebug(new EventDebugMessage { Text = string.Format("{0} to {1}:{2}", message, networkDeviceInfo.Connection.Address, networkDeviceInfo.Connection.Protocol) });
            }

        }

        /// <summary>
        /// userData is either the ConnectionControl itself or an RTUSerialComms whose UserData is a
        /// FullConnectionInfo whose DeviceInfo.UserData holds the control. Any other shape gives
        /// null, and callers then ignore the callback.
        /// </summary>
        private ConnectionControl GetControl(object userData)
        {

            var rv = userData as ConnectionControl;
            if (rv == null && userData is RTUSerialComms)
            {

                var rtu = userData as RTUSerialComms;
                var fullInfo = rtu.UserData as FullConnectionInfo;
                if (fullInfo != null)
                {
                    rv = fullInfo.DeviceInfo.UserData as ConnectionControl;
                }

            }
            return rv;
        }


        /// <summary>
        /// The reason is logged whether or not the connect succeeded; the control decides what the
        /// success flag means.
        /// </summary>
        public void ProcessConnected(object userData, bool success, string reason)
        {
            var control = GetControl(userData);
            if (control != null)
            {
                ProcessConnectionInfo(reason, null);
                control.Connect(DateTime.UtcNow, success, reason);
            }
        }

        /// <summary>
        /// Warnings go out as info events and failures as error events; neither touches any
        /// connection's state.
        /// </summary>
        public void ProcessConnectionWarning(string reason)
        {
            if (EventListener != null)
            {
                EventListener.ProcessInfo(new EventInfoMessage { Text = string.Format("Connection to MOD TCP/RTU warning: {0}", reason) });

            }
        }

        public void ProcessConnectionFailure(string reason)
        {
            if (EventListener != null)
            {
                EventListener.ProcessError(new EventErrorMessage { Text = string.Format("Lost connection to MOD TCP/RTU: {0}", reason) });
            }

        }

        /// <summary>
        /// Uses the caller's time rather than the current clock, unlike ProcessConnected and
        /// ProcessReceived.
        /// </summary>
        public void ProcessConnectionClosed(DateTime now, object userData, string reason)
        {
            var control = GetControl(userData);
            if (control != null)
            {
                control.Disconnected(now, reason);
            }
        }


        public IEventListener EventListener { get; set; }

        public IStatusListener StatusListener { get; set; }

        public ILPListener LPListener { get; set; }
        public ICommsListener CommsListener { get; set; }
        public IMODCommand CommandListener { get; set; }

        /// <summary>
        /// Messages whose userData resolves to no connection are dropped without a log entry.
        /// </summary>
        public void ProcessReceived(object userData, object message)
        {
            var control = GetControl(userData);
            if (control != null)
            {
                control.Received(DateTime.UtcNow, message);
            }
        }

        /// <summary>
        /// Fallback overload for payload types with no specific overload: it logs the type name to
        /// the event listener and to Trace.
        /// </summary>
        private void Visit(object payload)
        {

            var rv = string.Format("MODTCP Controller unknown payload: {0}", payload.GetType().Name);
            if (EventListener != null)
            {
                EventListener.ProcessDebug(new EventDebugMessage { Text = rv });
            }
            System.Diagnostics.Trace.WriteLine(rv);
        }

        /// <summary>
        /// Register responses are handed unchanged to the LP listener.
        /// </summary>
        private void Visit(MODBusResponse payload)
        {
            if (LPListener != null)
            {
                LPListener.ProcessRegisters(payload);
            }
        }

        public void ProcessTestMessage(TestMessage message)
        {
            if (EventListener != null)
            {
                EventListener.ProcessDebug(new EventDebugMessage { Text = string.Format("MODTCP processor received test message: {0}", message.Message) });
            }
        }



        internal void Connected()
        {
            if (LPListener != null)
            {
                LPListener.ProcessConnected(new MODTCPConnectedMessage());
            }
        }

        internal void Disconnected()
        {
            if (LPListener != null)
            {
                LPListener.ProcessDisconnected(new MODTCPDisconnectedMessage());
            }
        }

     

        /// <summary>
        /// Sends through the first connection whose configured address equals the request's
        /// address; with no match or no CommandListener the request is dropped.
        /// </summary>
        internal void ProcessRequest(MODBusRequest message)
        {
            if (CommandListener != null)
            {
                var existing = allConnections.FirstOrDefault(x => x.StateParams.ConnectionInfo.Address == message.Address);
                if (existing != null)
                {
                    CommandListener.Send(existing.StateParams.ConnectionInfo, message);
                }
            }
        }


        /// <summary>
        /// Handling connect request
        /// </summary>
        /// <param name="message"></param>
        internal void ProcessConnectRequest(MODBusConnectRequest message, ConnectionControl existing = null /*this is only required when reconnecting*/)
        {
            // Without a CommandListener the request is dropped outright rather than queued.
            if (CommandListener != null)
            {
                // When the database is not yet available the request goes to the pending list and
                // is replayed by ProcessDatabaseAvailable.
                if (databaseAvailable)
                {

                    // A match here means the device is already managed, so the request is ignored;
                    // the match may also have had its address updated by HardwareExists.
                    var control = HardwareExists(message);
                    if (control == null)
                    {
                        // existing is only passed when reconnecting, so the old control is
                        // restarted instead of a new one being built.
                        if(existing == null)
                        {
                            int readTimeout;
                            // MODBus devices get a fixed read timeout of 10000, while every other
                            // protocol uses the configured RTU timeout.
                            if (message.Protocol == DeviceProtocol.ProtocolType.MODBus)
                            {
                                readTimeout = 10000;

                            }
                            else
                            {
                                readTimeout = configuration.RTUReadTimeout;

                            }

                            ConnectionParams Params = new ConnectionParams()
                            {
                                DatabaseInterface        = this,
                                EventListener       = EventListener,
                                StatusListener  = StatusListener,        
                            };

                            var newControl = new ConnectionControl(
                                (byte)message.DeviceID,
                                CommandListener,
                                Params,
                                message,
                                configuration.Path, 
                                readTimeout);

                            // The control joins the list before Initialise, so it can already be
                            // found by lookups triggered during initialisation.
                            allConnections.Add(newControl);
                            newControl.Initialise(DateTime.UtcNow, message.StartInFirstReadState);
                        }
                        else
                        {
                            //we need to restart this existing control
                            allConnections.Add(existing);
                            existing.Initialise(DateTime.UtcNow, message.StartInFirstReadState);
                        }
                      
                    }
                }
                else
                {
                    //Store pending request for database available message
                    allPendingConnectionRequests.Add(message);
                }
            }
        }



        /// <summary>
        /// Changes the address of both a live connection and a pending request with the same
        /// hardware address, reporting each match to the database listener, so one change can be
        /// reported twice. Each part has its own catch, so a failure in the first still lets the
        /// pending queue be updated.
        /// </summary>
        internal void ProcessAddressChangeRequest(MODBusAddressChangeRequest message)
        {
            try
            {
                var existing = allConnections.FirstOrDefault(x => x.StateParams.ConnectionInfo.HardwareAddress == message.HardwareAddress); if (existing != null)
                {

                    existing.StateParams.ConnectionInfo.Address = message.Address;

                    DatabaseListener?.ProcessAddressChangeRequest(new DatabaseAddressChangeRequest { Address = message.Address, HardwareAddress = message.HardwareAddress });
                }
            }
            catch { }

            try
            {
                var existingRequest = allPendingConnectionRequests.FirstOrDefault(x => x.HardwareAddress == message.HardwareAddress);
                if (existingRequest != null)
                {
                    //we need to update the address of this pending request
                    existingRequest.Address = message.Address;
                    DatabaseListener?.ProcessAddressChangeRequest(new DatabaseAddressChangeRequest { Address = message.Address, HardwareAddress = message.HardwareAddress });

                }
            }
            catch { }

        }

        /// <summary>
        /// Returns the first connection DeviceHelper.Compare reports as Same or Changed; for
        /// Changed the stored address is first overwritten with the request's address, as the
        /// inline note describes for RTU devices.
        /// </summary>
        private ConnectionControl HardwareExists(IDeviceInfo connectionInfo)
        {
            ConnectionControl rv = null;
            foreach (var control in allConnections)
            {
                var info = control.StateParams.ConnectionInfo;
                var compareResult = DeviceHelper.Compare(info, connectionInfo);
                if (compareResult == DeviceHelper.CompareResult.Same)
                {
                    rv = control;
                    break;
                }
                else if (compareResult == DeviceHelper.CompareResult.Changed)
                {
                    //this is a RTU change the address, but all other stuff the same for now - updated address
                    info.Address = connectionInfo.Address;
                    rv = control;
                    break;
                }
            }
            return rv;
        }

        /// <summary>
        /// Identifiers are stored as text, so the number is compared by its decimal string; 42
        /// matches an Identifier of "42".
        /// </summary>
        private ConnectionControl GetHardwareFromID(ushort identifier)
        {
            var rv = allConnections.FirstOrDefault(x => x.StateParams.Identifier == identifier.ToString());
            return rv;
        }

        #region Database

        /// <summary>
        /// Only the first call has an effect. The flag is set before draining so the replayed
        /// requests are processed instead of being queued again, and removing from the front keeps
        /// arrival order.
        /// </summary>
        internal void ProcessDatabaseAvailable(MODBusDatabaseAvailable message)
        {
            if (!databaseAvailable)
            {
                databaseAvailable = true;
                while (allPendingConnectionRequests.Count > 0)
                {
                    var request = allPendingConnectionRequests[0];
                    allPendingConnectionRequests.RemoveAt(0);
                        ProcessConnectRequest(request);
                }
            }
        }

        /// <summary>
        /// Bundles the parameters into one DatabaseNewResults message; without a DatabaseListener
        /// the results are discarded.
        /// </summary>
        public void ReceivedNewResults(string hardwareAddress, string address, uint serialNumber, ConnectionType connection, int currentTestInterval, List<LogInfoUpload> newResults, bool allResults)
        {
            if (DatabaseListener != null)
            {
                var results = new DatabaseNewResults
                {
                    AllResults = allResults,
                    SerialNumber = serialNumber,
                    TestInterval = currentTestInterval,
                    Connection = connection,
                    Results = newResults,
                    Address = address,
                    HardwareAddress = hardwareAddress,
                };
                DatabaseListener.ProcessNewResults(results);
            }

        }


        #endregion Database
        #region Visitor Pattern

        public static MODTCPController Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MODTCPController();
                }
                return instance;
            }
        }

        #endregion

        /// <summary>
        /// The machine serial number is used as the identifier to find the connection, and the
        /// message is queued as a write action on that device rather than sent at once.
        /// </summary>
        internal void ProcessRequest(HardwareIdentifier message)
        {
            var control = GetHardwareFromID(message.MachineSerialNumber);
            if (control != null)
            {
                control.StateParams.DeviceInfo.AddWriteAction(message);
            }
        }
    }

}
