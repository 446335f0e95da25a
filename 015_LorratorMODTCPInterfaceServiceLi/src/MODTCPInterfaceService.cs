/*
 * Starts and stops the service's message bus and the processor components attached to it. Start
 * reads Devices.xml beside the executing assembly. It then runs StartProcessors either directly
 * or, for a service, on a dedicated thread whose failures are reported to the event listener.
 * StartProcessors builds the configuration with Configuration.Create and creates one
 * MessageContextSwitch. It registers a component for each enabled section under its address
 * identifier, starts the bus, and queues a one-off test message to every address. The
 * messageContextSwitch field marks the running state: StartProcessors refuses to run while it is
 * set, and Stop clears it so the service can start again.
 */
using Lorrator.HardwareDiscoveryProcessor.MessageBusIF;
using Lorrator.LiveUpdateProcessor.MessageBusIF;
using Lorrator.DatabaseProcessor.MessageBusIF;
using Lorrator.NetworkDiscoveryProcessor.MessageBusIF;
using IxbeRio.MessageBusIF;
using Lorrator.MQTTProcessor.MessageBusIF;
using Lorrator.MODTCP.MODTCPProcessor.MessageBusIF;
using Lorrator.Library.DataEntities.Messages.BusAddresses;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.MODBus;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.Library.DataEntities.Messages.Test;
using Lorrator.MODTCP.LPService.MessageBusIF;
using Lorrator.MODTCP.LPProcessor.MessageBusIF;
using Lorrator.Library.MessageBus;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.DataEntites.Messages.BusAddresses;
using Lorrator.MODTCPLibrary.MessageBus;
using PLibConfiguration = Lorrator.Library.DataEntities.Configuration;
using Lorrator.StatusProcessor.MessageBusIF;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using UploadProcessor.MessageBusIF;
using Lorrator.UploadDiscoveryProcessor.MessageBusIF;
using Lorrator.WebProcessor.MessageBusIF;

namespace Lorrator.MODTCPInterfaceServiceLibrary
{
    public class MODTCPInterfaceService
    {
        public const string HardwareCommandLineOption = "MODTCPPort";

        /// <summary>
        /// Carries Start's arguments to ThreadRun, because a thread start passes only a single
        /// object.
        /// </summary>
        private class ThreadRunParams
        {
            public string StartingDirectory;
            public RunType RunType;
            public StartupParameters StartupParameters;
            public Lorrator.Library.Interfaces.Bus.IMessagePackage EventListener;
            public Lorrator.Library.DataEntities.Configuration.NetworkConfiguration NetworkConfiguration;

        }

        public enum RunType
        {
            FromConsole,
            FromDeskTop,
            FromService,
        }

        /// <summary>
        /// Non-null from bus creation until Stop; the Already Running check and SendToWeb both
        /// depend on it.
        /// </summary>
        Library.MessageBus.MessageContextSwitch messageContextSwitch;
        /// <summary>
        /// Set only when started as a service.
        /// </summary>
        Thread runThread;

        /// <summary>
        /// The Conditional attribute removes calls to this method from builds where DEBUG is not
        /// defined. Example: a location ending in "\Debug" loses those six characters, so
        /// "bin\Debug" becomes "bin".
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")] 
        private void RemoveDebugPath(ref string location)
        {

            if (location.EndsWith("\\Debug"))
            {
                location = location.Substring(0, location.Length - 6);
            }

        }

        /// <summary>
        /// eventListener may be null, and then it receives no progress or error messages. In
        /// service mode this returns at once and startup continues on runThread; in the other modes
        /// exceptions from StartProcessors reach the caller.
        /// </summary>
        public void Start(RunType runType, StartupParameters startupParameters, Lorrator.Library.Interfaces.Bus.IMessagePackage eventListener)
        {
            string startingDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            PLibConfiguration.NetworkConfiguration networkConfig = PLibConfiguration.NetworkConfiguration.Read(startingDirectory + "\\Devices.xml");

            if (runType == RunType.FromService)
            {
                runThread = new Thread(ThreadRun);
                ThreadRunParams threadParam = new ThreadRunParams()
                    {
                        StartingDirectory = startingDirectory,
                        RunType = runType,
                        StartupParameters = startupParameters,
                        EventListener = eventListener,
                        NetworkConfiguration = networkConfig
                    };
                runThread.Start(threadParam);
            }
            else
            {
                StartProcessors(startingDirectory, runType, startupParameters, networkConfig, eventListener);
            }
        }

        /// <summary>
        /// A startup failure in service mode is reported to the listener as a fatal error, as the
        /// console reports its own.
        /// </summary>
        private void ThreadRun(object parameterObject)
        {
            ThreadRunParams threadParam = parameterObject as ThreadRunParams;
            try
            {
                StartProcessors(
                    threadParam.StartingDirectory,
                    threadParam.RunType,
                    threadParam.StartupParameters,
                    threadParam.NetworkConfiguration,
                    threadParam.EventListener);
            }
            catch (Exception e)
            {
                // Without a listener the failure is dropped and the thread simply ends.
                if (threadParam.EventListener != null)
                {
                    threadParam.EventListener.ProcessMessage(new GenericMessage() { Destination = new EvtAddress(), Payload = new EventErrorMessage() { Text = "Cannot Start Service: " + e.Message, Fatal = true } });
                }
            }
        }

        /// <summary>
        /// Throws if a bus already exists. Components are all registered before Start, and the
        /// debug and device messages are routed only after Start, so the bus is running when they
        /// are sent.
        /// </summary>
        public void StartProcessors(string startingDirectory, RunType runType, StartupParameters startupParameters, PLibConfiguration.NetworkConfiguration networkConfig, Lorrator.Library.Interfaces.Bus.IMessagePackage eventListener)
        {
            string upDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            MODTCPServiceConfiguration config = Configuration.Create(startupParameters, networkConfig);
            
            if (messageContextSwitch != null)
            {
                throw new Exception("Already Running");
            }

            Console.WriteLine("RunType: " + runType.ToString());
            // Console runs set FromConsole on the MODTCP settings and print the device list, or a
            // discovery notice when the list is null or empty.
            if (runType == RunType.FromConsole)
            {
                config.MODTCPConfiguration.FromConsole = true;

                Console.WriteLine("Directory: " + startingDirectory);
                if (config.MODTCPConfiguration == null)
                {
                    Console.WriteLine("No MOD TCP config port defined");
                }
                else if (config.MODTCPConfiguration.DeviceList != null &&
                         config.MODTCPConfiguration.DeviceList.Count > 0)
                {
                    foreach (PLibConfiguration.NetworkDeviceInfo device in config.MODTCPConfiguration.DeviceList)
                    {
                        Console.WriteLine(string.Format("MOD TCP @ {0}:{1}", device.Connection.Address, device.Connection.Protocol.ToString()));
                    }
                }
                else
                {
                    Console.WriteLine("MOD TCP Discovering devices(s)");
                }
            }

            Information(eventListener, "Create message bus");
            // Each Add below maps an address identifier to the component that handles messages
            // routed to that address.
            messageContextSwitch = new MessageContextSwitch(new MessageBusRouter(), "MODTCPBus");
            if (eventListener != null)
            {
                // Registering the listener under the event address sends every EvtAddress message,
                // such as the debug lines below, to it.
                messageContextSwitch.Add(EvtAddress.Identifier, eventListener);
            }

            // The status, MODTCP and database components are registered on every start; each of
            // the others depends on its section.
            messageContextSwitch.Add(StatusAddress.Identifier, new StatusMessageBusSolder(config.StatusConfiguration));

            if (config.UploadConfiguration != null)
            {
                // The MODTCP component receives the upload folder path before it is built from
                // this configuration.
                config.MODTCPConfiguration.Path = config.UploadConfiguration.Path;
            }
            messageContextSwitch.Add(MODTCPAddress.Identifier, new MODTCPMessageBusSolder(config.MODTCPConfiguration));

            if (config.NetworkDiscoveryConfiguration != null &&
                config.NetworkDiscoveryConfiguration.Port != 0)
            {
                // A port of 0 or a null section leaves network discovery off the bus and only logs
                // that.
                messageContextSwitch.Add(NetworkDiscoveryAddress.Identifier, new NetworkDiscoveryMessageBusSolder(config.NetworkDiscoveryConfiguration));
            }
            else
            {
                Information(eventListener, "Network discovery disabled");
            }

            if (config.UploadDiscoveryConfiguration != null &&
                config.UploadDiscoveryConfiguration.Port != 0)
            {
                messageContextSwitch.Add(UploadDiscoveryAddress.Identifier, new UploadDiscoveryMessageBusSolder(config.UploadDiscoveryConfiguration));
            }

            if (config.UploadConfiguration != null &&
                config.UploadConfiguration.Port != 0 &&
                !String.IsNullOrEmpty(config.UploadConfiguration.Path))
            {
                messageContextSwitch.Add(UploadAddress.Identifier, new UploadMessageBusSolder(config.UploadConfiguration));
            }

            if (config.LPServiceConfiguration != null &&
                config.LPServiceConfiguration.Port != 0)
            {
                messageContextSwitch.Add(LPServiceAddress.Identifier, new LPServiceMessageBusSolder(config.LPServiceConfiguration));
            }

            if (config.DataServiceConfiguration != null &&
                config.DataServiceConfiguration.IPAddress != "0.0.0.0")
            {
                messageContextSwitch.Add(LPAddress.Identifier, new LPMessageBusSolder(config.DataServiceConfiguration));
            }

            // Hardware discovery runs only when no device is configured: either the startup
            // address was "Discover", or neither Devices.xml nor the startup address supplied a
            // device.
            if (config.MODTCPConfiguration.DeviceList == null ||
                config.MODTCPConfiguration.DeviceList.Count == 0)
            {
                messageContextSwitch.Add(HardwareDiscoveryAddress.Identifier, new HardwareDiscoveryMessageBusSolder(config.HardwareDiscoveryConfiguration));
            }

            messageContextSwitch.Add(DatabaseAddress.Identifier, new DatabaseMessageBusSolder(config.DatabaseConfiguration));

            // Create always sets port 50004, so this check passes on every start built by Create.
            if (config.LiveUpdateConfiguration != null &&
                config.LiveUpdateConfiguration.Port != 0)
            {
                messageContextSwitch.Add(LiveUpdateAddress.Identifier, new LiveUpdateMessageBusSolder(config.LiveUpdateConfiguration));
            }

            if (config.MQTTConfiguration != null &&
                config.MQTTConfiguration.ConnectionInformation != null &&
                !String.IsNullOrEmpty(config.MQTTConfiguration.ConnectionInformation.Broker))
            {
                messageContextSwitch.Add(MQTTAddress.Identifier, new MQTTMessageBusSolder(config.MQTTConfiguration));
            }

            if (config.MQTTImportConfiguration != null &&
                config.MQTTImportConfiguration.ConnectionInformation != null &&
                !String.IsNullOrEmpty(config.MQTTImportConfiguration.ConnectionInformation.Broker))
            {
                messageContextSwitch.Add(MQTTImportAddress.Identifier, new MQTTImportMessageBusSolder(config.MQTTImportConfiguration));
            }

            // Create leaves the web component enabled unless the web interface was empty or "-".
            if (config.WebConfiguration != null &&
                !config.WebConfiguration.Disabled)
            {
                messageContextSwitch.Add(WebAddress.Identifier, new WebMessageBusSolder(config.WebConfiguration));
            }

            Information(eventListener, "Start components");
            messageContextSwitch.Start();

            messageContextSwitch.RouteMessage(new GenericMessage()
            {
                Destination = new EvtAddress(),
                Payload = new EventDebugMessage()
                {
                    Text = "Equip ID: " + config.DataServiceConfiguration.EquipmentID.ToString()
                }
            });

            // DataPort only gates this message; the port shown is the data service port, which
            // Create sets from ServerPort.
            if (startupParameters.DataPort != null)
            {
                messageContextSwitch.RouteMessage(new GenericMessage()
                {
                    Destination = new EvtAddress(),
                    Payload = new EventDebugMessage()
                    {
                        Text = "Data Port : " + config.DataServiceConfiguration.Port.ToString()
                    }
                });
            }

            // Each configured device is announced as an info event with its address and the port
            // for its protocol.
            if (config.MODTCPConfiguration != null &&
                config.MODTCPConfiguration.DeviceList != null)
            {
                foreach (PLibConfiguration.NetworkDeviceInfo deviceInfo in config.MODTCPConfiguration.DeviceList)
                {
                    messageContextSwitch.RouteMessage(new GenericMessage()
                    {
                        Destination = new EvtAddress(),
                        Payload = new EventInfoMessage()
                        {
                            Text = String.Format("Device: {0}:{1}", deviceInfo.Connection.Address, DeviceProtocol.Port(deviceInfo.Connection.Protocol))
                        }
                    });
                }
            }

            // One time we'll send a test message to each
            ThreadPool.QueueUserWorkItem(new WaitCallback(TestMessageCallback), messageContextSwitch);
        }

        /// <summary>
        /// Sends a progress note straight to the listener instead of through the bus, so it also
        /// works before the bus is created.
        /// </summary>
        private void Information(Lorrator.Library.Interfaces.Bus.IMessagePackage eventListener, string text)
        {
            if (eventListener != null)
            {
                eventListener.ProcessMessage(new GenericMessage()
                    {
                        Destination = new LPServiceAddress(),
                        Payload = new EventInfoMessage()
                            {
                                Text = text
                            }
                    });
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread after StartProcessors returns. The same TestMessage
        /// instance is routed to all twelve component addresses, including those whose component
        /// was not registered on this start.
        /// </summary>
        private static void TestMessageCallback(object stateInfo)
        {
            MessageContextSwitch messageContextSwitch = stateInfo as MessageContextSwitch;

            TestMessage testMessage = new TestMessage() { Message = "I'm alive" };

            messageContextSwitch.RouteMessage(new GenericMessage { Destination = new LPAddress(), Payload = testMessage });
            messageContextSwitch.RouteMessage(new GenericMessage { Destination = new LPServiceAddress(), Payload = testMessage });
            messageContextSwitch.RouteMessage(new GenericMessage { Destination = new MODTCPAddress(), Payload = testMessage });
            messageContextSwitch.RouteMessage(new GenericMessage { Destination = new UploadAddress(), Payload = testMessage });
            messageContextSwitch.RouteMessage(new GenericMessage { Destination = new NetworkDiscoveryAddress(), Payload = testMessage });
            messageContextSwitch.RouteMessage(new GenericMessage { Destination = new UploadDiscoveryAddress(), Payload = testMessage });
            messageContextSwitch.RouteMessage(new GenericMessage { Destination = new DatabaseAddress(), Payload = testMessage });
            messageContextSwitch.RouteMessage(new GenericMessage { Destination = new LiveUpdateAddress(), Payload = testMessage });
            messageContextSwitch.RouteMessage(new GenericMessage { Destination = new StatusAddress(), Payload = testMessage });
            messageContextSwitch.RouteMessage(new GenericMessage { Destination = new MQTTAddress(), Payload = testMessage });
            messageContextSwitch.RouteMessage(new GenericMessage { Destination = new MQTTImportAddress(), Payload = testMessage });
            messageContextSwitch.RouteMessage(new GenericMessage { Destination = new WebAddress(), Payload = testMessage });
        }

        /// <summary>
        /// Stops the bus and clears it so Start can run again. It first waits for the service
        /// thread, so a bus still being built is stopped too.
        /// </summary>
        public void Stop()
        {
            if (runThread != null)
            {
                runThread.Join();
            }
            if (messageContextSwitch != null)
            {
                messageContextSwitch.Stop();
            }
            // Also makes SendToWeb a no-op until the next start.
            messageContextSwitch = null;
        }

        /// <summary>
        /// Routes any payload to the web component through the bus; the payload is dropped silently
        /// while no bus exists.
        /// </summary>
        public void SendToWeb(object message)
        {
            if (messageContextSwitch != null)
            {
                messageContextSwitch.RouteMessage(new GenericMessage()
                    {
                        Destination = new WebAddress(),
                        Payload = message
                    });
            }
        }
    }
}
