/*
 * Implements IStatusListener by wrapping any device status object as the payload of a
 * GenericMessage addressed to one StatusAddress and routing it through the message switch.
 */
namespace Lorrator.Library.Proxies.Status
{
	using Interfaces.Messages.Status;
	using Interfaces.Bus;
	using DataEntities.Messages.BusAddresses;
	using DataEntities.Messages.Bus;

	class StatusListenerProxy : IStatusListener
	{
		private readonly IMessageContextSwitch messageSwitch;
		private readonly Address destination = new StatusAddress();

		public StatusListenerProxy(IMessageContextSwitch messageSwitch)
		{
			this.messageSwitch = messageSwitch;
		}

		public void Device(object message)
		{
			messageSwitch.RouteMessage(new GenericMessage
			{
				Destination = destination,
				Payload = message
			});
		}
	}
}
