/*
 * Keeps an in-memory list of devices and the latest message-service and message-client connection
 * states, merges incoming device address, state, status, testing and result events into them, and
 * pushes the changes out through CommsTalker. Each Process method finds the matching entry with
 * Find or FindAll, creates an entry in some cases when none matches, updates its fields and then
 * calls TransmitSingleStatus. TransmitSingleStatus throttles progress updates, and callers reset
 * PreviousTransmitPercentageComplete to null when they need a send to go out. A newly connected
 * endpoint is given a snapshot of every device and both connection states. Initialise should run
 * before either StartListener overload, because both read the configured port.
 */
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Lorrator.StatusLibrary.DataEntities;
using Lorrator.StatusProcessor.MessageBusIF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Lorrator.StatusProcessor.Control
{
    using Library.Helpers;

    using MODTCPLibrary.DataEntites.Configuration;

    using ALRITRA.Library.Threading.Sockets;

    class StatusController
    {
        /// <summary>
        /// Shared by every Process method and by NewConnection; this class only ever adds entries
        /// and never removes them.
        /// </summary>
        List<ControllerDeviceInformation> deviceList = new List<ControllerDeviceInformation>();
        /// <summary>
        /// Starts as Disconnected, so the first payload with any other state counts as a change and
        /// is stored and sent; new connections are sent whatever is held here.
        /// </summary>
        MessageServiceStatus currentServiceMessageStatus = new MessageServiceStatus() { State = MessageServiceStatus.MessageConnectionState.Disconnected };
        MessageClientStatus currentClientMessageStatus = new MessageClientStatus() { State = MessageClientStatus.MessageConnectionState.Disconnected };
        /// <summary>
        /// Set by Initialise; StartListener reads its Port, so Initialise has to come first.
        /// </summary>
        StatusConfiguration configuration;

        /// <summary>
        /// Assigned only by CreateInstance.
        /// </summary>
        public static StatusController Instance { get; private set; }

        public IEventListener EventListener { get; set; }

        /// <summary>
        /// Write-only from outside; while it is null, every send in this class is skipped but the
        /// device list is still updated.
        /// </summary>
        public ICommsTalker CommsTalker { private get; set; }

        /// <summary>
        /// Only stores the configuration and logs the port; it does not start listening.
        /// </summary>
        public void Initialise(StatusConfiguration configuration)
        {
            this.configuration = configuration;

            if (EventListener != null)
            {
                EventListener.ProcessInfo(new Library.DataEntities.Messages.Events.EventInfoMessage() { Text = string.Format("Status configuration port {0}", configuration.Port) });
            }
        }

        internal void ConnectionClosed(EndPoint remote)
        {
        }

        /// <summary>
        /// Sends only to the new endpoint, in a fixed order: all device entries as one list, then
        /// the service state, then the client state.
        /// </summary>
        internal void NewConnection(EndPoint remote)
        {
            if (CommsTalker != null)
            {
                List<DeviceInformation> clientList = new List<DeviceInformation>();

                foreach (ControllerDeviceInformation device in deviceList)
                {
                    clientList.Add(device.DeviceInformation);
                }

                CommsTalker.Send(remote, clientList);

                CommsTalker.Send(remote, currentServiceMessageStatus);
                CommsTalker.Send(remote, currentClientMessageStatus);
            }
        }

        internal void Stop()
        {

        }

        internal void ProcessTimer(int timerIntervalInMilliseconds)
        {

        }

        /// <summary>
        /// Sends when the last sent progress is unknown, when the current progress is NaN, or when
        /// it has moved by more than 0.5 either way. For example, with 10.0 last sent, 10.4 is held
        /// back but 10.6 is sent and becomes the new baseline.
        /// </summary>
        private void TransmitSingleStatus(ControllerDeviceInformation devInfo)
        {
            if (CommsTalker != null)
            {
                bool transmit = false;
                if (devInfo.PreviousTransmitPercentageComplete == null || double.IsNaN(devInfo.DeviceInformation.FullInfo.PercentageComplete))
                {
                    transmit = true;
                }
                else
                {
                    // The difference is taken from the last value that was sent, not from the last
                    // value received, so slow drift still adds up and is sent once it passes 0.5.
                    double diff = devInfo.DeviceInformation.FullInfo.PercentageComplete - devInfo.PreviousTransmitPercentageComplete.Value;
                    if (diff < 0)
                    {
                        diff = -diff;
                    }

                    if (diff > 0.5)
                    {
                        transmit = true;
                    }
                }

                if (transmit)
                {
                    // NaN is stored as null rather than as NaN. A NaN baseline would make every
                    // later difference NaN, the test against 0.5 would always be false, and
                    // numeric progress would stop being sent.
                    if (double.IsNaN(devInfo.DeviceInformation.FullInfo.PercentageComplete))
                    {
                        devInfo.PreviousTransmitPercentageComplete = null;
                    }
                    else
                    {
                        devInfo.PreviousTransmitPercentageComplete = devInfo.DeviceInformation.FullInfo.PercentageComplete;
                    }

                    List<DeviceInformation> clientList = new List<DeviceInformation>() { devInfo.DeviceInformation };
                    // A single device goes out as a one-item list with a null endpoint, unlike
                    // NewConnection, which passes the endpoint of the new connection.
                    CommsTalker.Send(null, clientList);
                }
            }
        }

        /// <summary>
        /// The whole collection is passed on without reading it.
        /// </summary>
        private void TransmitPreviousResults(StatusCollection results)
        {
            if (CommsTalker != null)
            {
                CommsTalker.Send(null, results);
            }
        }

        /// <summary>
        /// Matches an event to a known device. Devices that do not yet have an ID are matched by
        /// hardware address, then by address, and take the event's identifier. Otherwise the match
        /// needs both ID and address.
        /// </summary>
        private ControllerDeviceInformation Find(DeviceID identifier)
        {
            ControllerDeviceInformation device = null;
            if (string.IsNullOrEmpty(identifier.Identifier) == false)
            {
                if (string.IsNullOrEmpty(identifier.HardwareAddress) == false)
                {
                    // Hardware address is tried first, and only against entries whose ID is null
                    // or empty.
                    device = deviceList.FirstOrDefault(x => string.IsNullOrEmpty(x.DeviceInformation.FullInfo.ID) && x.DeviceInformation.FullInfo.HardwareAddress == identifier.HardwareAddress);
                }

                if (device == null)
                {
                    // This fallback on plain address also runs when the event has no hardware
                    // address, and it still only looks at entries without an ID.
                    device = deviceList.FirstOrDefault(x => string.IsNullOrEmpty(x.DeviceInformation.FullInfo.ID) && x.DeviceInformation.FullInfo.Address == identifier.Address);
                }

                if (device != null)
                {
                    // Claiming an unnamed entry binds it to this identifier. Later events carrying
                    // the same identifier fall to the ID-and-address lookup below, so an event
                    // with identifier A at a different address no longer finds it.
                    device.DeviceInformation.FullInfo.ID = identifier.Identifier;
                }
                else
                {
                    // Both ID and address have to match, so if a named device's address changes,
                    // it is only found again once FindAll or ProcessAddressChangeRequest has
                    // rewritten the address.
                    device = deviceList.FirstOrDefault(x => x.DeviceInformation.FullInfo.ID == identifier.Identifier && x.DeviceInformation.FullInfo.Address == identifier.Address);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(identifier.HardwareAddress) == false)
                {
                    device = deviceList.FirstOrDefault(x => string.IsNullOrEmpty(x.DeviceInformation.FullInfo.ID) && x.DeviceInformation.FullInfo.HardwareAddress == identifier.HardwareAddress);
                }

                if (device == null)
                {
                    // This checks for a null ID, unlike the other branches, so an entry whose ID
                    // is an empty string is not found here by address.
                    device = deviceList.FirstOrDefault(x => x.DeviceInformation.FullInfo.Address == identifier.Address && x.DeviceInformation.FullInfo.ID == null);
                }
            }

            return device;
        }

        /// <summary>
        /// A new entry is added only when no entry matches; an existing match is left exactly as it
        /// is.
        /// </summary>
        internal void ProcessDeviceAddress(DeviceAddress payload)
        {
            ControllerDeviceInformation device = Find(payload);
            if (device == null)
            {
                {
                    device = new ControllerDeviceInformation()
                                 {
                                         DeviceInformation = new DeviceInformation()
                                                                 {
                                                                     FullInfo = new FullDeviceInfo()
                                                                                    {
                                                                                        ID = payload.Identifier, 
                                                                                        HardwareAddress = payload.HardwareAddress,
                                                                                        Address = payload.Address,
                                                                                        TestDuration = payload.TestDuration,
                                                                                        DeviceType = payload.DeviceType
                                                                                    },
                                                                     PreviousResults = new List<StatusResult>(),
                                                                     DisconnectedTime = payload.DisconnectedTime
                                                                  },
                                 };

                    // Added before transmitting, so a connection that arrives afterwards also
                    // receives it in its snapshot.
                    deviceList.Add(device);

                    TransmitSingleStatus(device);
                }
            }
        }

        /// <summary>
        /// Closed events take the branch at the end of the method. Every other state first tries an
        /// exact match through Find, and then looks up all entries through FindAll.
        /// </summary>
        internal void ProcessDeviceState(DeviceState payload)
        {
            if (payload.State != DeviceState.ConnectionState.ConnectionClosed)
            {
                ControllerDeviceInformation device = Find(payload);
                bool newDeviceAdded = false;

                if (device == null)
                {
                    // This local list hides the field of the same name, so the code below has to
                    // write this.deviceList to reach the field.
                    List<ControllerDeviceInformation> deviceList = FindAll(payload);
                    if (deviceList.Count == 0)
                    {
                        // When FindAll matched on hardware address and found nothing, an entry
                        // with no ID at this address can still be picked up here.
                        device = this.deviceList.FirstOrDefault(x => x.DeviceInformation.FullInfo.ID == null && x.DeviceInformation.FullInfo.Address == payload.Address);
                        if (device == null)
                        {
                            // The new entry has no ID and a zero test duration; Find can later
                            // bind it to a named event by hardware address or by address.
                            device = new ControllerDeviceInformation()
                                         {
                                             DeviceInformation =
                                                 new DeviceInformation()
                                                     {
                                                         FullInfo =
                                                             new FullDeviceInfo()
                                                                 {
                                                                     HardwareAddress = payload.HardwareAddress,
                                                                     Address = payload.Address,
                                                                     ID = null,
                                                                     TestDuration = 0,
                                                                     State = payload.State,
                                                                     DeviceType = payload.DeviceType
                                                                 },
                                                         PreviousResults = new List<StatusResult>(),
                                                         DisconnectedTime = DateTime.UtcNow
                                                     }
                                         };

                            this.deviceList.Add(device);

                            // Forces the update below to run, even though the new entry's state
                            // already equals the payload's.
                            newDeviceAdded = true;
                        }
                    }
                    else
                    {
                        // Every entry that shares the hardware address or the address receives the
                        // same state change.
                        foreach (ControllerDeviceInformation deviceInfo in deviceList)
                        {
                            DeviceInformation info = deviceInfo.DeviceInformation;
                            if (info.FullInfo.State != payload.State)
                            {
                                info.FullInfo.State = payload.State;
                                // Disconnected starts the disconnect clock; any other state clears
                                // it.
                                info.DisconnectedTime = payload.State == DeviceState.ConnectionState.Disconnected ? DateTime.UtcNow : (DateTime?)null;
                                info.FullInfo.PercentageComplete = 0.0;
                                // Clearing the baseline makes TransmitSingleStatus send this
                                // change whatever the progress is.
                                deviceInfo.PreviousTransmitPercentageComplete = null;

                                TransmitSingleStatus(deviceInfo);
                            }
                        }
                    }
                }

                // The device is non-null only when Find matched or an entry was found or created
                // above; when FindAll returned entries, the device stays null and this block is
                // skipped.
                if (device != null)
                {
                    DeviceInformation info = device.DeviceInformation;
                    // Nothing is sent when the state is unchanged, unless the entry was just
                    // created.
                    if (info.FullInfo.State != payload.State ||
                        newDeviceAdded == true)
                    {
                        info.FullInfo.State = payload.State;

                        if (info.FullInfo.State == DeviceState.ConnectionState.ConnectionClosed ||
                            info.FullInfo.State == DeviceState.ConnectionState.Disconnected)
                        {
                            info.DisconnectedTime = DateTime.UtcNow;
                            info.FullInfo.PercentageComplete = 0.0;
                        }
                        else
                        {
                            info.DisconnectedTime = null;
                        }

                        // Forces the send, because a change of state must go out even if progress
                        // has not moved.
                        device.PreviousTransmitPercentageComplete = null;

                        TransmitSingleStatus(device);
                    }
                }
            }
            else
            {
                // An exception while merging a closed event is reported as an error event.
                try
                {
                    // Closed events skip Find and apply to every entry that FindAll returns.
                    List<ControllerDeviceInformation> deviceList = FindAll(payload);
                    if (deviceList.Count != 0)
                    {
                        foreach (ControllerDeviceInformation deviceInfo in deviceList)
                        {
                            DeviceInformation info = deviceInfo.DeviceInformation;

                            if (info.FullInfo.State != payload.State)
                            {
                                info.FullInfo.State = payload.State;
                                info.DisconnectedTime = DateTime.UtcNow;
                                info.FullInfo.PercentageComplete = 0.0;
                                // Resetting the baseline guarantees that the closed state is sent.
                                deviceInfo.PreviousTransmitPercentageComplete = null;

                                TransmitSingleStatus(deviceInfo);
                            }
                        }
                    }
                    else
                    {
                        // With no entry at this hardware address or address, the close is still
                        // recorded as a new unnamed entry.
                        ControllerDeviceInformation device = new ControllerDeviceInformation()
                                                                 {
                                                                     DeviceInformation =
                                                                         new DeviceInformation()
                                                                             {
                                                                                 FullInfo =
                                                                                     new FullDeviceInfo()
                                                                                         {
                                                                                             HardwareAddress =
                                                                                                 payload.HardwareAddress,
                                                                                             Address = payload.Address,
                                                                                             ID = null,
                                                                                             TestDuration = 0,
                                                                                             State = payload.State,
                                                                                             DeviceType =
                                                                                                 payload.DeviceType
                                                                                         },
                                                                                 PreviousResults = new List<StatusResult>(),
                                                                                 DisconnectedTime = DateTime.UtcNow
                                                                             }
                                                                 };

                        this.deviceList.Add(device);

                        TransmitSingleStatus(device);
                    }
                }
                catch (Exception ex)
                {
                    if (EventListener != null)
                    {
                        EventListener.ProcessError(new Library.DataEntities.Messages.Events.EventErrorMessage() { Text = "Status failed to process a closed connection: " + ex.Message });
                    }
                }
            }
        }

        /// <summary>
        /// For device types that DeviceTypeHelper says can change IP address, entries are matched
        /// by hardware address, and their stored address is rewritten to the event's. Any other
        /// event, or one without a hardware address, is matched on address alone.
        /// </summary>
        private List<ControllerDeviceInformation> FindAll(DeviceState deviceState)
        {
            List<ControllerDeviceInformation> deviceInfo = null;

            if (string.IsNullOrEmpty(deviceState.HardwareAddress) == false && DeviceTypeHelper.CanChangeIPAddress(deviceState.DeviceType))
            {
                // FindAll returns an empty list, not null, so an empty result here still skips the
                // address fallback below.
                deviceInfo = deviceList.FindAll(x => x.DeviceInformation.FullInfo.HardwareAddress == deviceState.HardwareAddress);

                foreach (ControllerDeviceInformation deviceIp in deviceInfo)
                {
                    if (deviceIp.DeviceInformation.FullInfo.Address != deviceState.Address)
                    {
                        deviceIp.DeviceInformation.FullInfo.Address = deviceState.Address;
                    }
                }
            }

            // Null only when the hardware-address path was not taken.
            if (deviceInfo == null)
            {
                deviceInfo = deviceList.FindAll(x => x.DeviceInformation.FullInfo.Address == deviceState.Address);
            }

            return deviceInfo;
        }

        /// <summary>
        /// When no entry matches and the payload asks for one, an entry is created through
        /// ProcessDeviceAddress and then looked up again.
        /// </summary>
        internal void ProcessDeviceStatus(DeviceStatus payload)
        {
            ControllerDeviceInformation device = Find(payload);
            if (device == null)
            {
                if (payload.CreateNewDevice)
                {
                    // The test duration defaults to 6 when the payload has none. No hardware
                    // address is passed, so the new entry can only be matched later by ID or
                    // address.
                    ProcessDeviceAddress(new DeviceAddress() {Address = payload.Address, Identifier = payload.Identifier, TestDuration = payload.TestDuration ?? 6});
                    // Found again so that the status fields below are written onto the entry that
                    // ProcessDeviceAddress just added.
                    device = Find(payload);
                }
            }

            if (device != null)
            {
                DeviceInformation info = device.DeviceInformation;
                info.FullInfo.LastResultTime = payload.LastResultTime;
                info.FullInfo.Counts = payload.Counts;
                // A status report means the device is reachable, so the disconnect time is
                // cleared.
                info.DisconnectedTime = null;
                info.FullInfo.ContaminationAlarm = payload.CountAlarm;
                info.FullInfo.WatertAlarm = payload.WaterAlarm;
                info.FullInfo.TemperatureAlarm = payload.TemperatureAlarm;
                info.FullInfo.Temperature = payload.Temperature;
                info.FullInfo.RH = payload.RH;
                info.FullInfo.BatteryFailure = payload.BatteryFailure;

                // A new result means the test cycle has finished, so progress goes back to zero.
                if (payload.LastResultTime != null)
                {
                    info.FullInfo.PercentageComplete = 0.0;
                }

                TransmitSingleStatus(device);
            }
        }

        /// <summary>
        /// Merges the new results into the matching device's history and passes the collection on,
        /// whether or not a device matched.
        /// </summary>
        internal void ProcessDatabaseNewResults(StatusCollection payload)
        {
            ControllerDeviceInformation device = Find(payload);
            if (device != null)
            {
                // Walking backwards while inserting at the front keeps the payload's order. For
                // example, results r0 and r1 give r0, r1, followed by the older entries.
                for (int index = payload.Results.Count - 1; index >= 0; --index)
                {
                    StatusResult result = payload.Results[index];

                    // The oldest entry, which is the last one, is dropped before each insert, so a
                    // history that starts at or below MaxResults never grows beyond it.
                    if (device.DeviceInformation.PreviousResults.Count >= StatusCollection.MaxResults)
                    {
                        device.DeviceInformation.PreviousResults.RemoveAt(device.DeviceInformation.PreviousResults.Count - 1);
                    }

                    device.DeviceInformation.PreviousResults.Insert(0, result);
                }
            }

            // Sent even when no device matched, so clients still receive the results.
            TransmitPreviousResults(payload);

        }

        /// <summary>
        /// Stores and sends the payload only when its state differs from the stored one; when the
        /// state repeats, the stored object is kept.
        /// </summary>
        internal void ProcessMessageServiceStatus(MessageServiceStatus payload)
        {
            if (this.currentServiceMessageStatus.State != payload.State)
            {
                this.currentServiceMessageStatus = payload;

                if (CommsTalker != null)
                {
                    CommsTalker.Send(null, payload);
                }
            }
        }

        /// <summary>
        /// Same change-only rule for the client connection state.
        /// </summary>
        internal void ProcessMessageClientStatus(MessageClientStatus payload)
        {
            if (currentClientMessageStatus.State != payload.State)
            {
                currentClientMessageStatus = payload;

                if (CommsTalker != null)
                {
                    CommsTalker.Send(null, payload);
                }
            }
        }

        /// <summary>
        /// Matched by hardware address alone, and only the first entry found is changed. Nothing is
        /// sent, and any exception is dropped.
        /// </summary>
        internal void ProcessAddressChangeRequest(StatusAddressChangeRequest payload)
        {
            try
            {
                ControllerDeviceInformation device =
                    deviceList.FirstOrDefault(x => x.DeviceInformation.FullInfo.HardwareAddress == payload.HardwareAddress);
                if (device != null)
                {
                    device.DeviceInformation.FullInfo.Address = payload.Address;
                }
            }
            catch
            {
            }
        }

        internal void ProcessDeviceTesting(DeviceTesting payload)
        {
            // When no device matches, the progress is discarded.
            ControllerDeviceInformation device = Find(payload);
            if (device != null)
            {
                // The new progress still passes through the 0.5 threshold in TransmitSingleStatus,
                // so small steps are not sent one by one.
                device.DeviceInformation.FullInfo.PercentageComplete = payload.PercentageComplete;
                TransmitSingleStatus(device);
            }
        }

        /// <summary>
        /// Only logs; opening the socket happens outside this class.
        /// </summary>
        internal void StartListener()
        {
            if (EventListener != null)
            {
                EventListener.ProcessInfo(new Library.DataEntities.Messages.Events.EventInfoMessage() { Text = string.Format("Status listening on port {0}", configuration.Port) });
            }
        }

        /// <summary>
        /// Reports the failure with the port number only; the exception text is not included.
        /// </summary>
        internal void StartListener(Exception ex)
        {
            if (EventListener != null)
            {
                EventListener.ProcessError(new Library.DataEntities.Messages.Events.EventErrorMessage() { Text = string.Format("Status failed to listen on port {0}.", configuration.Port) });
            }
        }

        /// <summary>
        /// Passes on the reason given in the payload as an error event.
        /// </summary>
        internal void AcceptFailed(AcceptFailedMessage payload)
        {
            if (EventListener != null)
            {
                EventListener.ProcessError(new Library.DataEntities.Messages.Events.EventErrorMessage() { Text = "Failed to acception connection. " + payload.Reason });
            }
        }

        /// <summary>
        /// Logs the test message's text as a debug event.
        /// </summary>
        public void ProcessTestMessage(Library.DataEntities.Messages.Test.TestMessage message)
        {
            if (EventListener != null)
            {
                EventListener.ProcessDebug(new Library.DataEntities.Messages.Events.EventDebugMessage() { Text = string.Format("Status Controller received test message: {0}", message.Message) });
            }
        }

        /// <summary>
        /// Later calls keep the first instance; Instance stays null until this has been called.
        /// </summary>
        public static void CreateInstance()
        {
            if (Instance == null)
            {
                Instance = new StatusController();
            }


        }
    }
}
