using Lorrator.Library.Interfaces.Bus;
using Lorrator.MODTCPLibrary.DataEntites.Configuration;

namespace Lorrator.MODTCP.MODTCPProcessor.MessageBusIF
{
	/// <summary>
	/// MODTCP  CMP CMPLibrary Message Package solder.
	/// </summary>
	public class MODTCPMessageBusSolder : IMessagePackage
	{
		/// <summary>
		/// One MODTCPThread per package. Every bus call below is forwarded to it, so Start and Stop
		/// govern its lifetime.
		/// </summary>
		private MODTCPThread thread;

		/// <summary>
		/// Initialise the MODTCP  CMP CMPLibrary instance.
		/// </summary>
		/// <param name="configuration">MODTCP  configuration reference.</param>
		public MODTCPMessageBusSolder(MODTCPConfiguration configuration)
		{
			thread = new MODTCPThread(configuration);
		}

		/// <summary>
		/// Pass on to the instance.
		/// </summary>
		/// <param name="message">Message from the bus.</param>
		public void ProcessMessage(Lorrator.Library.DataEntities.Messages.Bus.GenericMessage message)
		{
			thread.Enqueue(message);
		}
		
		/// <summary>
		/// Must be called to start the thread etc. after the instance has been subscribed and constructed.
		/// </summary>
		/// <param name="messageContextSwitch">Message context switch delegates.</param>
		public void Start(IMessageContextSwitch messageContextSwitch)
		{
			thread.Start(messageContextSwitch);
		}

		/// <summary>
		/// Shut down thread etc. in preparation instance being deleted.
		/// </summary>
		public void Stop()
		{
			thread.Stop();
		}

		/// <summary>
		/// Stops in reverse order of priority.
		/// </summary>
		public int StopPriority
		{
			// A fixed priority of 0. Where this package falls in the stop sequence depends on the
			// priorities of the other packages.
			get { return 0; }
		}

	}
}
