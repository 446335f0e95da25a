/*
 * Runs the MODTCP interface service as a console application unless CMPService is already running.
 * Bus events arrive through the IEventListener callbacks, which queue printable records and pass
 * each event on to the service's web side. The main thread consumes the queue and prints records
 * until a bool arrives. Ctrl+C queues true and a fatal error queues false, and that bool becomes
 * the exit status.
 */
using System;
using System.Collections.Concurrent;
using Lorrator.Library.CommandLine;
using Lorrator.MODTCPInterfaceServiceLibrary;
using Lorrator.MODTCPLibrary.Interfaces.Messages;
using Lorrator.Library.DataEntities.Messages.Events;
using Lorrator.MODTCPInterface.MessageBusIF;

namespace Lorrator.MODTCPInterface {
    public class Program : IEventListener {
        /// <summary>
        /// Producer-consumer queue shared by the listener callbacks and the main loop. It holds
        /// CmdInfoMessage records to print and bool items that end the run.
        /// </summary>
        private BlockingCollection<object> items = new BlockingCollection<object>();

        /// <summary>
        /// Returns 0 after a Ctrl+C stop and 1 when the service is already running, startup throws,
        /// or a fatal error ended the run.
        /// </summary>
        public static int Main(string [] args) {
            int retValue;

            if (ServiceHelper.Running()) {
                Console.WriteLine("Can not run as console application due to CMPService running");
                Console.Write("Press any key to continue ");
                Console.ReadKey(true);
                Console.WriteLine();
                retValue = 1;
            } else {
                Program program = new Program();
                retValue = program.Run(args)  ? 0 : 1;
            }
            return retValue;
        }

        private MODTCPInterfaceService service= null;

        private bool Run(string[] args) {
          bool retValue = false;

            try {
                service = new MODTCPInterfaceService();
                StartupParameters startupParameters = Startup.FromConfig();
                CommandLineParameters.Parse(null, args);

                // This object is registered as the event listener here, so callbacks can start
                // queuing before the Ctrl+C handler below is attached.
                service.Start(MODTCPInterfaceService.RunType.FromConsole, startupParameters, new EventMessageSolder(this));

                Console.CancelKeyPress +=
                  delegate (object sender, ConsoleCancelEventArgs eventArgs) {
                    // Cancelling the default termination keeps the process alive, so the loop
                    // below can stop the service before exiting.
                    eventArgs.Cancel = true;
                    items.Add(true);
                };

                // Blocks until an item arrives. The first bool ends the loop, and any records
                // queued after it are never printed.
                foreach (var item in items.GetConsumingEnumerable()) {
                    if (item is bool) {
                        retValue = (bool)item;
                        Console.WriteLine("Terminating with status: {0}", retValue);
                        break;
                    }
                    if (item is CmdInfoMessage) {
                      Display(item as CmdInfoMessage);
                    }
                }
                // The field is cleared before Stop, so callbacks fired during shutdown still queue
                // records but skip forwarding through the null-conditional calls.
                MODTCPInterfaceService localService = service;
                service = null;
                localService.Stop();
                if(CommandLineParameters.PauseOnExit) {
                    Console.WriteLine("Press any key to continue ");
                    Console.ReadKey(true);
                }
            } catch (Exception ex) {
                Console.WriteLine("Cannot Start Service: " + ex.Message);
            }
            return retValue;
        }
        private void Display(CmdInfoMessage infoMessage) {
            if (!string.IsNullOrEmpty(infoMessage.Text)) {
                // The {1,-5} pads the type name to five columns, so "Info" and "Debug" lines align
                // with "Error".
                Console.WriteLine("{0} : {1,-5} : {2}", infoMessage.Time, infoMessage.Type, infoMessage.Text);
            } else {
                Console.WriteLine("{0} : {1,-5}", infoMessage.Time, infoMessage.Type);
            }
        }
        #region IEventListener Members

        public void ProcessDebug(EventDebugMessage message) {
          items.Add(new CmdInfoMessage(message));
          service?.SendToWeb(message);
        }

        public void ProcessInfo(EventInfoMessage message) {
          items.Add(new CmdInfoMessage(message));
          service?.SendToWeb(message);
        }

        public void ProcessError(EventErrorMessage message) {
          items.Add(new CmdInfoMessage(message));
          service?.SendToWeb(message);
          // A fatal error queues a notice and then false, so the main loop exits and Main returns
          // 1.
          if (message.Fatal) {
            items.Add(new CmdInfoMessage(new EventInfoMessage() { Text = "Fatal error" }));
            items.Add(false);
          }
        }
        #endregion
    }
}
