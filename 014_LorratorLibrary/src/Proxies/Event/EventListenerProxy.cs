/*
 * Implements IEventListener by wrapping each debug, info or error event message as the payload of
 * a GenericMessage addressed to an EvtAddress and passing it to the message switch's RouteMessage,
 * so all three event levels take the same route.
 */
namespace Lorrator.Library.Proxies.Event
{
	using DataEntities.Messages.BusAddresses;
	using DataEntities.Messages.Bus;
	using Interfaces.Bus;
	using DataEntities.Messages.Events;
	using MODTCPLibrary.Interfaces.Messages;

	class EventListenerProxy : IEventListener
	{
		private readonly IMessageContextSwitch messageSwitch;
		/// <summary>
		/// One address instance per proxy, shared by every routed message.
		/// </summary>
		private readonly Address destination = new EvtAddress();

		public EventListenerProxy(IMessageContextSwitch messageSwitch)
		{
			this.messageSwitch = messageSwitch;
		}

		public void ProcessDebug(EventDebugMessage message)
		{
			messageSwitch.RouteMessage(new GenericMessage
			{
				Destination = destination,
				Payload = message
			});
		}

		public void ProcessInfo(EventInfoMessage message)
		{
			messageSwitch.RouteMessage(new GenericMessage
			{
				Destination = destination,
				Payload = message
			});
		}

		public void ProcessError(EventErrorMessage message)
		{
			messageSwitch.RouteMessage(new GenericMessage
			{
				Destination = destination,
				Payload = message
			});
		}
	}
}
