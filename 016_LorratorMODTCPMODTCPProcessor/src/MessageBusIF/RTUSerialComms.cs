/*
 * Serial comms object for an RTU device, adding the user data slot that the serial connection
 * wrapper reads and writes.
 */
using ALRITRA.Library.Threading;
using Lorrator.Library.Serial;
using Lorrator.MODTCP.MODTCPProcessor.Control;

namespace Lorrator.MODTCP.MODTCPProcessor.MessageBusIF
{
	class RTUSerialComms : SerialComms
	{
		public ConnectionControl ConnectionControl { get; private set; }
		public object UserData { get; set; }

		public RTUSerialComms(string comPort, ILostQueueItems lostQueueItems = null)
		: base(comPort, lostQueueItems)
		{
		}

	}
}
