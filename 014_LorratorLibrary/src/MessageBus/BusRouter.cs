/*
 * Holds the MessageContextSwitch, which assigns itself here when constructed.
 */
namespace Lorrator.Library.MessageBus
{
	public class BusRouter
	{
		public MessageContextSwitch Package { get; set; }
	}
}
