/*
 * Bridges the message bus to the database controller on a dedicated worker thread. The bus-facing
 * package hands every incoming message to a queue owned by DatabaseThread. When that queue signals
 * data, the worker drains it, and the router picks a controller call from each payload's runtime
 * type. On thread start the worker wires the controller's listeners to the bus and initialises it,
 * while a 100 ms timer keeps driving the controller's periodic processing. Start must run before
 * Stop, since the thread object is only created in Start.
 */
using System;
using System.Diagnostics;
using Lorrator.DatabaseProcessor.Control;
using Lorrator.Library.DataEntities.Messages.Bus;
using Lorrator.Library.DataEntities.Messages.Database;
using Lorrator.Library.DataEntities.Messages.Test;
using Lorrator.Library.Factories;
using Lorrator.Library.Interfaces.Bus;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;
using Lorrator.MODTCPLibrary.Factories;
using ALRITRA.Library.Threading;

namespace Lorrator.DatabaseProcessor.MessageBusIF
{
		/// <summary>
		/// Bus-facing package whose members only forward to the DatabaseThread it creates from the
		/// configuration.
		/// </summary>
		public class DatabaseMessageBusSolder : IMessagePackage
		{
		private DatabaseThread thread;

		public DatabaseMessageBusSolder(DatabaseConfiguration configuration)
			{ thread = new DatabaseThread(configuration); }

		public int StopPriority { get { return int.MaxValue; } }

		public void ProcessMessage(GenericMessage message)
			{ thread.Enqueue(message); }

		public void Start(IMessageContextSwitch messageContextSwitch)
			{ thread.Start(messageContextSwitch); }

		public void Stop()
			{ thread.Stop(); }
		}

		/// <summary>
		/// Overloads are selected at run time through dynamic dispatch; a payload type with no
		/// matching overload falls to the object overload, which only traces its type name.
		/// </summary>
		internal class DatabaseMessageRouter
		{
		internal void Visit(object payload)
			{ Trace.WriteLine("Database Message Router unknown payload : " + payload.GetType().ToString()); }

		internal void Visit(TestMessage payload)
			{ DatabaseController.Instance.ProcessTestMessage(payload); }

		internal void Visit(DatabaseNewResults payload)
			{ DatabaseController.Instance.ProcessNewResults(payload); }

		internal void Visit(DatabaseAddressChangeRequest payload)
			{ DatabaseController.Instance.ProcessAddressChangeRequest(payload); }
		}

		internal class DatabaseThread
		{
		/// <summary>
		/// The IDs tag the queue event and timer callbacks; TimeoutPeriod serves as both the event
		/// wait and the timer period.
		/// </summary>
		private const int ThreadQueueID = 0;
		private const int TimerID = 1;
		private const int TimeoutPeriod = 100;   // milliseconds

		private DatabaseConfiguration configuration;
		private ThreadQueue< GenericMessage > actionQueue = new ThreadQueue< GenericMessage >();
		private DatabaseMessageRouter router;
		private IMessageContextSwitch messageSwitch;
		private MessageThread thread;

		public DatabaseThread(DatabaseConfiguration configuration)
			{
			this.configuration = configuration;
			router = new DatabaseMessageRouter();
			}

		internal void Start(IMessageContextSwitch messageContextSwitch)
			{
			messageSwitch = messageContextSwitch;

			thread = new MessageThread("Database Interface");
			thread.StartDelegate = new MessageThread.StartStopDelegate(ThreadStart);
			thread.StopDelegate = new MessageThread.StartStopDelegate(ThreadStop);

			thread.AddEventCallback(actionQueue.DataAvailableEvent, ThreadQueueID, new MessageThread.MessageThreadDelegate(ThreadProcessMessage), TimeoutPeriod);
			thread.AddTimer(TimeoutPeriod, TimerID, new MessageThread.MessageThreadDelegate(ProcessTimer), TimeoutPeriod);

			thread.Start();
			}

		internal void Stop()
			{ thread.Stop(); }

		/// <summary>
		/// Runs on the worker thread; listeners are assigned before Initialise so they are already
		/// set when it runs.
		/// </summary>
		private void ThreadStart()
			{
			DatabaseController.Instance.DatabaseSubscriberListener = DatabaseSubscriberFactory.Listener(messageSwitch);
			DatabaseController.Instance.EventListener              = EventFactory.Listener(messageSwitch);
			DatabaseController.Instance.LiveUpdateListener         = LiveUpdateFactory.Listener(messageSwitch);
			DatabaseController.Instance.MODTCPListener             = MODTCPFactory.Listener(messageSwitch);
			DatabaseController.Instance.StatusUpdateListener       = StatusUpdateFactory.Listener(messageSwitch);
			
			DatabaseController.Instance.Initialise(configuration);
			}

		private void ThreadStop()
			{ DatabaseController.Instance.Stop(); }

		/// <summary>
		/// Passes the fixed period rather than measured time, so the controller is told 100 on
		/// every tick.
		/// </summary>
		private void ProcessTimer(int id)
			{ DatabaseController.Instance.ProcessTimer(TimeoutPeriod); }

		public void Enqueue(GenericMessage item)
			{ actionQueue.Enqueue(item); }

		/// <summary>
		/// Loops until Dequeue returns null, so one data signal handles every message queued by
		/// then.
		/// </summary>
		private void ThreadProcessMessage(int id)
			{
			GenericMessage message = actionQueue.Dequeue();

			while (message != null)
				{
				// Exceptions from routing or from controller processing are traced and dropped, so
				// the remaining queued messages are still processed.
				try
					{ ((dynamic)router).Visit((dynamic)message.Payload); }
				catch (Exception exception)
					{ Trace.WriteLine("Database Processor error routing message : " + exception.Message); }

				message = actionQueue.Dequeue();
				}
			}
		}
}
